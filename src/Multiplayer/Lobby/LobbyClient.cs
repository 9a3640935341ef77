/*
 * Drives one player's object in a networked lobby built on Mirror: its name, ready state, spawn
 * slot, character model and tournament deposit status. The server hands out spawn slots from a
 * static table of connection ids, and the result reaches clients through the selectedSpawnPoint
 * hook, which places the local player and then requests its model. Readying up is a command that
 * toggles the flag, and when every player is ready it checks player count and deposits before
 * switching scene. A tournament deposit runs as a round trip: the wallet address goes to the
 * server, the server returns a transaction for the owning client to submit, and the server then
 * polls until the transaction is confirmed.
 */
using Mirror;
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Multiplayer.Lobby
{
    /// <summary>
    /// Also receives tab-activity changes and network manager events; losing or regaining tab focus
    /// un-readies the local player.
    /// </summary>
    public class LobbyClient : NetworkBehaviour, ChromeTabActiveChecker.ChromeTabActiveChange, LobbyNetworkManager.NetworkManagerEvents
    {
        /// <summary>
        /// Toggled on the server only; the hook mirrors the new value into the player's UI entry.
        /// </summary>
        [SyncVar(hook = "OnReadyUp")]
        bool readyUp = false;

        [SyncVar(hook = "playerNameChange")]
        public string playerName;

        /// <summary>
        /// Survives scene changes, so a name chosen earlier is re-sent when the local player object
        /// is created again.
        /// </summary>
        public static string playerNameStatic;

        [SyncVar(hook = "playerTournamentStatusChange")]
        private string tournamentStatus = "";
        /// <summary>
        /// These three values drive the status label in playerTournamentStatusChange; any other
        /// value shows an empty white label.
        /// </summary>
        private const string TOURNAMENT_STATUS_DEPOSIT_REQUIRED = "deposit_required";
        private const string TOURNAMENT_STATUS_AWAIT_TX = "awaitTx";
        private const string TOURNAMENT_STATUS_DEPOSIT_RECEIVED = "depositConfirmed";

        /// <summary>
        /// Remembers the local player's last slot across scene loads, so Start asks for the same
        /// slot instead of a new free one.
        /// </summary>
        public static int staticSelectedSpawnPoint = -1;
        [SyncVar(hook = "_Spawn")]
        private int selectedSpawnPoint = -1;

        [SerializeField]
        public string gameObjectTagToAssign = "";


        [SyncVar(hook = "OnModelChange")]
        public CharacterData._CharacterDataLight CharacterDataLight;
        /// <summary>
        /// Instantiated model parented under this object; null until the first model arrives, and
        /// _Spawn uses that to request a model only once.
        /// </summary>
        public GameObject CustomModel = null;

        /// <summary>
        /// Set only by AwaitTransactionConfirmation on the server; readyUpCommand reads it to
        /// decide whether every player has paid.
        /// </summary>
        [SyncVar]
        bool tournamentPayInReceived = false;

        /// <summary>
        /// These three arrays are read by the same spawn slot index, so they need matching lengths.
        /// </summary>
        [SerializeField]
        public Vector3[] spawnPointPositions;
        [SerializeField]
        public Vector3[] spawnPointRotationEuler;
        [SerializeField]
        public RuntimeAnimatorController[] spawnPointAnimationController;

        // server sided only variables @KEEP
        private static int[] staticSpawnPoints = null;
        /// <summary>
        /// The static table has one entry per spawn position, holding the owning connection id or
        /// -1 when the slot is free; with 4 positions it starts as [-1,-1,-1,-1].
        /// </summary>
        private void resetSpawnpointsArray()
        {
            staticSpawnPoints = new int[spawnPointPositions.Length].Select(a => -1).ToArray();
        }
        /// <summary>
        /// Frees every slot held by the given connection, so the slot can be assigned again to a
        /// later player.
        /// </summary>
        private void removePlayerFromSpawnpointsArray(int conId)
        {
            if (staticSpawnPoints == null) return;
            for (int i = 0; i < staticSpawnPoints.Length; i++)
            {
                if (staticSpawnPoints[i] == conId)
                {
                    staticSpawnPoints[i] = -1;
                }
            }
        }
        public void OnServerRemovePlayer(NetworkConnection conn)
        {
            removePlayerFromSpawnpointsArray(conn.connectionId);
        }

        /// <summary>
        /// Returns true when this client's connection id already sits in any slot; it expects the
        /// table to exist already, which GetSpawnPoint ensures first.
        /// </summary>
        private bool checkSpawnpointAlreadyAssigned()
        {
            return staticSpawnPoints.Where(a => a == this.connectionToClient.connectionId).ToArray().Length >= 1;
        }

        void Awake()
        {
            if (gameObjectTagToAssign != "")
            {
                this.gameObject.tag = gameObjectTagToAssign;
            }
        }
        void Start()
        {

            // The wait gives the object time to finish network setup before commands are sent to
            // the server.
            if (isLocalPlayer)
            {
                base.gameObject.name = "LocalPlayer";

                HelperFunction.Wait(0.5f, () =>
                {
                    if (staticSelectedSpawnPoint == -1)
                    {
                        GetSpawnPoint();
                    }
                    else
                    {
                        ChangeSpawnPoint(staticSelectedSpawnPoint);
                    }
                    
                    if (!string.IsNullOrEmpty(playerNameStatic))
                    {
                        changePlayerName(playerNameStatic);
                    }
                });
            }

            // The server starts everyone with the default name "Player"; PayOutReceived relies on
            // this value to add the connection id to the name.
            if (isServer)
            {
                playerName = "Player";
                Debug.Log("Player name: " + playerName + " conId " + connectionToClient.connectionId);
            }

            if (!LobbyNetworkManager.instance.isTournament)
            {
                try
                {
                    GetComponent<LobbyClientUIHandler>()?.SetActiveTournamentStatus(false);
                }
                catch (Exception) { }
            }
            else if (isServer)
            {
                tournamentStatus = TOURNAMENT_STATUS_DEPOSIT_REQUIRED;
            }
        }

        public void RequestSpawn()
        {
            if (isLocalPlayer)
            {
                if (staticSelectedSpawnPoint == -1)
                {
                    GetSpawnPoint();
                }
            }
        }

        /// <summary>
        /// Runs on clients when the server changes the slot; -1 means not yet assigned and is
        /// ignored.
        /// </summary>
        void _Spawn(int oldV, int newV)
        {
            if (newV == -1)
                return;
            if (isLocalPlayer)
            {
                staticSelectedSpawnPoint = newV;
                Spawn();
                // Only the first assignment requests a model; with no saved choice, the first
                // entry of the own character list becomes the current selection.
                if (CustomModel == null)
                {
                    CharacterData._CharacterDataLight c = CharacterData.currentSelectedCharacter;
                    if (c != null)
                    {
                        ChangeModel(c);
                    }
                    else
                    {
                        ChangeModel(CharacterData.currentSelectedCharacter = new CharacterData._CharacterDataLight(REFERENCE.Characters.MyCharacters[0]));
                    }
                    HelperFunction.LockCurser(true);
                }
            }
        }

        /// <summary>
        /// Places the object at the synced slot; -1 would be an invalid index, so it returns early.
        /// </summary>
        public void Spawn()
        {
            // sicherstellen, dass ein spawn point ausgewählt ist
            if (selectedSpawnPoint == -1)
            {
                return;
            }
            gameObject.transform.position = spawnPointPositions[selectedSpawnPoint];
            gameObject.transform.rotation = Quaternion.Euler(spawnPointRotationEuler[selectedSpawnPoint]);
        }

        public void OnTabActiveStateChange(bool state)
        {
            if (isLocalPlayer)
            {
                HelperFunction.Wait(1, () =>
                {
                    unready();
                });
            }
        }



        /// <summary>
        /// readyUpCommand toggles the flag, so pressing ready a second time un-readies.
        /// </summary>
        public void readyUpPlayer()
        {
            if (isLocalPlayer)
                readyUpCommand();
        }
        /// <summary>
        /// Server-side command that forces not-ready instead of toggling.
        /// </summary>
        [Command] void unready()
        {
            readyUp = false;
        }
        [Command]
        public void readyUpCommand()
        {
            readyUp = !readyUp;

            // check if all players are ready
            foreach (NetworkConnection entry in LobbyNetworkManager.PLAYERS)
            {
                LobbyClient LC = entry.identity.gameObject.GetComponent<LobbyClient>();
                if (!LC.readyUp)
                    return;
            }

            Minigames.Minigame selectedMinigame = LobbyMinigameSelectionHandler.selectedMinigame;
            string sceneToSwitch = selectedMinigame.scene;
            if (string.IsNullOrEmpty(sceneToSwitch))
            {
                Debug.LogError("Scene to switch is empty " + sceneToSwitch);
                return;
            }

            // Every condition is evaluated now, before the delay, and reported only after the
            // ready flags have been cleared.
            bool allPlayersPaid = true;
            if (LobbyNetworkManager.instance.isTournament)
            {
                foreach (NetworkConnection entry in LobbyNetworkManager.PLAYERS)
                {
                    LobbyClient LC = entry.identity.gameObject.GetComponent<LobbyClient>();
                    allPlayersPaid &= LC.tournamentPayInReceived;
                }
            }

            // Example: with minPlayer 2, maxPlayer 4 and 5 connected players, the second check
            // fails and the scene does not change.
            bool allowedSceneSwitch = true;
            if (selectedMinigame.minPlayer > LobbyNetworkManager.PLAYERS.Count)
            {
                allowedSceneSwitch = false;
            }
            if (selectedMinigame.maxPlayer < LobbyNetworkManager.PLAYERS.Count)
            {
                allowedSceneSwitch = false;
            }

            // all are ready
            // change scene to first
            HelperFunction.Wait(0.5f, async () =>
            {
                // Flags are cleared in every branch, so after a refusal all players must ready up
                // again.
                resetAllReadyUp();

                if (!allPlayersPaid)
                {
                    ClientMessage("All players must pay in to start the tournament");
                    return;
                }

                if (!allowedSceneSwitch)
                {
                    ClientMessage("Player size not supported with selected minigame");
                    return;
                }

                //handleTournament first before switching scene
                if (LobbyNetworkManager.instance.isTournament)
                {
                    // The tournament lobby state is updated and awaited before the scene switch
                    // starts.
                    await Tournament.LobbyTournament.UpdateLobbyStateToMinigame();
                }

                ChangeSceneFromServer(sceneToSwitch);
            });
        }

        public void OnReadyUp(bool o, bool n)
        {
            try
            {
                GetComponent<LobbyClientUIHandler>().setPlayerReady(n);
            }
            catch (Exception exec) { Debug.LogError(exec); };
        }

        /// <summary>
        /// Runs on the server for this player's object; the hook is also called directly so the
        /// server's own UI label is set by this call.
        /// </summary>
        [Command]
        public void changePlayerName(string n)
        {
            playerName = n;
            playerNameChange("", n);
        }

        public void playerNameChange(string o, string n)
        {
            try
            {
                GetComponent<LobbyClientUIHandler>().setPlayerName(n);
            }
            catch (Exception exec) { Debug.LogError(exec); };
        }

        /// <summary>
        /// Broadcast to every client observing this object, shown as an error for 8 seconds.
        /// </summary>
        [ClientRpc]
        void ClientMessage(string message)
        {
            REFERENCE.UI.GameInformation.Display(message, 8f, REFERENCE.UI.GameInformation.COLORS.ERROR);
        }

        [Server]
        public void resetAllReadyUp()
        {
            if (!base.isServer)
            {
                return;
            }
            foreach (NetworkConnection entry in LobbyNetworkManager.PLAYERS)
            {
                LobbyClient LC = entry.identity.gameObject.GetComponent<LobbyClient>();
                LC.readyUp = false;
            }
        }

        /// <summary>
        /// Each frame the model is held at this object's origin with its rotation, so movement
        /// applied to the model does not drift from its parent.
        /// </summary>
        void Update()
        {
            if (CustomModel != null)
            {
                CustomModel.transform.localPosition = Vector3.zero;
                CustomModel.transform.rotation = gameObject.transform.rotation;
            }
        }

        // change scene for the quick dev scene selection (bypasses the lobby), on the server only
        [Server]
        public void ChangeSceneDev(string scene)
        {
            ShowLoadingScreen();
            REFERENCE.Network.NetworkManager.ServerChangeScene(scene);
        }

        [Command]
        private void ChangeScene(string scene)
        {
            ShowLoadingScreen();
            REFERENCE.Network.NetworkManager.ServerChangeScene(scene);
        }
        [Server]
        public void ChangeSceneFromServer(string scene)
        {
            ShowLoadingScreen();
            REFERENCE.Network.NetworkManager.ServerChangeScene(scene);
        }
        [ClientRpc]
        void ShowLoadingScreen()
        {
            REFERENCE.UI.SceneLoadingOverlay.Show();
            REFERENCE.UI.CharacterDisplay.Display(false);
        }
        #region trilib stuff
        [Command]
        public void ChangeModel(CharacterData._CharacterDataLight newCharacter)
        {
            CharacterDataLight = newCharacter;
        }
        /// <summary>
        /// Models are cached by ZipHash; on a cache hit a copy is instantiated, otherwise the model
        /// is downloaded, cached as it arrives and then copied, so the cached object is never
        /// placed into the scene itself.
        /// </summary>
        void OnModelChange(CharacterData._CharacterDataLight oldCharacter, CharacterData._CharacterDataLight newCharacter)
        {
            // A null character removes the previous character's model from the cache.
            if (newCharacter == null)
            {
                Debug.LogWarning("New character is null");
                REFERENCE.Characters.CachedModels.RemoveModel(oldCharacter.ZipHash);
                return;
            }
            GameObject savedModel = REFERENCE.Characters.CachedModels.GetModel(newCharacter.ZipHash);
            if (savedModel != null)
            {
                ReplaceModel(Instantiate(savedModel));
                return;
            }

            Networking.DownloadModel(
                newCharacter.ZipHash,
                (GameObject obj) =>
                {
                    obj.name = newCharacter.ZipHash;
                    REFERENCE.Characters.CachedModels.AddModel(newCharacter.ZipHash, obj);
                    ReplaceModel(Instantiate(obj));
                },
                true
            );
        }

        /// <summary>
        /// Clears the old model and every child not tagged HelperObject, then sets up the new one.
        /// </summary>
        void ReplaceModel(GameObject obj)
        {
            Destroy(CustomModel);
            foreach (Transform child in gameObject.transform)
            {
                if (!child.gameObject.tag.Equals("HelperObject"))
                {
                    Destroy(child.gameObject);
                }
            }
            obj.transform.parent = gameObject.transform;
            obj.name = "Model";
            // The legacy Animation component is removed and replaced by an Animator whose
            // controller is chosen by spawn slot, so selectedSpawnPoint must be a valid index when
            // this runs.
            Destroy(obj.GetComponent<Animation>());
            obj.SetActive(true);
            obj.transform.position = gameObject.transform.position;
            obj.transform.rotation = gameObject.transform.rotation;
            UnityEngine.Animator animator = obj.AddComponent<UnityEngine.Animator>();
            animator.applyRootMotion = REFERENCE.Animator.ApplyRootMotion;
            animator.runtimeAnimatorController = spawnPointAnimationController[selectedSpawnPoint];
            animator.avatar = REFERENCE.Animator.Avatar;
            // Links the new animator to the player's synced animation state so the model plays the
            // networked animation.
            SyncCustomPlayerAnimation _sync = obj.AddComponent<SyncCustomPlayerAnimation>();
            _sync.animator = animator;
            _sync.SyncVarAnimationReference = gameObject.GetComponent<SyncVarPlayerAnimationState>();
            CustomModel = obj;
        }

        #endregion

        #region Spawn Postions
        /// <summary>
        /// Used to reclaim a remembered slot; the index is taken as sent, and -1 is ignored.
        /// </summary>
        [Command]
        void ChangeSpawnPoint(int spawnPoint)
        {
            if (spawnPoint != -1)
            {
                selectedSpawnPoint = spawnPoint;
            }
        }

        /// <summary>
        /// Creates the table on first use, then skips players that already have a slot, either
        /// synced or recorded in the table.
        /// </summary>
        [Command]
        public void GetSpawnPoint()
        {
            if (staticSpawnPoints == null)
            {
                resetSpawnpointsArray();
            }

            if (selectedSpawnPoint != -1)
            {
                return;
            }

            if (checkSpawnpointAlreadyAssigned())
            {
                Debug.LogWarning("User already got spawnpoint assigned");
                return;
            }

            // First free slot wins: with the table at [7,-1,-1,-1], connection 9 gets index 1 and
            // the table becomes [7,9,-1,-1].
            for (int i = 0; i < staticSpawnPoints.Length; i++)
            {
                if (staticSpawnPoints[i] == -1)
                {
                    staticSpawnPoints[i] = this.connectionToClient.connectionId;
                    selectedSpawnPoint = i;
                    return;
                }
            }
            // When every slot is taken, the player shares slot 0 and is not recorded in the table.
            selectedSpawnPoint = 0;
        }
        #endregion
        void playerTournamentStatusChange(string o, string n)
        {
            string textToDisplay = "";
            Color textColor = Color.white;
            switch (n)
            {
                case TOURNAMENT_STATUS_DEPOSIT_REQUIRED:
                    textToDisplay = "ADA deposit required";
                    textColor = Color.red;
                    break;
                case TOURNAMENT_STATUS_AWAIT_TX:
                    textToDisplay = "Awaiting confirmation";
                    textColor = Color.cyan;
                    break;
                case TOURNAMENT_STATUS_DEPOSIT_RECEIVED:
                    textToDisplay = "Deposit received";
                    textColor = Color.green;
                    break;
                default:
                    break;
            }

            // The label is only shown in tournament lobbies; any failure while updating the UI is
            // swallowed.
            if (LobbyNetworkManager.instance.isTournament)
            {
                try
                {
                    GetComponent<LobbyClientUIHandler>()?.setTournamentStatus(textToDisplay, textColor);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Starts the deposit flow on the owning client only and only in a tournament.
        /// </summary>
        [Client]
        public void TournamentPayIn()
        {
            if (!isLocalPlayer || !LobbyNetworkManager.instance.isTournament)
            {
                return;
            }

            ExternStaticFunctions.WebGLMethod(
                () =>
                {
                    // The wallet answers by calling the named method on the object named here;
                    // Start renamed the local player object to "LocalPlayer".
                    ExternStaticFunctions.GetWalletAddress(0, this.gameObject.name, nameof(OnAddressReceived));
                },
                () =>
                {
                    // Outside WebGL a fixed address is passed on directly.
                    OnAddressReceived("addr_test1_placeholder");
                });
        }

        public void OnAddressReceived(string address)
        {
            TournamentPayInOnServer(address);
        }

        /// <summary>
        /// Server side: asks the tournament service for a deposit transaction keyed by lobby id and
        /// connection id, then returns it to the owning client only; errors are broadcast to all
        /// clients.
        /// </summary>
        [Command]
        private async void TournamentPayInOnServer(string address)
        {
            string lobbyId = Tournament.LobbyTournament.TournamentLobbyId;
            int connectionId = connectionToClient.connectionId;
            try
            {
                string response = await Tournament.LobbyTournament.PayIn(lobbyId, connectionId.ToString(), address);
                TournamentPayInTargetClient(response);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                ClientMessage("Error: " + e.Message);
            }
        }

        /// <summary>
        /// The transaction goes to the wallet, which reports the result to OnTxSubmitted by name;
        /// outside WebGL a fixed hash is used.
        /// </summary>
        [TargetRpc]
        void TournamentPayInTargetClient(string tx)
        {
            print(tx);

            ExternStaticFunctions.WebGLMethod(
                () =>
                {
                    ExternStaticFunctions.SubmitTx(tx, this.gameObject.name, nameof(OnTxSubmitted));
                },
                () =>
                {
                    OnTxSubmitted("4267bb78911d0f682b980b7034123f567b2ca06ff917ee35042ce2d2f8a15c6f");
                    Debug.LogWarning("Submitting old txhash");
                });
        }

        /// <summary>
        /// The hash goes back to the server, which sets the awaiting status and starts polling.
        /// </summary>
        public void OnTxSubmitted(string txHash)
        {
            Debug.Log("Tx submitted: " + txHash);

            TournamentPaidIn(txHash);
        }

        [Command]
        async void TournamentPaidIn(string txHash)
        {
            tournamentStatus = TOURNAMENT_STATUS_AWAIT_TX;
            await AwaitTransactionConfirmation(txHash);
        }

        /// <summary>
        /// Polls every 5 seconds; tries runs from 0 to 61 before giving up, so at most 61 checks
        /// take place, about 305 seconds of waiting. On timeout the status stays at awaiting
        /// confirmation.
        /// </summary>
        async Task AwaitTransactionConfirmation(string txHash)
        {
            int tries = 0;
            while (!tournamentPayInReceived)
            {
                const int maxTries = 60;
                if (tries > maxTries)
                {
                    Debug.LogError("Transaction not confirmed");
                    ClientMessage("Error: Transaction confirmation timeout");
                    return;
                }

                bool wasReceived = await Tournament.LobbyTournament.PayInReceived(txHash);
                if (wasReceived)
                {
                    break;
                }

                await Task.Delay(5 * 1000);
                tries++;
            }
            // Reached either when the service confirms or when the flag was already set before the
            // loop began.
            tournamentPayInReceived = true;
            tournamentStatus = TOURNAMENT_STATUS_DEPOSIT_RECEIVED;
        }

        /// <summary>
        /// Reports a withdrawal to all clients, or the service's error text if it sent one.
        /// </summary>
        [Server]
        public void PayOutReceived(Tournament.LobbyTournament.PayOutWinnerJSON winner)
        {
            if (!LobbyNetworkManager.instance.isTournament)
            {
                return;
            }

            if (!string.IsNullOrEmpty(winner.error))
            {
                ClientMessage(winner.error);
                return;
            }

            LobbyClient player = FindObjectsOfType<LobbyClient>().Where(x => x.connectionToClient.connectionId == int.Parse(winner.connectionId)).FirstOrDefault();
            string playerName = player?.playerName;
            // The default name gains the connection id: for connection "3" the message reads
            // "Player 3".
            playerName = playerName == "Player" ? "Player " + winner.connectionId : playerName;
            ClientMessage("Rewards withdrawn by " + playerName);
        }
    }
}
