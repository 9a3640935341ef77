// The host: does the engine's part for the game. It registers a builder for each scene, loads
// MainMenu and runs the frame loop at 60 frames a second, printing every Debug line, and carries out
// one command a line from standard input as a player, the browser page or the engine would.
// Its own settings: --platform (WebGLPlayer, or LinuxPlayer for the dedicated lobby server), --url
// (Application.absoluteURL) and --data (Application.dataPath). Every argument also reaches the
// game's Environment.GetCommandLineArgs unchanged. One command is carried out a frame.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Application.platform = Enum.Parse<RuntimePlatform>(Option(args, "--platform", "WebGLPlayer"));
            Application.absoluteURL = Option(args, "--url", "https://play.polypeers.example/");
            Application.dataPath = Option(args, "--data", Path.Combine(AppContext.BaseDirectory, "Game_Data"));
            Engine.Init();
            Scenes.RegisterAll();
            SceneManager.LoadScene(SCENES.MAIN_MENU);
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }) { IsBackground = true }.Start();
            var commands = new Commands();
            while (!Engine.QuitRequested)
            {
                if (!commands.Waiting && lines.TryTake(out string line))
                {
                    commands.Run(line);
                }
                Engine.RunUntil(() => false, 1f / 60f, 1f / 60f, true);
            }
            Console.WriteLine("Application quit");
            return 0;
        }

        private static string Option(string[] args, string name, string fallback)
        {
            int at = Array.IndexOf(args, name);
            return at >= 0 && at + 1 < args.Length ? args[at + 1] : fallback;
        }
    }
}
