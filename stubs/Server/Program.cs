// Stand-in for the game's HTTP server (and the Photon cloud): the program. Reads SERVER_PORT (default
// 5080) and PHOTON_PORT (default 5081), starts both on loopback and runs until Ctrl+C, SIGTERM or a
// "quit" line on stdin (the end of stdin is ignored, so it also runs in the background).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static int Main()
        {
            int httpPort = Port("SERVER_PORT", 5080);
            int photonPort = Port("PHOTON_PORT", 5081);
            var stop = new ManualResetEventSlim();

            Action<PosixSignalContext> onSignal = context =>
            {
                context.Cancel = true;
                stop.Set();
            };
            using PosixSignalRegistration sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal);
            using PosixSignalRegistration sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal);

            StandInServer.Start(httpPort, photonPort);
            Console.WriteLine("Server stand-in: HTTP on http://127.0.0.1:" + httpPort + "/, Photon relay on 127.0.0.1:" + photonPort);

            var input = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "quit")
                    {
                        stop.Set();
                        return;
                    }
                }
            }) { IsBackground = true };
            input.Start();

            stop.Wait();
            StandInServer.Stop();
            Console.WriteLine("Server stand-in stopped.");
            return 0;
        }

        private static int Port(string name, int fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return int.TryParse(value, out int port) && port > 0 && port < 65536 ? port : fallback;
        }
    }
}
