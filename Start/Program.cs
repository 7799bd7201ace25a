// The start program: it does the engine's part of a phone. It registers the scenes (Scenes.cs), loads
// the boot scene (build index 0) and runs the engine stand-in's player loop in real time, while the
// touch screen and the display are typed commands read from standard input (Commands.cs, TextScreen.cs).
// Settings (environment variables, see the README): GAME_SERVER_URL (read by the scene setup of
// APIManager), PHOTON_ADDRESS, GAME_DATA, GAME_USER, GAME_LANGUAGE, GAME_GYRO, GAME_VERSION (read by the
// stand-ins), and GAME_QUIET=1, which silences the "[log] ..." lines of Debug.Log.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    /// <summary>
    /// What the phone does when the app starts; tests call Boot after EngineLoop.Reset().
    /// </summary>
    public static class Game
    {
        static bool registered;

        /// <summary>
        /// Registers the scene builders (once per process) and loads the boot scene.
        /// </summary>
        public static void Boot()
        {
            if (!registered)
            {
                Scenes.Register();
                registered = true;
            }
            SceneManager.LoadScene(0);
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (Environment.GetEnvironmentVariable("GAME_QUIET") == "1")
            {
                Debug.Quiet = true;
            }
            EngineLoop.Realtime = true;

            // Standard input is read on a background thread; the commands run on the main thread,
            // between frames, one at a time.
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            });
            reader.IsBackground = true;

            Game.Boot();
            reader.Start();

            while (!EngineLoop.QuitRequested)
            {
                if (lines.TryTake(out string command))
                {
                    string answer = Commands.Execute(command);
                    if (!string.IsNullOrEmpty(answer))
                    {
                        Console.WriteLine(answer);
                    }
                }
                else if (lines.IsCompleted)
                {
                    // End of input: the app is closed (OnApplicationQuit runs).
                    Application.Quit();
                }
                else
                {
                    EngineLoop.Frame();
                }
            }
            Console.WriteLine("[quit]");
            Console.Out.Flush();
            // Network threads of the stand-ins must not keep the process alive.
            Environment.Exit(0);
            return 0;
        }
    }
}
