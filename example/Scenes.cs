// The main menu and lobby scenes, built in code as the scene files hold them: the game's components
// on named objects, their serialized fields and UnityEvents wired, prefabs kept inactive.
using Mirror.SimpleWeb;
using Multiplayer.Lobby;
using Multiplayer.Minigames;
using Multiplayer.PlayerMovementControllers;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static class Scenes
    {
        /// <summary>
        /// Each scene key maps to a builder. LOBBY and LOBBY_RUNNING share LobbyScene and differ
        /// only in its flag.
        /// </summary>
        public static void RegisterAll()
        {
            Engine.RegisterScene(SCENES.MAIN_MENU, MainMenuScene);
            Engine.RegisterScene(SCENES.LOBBY, () => LobbyScene(true));
            Engine.RegisterScene(SCENES.LOBBY_RUNNING, () => LobbyScene(false));
            Engine.RegisterScene(SCENES.MINIGAME_LASER_JUMPING, LaserJumpingScene.Build);
            Engine.RegisterScene(SCENES.MINIGAME_CAR_RACING, CarRacingScene.Build);
            Engine.RegisterScene(SCENES.TORRERA_MARKETPLACE_TEST, MarketplaceScene.Build);
            Engine.RegisterScene(SCENES.MULTIPLAYER_TEST, MultiplayerTestScene.Build);
        }

        public static void MainMenuScene()
        {
            // REFERENCE holds DuplicateObjectCheck and DontDestroyOnLoad. Every menu-wide helper
            // below is either on it or a child of it.
            GameObject reference = Obj("REFERENCE");
            Add<DuplicateObjectCheck>(reference);
            Add<DontDestroyOnLoad>(reference);
            // Each canvas under REFERENCE starts inactive.
            var characterCanvas = Canvas("CharacterCanvas", reference, false, 1200, 800);
            var scroll = Obj("ScrollRect", characterCanvas);
            scroll.AddComponent<ScrollRect>();
            // An 8 by 8 texture fills defaultLoadingTexture.
            var characterDisplay = Add<CharacterDisplay>(Obj("CharacterDisplay", reference), "CanvasGameObject", characterCanvas, "ScrollRect", scroll, "defaultLoadingTexture", new Texture2D(8, 8));
            var infoCanvas = Canvas("InfoCanvas", reference, false);
            Text infoText = Text("InfoText", infoCanvas);
            // The floating effect on the info text is added and then disabled at once.
            Add<BillboardFloating>(infoText.gameObject, "yHeight", 10f, "speed", 2f).enabled = false;
            var gameInformation = Add<GameInformation>(Obj("GameInformation", reference), "CanvasGameObject", infoCanvas, "Text", infoText);
            var loadingCanvas = Canvas("LoadingCanvas", reference, false);
            Text("LoadingText", loadingCanvas, "LOADING");
            var overlay = Add<SceneLoadingOverlay>(Obj("SceneLoadingOverlay", reference), "CanvasGameObject", loadingCanvas);
            // CachedModels gets its own child object. REFERENCE then holds it along with the
            // character display, game information, loading overlay, a fresh animator controller
            // and an avatar.
            Add<REFERENCE>(reference, "_CachedModels", Add<CachedModels>(Obj("CachedModels", reference)), "_CharacterDisplay", characterDisplay,
                "_GameInformation", gameInformation, "_SceneLoadingOverlay", overlay, "_RuntimeController", new RuntimeAnimatorController(), "_Avatar", new Avatar());
            Add<Clipboard>(reference);
            Add<ChromeTabActiveChecker>(reference);
            Add<ServerSecrets>(reference);
            Add<LobbyClientLocalStorageData>(reference);
            var escape = Obj("EscapeMenu", reference);
            var escapeCanvas = Canvas("EscapeCanvas", escape, false);
            EscapeMenu escapeMenu = Add<EscapeMenu>(escape, "CanvasGameObject", escapeCanvas);
            // Both escape menu buttons live in the escape canvas, which starts inactive.
            Button("MainMenuButton", escapeCanvas, escapeMenu.ReturnToMainMenu);
            Button("ReimportButton", escapeCanvas, escapeMenu.ReimportCharacter);

            var menu = Obj("MainMenu");
            var mainCanvas = Canvas("MainCanvas", menu);
            Text("Title", mainCanvas, "POLYPEERS");
            var lobbyCanvas = Canvas("LobbyCanvas", menu, false);
            var listCanvas = Canvas("LobbyListCanvas", menu, false);
            var list = Obj("LobbyList", listCanvas);
            // The list gets a RectTransform before Resize is added. Resize receives the canvas's
            // RectTransform, made by Canvas, plus fractions of 0.5 by 0.8 and a minimum of 400 by
            // 300.
            list.AddComponent<RectTransform>();
            Add<Resize>(list, "PercentageSize", new Vector2(0.5f, 0.8f), "MinSize", new Vector2(400, 300), "canvas", listCanvas.GetComponent<RectTransform>());
            GameObject rowPrefab = Prefab("LobbyListRow", row =>
            {
                // The row's join button gets an empty listener here.
                Add<LobbyListRow>(row, "code", Text("Code", row), "region", Text("Region", row), "joinButton", Button("JoinButton", row, () => { }));
            });
            var codeField = Obj("LobbyCode", lobbyCanvas).AddComponent<InputField>();
            var validation = Add<InputFieldValidation>(codeField.gameObject, "UpperCase", true);
            // The lambda drops the new text and calls OnValueChange, so validation runs on every
            // change to the code field.
            codeField.onValueChanged.AddListener(_ => validation.OnValueChange());
            // The pattern accepts exactly five uppercase letters A to Z: ABCDE passes, while ABCD
            // and abcde do not.
            Add<InputFieldCopyPaste>(codeField.gameObject, "regexMatch", "^[A-Z]{5}$", "focusRequired", false);
            var tournamentToggle = Obj("TournamentToggle", lobbyCanvas).AddComponent<Toggle>();
            // MainMenu is added only after every object it references exists. Its buttons are made
            // after it because their listeners are its methods.
            MainMenu mainMenu = Add<MainMenu>(menu, "MainSceneCanvasGameObject", mainCanvas, "LobbySceneCanvasGameObject", lobbyCanvas,
                "LobbyListCanvasGameObject", listCanvas, "LobbyListParent", list, "LobbyListRowPrefab", rowPrefab, "LobbyCode", codeField, "isTournamentToggle", tournamentToggle);
            Button("CreateButton", lobbyCanvas, mainMenu.SwitchToLobbyAndCreate);
            Button("JoinButton", lobbyCanvas, mainMenu.SwitchToLobbyAndJoin);
            Button("LobbyListButton", lobbyCanvas, mainMenu.ToggleLobbyListCanvas);
            Button("MarketplaceButton", lobbyCanvas, mainMenu.SwitchToTorreRaMarketplace);
            Button("MultiplayerTestButton", lobbyCanvas, mainMenu.SwitchToMultiplayerTest);
            // The settings button does nothing on click and carries DisableButton.
            Add<DisableButton>(Button("SettingsButton", lobbyCanvas, () => { }).gameObject);

            Add<LobbyServerInitHttpRequest>(Obj("LobbyServerInitHttpRequest"));
            Add<MainMenuLobbyServerStatistics>(Text("ServerStatistics", mainCanvas).gameObject);
            // switchScene is SCENES.LOBBY, the key RegisterAll maps to LobbyScene(true).
            Add<AutoSceneServerStart>(Obj("AutoSceneServerStart"), "switchScene", SCENES.LOBBY);
            Camera();
            // The loading UI starts inactive. Its icon gets a RectTransform before
            // LoadingAnimation is added.
            var loadingUI = Canvas("LoadingUI", null, false);
            var icon = Obj("LoadingIcon", loadingUI);
            icon.AddComponent<RectTransform>();
            Add<UIHandler>(Obj("UIHandler"), "UI", loadingUI, "loadingAnimation", Add<LoadingAnimation>(icon), "timeStep", 0.1f, "angleStep", 30f);
        }

        /// <summary>The lobby player: its LobbyClient, name and ready texts, movement and achievement.</summary>
        public static GameObject LobbyPlayerPrefab(string name, string tag, System.Action<GameObject> extra = null)
        {
            // The tag is passed to Prefab, so every player built here carries it. The fill adds
            // the canvas and components, then extra runs last; because Add reuses components,
            // extra can add more or overwrite fields already set.
            return Prefab(name, player =>
            {
                var canvas = Canvas("PlayerCanvas", player, true, 200, 60);
                canvas.tag = "HelperObject";
                // Spawn points here lie two units apart along x, from the origin to (6, 0, 0).
                Add<LobbyClient>(player, "spawnPointPositions", new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(4, 0, 0), new Vector3(6, 0, 0) },
                    "spawnPointRotationEuler", new[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero },
                    "spawnPointAnimationController", new[] { new RuntimeAnimatorController(), new RuntimeAnimatorController(), new RuntimeAnimatorController(), new RuntimeAnimatorController() });
                Add<LobbyClientUIHandler>(player, "canvas", canvas, "playerName", Text("NameText", canvas), "playerReadyUp", Text("ReadyText", canvas), "playerTournamentStatus", Text("TournamentText", canvas));
                Add<PlayerMovementNoCamera>(player);
                Add<Multiplayer.Lobby.Achievement>(player);
                extra?.Invoke(player);
            }, tag);
        }

        /// <summary>Lobby and LobbyRunning: the same room; only Lobby holds the network manager.</summary>
        public static void LobbyScene(bool withNetworkManager)
        {
            // The lobby player gets a GroupPlayer through extra.
            GameObject lobbyPlayer = LobbyPlayerPrefab("LobbyPlayer", "LobbyPlayer", p => Add<GroupPlayer>(p));
            // With true, this builds the network manager with its transport, leaderboard and
            // StartServerClient. With false, it builds PlayersReadyForMinigameStart with the same
            // player prefab and an empty TagToDelete, plus LobbyOnReturnCodeExecution.
            if (withNetworkManager)
            {
                var manager = Obj("NetworkManager");
                Add<SimpleWebTransport>(manager);
                Add<LobbyNetworkManager>(manager, "playerPrefab", lobbyPlayer);
                Add<LobbyLeaderboard>(manager);
                Add<StartServerClient>(Obj("StartServerClient"));
            }
            else
            {
                Add<PlayersReadyForMinigameStart>(Obj("PlayersReadyForMinigameStart"), "PrefabToPlace", lobbyPlayer, "TagToDelete", "");
                Add<LobbyOnReturnCodeExecution>(Obj("LobbyOnReturnCodeExecution"));
            }
            // PLAYERS with DontDestroyOnLoad is built in both cases.
            Add<DontDestroyOnLoad>(Obj("PLAYERS"));
            var uiCanvas = Canvas("LobbyUICanvas", null);
            var nameInput = Obj("NameInput", uiCanvas).AddComponent<InputField>();
            LobbyUI lobbyUI = Add<LobbyUI>(Obj("LobbyUI"), "canvas", uiCanvas, "lobbyCode", Text("LobbyCodeText", uiCanvas), "lobbyInfo", Text("LobbyInfoText", uiCanvas), "nameInput", nameInput);
            // The buttons are made after LobbyUI because their listeners are its methods.
            Button("CharacterButton", uiCanvas, lobbyUI.OnButtonClick);
            Button("ReadyButton", uiCanvas, lobbyUI.ReadyUp);
            Button("NameButton", uiCanvas, lobbyUI.NameChange);

            var chatCanvas = Canvas("ChatCanvas", null, false);
            var chatPanel = Obj("ChatPanel", chatCanvas);
            GameObject message = Prefab("ChatMessage", m => m.AddComponent<Text>());
            var chatInput = Obj("ChatInput", chatCanvas, null, false).AddComponent<InputField>();
            Add<LobbyChat>(Obj("LobbyChat"), "chatPanel", chatPanel, "messagePrefab", message, "canvas", chatCanvas, "inputField", chatInput);

            var minigames = Obj("Minigames");
            // Both minigames allow one to eight players. Their scene fields point at keys that
            // RegisterAll maps to CarRacingScene.Build and LaserJumpingScene.Build.
            Add<Minigame>(Obj("CarRacing", minigames), "scene", SCENES.MINIGAME_CAR_RACING, "minigameName", "Car Racing", "description", "Three laps around the track",
                "image", new Texture2D(8, 8), "minPlayer", 1, "maxPlayer", 8, "controls", "WASD to drive, space to brake");
            Add<Minigame>(Obj("LaserJumping", minigames), "scene", SCENES.MINIGAME_LASER_JUMPING, "minigameName", "Laser Jumping", "description", "Jump over the lasers",
                "image", new Texture2D(8, 8), "minPlayer", 1, "maxPlayer", 8, "controls", "WASD to move, space to jump");
            var selection = Add<LobbyMinigameSelectionHandler>(Obj("MinigameSelection"));
            var minigameCanvas = Canvas("MinigameCanvas", null);
            // Field names go to Add as plain strings and are used as written,
            // minigameMaxPlayerTest included.
            Add<LobbyMinigameUI>(Obj("LobbyMinigameUI"), "minigameNameText", Text("MinigameName", minigameCanvas), "minigameDescriptionText", Text("MinigameDescription", minigameCanvas),
                "minigameMinPlayerText", Text("MinigameMin", minigameCanvas), "minigameMaxPlayerTest", Text("MinigameMax", minigameCanvas),
                "minigameControlsText", Text("MinigameControls", minigameCanvas), "minigameImage", Obj("MinigameImage", minigameCanvas).AddComponent<RawImage>());
            Button("PreviousMinigameButton", minigameCanvas, selection.PreviousMinigame);
            Button("NextMinigameButton", minigameCanvas, selection.NextMinigame);

            // The change station sits at (10, 0, 10), and its prompt canvas starts inactive.
            var station = Obj("PolyPeerChange");
            station.transform.position = new Vector3(10, 0, 10);
            var stationCanvas = Canvas("PolyPeerChangeCanvas", station, false);
            Text("PolyPeerChangeText", stationCanvas, "PRESS F TO CHANGE YOUR POLYPEER");
            Add<PolyPeerChange>(station, "polyPeerChangeCanvas", stationCanvas);
            Add<Cinemachine.CinemachineFreeLook>(Obj("CinemachineFreeLook"));
            Camera();
        }
    }
}
