using System;
using System.IO;
using System.Linq;
using EasyMobile;
using UnityEngine;
using Xunit;
using H = GameHarness;

// The connection and version checks, the first start's notifications and the friend invitation.
[Collection("engine")]
public class ChecksTests
{
    static void Games(int games)
    {
        Assert.True(H.RunUntil(() => Server.StandInServer.State.Change(APIManager.Instance.GetUserId(), u => u.totalGames = games) != null), H.Screen());
    }

    /// <summary>
    /// True while the screen dump lists the connection-waiting panel.
    /// </summary>
    static bool Waiting()
    {
        return H.Screen().Contains("panel ConnectionWaitingView");
    }

    [Fact]
    public void UpdatePromptShowsForAnUnknownVersionOnly()
    {
        try
        {
            // The game is launched once per version, and only 0.9 should show the prompt; since
            // 0.9 comes last, its prompt is still on screen for the click below.
            foreach (string version in new[] { "1.1", "0.9" })
            {
                Environment.SetEnvironmentVariable("GAME_VERSION", version);
                H.Launch();
                EngineLoop.Run(5);
                Assert.Equal(version == "0.9", H.Screen().Contains("panel UpdatePrompt"));
            }
            // Console output is captured around the click, because opening the store link only
            // prints an [OpenURL] line here; the writer is set back before the assertion.
            TextWriter stdout = Console.Out, printed = new StringWriter();
            Console.SetOut(printed);
            H.Do("click UpdatePrompt.UpdateApp");
            Console.SetOut(stdout);
            Assert.Contains("[OpenURL] https://play.google.com/store/apps/details?id=", printed.ToString());
        }
        finally
        {
            // Clearing the variable lets later tests launch with the default version.
            Environment.SetEnvironmentVariable("GAME_VERSION", null);
        }
    }

    [Fact]
    public void PushesAreScheduledOnceOnTheFirstStartInTheCurrentLanguage()
    {
        string data = H.NewDataFolder();
        H.Launch(data, language: "Russian");
        Assert.True(H.RunUntil(() => Notifications.Scheduled.Count == 3), H.Screen());
        DateTime first = DateTime.ParseExact(PlayerPrefs.GetString(NotificationManager.PREFS_FIRST_START_DATE), NotificationManager.PREFS_ENERGY_DATE_FORMAT, null);
        Assert.True((DateTime.Now - first).TotalMinutes < 5);
        // Each fire date should lie a whole number of days after the stored first-start date;
        // rounding absorbs small drift, so 1, 3 and 7 mean one, three and seven days later.
        Assert.Equal(new[] { 1, 3, 7 }, Notifications.Scheduled.Select(n => (int)Math.Round((n.fireDate - first).TotalDays)));
        // The text follows the launch language, Russian here.
        Assert.Equal("Фиксики ждут!", Notifications.Scheduled[0].content.title);
        Assert.Equal("Заходи поймать пару фиксиков.", Notifications.Scheduled[0].content.body);

        // With the same data folder the stored first-start date survives, so this start must
        // schedule nothing and keep the date, compared through the same format string it was
        // stored with.
        H.Launch(data, language: "Russian");
        EngineLoop.Run(5);
        Assert.Empty(Notifications.Scheduled);
        Assert.Equal(first.ToString(NotificationManager.PREFS_ENERGY_DATE_FORMAT), PlayerPrefs.GetString(NotificationManager.PREFS_FIRST_START_DATE));
    }

    [Fact]
    public void WaitingIndicatorShowsWhileTheServerIsUnreachableButNotDuringARound()
    {
        H.Launch();
        InternetConnectionCheck check = UnityEngine.Object.FindObjectOfType<InternetConnectionCheck>();
        string server = check.serverURL;
        EngineLoop.Run(4);
        Assert.False(Waiting());
        // Both checked URLs point at port 1 on the loopback address, which this test expects to be
        // unreachable.
        check.serverURL = check.googleURL = "http://127.0.0.1:1/";
        Assert.True(H.RunUntil(Waiting, 20), H.Screen());
        check.serverURL = check.googleURL = server;
        Assert.True(H.RunUntil(() => !Waiting(), 20), H.Screen());

        H.Do("click StartScreenView.Training");
        Assert.True(H.RunUntil(() => H.Presented("LocalTrainingView")), H.Screen());
        H.Do("click LocalTrainingView.Play");
        Assert.True(H.RunUntil(() => H.Presented("CatchView")), H.Screen());
        // The same unreachable URLs during a round: after EngineLoop.Run(15) at least one check
        // has timed out, yet the waiting panel must stay hidden.
        check.serverURL = check.googleURL = "http://127.0.0.1:1/";
        EngineLoop.Run(15);
        Assert.True(check.serverIsTimeout || check.googleIsTimeOut);
        Assert.False(Waiting(), H.Screen());
    }

    [Fact]
    public void FailedRequestsAreSentAgainAFewTimesAfterADelayAndAnAnsweredCreditIsNotSentAgain()
    {
        H.Launch();
        APIManager api = APIManager.Instance;
        // The server answers the add-to-balance path with an error status; the test expects
        // transaction requests to go out 1 + RETRY_LIMIT times, but the answered credit only once.
        using (var server = new H.FailingServer((api.addToBalanceURL, "{\"status\":\"error\"}")))
        {
            api.baseURL = server.URL;
            api.Transaction(0, 5, 6);
            api.AddToBalance(2, new APIManager.STransaction(1, 2, 2, 0, 0));
            H.Do("click StartScreenView.Training");
            // One step in, each request has been tried once, because the retry delay has not yet
            // passed.
            EngineLoop.Run(1);
            Assert.Equal(1, server.Count(api.transactionURL));
            // This is the baseline for the user-info count, which the retries may at most multiply
            // by 1 + RETRY_LIMIT; for example, 2 asked with a limit of 3 allows 2 to 8.
            int asked = server.Count(api.getUserInfoURL);
            EngineLoop.Run(30);
            Assert.Equal(1 + APIManager.RETRY_LIMIT, server.Count(api.transactionURL));
            Assert.Equal(1, server.Count(api.addToBalanceURL));
            Assert.InRange(server.Count(api.getUserInfoURL), asked, asked * (1 + APIManager.RETRY_LIMIT));
        }
    }

    [Fact]
    public void InvitationShowsWithinADayAfterTwoGamesAndSharesItsText()
    {
        string data = H.NewDataFolder();
        H.Launch(data);
        Games(2);
        H.Launch(data);
        // After two games, the relaunched start screen shows the invite button.
        Assert.True(H.RunUntil(() => H.Screen().Contains("InviteFriendButton/Text: invite a friend")), H.Screen());
        H.Do("click InviteFriendView.IsShow true");
        EngineLoop.Run(1);
        // The timer counts down a day from the first start, which was moments ago, so it reads
        // 23:50 to 23:59.
        Assert.Matches("InviteFriendView/time1: 23:5\\d", H.Screen());
        H.Do("click InviteFriendView.Invite");
        // Sharing.LastShared holds the text passed to the share call.
        Assert.StartsWith("Let's catch the Fixies together! https://", Sharing.LastShared);
    }

    [Fact]
    public void InvitationStaysHiddenAfterOneGameOrAfterADayOrWithTheSpecialOffer()
    {
        string data = H.NewDataFolder();
        H.Launch(data);
        // Each step relaunches on the same data folder: one game; two games with the special offer
        // owned; and two games with the first start moved 25 hours back.
        foreach (string step in new[] { "one game", "offer owned", "a day later" })
        {
            Games(step == "one game" ? 1 : 2);
            // The first-start date is written before each launch: now for the first two steps, and
            // 25 hours ago for the last, which puts it past the one-day window.
            PlayerPrefs.SetString(NotificationManager.PREFS_FIRST_START_DATE, DateTime.Now.AddHours(step == "a day later" ? -25 : 0).ToString(NotificationManager.PREFS_ENERGY_DATE_FORMAT));
            PlayerPrefs.Save();
            H.Launch(data);
            if (step == "offer owned")
            {
                // The offer is marked owned after the launch, before the frames run.
                InAppPurchasing.TestMarkOwned("Выгодное предложение");
            }
            EngineLoop.Run(3);
            StartScreenView start = UnityEngine.Object.FindObjectOfType<StartScreenView>();
            Assert.False(start.inviteFriendButton.activeSelf, step);
            // The invite view's playTimer flag turns on only when the offer is owned.
            Assert.Equal(step == "offer owned", start.inviteFriendView.playTimer);
        }
    }
}
