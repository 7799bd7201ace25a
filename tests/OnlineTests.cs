using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// Two players: two game processes (the built start, real time) with piped commands, meeting through the
// in-process server stand-in's relay.
[Collection("engine")]
public class OnlineTests
{
    /// <summary>
    /// One game process with its own data folder; the constructor blocks until the start screen
    /// appears and reads the player's name from it.
    /// </summary>
    sealed class Player : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public Player()
        {
            GameHarness.StartServer();
            string data = GameHarness.NewDataFolder();
            // Seeds the prefs file with the first-init flag set to 1, so the process skips the
            // intro as Launch does with pastIntro.
            File.WriteAllText(Path.Combine(data, UnityEngine.PlayerPrefs.FileName), "i\t" + APIManager.PREFS_FIRST_INIT + "\t1\n");
            var start = new ProcessStartInfo("dotnet", "\"" + typeof(Start.Game).Assembly.Location + "\"")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
            };
            start.Environment["GAME_SERVER_URL"] = "http://127.0.0.1:" + GameHarness.HttpPort + "/";
            start.Environment["PHOTON_ADDRESS"] = "127.0.0.1:" + GameHarness.PhotonPort;
            start.Environment["GAME_DATA"] = data;
            start.Environment["GAME_QUIET"] = "1";
            // GAME_USER may be left in this process's environment by an earlier in-process Launch;
            // removing it makes the child start as a guest.
            start.Environment.Remove("GAME_USER");
            process = Process.Start(start);
            // The handler runs on another thread, so every read and write of output takes the same
            // lock.
            process.OutputDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); } };
            process.BeginOutputReadLine();
            // The name is the first run of non-space characters after PlayerName on the start
            // screen.
            Name = Regex.Match(Await("view StartScreenView"), "InfoBar/PlayerName: (\\S+)").Groups[1].Value;
        }

        public string Name { get; }

        /// <summary>
        /// Writes each command as one line and flushes once, so a batch arrives together.
        /// </summary>
        public void Do(params string[] commands)
        {
            foreach (string c in commands)
            {
                process.StandardInput.WriteLine(c);
            }
            process.StandardInput.Flush();
        }

        /// <summary>Asks for the screen until it shows the text; returns that screen.</summary>
        public string Await(string text, int seconds = 30)
        {
            // Each round notes where output ends, sends "screen", then waits up to 250 × 20 ms = 5
            // s for a reply ending in a "---" line. Only a complete reply containing the text is
            // returned; otherwise it retries every 300 ms until the deadline.
            string screen = "";
            for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds; Thread.Sleep(300))
            {
                int from;
                lock (output) { from = output.Length; }
                Do("screen");
                screen = "";
                for (int i = 0; i < 250 && !screen.EndsWith("\n---"); i++)
                {
                    Thread.Sleep(20);
                    lock (output) { screen = output.ToString(from, output.Length - from).Trim(); }
                }
                if (screen.EndsWith("\n---") && screen.Contains(text))
                {
                    return screen;
                }
            }
            // The failure message carries the last screen seen, which may be partial or empty.
            Assert.Fail("no \"" + text + "\" within " + seconds + " s:\n" + screen);
            return null;
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException once the process has exited; that is ignored
            // so the handle is still released.
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }

    // Both to RandomOrFriendView (a short round for the test).
    static void ToModes(Player p, string button)
    {
        // Shortens the round to 20 through CatchManager.gameTime before opening the mode view.
        p.Do("click CatchManager.gameTime 20", "click StartScreenView." + button);
        p.Await("view RandomOrFriendView");
    }

    [Fact]
    public void RandomMatchEndsWithOppositeOutcomesAndTheOtherSidesScore()
    {
        using var a = new Player();
        using var b = new Player();
        ToModes(a, "Compete");
        ToModes(b, "Compete");
        a.Do("click RandomOrFriendView.Random");
        a.Await("view WaitingForGameView");
        // Set on a while it waits, before b starts searching.
        a.Do("click BotBehaviour.waitFinish 600");
        b.Do("click RandomOrFriendView.Random");
        b.Await("_enemyName: " + a.Name);
        a.Await("_enemyName: " + b.Name);
        // b catches once (turning the camera while no character is in sight); a sees the score by the stream.
        string s = b.Await("view");
        // Up to 40 rounds: tap the first character listed, or drag the camera when none is, until
        // b's counter reads 1.
        for (int i = 0; i < 40 && !s.Contains("CatchCounter: 1"); i++, s = b.Await("view"))
        {
            Match m = Regex.Match(s, "character \\S+ at (\\d+) (\\d+)");
            b.Do(m.Success ? "tap " + m.Groups[1] + " " + m.Groups[2] : "drag 300 0");
        }
        a.Await("enemyScore: 1");
        // a must lose 0 - 1 and name b as the enemy; b must win 1 - 0.
        string resultA = a.Await("view GameResultView"), resultB = b.Await("view GameResultView");
        Assert.Contains("ResultText: you lose!", resultA);
        Assert.Contains("m_resultText: 0 - 1", resultA);
        Assert.Contains("m_enemyText: " + b.Name, resultA);
        Assert.Contains("ResultText: you won!", resultB);
        Assert.Contains("m_resultText: 1 - 0", resultB);
    }

    [Fact]
    public void FriendCodeJoinsAndAWrongCodeLeavesTheKeypadUsable()
    {
        using var a = new Player();
        using var b = new Player();
        ToModes(a, "Invite");
        ToModes(b, "Invite");
        a.Do("click RandomOrFriendView.Invite");
        // The room code is the three digits shown on a's screen.
        string code = Regex.Match(a.Await("roomNameText: "), "roomNameText: (\\d{3})").Groups[1].Value;
        b.Do("click RandomOrFriendView.Join");
        b.Await("view PlayWithFriendKeyboardView");
        // The real code plus one, modulo 1000, padded to three digits: 042 gives 043, 999 gives
        // 000.
        string wrong = ((int.Parse(code) + 1) % 1000).ToString("000");
        foreach (char c in wrong)
        {
            b.Do("click PlayWithFriendKeyboardView.InputCharacter " + c);
        }
        // Three Clear clicks empty the three slots; afterwards the first slot must show no digit.
        b.Do("click PlayWithFriendKeyboardView.Clear", "click PlayWithFriendKeyboardView.Clear", "click PlayWithFriendKeyboardView.Clear");
        Assert.DoesNotContain("PlayWithFriendKeyboardView/one:", b.Await("view PlayWithFriendKeyboardView"));
        // The keypad takes digits again once the relay has refused the wrong code.
        for (int i = 0; i < 30 && !b.Await("view PlayWithFriendKeyboardView").Contains("PlayWithFriendKeyboardView/one: " + code[0]); i++)
        {
            // Up to 30 tries, each waiting 0.3 s and entering the first digit again, until the
            // first slot shows it.
            b.Do("wait 0.3", "click PlayWithFriendKeyboardView.InputCharacter " + code[0]);
        }
        // The remaining digits complete the code; both sides must then name each other and a must
        // reach CatchView.
        b.Do("click PlayWithFriendKeyboardView.InputCharacter " + code[1], "click PlayWithFriendKeyboardView.InputCharacter " + code[2]);
        b.Await("_enemyText: " + a.Name);
        a.Await("_enemyText: " + b.Name);
        a.Await("view CatchView");
    }
}
