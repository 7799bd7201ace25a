using System.Linq;
using System.Text.RegularExpressions;
using Server;
using UnityEngine;
using Xunit;

// A random match that falls back to the bot (WaitingForGameView, BotBehaviour) and the result screen.
[Collection("engine")]
public class BotMatchTests
{
    static ServerState State => StandInServer.State;

    static string Text(string path)
    {
        Match m = Regex.Match(GameHarness.Screen(), "Canvas/Views/" + path + ": (.*)");
        return m.Success ? m.Groups[1].Value : null;
    }

    static string Row(int i, string field) => Text("GameResultView/Row" + i + "/" + field);

    // Plays a random match to its end (tapping every character shown when tap is set), from the
    // given score; returns the bot as it was on the server before the match.
    static Server.UserInfo PlayBotMatch(bool tap, int score = 0, string stars = "0.20")
    {
        // A second start: the registered player's ranks come, with the rank config.
        string data = GameHarness.NewDataFolder();
        GameHarness.Launch(data);
        Assert.True(GameHarness.RunUntil(() => State.Change(APIManager.Instance.GetUserId(), u => u.totalScore = score) != null));
        GameHarness.Launch(data);
        BotBehaviour bot = CatchManager.Instance.botBehaviour;
        Assert.True(GameHarness.RunUntil(() => RankManager.Instance.rankTable[0].config?.match_time == 60 && bot.botId != null));
        Assert.Equal(new Vector2(4, 6), bot.timeToWait);
        Assert.Equal(new Vector2(6, 10), bot.timeToCatch);
        GameHarness.Do("click StartScreenView.Compete");
        GameHarness.Do("wait 1");
        GameHarness.Do("click RandomOrFriendView.Random");
        Assert.True(GameHarness.RunUntil(() => bot.isInitialized), GameHarness.Screen());
        Server.UserInfo before = State.GetUser(bot.botId).Copy();
        Assert.Equal(bot.botName, Text("WaitingForGameView/_enemyText"));
        Assert.Null(PhotonNetwork.room);
        Assert.True(GameHarness.RunUntil(() => GameHarness.Presented("CatchView"), 10));
        while (GameHarness.Presented("CatchView"))
        {
            // No taps in the last seconds: a catch that ends after the round would count after the result.
            bool tapping = tap && int.Parse(Text("CatchView/gameTimer") ?? "0") > 2;
            foreach (Match m in Regex.Matches(tapping ? GameHarness.Screen() : "", @"character \S+ at (\d+) (\d+)"))
            {
                GameHarness.Do("tap " + m.Groups[1].Value + " " + m.Groups[2].Value);
            }
            GameHarness.Do("wait 0.5");
        }
        Assert.True(GameHarness.RunUntil(() => GameHarness.Presented("GameResultView") && Row(4, "place") != null), GameHarness.Screen());
        GameHarness.Do("wait 3");
        Assert.False(bot.isInitialized);
        Assert.Equal(CatchManager.Instance.CatchCount + " - " + bot.catchCount, Text("GameResultView/m_resultText"));
        Assert.Equal(bot.botName, Text("GameResultView/m_enemyText"));
        // The stars show the rank of the score after the match.
        Assert.Contains("stars Canvas/Views/GameResultView/Stars: " + stars + " filled", GameHarness.Screen());
        Assert.Equal(before.catchedFixies + bot.catchCount, State.GetUser(bot.botId).catchedFixies);
        Assert.Empty(EngineLoop.Exceptions);
        return before;
    }

    [Fact]
    public void BotMatchWonByTappingCountsAWinForThePlayerAndADefeatForTheBot()
    {
        Server.UserInfo botBefore = PlayBotMatch(true, 9, "0.40");
        Assert.True(CatchManager.Instance.CatchCount > CatchManager.Instance.lastEnemyScore);
        Assert.Equal(("you won!", "+3"), (Text("GameResultView/ResultText"), Text("GameResultView/addPoints")));
        Server.UserInfo me = State.GetUser(APIManager.Instance.GetUserId());
        Assert.Equal((1, 0, 12), (me.wins, me.defeats, me.totalScore));
        Server.UserInfo bot = State.GetUser(botBefore.user_id);
        Assert.Equal((botBefore.defeats + 1, botBefore.wins), (bot.defeats, bot.wins));
        // The rows: the top two, then the player's place and the one below (or the last two). The bot's
        // result may reach the server after the list was read, so either order of the two counts.
        int Place(int botScore) => State.AllUsers().OrderByDescending(u => u.user_id == bot.user_id ? botScore : u.totalScore)
            .ToList().FindIndex(u => u.user_id == me.user_id) + 1;
        Assert.Equal(("1", "Anna", "2"), (Row(1, "place"), Row(1, "_playerName"), Row(2, "place")));
        Assert.Contains(Enumerable.Range(3, 2), i => (Row(i, "place") == Place(bot.totalScore) + "" || Row(i, "place") == Place(botBefore.totalScore) + "")
            && Row(i, "_playerName") == me.nickName && Row(i, "playerRating") == "12");
    }

    [Fact]
    public void BotMatchWithoutTapsIsADefeatAndAWinForTheBot()
    {
        Server.UserInfo botBefore = PlayBotMatch(false);
        Assert.Equal(0, CatchManager.Instance.CatchCount);
        Assert.Equal(("you lose!", "0"), (Text("GameResultView/ResultText"), Text("GameResultView/addPoints")));
        Server.UserInfo me = State.GetUser(APIManager.Instance.GetUserId());
        Assert.Equal((0, 1, 0), (me.wins, me.defeats, me.totalScore));
        Server.UserInfo bot = State.GetUser(botBefore.user_id);
        Assert.Equal((botBefore.wins + 1, botBefore.totalScore + 3), (bot.wins, bot.totalScore));
    }

    [Fact]
    public void RatingRowsForAPlayerOutsideTheListEndWithThePlayerAfterTheLast()
    {
        GameHarness.Launch();
        GameHarness.Do("click ViewsManager.PresentView GameResultView");
        Assert.True(GameHarness.RunUntil(() => Row(4, "place") != null), GameHarness.Screen());
        var stranger = new APIManager.UserInfoContainer { userInfo = new APIManager.UserInfo { nickName = "Stranger" } };
        Object.FindObjectOfType<GameResultView>().GetUsers(stranger);
        Assert.True(GameHarness.RunUntil(() => Row(4, "_playerName") == "Stranger"), GameHarness.Screen());
        var users = State.AllUsers().OrderByDescending(u => u.totalScore).ToList();
        Assert.Equal(("1", "2"), (Row(1, "place"), Row(2, "place")));
        Assert.Equal((users.Count.ToString(), users.Last().nickName), (Row(3, "place"), Row(3, "_playerName")));
        Assert.Equal(((users.Count + 1).ToString(), "0"), (Row(4, "place"), Row(4, "playerRating")));
    }
}
