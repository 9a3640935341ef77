/*
 * Each frame, shows a prompt canvas while the local player is within distance; pressing F there
 * unlocks the cursor and opens a character picker.
 */
using Mirror;
using UnityEngine;

public class PolyPeerChange : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		NetworkIdentity localPlayer = NetworkClient.localPlayer;
		if (localPlayer == null)
		{
			return;
		}
		GameObject localPlayerObject = localPlayer.gameObject;
		bool inReach = Vector3.Distance(localPlayerObject.transform.position, base.transform.position) < this.distance;
		this.polyPeerChangeCanvas.SetActive(inReach);
		if (inReach && Input.GetKeyDown(KeyCode.F))
		{
			HelperFunction.LockCurser(false);
			// The picker's callback sends the chosen character to the lobby client, hides the
			// picker and relocks the cursor.
			REFERENCE.UI.CharacterDisplay.Display(true, delegate(GameObject obj)
			{
				localPlayerObject.GetComponent<Multiplayer.Lobby.LobbyClient>().ChangeModel(new CharacterData._CharacterDataLight(obj.GetComponent<ImageCharacterData>().characterData));
				REFERENCE.UI.CharacterDisplay.Display(false);
				HelperFunction.LockCurser(true);
			});
		}
	}

	private float distance = 4f;

	[SerializeField]
	private GameObject polyPeerChangeCanvas;
}
