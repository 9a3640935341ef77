using Mirror;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Script for success block in jumpandrun singleplayer
/// </summary>
public class JumpAndRunSuccess : NetworkBehaviour
{
    private struct OnSigned
    {
        public string signedTx;
        public int number;
    }
    private struct SubmitPayload
    {
        public string tx;
        public string secret_key;
        public int number;
        public string achievement;
    }

    /// <summary>
    /// DLL import for the jslib file
    /// </summary>
    /// <param name="gameObjectName">Which gameObject calls the callback, </param>
    [DllImport("__Internal")]
    private static extern void TriggerTransaction(string gameObjectName, int number, string achievement);

    public static string BaseIp = "https://gameserver.example:8080";
    public static string AlreadyMinted = BaseIp + "/alreadyminted";
    public static string Submit = BaseIp + "/submit";

    private string ACHIEVEMENT = "JumpAndRunMPBeta";
    

    [SyncVar]
    private bool succeeded;

    [SerializeField]
    private Transform endPlatform;

    private string keySecret;

    private ClientData clientData;

    /// <summary>
    /// On start find end platform, get client data and load secret
    /// </summary>
    void Start()
    {
        endPlatform = GameObject.FindGameObjectWithTag("Finish").transform;

        clientData = gameObject.GetComponent<ClientData>();

        keySecret = ServerSecrets.AchievementSecretKey;

    }

    /// <summary>
    /// On update check success if server
    /// </summary>
    void Update()
    {
        if (isServer)
        {
            SucceedCheck();
        }
    }

    /// <summary>
    /// Check if player at end
    /// </summary>
    [Server]
    private void SucceedCheck()
    {
        // Check if end platform is reached
        if (endPlatform != null && !succeeded)
		{
			if (Vector3.Distance (transform.position, endPlatform.position) < 4) 
			{
                // Check if character asset is missing
                if (clientData.CharacterDataLight.FullAsset == null)
                {
                    DisplayStatus("Couldn't find polypeer");
                    return;
                }

                succeeded = true;

                CheckAlreadyMinted(clientData.CharacterDataLight.number);


			}
		}
    }
    
    /// <summary>
    /// Check if character already minted
    /// </summary>
    [Server]
    private void CheckAlreadyMinted(int number)
    {
        Networking.Fetch(AlreadyMinted + "/" + number, res => {
            var json = JSON.parse<JSON.AlreadyMintedResponse>(res);
            
            // Check if already minted validity
            if (json.alreadyMinted)
            {
                DisplayStatus("Achievement was already minted for this character");
                return;
            
            }

            GetTransaction(number);


        }, err => { Debug.Log(err); }, "GET", null);
    }
    /// <summary>
    /// Telling player to sign the transaction
    /// </summary>
    [TargetRpc]
    private void GetTransaction(int number)
    {
#if UNITY_WEBGL && !UNITY_EDITOR
        TriggerTransaction(clientData.CharacterDataLight.thisPolypeer.name, number, ACHIEVEMENT);
#endif
    }

    /// <summary>
    /// When transcation is signed, submit signed tx to server
    /// </summary>
    public void OnSignedTx(string onSignedString)
    {
        OnSigned onSigned = JSON.parse<OnSigned>(onSignedString);

        SubmitTx(onSigned.signedTx, onSigned.number);
    }

    /// <summary>
    /// When fails to sign tx, maybe update UI to say that its already minted
    /// </summary>
    public void AchievementAlreadyMinted()
    {
        REFERENCE.UI.GameInformation.Display("Achievement already minted", 8, 16);
    }



    /// <summary>
    /// Submit tx to server
    /// </summary>
    [Command]
    private void SubmitTx(string signedTx, int number)
    {
        // Check if number exists
        if (number > 10000 || number < 0)
        {
            return;
        }

        // Check if actually succeeded
        if (!succeeded)
        {
            Debug.LogWarning("Client tried to submit without succeeding");
            return;
        }

        // Check if number belongs to this player's character
        if (clientData == null || clientData.CharacterDataLight.number != number)
        {
            Debug.LogWarning("Client tried to submit for a character that is not its own");
            return;
        }

        Debug.Log("submitting tx");

        SubmitPayload submitPayload;
        submitPayload.tx = signedTx;
        submitPayload.secret_key = keySecret;
        submitPayload.number = number;
        submitPayload.achievement = ACHIEVEMENT;

        Networking.Fetch(Submit, res => {
            var json = JSON.parse<JSON.SubmitResponse>(res);

            if (json.txHash != null && json.txHash != "")
            {
                DisplayStatus("Achievement successfully minted");
                return;
            };
            
            if (json.error != null && json.error != "")
            {
                DisplayStatus("Error: " + json.error);
                Debug.LogError(json.error);
                return;
            };
        }, err => { Debug.Log(err); }, "POST", JSON.stringify(submitPayload));

        Debug.Log(signedTx.Length);
        Debug.Log(number);

    }

    /// <summary>
    /// Tell user to display status update
    /// </summary>
    [TargetRpc]
    private void DisplayStatus(string text)
    {
        REFERENCE.UI.GameInformation.Display(text, 10, 16);
    }

}
