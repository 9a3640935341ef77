// The Laser Jumping minigame scene, built in code as its scene file holds it: the players placed by
// PlayersReadyForMinigameStart, the laser minigame with its sequence files, laser prefabs, divider
// lasers, music, countdown and map animation, and the round leaderboard.
using System;
using System.IO;
using System.Linq;
using Multiplayer.Minigames;
using Multiplayer.Minigames.LaserJumping;
using UnityEngine;
using UnityEngine.Events;
using static Host.Build;

namespace Host
{
    public static class LaserJumpingScene
    {
        public static void Build()
        {
            // The player comes from the shared lobby player prefab, tagged LaserJumpingPlayer. The
            // callback adds the minigame's parts after the lobby ones.
            GameObject player = Scenes.LobbyPlayerPrefab("LaserJumpingPlayer", "LaserJumpingPlayer", p =>
            {
                // Add finds the LobbyClient the lobby prefab already put on this object, so only
                // spawnPointPositions is replaced, by four points at z -47 and -52. The rotation
                // and animator arrays set by the lobby prefab stay as they are.
                Add<Multiplayer.Lobby.LobbyClient>(p, "spawnPointPositions", new[] { new Vector3(-4, 0, -47), new Vector3(4, 0, -47), new Vector3(-4, 0, -52), new Vector3(4, 0, -52) });
                p.AddComponent<AudioSource>();
                Add<LaserHitted>(p);
            });
            // The laser prefab is tagged Laser and holds an empty LaserBeam child.
            GameObject laser = Prefab("Laser", l =>
            {
                Obj("LaserBeam", l);
                Add<Laser>(l);
            }, "Laser");
            // Two renderer prefabs with the same EGA_Laser component, differing only in name.
            GameObject[] renderers =
            {
                Prefab("LaserRendererStandard", r => Add<EGA_Laser>(r)),
                Prefab("LaserRendererPulse", r => Add<EGA_Laser>(r))
            };

            // Every laser and arc object under Map starts inactive.
            var map = Obj("Map");
            GameObject horizontal = Obj("HorizontalLaser", map, null, false);
            GameObject vertical = Obj("VerticalLaser", map, null, false);
            GameObject[] horizontalArcs = { Obj("HorizontalArcLeft", map, null, false), Obj("HorizontalArcRight", map, null, false) };
            GameObject[] verticalArcs = { Obj("VerticalArcTop", map, null, false), Obj("VerticalArcBottom", map, null, false) };
            GameObject[] edgeLasers = new[] { "EdgeLaserTop", "EdgeLaserBottom", "EdgeLaserLeft", "EdgeLaserRight" }.Select(n => Obj(n, map, null, false)).ToArray();
            GameObject[] arcs = new[] { "ArcLeftTop", "ArcLeftBottom", "ArcRightTop", "ArcRightBottom" }.Select(n => Obj(n, map, null, false)).ToArray();

            GameObject mainCamera = Camera();
            // Camera tags this one MainCamera too. It is deactivated right after creation, so only
            // mainCamera is active at start.
            GameObject animationCamera = Camera("AnimationCamera");
            animationCamera.SetActive(false);
            var gameMaster = Obj("PolypeerGameMaster");
            gameMaster.AddComponent<Animator>();
            CustomAudioSource intro = Music("IntroMusic");
            CustomAudioSource background = Music("BackgroundMusic");

            var hud = Canvas("LaserJumpingCanvas", null);
            // The countdown component sits on the same object as a Text under the HUD canvas.
            DigitalTimerCountdown countdown = Add<DigitalTimerCountdown>(Text("DigitalTimerCountdown", hud).gameObject);

            var minigameObject = Obj("LaserMinigame");
            var mapAnimation = Obj("LaserMinigameMapAnimation");
            Animator animator = mapAnimation.AddComponent<Animator>();
            Add<LaserMinigameMapAnimation>(mapAnimation, "Arcs", arcs, "EdgeLaser", edgeLasers, "MainCamera", mainCamera, "AnimationCamera", animationCamera,
                "PolypeerGameMaster", gameMaster, "LaserMinigameGameObject", minigameObject);
            // Sequence files are read from a folder relative to the program's base directory. If
            // the folder is missing, GetFiles throws and the scene is not built.
            string sequences = Path.Combine(AppContext.BaseDirectory, "src/Multiplayer/Minigames/LaserJumping/Sequences");
            // Sorting by full path gives a fixed file order, so each sequence keeps the same index
            // in Files on every run. An empty folder gives an empty array.
            TextAsset[] files = Directory.GetFiles(sequences, "*.json").OrderBy(f => f).Select(f => new TextAsset(File.ReadAllText(f))).ToArray();
            // The map animation's Animator is passed as startAnimatiorComponent, so the minigame
            // and LaserMinigameMapAnimation share that one Animator.
            LaserMinigame minigame = Add<LaserMinigame>(minigameObject, "Files", files, "LaserPrefab", laser, "LaserRendererPrefabs", renderers,
                "HorizontalLaser", horizontal, "VerticalLaser", vertical, "HorizontalLaserArcs", horizontalArcs, "VerticalLaserArcs", verticalArcs,
                "startAnimatiorComponent", animator, "MainCamera", mainCamera, "IntroMusic", intro, "BackgroundMusic", background, "countdown", countdown);

            var leaderboard = Obj("Leaderboard", hud);
            var rows = Obj("Rows", leaderboard);
            GameObject row = Prefab("LaserMinigameLeaderboardRow", r =>
            {
                Add<LaserMinigameLeaderboardRow>(r, "placement", Text("Placement", r), "playerName", Text("PlayerName", r), "time", Text("Time", r));
            });
            Add<LaserJumpingUIHandler>(Obj("LaserJumpingUIHandler"), "leaderboard", leaderboard, "leaderboardRowPrefab", row, "leaderboardRowParent", rows.transform,
                "sequenceDifficulty", Text("SequenceDifficulty", leaderboard), "sequenceRound", Text("SequenceRound", leaderboard),
                "sequenceInfo", Text("SequenceInfo", leaderboard), "laserMinigame", minigame);

            // Both the server event and the client event call minigame.StartGame.
            var serverStart = new UnityEvent();
            serverStart.AddListener(minigame.StartGame);
            var clientStart = new UnityEvent();
            clientStart.AddListener(minigame.StartGame);
            Add<PlayersReadyForMinigameStart>(Obj("PlayersReadyForMinigameStart"), "PrefabToPlace", player, "TagToDelete", "LobbyPlayer",
                "ServerStart", serverStart, "ClientStart", clientStart);
        }

        /// <summary>
        /// Each music object gets an AudioSource first, then the CustomAudioSource that is
        /// returned.
        /// </summary>
        private static CustomAudioSource Music(string name)
        {
            var music = Obj(name);
            music.AddComponent<AudioSource>();
            return Add<CustomAudioSource>(music);
        }
    }
}
