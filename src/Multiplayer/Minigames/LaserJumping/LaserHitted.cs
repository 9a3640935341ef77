/*
 * Tracks whether a player in the laser minigame has been hit and how long they survived, and keeps
 * both in Mirror SyncVars. When GotHit receives true on the local player, it reports the hit to
 * the server through a command. If the player's browser tab is inactive, the local player switches
 * clientSideCalculation off; the server then marks the hit itself and tells every client to play
 * the death. Reset restores movement and animation and asks LobbyClient to respawn a local player
 * who was hit.
 */
using System;
using Mirror;
using Multiplayer.Lobby;
using Multiplayer.PlayerMovementControllers;
using UnityEngine;

namespace Multiplayer.Minigames.LaserJumping
{
    public class LaserHitted : NetworkBehaviour, ChromeTabActiveChecker.ChromeTabActiveChange
    {
        private bool hitted;
        /// <summary>
        /// Each change runs GotHit as the SyncVar hook; false means the player is alive.
        /// </summary>
        [SyncVar(hook = nameof(GotHit))] public bool hitted_sync;
        private AudioSource audioSource;
        [SyncVar] public float timeSurvived;
        private Animator animator;
        private LaserMinigame laserMinigame;

        /// <summary>
        /// True lets the client decide hits, and false moves hit handling to the server branch of
        /// GotHit. Only the local player changes it, through changeClientSideCalculation.
        /// </summary>
        [SyncVar] public bool clientSideCalculation = true;

        public void Reset()
        {
            playAnimationInChild("IdleRun");
            gameObject.GetComponent<CharacterController>().enabled = true;
            gameObject.GetComponent<PlayerMovementNoCamera>().enabled = true;
            if (hitted_sync == false)
                return; // only player who was hitted should call spawn
            // Only the server may write the SyncVar; clients receive the cleared flag through
            // sync.
            if (isServer)
            {
                hitted_sync = false;
            }

            if (isLocalPlayer)
            {
                gameObject.GetComponent<LobbyClient>().Spawn();
            }
        }

        private void Start()
        {
            laserMinigame = GameObject.FindObjectOfType<LaserMinigame>();
            if (isServer)
                clientSideCalculation = true;
            // Reports the tab state once at startup, so a player who joins with an inactive tab
            // starts with server-side hit handling.
            if (isLocalPlayer)
                changeClientSideCalculation(ChromeTabActiveChecker.tabIsActive);
            audioSource = GetComponent<AudioSource>();
            Reset();
        }

        [TargetRpc] // only sended to player
        private void ServerHit()
        {
            Debug.Log("Client hit by server check");
        }

        /// <summary>
        /// The defaults allow a call with no arguments, which does nothing because new_ is then
        /// false.
        /// </summary>
        public void GotHit(Boolean old_ = false, Boolean new_ = false)
        {
            if (!new_)
            {
                Debug.Log("hitted sync changed to false");
                return;
            }

            // Captured before the server branch sets the flag, so serverDie is sent only for a new
            // hit.
            var wasDead = hitted_sync;
            if (isLocalPlayer)
            {
                hitUpdate(true);
            }


            if (isServer && clientSideCalculation == false) // server 
            {
                Debug.Log("Player got hit by server side calculation");
                hitted_sync = true;
                ServerHit();
                if (wasDead == false)
                    serverDie();
            }
            else // client                   
            {
                // A host is both server and client; with client-side calculation it returns here
                // and leaves the death to the fallback in Update.
                if (isServer)
                    return; // host
                if (hitted_sync == false)
                    return;
                die();
            }
        }

        private void die()
        {
            gameObject.GetComponent<PlayerMovementNoCamera>().enabled = false;
            gameObject.GetComponent<CharacterController>().enabled = false;
            playAnimationInChild("Flying Back Death", true);
            playDeathSound();
        }

        [ClientRpc]
        private void serverDie()
        {
            die();
        }

        [Command]
        private void hitUpdate(Boolean hit)
        {
            hitted_sync = hit;
        }

        private void playAnimationInChild(String animation, bool rootMotion = false)
        {
            try
            {
                Animator childAnimator = gameObject.transform.GetComponentInChildren<Animator>();
                // Layer -1 plays the state on whichever layer holds it, and root motion is turned
                // on only for the death animation. Any exception, such as a missing child
                // Animator, is logged as a warning instead of being thrown.
                childAnimator.Play(animation, -1);
                childAnimator.applyRootMotion = rootMotion;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Couldnt update animator to laser hit");
            }
        }

        private void playDeathSound()
        {
            if (audioSource != null)
            {
                // Stopping first makes the death sound restart from the beginning if it is already
                // playing.
                if (audioSource.isPlaying)
                {
                    audioSource.Stop();
                }

                audioSource.Play();
            }
        }

        private void Update()
        {
            // Survival time is counted only on the server and reaches clients through the SyncVar,
            // where the leaderboard reads it.
            if (isServer && laserMinigame.vulnerable && hitted_sync == false)
                timeSurvived = timeSurvived + Time.deltaTime;
            // Catches a client that sees the hit flag without having played the death. die
            // disables movement, so this runs once per hit.
            if (isClient && hitted_sync == true && gameObject.GetComponent<PlayerMovementNoCamera>().enabled)
            {
                // playing death manually 
                die();
                Debug.Log("Death animations not synced => playing manually");
            }
        }

        private void assignAnimator()
        {
            try
            {
                animator = gameObject.transform.GetComponentInChildren<Animator>();
            }
            catch (Exception e)
            {
                Debug.LogWarning("animator null");
            }
        }

        [Command]
        private void changeClientSideCalculation(bool clientSide)
        {
            clientSideCalculation = clientSide;
            Debug.LogWarning("Changed calculation side to " + clientSide);
        }

        /// <summary>
        /// Receives true when the tab becomes active, which keeps hit detection on the client, and
        /// false to hand it to the server.
        /// </summary>
        public void OnTabActiveStateChange(bool state)
        {
            if (isLocalPlayer) // only the local player reports its tab state
                changeClientSideCalculation(state);
        }
    }
}
