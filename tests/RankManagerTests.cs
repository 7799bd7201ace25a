/*
 * Builds RankManager on fresh GameObjects without booting the game and feeds it a three-rank table
 * through RanksReceived. Only the second rank carries a config, so whether the round and bot
 * settings changed shows whether the player's total score selected that rank. A score of 120 lands
 * in it; moving its start to 150 leaves 120 in no rank.
 */
using UnityEngine;
using Xunit;

// RankManager's rank lookup over a table built by RanksReceived, and the rank config it applies.
[Collection("engine")]
public class RankManagerTests
{
    static APIManager.Rank Rank(int id, int from, int to, APIManager.Cfg config = null)
    {
        return new APIManager.Rank { id = id, name = "rank" + id, points_from = from, points_to = to, config = config };
    }

    /// <summary>
    /// totalScore is set before RanksReceived, so the config of the rank holding that score is
    /// applied while the table is built.
    /// </summary>
    static RankManager Ranks(int totalScore, int secondFrom = 100)
    {
        EngineLoop.Reset();
        var bot = new GameObject("BotBehaviour").AddComponent<BotBehaviour>();
        bot.catchManager = new GameObject("CatchManager").AddComponent<CatchManager>();
        var manager = new GameObject("RankManager").AddComponent<RankManager>();
        manager.botBehaviour = bot;
        manager.totalScore = totalScore;
        var config = new APIManager.Cfg { match_time = 45, bot_time0 = 2, bot_time1 = 1, bot_time2 = 3, bot_caught1 = 4, bot_caught2 = 6, time_cover = 2, time_p1 = 9, time_p2 = 7 };
        manager.RanksReceived(new APIManager.Ranks { ranks = new[] { Rank(1, 0, 100), Rank(2, secondFrom, 250, config), Rank(3, 250, 500) } });
        return manager;
    }

    [Fact]
    public void LookupUsesHalfOpenRangesClampedToTheTable()
    {
        // -5 clamps to the first rank and 900 or 500 to the last; 100 already opens rank2 and 249
        // stays in it, so each range includes points_from and excludes points_to.
        RankManager manager = Ranks(0);
        Assert.Equal("rank1", manager.GetUserRank(-5).displayedName);
        Assert.Equal("rank2", manager.GetUserRank(100).displayedName);
        Assert.Equal(1, manager.GetUserRankIdx(249));
        Assert.Equal(2, manager.GetUserRankIdx(500));
        Assert.Equal("rank3", manager.GetUserRank(900).displayedName);
    }

    [Fact]
    public void PlayersRankConfigTunesTheBotAndTheRound()
    {
        RankManager manager = Ranks(120);
        BotBehaviour bot = manager.botBehaviour;
        Assert.Equal(45, bot.catchManager.gameTime);
        // Expected values given the config's bot_time and bot_caught fields; the catch manager's
        // timeouts take time_p1 and time_p2.
        Assert.Equal(new Vector2(3, 5), bot.timeToWait);
        Assert.Equal(new Vector2(4, 6), bot.timeToCatch);
        Assert.Equal(9, bot.catchManager.zoomTimeout);
        Assert.Equal(7, bot.catchManager.indicatorsTimeout);
    }

    [Fact]
    public void AScoreInAGapBetweenRanksKeepsTheRoundSettings()
    {
        // With rank2 starting at 150, 120 falls between ranks: lookup gives null, the table still
        // holds three ranks, and gameTime is not the config's 45.
        RankManager manager = Ranks(120, 150);
        Assert.Null(manager.GetUserRank(120));
        Assert.Equal(3, manager.rankTable.Length);
        Assert.NotEqual(45, manager.botBehaviour.catchManager.gameTime);
    }
}
