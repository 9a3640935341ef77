// The Car Racing minigame scene, built in code as its scene file holds it: the cars placed by
// PlayersReadyForMinigameStart, the track's spawn points, checkpoints and finish line, the game
// handler with its music and countdown sound, and the lap time UI with its two leaderboards.
using System.Linq;
using Mirror;
using Multiplayer.Lobby;
using Multiplayer.Minigames;
using Multiplayer.Minigames.CarRacing;
using UnityEngine;
using UnityEngine.Events;
using static Host.Build;

namespace Host
{
    public static class CarRacingScene
    {
        public static void Build()
        {
            // The truck prefab carries the CyberTruck tag. Everything below is added to it inside
            // the fill callback, after Engine.Prefab has been called on it.
            GameObject car = Prefab("CyberTruck", c =>
            {
                var canvas = Canvas("PlayerCanvas", c, true, 200, 60);
                // The name-tag canvas is tagged HelperObject, like the wheel, mesh and
                // centre-of-mass children below.
                canvas.tag = "HelperObject";
                // The three spawn arrays hold four entries each, matched by index. Slot 0 is at
                // the origin and slot 3 at (4, 0, -6), all with zero rotation.
                Add<LobbyClient>(c, "spawnPointPositions", new[] { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(0, 0, -6), new Vector3(4, 0, -6) },
                    "spawnPointRotationEuler", new[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero },
                    "spawnPointAnimationController", new[] { new RuntimeAnimatorController(), new RuntimeAnimatorController(), new RuntimeAnimatorController(), new RuntimeAnimatorController() });
                Add<LobbyClientUIHandler>(c, "canvas", canvas, "playerName", Text("NameText", canvas), "playerReadyUp", Text("ReadyText", canvas), "playerTournamentStatus", Text("TournamentText", canvas));
                Add<Achievement>(c);
                Add<NetworkTransform>(c);
                c.AddComponent<Rigidbody>();
                // The order of these names fixes every index below, for both colliders and mesh
                // transforms: 0 front left, 1 front right, 2 rear left, 3 rear right.
                string[] names = { "FrontLeftWheel", "FrontRightWheel", "RearLeftWheel", "RearRightWheel" };
                WheelCollider[] wheels = names.Select(n =>
                {
                    // Each wheel gets two children. One, with a Collider suffix, holds the
                    // WheelCollider and EnableWheelPhysicsMaterial; the other, with the bare name,
                    // supplies the mesh transform.
                    var wheel = Obj(n + "Collider", c, "HelperObject");
                    Add<EnableWheelPhysicsMaterial>(wheel);
                    return wheel.AddComponent<WheelCollider>();
                }).ToArray();
                Transform[] meshes = names.Select(n => Obj(n, c, "HelperObject").transform).ToArray();
                var centre = Obj("CenterOfMass", c, "HelperObject");
                // The centre-of-mass child sits half a unit below the car's origin.
                centre.transform.localPosition = new Vector3(0, -0.5f, 0);
                Add<CarController>(c, "frontLeftWheelCollider", wheels[0], "frontRightWheelCollider", wheels[1], "rearLeftWheelCollider", wheels[2], "rearRightWheelCollider", wheels[3],
                    "frontLeftWheelTransform", meshes[0], "frontRightWheelTransform", meshes[1], "rearLeftWheelTransform", meshes[2], "rearRightWheelTransform", meshes[3],
                    "rearWheelDrive", true, "centerOfMass", centre.transform);
                Add<RacingTrackLap>(c);
                Add<CarRollingOverCheck>(c);
                // CarTireRotationSync is given the same four mesh transforms as CarController, in
                // the same order.
                Add<CarTireRotationSync>(c, "frontLeftWheelTransform", meshes[0], "frontRightWheelTransform", meshes[1], "rearLeftWheelTransform", meshes[2], "rearRightWheelTransform", meshes[3]);
                c.AddComponent<AudioSource>();
                Add<CustomAudioSource>(c);
                // The tire mark trails are children of the rear wheel colliders, wheels[2] and
                // wheels[3].
                TrailRenderer[] marks = { Obj("TireMarkLeft", wheels[2].gameObject).AddComponent<TrailRenderer>(), Obj("TireMarkRight", wheels[3].gameObject).AddComponent<TrailRenderer>() };
                Add<CarEffects>(c, "tireMarks", marks);
            }, "CyberTruck");

            var track = Obj("RacingTrack");
            // There are four spawn points; index 0, at (2, 0, 0), is also the one nearest the
            // finish line below.
            Vector3[] spawnPoints = { new Vector3(2, 0, 0), new Vector3(60, 0, 40), new Vector3(2, 0, 120), new Vector3(-60, 0, 40) };
            for (int i = 0; i < spawnPoints.Length; i++)
            {
                Obj("SpawnPoint" + i, track, "RacingTrackSpawnPoint").transform.position = spawnPoints[i];
            }
            // Checkpoints 1 to 3 reuse spawnPoints[1..3]. Checkpoint1 sits at (60, 0, 40),
            // Checkpoint2 at (2, 0, 120) and Checkpoint3 at (-60, 0, 40); spawn point 0 gets no
            // checkpoint.
            for (int i = 1; i <= 3; i++)
            {
                var checkpoint = Obj("Checkpoint" + i, track, "RacingTrackLapCheckpoint");
                checkpoint.transform.position = spawnPoints[i];
                checkpoint.AddComponent<Collider>();
            }
            var finishLine = Obj("FinishLine", track, "RacingTrackFinishLine");
            // The finish line is at (2, 0, 5), five units along z from spawn point 0.
            finishLine.transform.position = new Vector3(2, 0, 5);
            finishLine.AddComponent<Collider>();

            var music = Obj("Music");
            music.AddComponent<AudioSource>();
            var countdownSound = Obj("CountdownSound").AddComponent<AudioSource>();
            // The MusicPlayer is added to the Music object, which already holds its AudioSource.
            // That component is what the handler's musicPlayer field receives.
            var handler = Add<RacingTrackGameHandler>(Obj("RacingTrackGameHandler"), "musicPlayer", Add<MusicPlayer>(music), "racingCountdownAudioSource", countdownSound);

            var canvas = Canvas("RacingCanvas", null);
            var leaderboard = Obj("Leaderboard", canvas);
            // The final leaderboard starts inactive, while the running leaderboard is active.
            var finalLeaderboard = Obj("FinalLeaderboard", canvas, null, false);
            Text("FinalLeaderboardTitle", finalLeaderboard, "RESULTS").tag = "HelperObject";
            // Both row prefabs are built with no parent, outside the canvas.
            GameObject row = Prefab("LeaderboardRow", r => Add<LeaderboardRowElement>(r, "placement", Text("Placement", r), "playerName", Text("PlayerName", r)));
            GameObject finalRow = Prefab("FinalLeaderboardRow", r =>
            {
                Add<FinalLeaderboardRowElement>(r, "place", Text("Place", r), "playerName", Text("PlayerName", r), "bestLap", Text("BestLap", r), "totalTime", Text("TotalTime", r));
            });
            // All the lap UI texts are direct children of the racing canvas, not of the
            // RacingTrackLapTimeUI object.
            Add<RacingTrackLapTimeUI>(Obj("RacingTrackLapTimeUI", canvas), "lapTimeText", Text("LapTime", canvas), "lapCounterText", Text("LapCounter", canvas),
                "leaderboard", leaderboard, "finalLeaderboard", finalLeaderboard, "leaderboardRowPrefab", row, "finalLeaderboardRowPrefab", finalRow,
                "startCountdownText", Text("StartCountdown", canvas));
            Camera();

            // The two events are built here because they need the handler made above. ServerStart
            // calls handler.ServerStart and ClientStart calls handler.ClientStart.
            var serverStart = new UnityEvent();
            serverStart.AddListener(handler.ServerStart);
            var clientStart = new UnityEvent();
            clientStart.AddListener(handler.ClientStart);
            // TagToDelete names LobbyPlayer, the tag the lobby's player prefab carries.
            Add<PlayersReadyForMinigameStart>(Obj("PlayersReadyForMinigameStart"), "PrefabToPlace", car, "TagToDelete", "LobbyPlayer",
                "ServerStart", serverStart, "ClientStart", clientStart);
        }
    }
}
