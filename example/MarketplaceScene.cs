// The TorreRa marketplace scene, built in code as its scene file holds it: a lobby server of its own
// with the marketplace UI, the four groups of price boards, the chat and the lobby player.
using System;
using System.IO;
using Mirror.SimpleWeb;
using Multiplayer.Lobby;
using Testing.TorreRaMarketplace;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static class MarketplaceScene
    {
        public static void Build()
        {
            // Players here are tagged LobbyPlayer, as in the lobby scene.
            GameObject player = Scenes.LobbyPlayerPrefab("MarketplacePlayer", "LobbyPlayer");
            var manager = Obj("NetworkManager");
            Add<SimpleWebTransport>(manager);
            // isMinigame is set false for this manager.
            Add<LobbyNetworkManager>(manager, "playerPrefab", player, "isMinigame", false);
            Add<LobbyLeaderboard>(manager);
            Add<StartServerClient>(Obj("StartServerClient"));
            Add<DontDestroyOnLoad>(Obj("PLAYERS"));

            var boards = Obj("CybeLorHolders");
            // next is shared by every Group call and never reset, so boards keep stepping six
            // units along x across groups. LowPrice lands at x 0, 6, 12; RandomPrice at 18, 24;
            // HighPrice at 30, 36; and FirstMinted at 42, all at z 10. Names restart at
            // CybeLorHolder1 in each group.
            int next = 0;
            GameObject[] Group(string name, int count)
            {
                var group = Obj(name, boards);
                var holders = new GameObject[count];
                for (int i = 0; i < count; i++)
                {
                    holders[i] = Board("CybeLorHolder" + (i + 1), group, new Vector3(6 * next++, 0, 10));
                }
                return holders;
            }
            GameObject[] low = Group("LowPrice", 3);
            GameObject[] random = Group("RandomPrice", 2);
            GameObject[] high = Group("HighPrice", 2);
            GameObject[] firstMinted = Group("FirstMinted", 1);

            // The metadata file is read from under the base directory. If it is missing, the read
            // throws and the scene is not built.
            string metadata = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "src", "Testing", "TorreRaMarketplace", "TorreRaMetadata.json"));
            // The marketplace UI canvas starts inactive, as do the chat canvas and its input
            // below.
            var uiCanvas = Canvas("TorreRaUICanvas", null, false);
            Add<TorreRaUI>(Obj("TorreRaUI"), "torreraMetadata", new TextAsset(metadata),
                "cybeLorHoldersLowPriceObjects", low, "cybeLorHoldersRandomPriceObjects", random,
                "cybeLorHoldersHighPriceObjects", high, "cybeLorHoldersFirstMintedObjects", firstMinted,
                "torreRaUICanvas", uiCanvas, "torreraBuyInfoText", Text("BuyInfoText", uiCanvas), "torreraMetadataInfoText", Text("MetadataInfoText", uiCanvas));
            Text("BuyHintText", uiCanvas, "PRESS F TO BUY");

            var chatCanvas = Canvas("ChatCanvas", null, false);
            var chatPanel = Obj("ChatPanel", chatCanvas);
            GameObject message = Prefab("ChatMessage", m => m.AddComponent<Text>());
            var chatInput = Obj("ChatInput", chatCanvas, null, false).AddComponent<InputField>();
            Add<LobbyChat>(Obj("LobbyChat"), "chatPanel", chatPanel, "messagePrefab", message, "canvas", chatCanvas, "inputField", chatInput);
            Camera();
        }

        /// <summary>One price board: its canvas faces the player when near, floats and spins otherwise.</summary>
        private static GameObject Board(string name, GameObject parent, Vector3 position)
        {
            // The board's position is set in world space before its canvas is added beneath it.
            var board = Obj(name, parent);
            board.transform.position = position;
            var canvas = Canvas("CybeLorCanvas", board, true, 100, 120);
            // Billboard, BillboardFloating and Rotate all sit on the 100 by 120 canvas, not on the
            // board. They are given a float height of 0.25, a float speed of 1 and a rotation
            // speed of 45.
            Add<Billboard>(canvas, "onlyYAxis", true);
            Add<BillboardFloating>(canvas, "yHeight", 0.25f, "speed", 1f);
            Add<Rotate>(canvas, "speed", 45f);
            var image = Obj("CybeLorImage", canvas).AddComponent<RawImage>();
            Add<CybeLorHolder>(board, "cybeLorCanvas", canvas, "cybeLorImage", image, "cybeLorPriceText", Text("PriceText", canvas));
            return board;
        }
    }
}
