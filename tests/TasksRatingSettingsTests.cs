using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using H = GameHarness;

// Daily tasks (the task book, a training round paying a task), the rating and rank views, the settings
// and the language switch.
[Collection("engine")]
public class TasksRatingSettingsTests
{
    /// <summary>
    /// The tests seed and read this store directly instead of going through the game's HTTP calls,
    /// so assertions see exactly what the game sent.
    /// </summary>
    static Server.ServerState State => Server.StandInServer.State;

    /// <summary>
    /// Polls until every given text is in the screen dump at once; on timeout the dump becomes the
    /// failure message.
    /// </summary>
    static void Until(params string[] texts)
    {
        Assert.True(H.RunUntil(() => texts.All(H.Screen().Contains)), H.Screen());
    }

    // The player's own records of the three first tasks (one per complexity), made before the game asks.
    static void Tasks(string user, int lowCount, int status)
    {
        H.StartServer();
        // Ids 1, 4 and 7 get seeded; only id 1 takes lowCount and the other two start at 0, all
        // with the same status, so Tasks("tasker", 4, 0) yields counts 4, 0, 0.
        foreach (int id in new[] { 1, 4, 7 })
        {
            State.ChangeTask("user_" + user, id, t => { t.count = id == 1 ? lowCount : 0; t.status = status; });
        }
    }

    [Fact]
    public void TrainingRoundAdvancesTheTrainingTaskAndTheFinishedTaskPaysItsReward()
    {
        Tasks("tasker", 4, 0);
        H.Launch(user: "tasker");
        H.Do("click TasksView.Show");
        // 4/5 is the seeded count of 4 against the low task's goal of 5.
        Until("LowTask/Progress: 4/5");
        string book = H.Screen();
        Assert.Contains("LowTask/Description: play 5 training rounds", book);
        Assert.Contains("MidTask/Progress: 0/10", book);
        Assert.Contains("HardTask/Reward: +20", book);

        H.Do("click StartScreenView.ClickOnLowTask");
        H.Do("click TasksView.Close");
        Assert.True(H.RunUntil(() => H.Presented("LocalTrainingView")), H.Screen());
        H.Do("click LocalTrainingView.Play");
        Assert.True(H.RunUntil(() => H.Presented("CatchView")), H.Screen());
        // Re-reads task 1 from the state on each call so the waits below see the game's later
        // updates.
        Func<Server.UserTask> low = () => State.GetUserTasks("user_tasker").Single(t => t.task_id == 1);
        // Waits up to 90 for both the 5-coin transaction tied to task 1 and the task record marked
        // finished (status 1) with a count of at least 5.
        Assert.True(H.RunUntil(() => State.Transactions.ToArray().Any(r => r.user_id == "user_tasker" && r.task == 1 && r.summ == 5) && low() is var t && t.status == 1 && t.count >= 5, 90), H.Screen());
        Assert.Equal((5, 1, 15), (low().count, low().status, State.GetUser("user_tasker").balance));

        Assert.True(H.RunUntil(() => H.Presented("LocalTrainingView")), H.Screen());
        H.Do("click LocalTrainingView.Exit");
        // With the low task done, the active count drops to 2 of 3 and the reward popup names the
        // 5 coins.
        Until("RewardMessage/Coins: 5", "InfoBar/TasksActive: 2", "panel RewardMessage", "RewardMessage/Text: task completed!", "InfoBar/Balance: 15");
        H.Do("click TasksView.Show");
        Until("LowTask/Done: ✓");
        // A finished card shows the check mark in place of its progress line.
        Assert.DoesNotContain("LowTask/Progress", H.Screen());
    }

    [Fact]
    public void CardsSkipAUserTaskOfAnUnknownTaskAndAreNotRebuiltFromAFailedUserTasksReply()
    {
        Tasks("unsure", 3, 0);
        H.Launch(user: "unsure");
        APIManager api = APIManager.Instance;
        // Fetches the real task list first, so the FailingServer can replay it unchanged while
        // only the user-task reply differs.
        string tasks = new System.Net.Http.HttpClient().GetStringAsync(api.baseURL + api.getTasksURL).Result;
        // The single user task points at task_id 99, which matches no task, so the low card falls
        // back to 0/5 instead of the seeded 3.
        string unknown = "{\"tasks\":[{\"id\":1,\"user_id\":\"user_unsure\",\"task_id\":99,\"status\":0,\"public\":1,\"count\":2}]}";
        using (var server = new H.FailingServer((api.getTasksURL, tasks), (api.getUserTasksURL, unknown)))
        {
            api.baseURL = server.URL;
            H.Do("click TasksView.Show");
            Until("LowTask/Progress: 0/5");
            EngineLoop.Run(3);
            H.Do("click TasksView.Close");
        }
        // This server answers only the task list, so the user-tasks request fails; the cards must
        // stay unbuilt and no set-public call may go out.
        using (var server = new H.FailingServer((api.getTasksURL, tasks)))
        {
            api.baseURL = server.URL;
            H.Do("click TasksView.Show");
            EngineLoop.Run(20);
            Assert.Equal(0, server.Count(api.setPublicURL));
            Assert.DoesNotContain("LowTask/Progress", H.Screen());
        }
    }

    [Fact]
    public void EventsOutsideTheModeOrOnFinishedTasksCountForNothingAndAllThreeDoneShowTheCountdown()
    {
        Tasks("busy", 2, 0);
        H.Launch(user: "busy");
        UserTasksManager tasks = UserTasksManager.Instance;
        Assert.True(H.RunUntil(() => tasks.userTaskHard != null && tasks.userTaskLow.count == 2), H.Screen());
        // Outside training mode the event is ignored, so the low count stays at 2.
        tasks.GameModeRandom();
        tasks.SendEvent(1, 1);
        tasks.GameModeTraining();
        // In training mode each event adds its second argument to that task: middle goes 0 + 3 + 4
        // = 7.
        tasks.SendEvent(4, 3);
        tasks.SendEvent(4, 4);
        Assert.Equal((2, 7), (tasks.userTaskLow.count, tasks.userTaskMiddle.count));
        H.Do("click StartScreenView.ClickOnMidTask");
        Assert.True(H.RunUntil(() => H.Presented("LocalTrainingView")), H.Screen());

        // A second user with all three tasks seeded as finished (count 5, status 1).
        Tasks("done", 5, 1);
        H.Launch(user: "done");
        Until("panel messageTime");
        Assert.Contains("InfoBar/TasksActive: 0", H.Screen());
        tasks = UserTasksManager.Instance;
        tasks.GameModeTraining();
        // An event on a finished task changes nothing; the count stays at 5.
        tasks.SendEvent(1, 1);
        Assert.Equal(5, tasks.userTaskLow.count);
        H.Do("click TasksView.Show");
        Until("HardTask/Done: ✓");
        H.Do("click TasksView.Close");
        // Waits for the book to close so that the next Show opens it afresh.
        H.RunUntil(() => !H.Screen().Contains("panel TasksView"));
        H.Do("click TasksView.Show");
        Until("TasksView/NoTasks/Time: ");
        Assert.DoesNotContain("LowTask", H.Screen());
        // Tasks seeded as already done never pay, so no transaction exists for this user.
        Assert.DoesNotContain(State.Transactions.ToArray(), r => r.user_id == "user_done");
    }

    [Fact]
    public void RatingViewShowsTheStatsStarsAndRowsAroundThePlayerAndTheRankView()
    {
        State.Register("user_rater", "rater", 0, 0, 0);
        State.Change("user_rater", u => { u.totalGames = 9; u.catchedFixies = 40; u.wins = 6; u.defeats = 2; u.draws = 1; u.totalScore = 20; });
        H.Launch(user: "rater");
        H.Do("click StartScreenView.OnPlayerNameClick");
        // Row 4 is the last row filled, so waiting for it means the table is complete.
        Until("Row4/place: 5");
        string screen = H.Screen();
        foreach (string line in new[] { "m_TotalGamesScore: 9", "m_CatchedFixiesScore: 40", "m_WinGamesScore: 6", "m_DefeatGamesScore: 2",
            "m_DrawGamesScore: 1", "Row1/place: 1", "Row1/_playerName: Anna", "Row2/place: 2", "Row2/playerRating: 32",
            "Row3/place: 4", "Row3/_playerName: rater", "Row3/playerRank: Helper 2", "Row4/_playerName: Nolik" })
        {
            Assert.Contains("MainRatingView/" + line, screen);
        }
        Assert.True(H.RunUntil(() => H.Screen().Contains("stars Canvas/Views/MainRatingView/starsPanel: 0.40 filled")), H.Screen());
        MainRatingView rating = UnityEngine.Object.FindObjectOfType<MainRatingView>();
        // Only the player's own row (row 3) is tinted yellow; the row after it stays white.
        Assert.Equal(Color.yellow, rating.uiRatingItem03.GetComponent<Image>().color);
        Assert.Equal(Color.white, rating.uiRatingItem04.GetComponent<Image>().color);

        H.Do("click ViewsManager.PresentView RankProgressView");
        // The 20 matches the totalScore seeded above.
        Until("RankProgressView/progressBarText: 20/25");
        Assert.Contains("RankProgressView/leftRankName: Helper", H.Screen());
        Assert.Contains("RankProgressView/rightRankName: Master", H.Screen());
    }

    [Fact]
    public void LanguageSwitchChangesEveryTextAndTheSettingsMarkTheLanguageAndTheKeptControlType()
    {
        // A fresh data folder keeps saved settings shared between the two launches below but apart
        // from other tests.
        string data = H.NewDataFolder();
        // The variable is set only for this test and cleared in the finally block, so other tests
        // launch without it.
        Environment.SetEnvironmentVariable("GAME_GYRO", "1");
        try
        {
            H.Launch(data, language: "Russian");
            H.Do("click settingsView.IsShow true");
            Until("settingsView/Russian: ✓");
            Assert.Contains("StartScreenView/TrainingButton: Тренировка", H.Screen());
            Assert.Contains("settingsView/ControlType/Gyroscope: ✓", H.Screen());
            Assert.Contains("settingsView/Version: " + Application.version, H.Screen());
            H.Do("click Localization.SetENG");
            Assert.Contains("StartScreenView/CompeteButton: compete", H.Screen());
            // The logo swaps its sprite per language, checked against its en and ch fields.
            LocImg logo = UnityEngine.Object.FindObjectOfType<LocImg>();
            Assert.Same(logo.en, logo.GetComponent<Image>().sprite);
            H.Do("click Localization.SetCHN");
            Assert.Contains("StartScreenView/TrainingButton: 训练", H.Screen());
            Assert.Same(logo.ch, logo.GetComponent<Image>().sprite);
            H.Do("click MainCamera.SetGyroEnabled false");

            // The launch asks for Russian, but the Chinese choice saved before wins, and the touch
            // control type chosen by turning the gyro off is kept too.
            H.Launch(data, language: "Russian");
            Assert.False(Input.gyro.enabled);
            H.Do("click settingsView.IsShow true");
            Until("settingsView/Chinese: ✓");
            Assert.Contains("settingsView/ControlType/Touch: ✓", H.Screen());
            Assert.DoesNotContain("Gyroscope", H.Screen());
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_GYRO", null);
        }
    }
}
