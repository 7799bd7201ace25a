using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Start;
using UnityEngine;
using Xunit;

// Starts the server stand-in in-process on free loopback ports (once per test run) and launches the
// game through Start's own code, on a stepped engine loop (no real-time pacing).
public static class GameHarness
{
    static bool serverStarted;
    public static int HttpPort, PhotonPort;

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static void StartServer()
    {
        if (serverStarted)
        {
            return;
        }
        HttpPort = FreePort();
        PhotonPort = FreePort();
        Server.StandInServer.Start(HttpPort, PhotonPort);
        serverStarted = true;
    }

    /// <summary>A fresh data folder; the first start of a game on it runs the intro.</summary>
    public static string NewDataFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// Boots the game on the given data folder (a new one when null). With pastIntro, the folder is
    /// marked as one where the game has run before, so the start screen comes instead of the intro.
    /// </summary>
    public static void Launch(string dataFolder = null, bool pastIntro = true, string user = null, string language = "English")
    {
        StartServer();
        dataFolder = dataFolder ?? NewDataFolder();
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + HttpPort + "/");
        Environment.SetEnvironmentVariable("PHOTON_ADDRESS", "127.0.0.1:" + PhotonPort);
        Environment.SetEnvironmentVariable("GAME_DATA", dataFolder);
        Environment.SetEnvironmentVariable("GAME_USER", user);
        Environment.SetEnvironmentVariable("GAME_LANGUAGE", language);
        Debug.Quiet = true;
        EngineLoop.Realtime = false;
        EngineLoop.Reset();
        if (pastIntro)
        {
            PlayerPrefs.SetInt(APIManager.PREFS_FIRST_INIT, 1);
        }
        Game.Boot();
        if (pastIntro)
        {
            Assert.True(EngineLoop.RunUntil(() => Presented("StartScreenView"), 30), Screen());
        }
    }

    public static bool Presented(string viewID)
    {
        GameObject view = ViewsManager.Instance == null ? null : ViewsManager.Instance.GetView(viewID);
        return view != null && view.GetComponent<IView>().IsPresented;
    }

    public static string Do(string command)
    {
        return Commands.Execute(command);
    }

    public static string Screen()
    {
        return TextScreen.Render();
    }

    public static bool RunUntil(Func<bool> done, float seconds = 30)
    {
        return EngineLoop.RunUntil(done, seconds);
    }

    /// <summary>
    /// A server on a free loopback port that answers 500 to every request, but 200 with the given
    /// body to each path named, and counts the requests by their last path segment.
    /// </summary>
    public sealed class FailingServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly ConcurrentDictionary<string, int> requests = new ConcurrentDictionary<string, int>();
        public readonly string URL = "http://127.0.0.1:" + FreePort() + "/";

        public FailingServer(params (string path, string body)[] answers)
        {
            listener.Prefixes.Add(URL);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        string path = context.Request.Url.Segments[context.Request.Url.Segments.Length - 1];
                        requests.AddOrUpdate(path, 1, (_, n) => n + 1);
                        string answer = Array.Find(answers, a => a.path == path).body;
                        byte[] body = Encoding.UTF8.GetBytes(answer ?? "error");
                        context.Response.StatusCode = answer == null ? 500 : 200;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        if (!listener.IsListening)
                        {
                            return;
                        }
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public int Count(string path)
        {
            return requests.TryGetValue(path, out int n) ? n : 0;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
