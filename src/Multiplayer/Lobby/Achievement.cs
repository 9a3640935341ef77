/*
 * Runs a server-driven mint handshake over Mirror for one achievement with the client that owns
 * this object. The server starts it and asks that client for its selected character number, then
 * checks the number against the remote alreadyminted endpoint. If it is not yet minted, the server
 * asks the client to sign a transaction through an external browser call. The signed result
 * returns through OnSignedTx and SubmitTx, where the server re-checks permission and number before
 * posting it with a server-held key. While inProcedure is set, a second run is blocked.
 */
using Mirror;
using UnityEngine;

namespace Multiplayer.Lobby
{
    public class Achievement : NetworkBehaviour
    {

        /// <summary>
        /// Both endpoint strings below are built once from this value during static initialization,
        /// so changing BaseIp at runtime does not change them.
        /// </summary>
        public static string BaseIp = "https://gameserver.example:8080";
        public static string AlreadyMinted = BaseIp + "/alreadyminted";
        public static string Submit = BaseIp + "/submit";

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
        /// Holds the client-reported number from ContinueAchievementProcedure; SubmitTx rejects a
        /// signed transaction for any other number.
        /// </summary>
        int selectedPolyPeer;
        string achievement = "";
        bool isAllowedToMint = false;

        bool inProcedure = false;

        #region Server

        /// <summary>
        /// While a run is active, a second call only logs an error. The flags set here are read by
        /// the later Command handlers.
        /// </summary>
        [Server]
        public void InitAchievementProcedure(string achievement)
        {
            if (inProcedure)
            {
                Debug.LogError("Achievement procedure already running");
                return;
            }
            this.achievement = achievement;
            isAllowedToMint = true;
            inProcedure = true;

            GetPolyPeerNumber(achievement);
        }

        [TargetRpc]
        private void GetPolyPeerNumber(string achievement)
        {
            // Runs on the owning client and reports that client's currently selected character
            // number back to the server.
            ContinueAchievementProcedure(CharacterData.currentSelectedCharacter.number, achievement);
        }
        
        [Command]
        void ContinueAchievementProcedure(int number, string achievement)
        {
            // Rejects the Command when no server-started run granted permission, and ends the
            // procedure so it can be started again.
            if (isAllowedToMint == false)
            {
                Debug.LogError("User tried to mint without permission");
                inProcedure = false;
                return;
            }
            selectedPolyPeer = number;
            CheckAlreadyMinted(selectedPolyPeer, achievement);
        }


        [Server]
        void CheckAlreadyMinted(int number, string achievement)
        {
            // Example: number 42 fetches the alreadyminted endpoint with /42 appended. An
            // already-minted result or a request error ends the run; otherwise the client is asked
            // to sign.
            Networking.Fetch(AlreadyMinted + '/' + number.ToString(), (string res) =>
            {
                JSON.AlreadyMintedResponse response = JSON.parse<JSON.AlreadyMintedResponse>(res);
                if (response.alreadyMinted)
                {
                    inProcedure = false;
                    return;
                }
                GetTransaction(number, achievement);
            }, (string err) =>
            {
                Debug.Log(err);
                inProcedure =false;
            });
        }

        [TargetRpc]
        void GetTransaction(int number, string achievement)
        {
            ExternStaticFunctions.WebGLMethod(delegate
            {
                REFERENCE.UI.GameInformation.Display("Achievement unlocked", 20, 16);
                // Passes the game object's name along with the number and achievement to the
                // external transaction call.
                ExternStaticFunctions.TriggerTransaction(this.gameObject.name, number, achievement);
            });
        }

        [TargetRpc]
        private void DisplayStatus(string text) {
            REFERENCE.UI.GameInformation.Display(text, 10, 16);
        }
        
        public void OnSignedTx(string onSignedString)
        {
            // Expects JSON with signedTx and number fields; SubmitTx then sends both to the server
            // as a Command.
            OnSigned onSigned = JSON.parse<OnSigned>(onSignedString);
            SubmitTx(onSigned.signedTx, onSigned.number);
        }

        public void AchievementAlreadyMinted()
        {
            REFERENCE.UI.GameInformation.Display("Achievement already minted", 8, 16);
        }

        [Command]
        void SubmitTx(string signedTx, int number)
        {
            // Both bounds are inclusive, so 0 and 10000 pass while -1 or 10001 is dropped without
            // clearing inProcedure.
            if (number > 10000 || number < 0)
            {
                return; // Edition is between 0 and 10.000. Client input is not trusted.
            }

            if (isAllowedToMint == false)
            {
                Debug.LogWarning("Client tried to submit without succeeding");
                inProcedure = false;
                return;
            }

            // The number must equal the one checked against alreadyminted, so a signature for
            // another edition is not posted.
            if (number != selectedPolyPeer)
            {
                Debug.LogWarning("Client tried to submit for a different edition than the one checked");
                inProcedure = false;
                return;
            }

            Debug.Log("submitting tx");

            SubmitPayload payload=new SubmitPayload(); // Server secrets are only on server.
            payload.tx = signedTx;
            payload.secret_key = ServerSecrets.AchievementSecretKey;
            payload.number = number;
            payload.achievement = achievement;
            Networking.Fetch(Submit, (string res) =>
            {
                JSON.SubmitResponse response = JSON.parse<JSON.SubmitResponse>(res);
                // A non-empty txHash counts as success and also withdraws permission; an error
                // string ends the run but leaves permission set.
                if (!string.IsNullOrEmpty(response.txHash))
                {
                    DisplayStatus("Achievement successfully minted");
                    isAllowedToMint = false;
                    inProcedure = false;
                }
                else if (response.error != null && response.error != ""){
                    DisplayStatus("Error: " + response.error);
                    Debug.LogError(response.error);
                    inProcedure = false;
                }
            }, (string err) =>
            {
                Debug.Log(err);
                inProcedure = false;
            }, "POST", JSON.stringify(payload));
            Debug.Log(signedTx.Length);
            Debug.Log(number);
        }

        #endregion
    }

}
