/*
 * Runs the camera and scene toggles around the laser minigame's intro and outro. Init switches to
 * the animation camera and hides all arcs and edge lasers, and public methods show them again, one
 * arc or all at once. EndAnimation returns to the main camera and starts the lasers on the server,
 * which then repeats the same steps on every client through an RPC. PlayEndCutScene forces the UI
 * render and switches back to the animation camera, and SwitchSceneToLobby sends everyone back to
 * the lobby scene from the server.
 */
using Multiplayer.Lobby;
using Mirror;
using UnityEngine;

namespace Multiplayer.Minigames.LaserJumping
{
    public class LaserMinigameMapAnimation : NetworkBehaviour
    {
        public GameObject[] Arcs;
        public GameObject[] EdgeLaser;
        public GameObject MainCamera;
        public GameObject AnimationCamera;
        public GameObject PolypeerGameMaster;
        public GameObject LaserMinigameGameObject;

        public void Init()
        {
            MainCamera.SetActive(false);
            AnimationCamera.SetActive(true);
            DisableArcs();
            DisableEdgeLasers();
        }

        public void EnableArc(int index)
        {
            // Throws if index is outside the Arcs array.
            Arcs[index].SetActive(true);
        }
        public void EnableAllArcs()
        {
            foreach (GameObject a in Arcs)
            {
                a.SetActive(true);
            }
        }
        public void DisableArcs()
        {
            foreach (GameObject a in Arcs)
            {
                a.SetActive(false);
            }
        }

        public void EnableEdgeLasers()
        {
            foreach (GameObject e in EdgeLaser)
            {
                e.SetActive(true);
            }
        }
        public void DisableEdgeLasers()
        {
            foreach (GameObject e in EdgeLaser)
            {
                e.SetActive(false);
            }
        }

        public void SwitchAnimationPolyPeerGameMaster(int animation)
        {
            // Selects the game master's animation through the Animator's integer parameter "Anim".
            PolypeerGameMaster.GetComponent<Animator>().SetInteger("Anim", animation);
        }

        public void EndAnimation()
        {
            _EndAnimation();
        }

        void _EndAnimation(bool clientAllowed = false)
        {
            // Lets each machine run this once: a local call proceeds only on the server (isServer
            // true, clientAllowed false), and the RPC call proceeds only on pure clients; on a
            // host, isServer is true and equals clientAllowed, so the RPC is skipped.
            if (base.isServer == clientAllowed)
            {
                return;
            }

            Debug.Log("game start");
            MainCamera.SetActive(true);
            AnimationCamera.SetActive(false);
            LaserMinigameGameObject.GetComponent<LaserMinigame>().InitLasers();

            if (base.isServer)
            {
                // After ending the animation locally, the server tells clients to do the same.
                EndAnimationOnClient();
            }
        }

        [ClientRpc]
        void EndAnimationOnClient()
        {
            _EndAnimation(true);
        }


        public void PlayEndCutScene()
        {
            LaserJumpingUIHandler.instance.forceRender(true);
            MainCamera.SetActive(false);
            AnimationCamera.SetActive(true);
        }

        public void SwitchSceneToLobby()
        {
            if (isServer)
            {
                // Only the server asks the LobbyClient to switch everyone to "LobbyRunning".
                FindObjectOfType<LobbyClient>().ChangeSceneFromServer("LobbyRunning");
            }
        }
    }
}
