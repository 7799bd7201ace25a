/*
 * Keeps the player's game statistics, the server rank table and a rating-sorted table of all
 * users, and tunes the bot and match settings from the player's rank. LoadLocalUserScores waits
 * for GameServices and a local user, clears the counters and asks the server for user info. The
 * reply fills the counters and total score, then requests the rank table. RanksReceived builds
 * rankTable and applies the config of the rank that totalScore falls in, so the score has to be
 * set first. GetUserRank and GetUserRankIdx map a score onto rankTable and need it non-empty. Two
 * handlers take leaderboard scores by leaderboard name: one fills the local counters, the other
 * merges all users into usersScores and saves them as JSON.
 */
using Assets.Scripts.Photon.Structs;
using EasyMobile;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class RankManager : Singleton<RankManager>
{
    protected RankManager() { }

    /// <summary>
    /// Both events start with an empty handler, so invoking them needs no null check even when
    /// nothing has subscribed.
    /// </summary>
    public event UnityAction AllUsersScoresLoad = () => {  };
    public event UnityAction AllUsersScoresLoaded = () => {  };
    public UserRank[] rankTable;
    public string json;
    public List<UserScore> usersScores;
    /// <summary>
    /// Every score received by OnGlobalScoreLoaded, paired with its leaderboard name; entries are
    /// only added, so each call rebuilds users from all scores so far.
    /// </summary>
    public List<KeyValuePair<string, IScore>> allScores;
    private List<string> usersIDs;
    public BotBehaviour botBehaviour;
    private long totalGamesScore;
    public long catchedFixiesScore;
    public long winGamesScore;
    public long defeatGamesScore;
    public long defeatNullScore;
    public long drawGamesScore;

    /// <summary>
    /// Each flag is set when its leaderboard returned a score and is cleared at the start of each
    /// local load; the null-defeats counter has no such flag.
    /// </summary>
    public bool totalGamesScoreLoaded;
    public bool catchedFixiesScoreLoaded;
    public bool winGamesScoreLoaded;
    public bool defeatGamesScoreLoaded;
    public bool drawGamesScoreLoaded;

    public long TotalGamesScore
    {
        get => totalGamesScore;
        set { totalGamesScore = value;
        }
    }

    public long CatchedFixiesScore
    {
        get { return catchedFixiesScore; }
        set { catchedFixiesScore = value;
        }
    }

    public long WinGamesScore
    {
        get { return winGamesScore; }
        set { winGamesScore = value;
        }
    }

    public long DefeatGamesScore
    {
        get { return defeatGamesScore; }
        set { defeatGamesScore = value;
        }
    }

    public long DefeatNullScore
    {
        get { return defeatNullScore; }
        set { defeatNullScore = value;
        }
    }

    public long DrawGamesScore
    {
        get { return drawGamesScore; }
        set { drawGamesScore = value;
        }
    }

    public int totalScore;
    public int preGameScore;
    public int enemyNetTotalScore;

    public RatingTableCalculator ratingTableCalculator;


    public int TotalScore
    {
        get { return totalScore; }
        set { totalScore = value; }
    }

    /// <summary>
    /// Copies the server statistics into the counters before requesting ranks, because
    /// RanksReceived picks the bot config from totalScore.
    /// </summary>
    private void Instance_OnReceiveUserInfo(APIManager.UserInfoContainer response)
    {
        CatchedFixiesScore = response.userInfo.catchedFixies;
        TotalGamesScore = response.userInfo.totalGames;
        DrawGamesScore = response.userInfo.draws;
        WinGamesScore = response.userInfo.wins;
        DefeatGamesScore = response.userInfo.defeats;
        TotalScore = response.userInfo.totalScore;
        Singleton<APIManager>.Instance.GetRanks(RanksReceived);
    }

    /// <summary>
    /// When the local scores have loaded, raises AllUsersScoresLoad through LoadAllUsersScores; a
    /// false argument does nothing.
    /// </summary>
    private void RankManager_LocalUserScoreLoaded(bool loaded)
    {
        if(loaded)
        {
            LoadAllUsersScores();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// Counts consecutive failed rank replies; reset to 0 on success or when Retry returns false.
    /// </summary>
    private int ranksAttempt;

    public void GetRanks()
    {
        Singleton<APIManager>.Instance.GetRanks(RanksReceived);
    }

    public void RanksReceived(APIManager.Ranks ranks)
    {
        // A missing or empty list asks again (a few times after a delay), so rankTable is only
        // ever replaced by a non-empty table, which GetUserRank relies on.
        if(ranks == null || ranks.ranks == null || ranks.ranks.Length == 0)
        {
            // Retry returning true counts one more attempt for the next reply; false resets the
            // count so a later GetRanks starts again from zero.
            ranksAttempt = Singleton<APIManager>.Instance.Retry(this, ranksAttempt, GetRanks) ? ranksAttempt + 1 : 0;
            return;
        }
        ranksAttempt = 0;
        List<UserRank> userRanks = new List<UserRank>();
        for (int i = 0; i < ranks.ranks.Length; i++)
        {
            var rank = ranks.ranks[i];
            UserRank userRank = new UserRank();
            // The name holds the id as text, while displayedName holds the server's name for the
            // rank.
            userRank.name = rank.id.ToString();
            userRank.displayedName = rank.name;
            // GetUserRank reads these ranges as half-open: points_from included, points_to
            // excluded, except at the top of the last rank.
            userRank.pointsRange = new Vector2Int(rank.points_from, rank.points_to);
            userRank.serialNumber = rank.id;
            
            userRank.textColor = Color.white;
            if(rank.config != null) { 
                userRank.config = rank.config;
            }

            userRanks.Add(userRank);
        }
        rankTable = userRanks.ToArray();

        var playerRank = GetUserRank(totalScore);
        // If the player's score is in no rank or the rank has no config, the bot and match
        // settings keep their previous values.
        if(playerRank == null || playerRank.config == null)
        {
            return;
        }

        var config = playerRank.config;
        botBehaviour.catchManager.gameTime = config.match_time;
        // Both wait bounds share bot_time0 as a base: bot_time0 2, bot_time1 1 and bot_time2 3
        // give x = 3 and y = 5.
        botBehaviour.timeToWait.x = config.bot_time0 + config.bot_time1;
        botBehaviour.timeToWait.y = config.bot_time0 + config.bot_time2;
        botBehaviour.timeToCatch.x = config.bot_caught1;
        botBehaviour.timeToCatch.y = config.bot_caught2;
        botBehaviour.catchManager.freezeDuration = config.time_cover;
        botBehaviour.catchManager.zoomTimeout = config.time_p1;
        botBehaviour.catchManager.indicatorsTimeout = config.time_p2;
    }

    /// <summary>
    /// Clamps the score to the span of the whole table, so scores below the first rank land in it
    /// and scores at or above the last upper bound return the last rank. Other scores take the rank
    /// whose [x, y) range holds them; with overlapping ranges the later one wins, and a score in a
    /// gap gets null. With ranks [0,100) and [100,250): 300 clamps to 250 and returns the second,
    /// -5 becomes 0 and returns the first, 100 returns the second.
    /// </summary>
    public UserRank GetUserRank(int score)
    {
        UserRank result = null;
        int minScore = rankTable[0].pointsRange.x;
        int maxScore = rankTable[rankTable.Length - 1].pointsRange.y;

        int clampedScore = Mathf.Clamp(score, minScore, maxScore);

        if(clampedScore == maxScore)
        {
            return rankTable[rankTable.Length - 1];
        }
        for (int i = 0; i < rankTable.Length; i++)
        {
            UserRank ur = rankTable[i];
            if (clampedScore >= ur.pointsRange.x && clampedScore < ur.pointsRange.y) { result = ur; }
        }
        return result;
    }

    /// <summary>
    /// Same search as GetUserRank but yields the index, with -1 for a score in a gap; StarsPanel
    /// turns index + 1 into its fill fraction.
    /// </summary>
    public int GetUserRankIdx(int score)
    {
        int result = -1;
        int minScore = rankTable[0].pointsRange.x;
        int maxScore = rankTable[rankTable.Length - 1].pointsRange.y;

        int clampedScore = Mathf.Clamp(score, minScore, maxScore);

        if (clampedScore == maxScore)
        {
            return rankTable.Length - 1;
        }
        for (int i = 0; i < rankTable.Length; i++)
        {
            UserRank ur = rankTable[i];
            if (clampedScore >= ur.pointsRange.x && clampedScore < ur.pointsRange.y) { result = i; }
        }
        return result;
    }

    public void LoadLocalUserScores()
    {
        StartCoroutine(loadLocalUserScores());
    }

    /// <summary>
    /// Waits one frame, then until GameServices is initialized, before resetting. The counters are
    /// zeroed before the local user exists, so readers see zeros until the user info reply arrives.
    /// </summary>
    IEnumerator loadLocalUserScores()
    {
        yield return null;
        while (!GameServices.IsInitialized())
        {
            yield return null;
        }

        totalGamesScoreLoaded = false;
        catchedFixiesScoreLoaded = false;
        winGamesScoreLoaded = false;
        defeatGamesScoreLoaded = false;
        drawGamesScoreLoaded = false;

        totalGamesScore = 0;
        catchedFixiesScore = 0;
        winGamesScore = 0;
        defeatGamesScore = 0;
        drawGamesScore = 0;
        defeatNullScore = 0;

        while (GameServices.LocalUser == null)
        {
            yield return null;
        }

        GetUserInfo();
    }

    /// <summary>
    /// attempt travels with each retry closure, so every repeat hands Retry a count one higher than
    /// the last.
    /// </summary>
    public void GetUserInfo(int attempt = 0)
    {
        Singleton<APIManager>.Instance.GetUserInfo(Singleton<APIManager>.Instance.GetUserId(), response =>
        {
            // A null response or a null userInfo requests again, a few times after a delay.
            if (response == null || response.userInfo == null)
            {
                Singleton<APIManager>.Instance.Retry(this, attempt, () => GetUserInfo(attempt + 1));
                return;
            }

            Instance_OnReceiveUserInfo(response);
        });
    }

    /// <summary>
    /// Stores one leaderboard score under the leaderboard's name. A null score sets the counter to
    /// 0 but leaves its loaded flag unchanged, because the break leaves the switch before the flag
    /// line. Names not listed are ignored.
    /// </summary>
    private void OnLocalUserScoreLoaded(string leaderboardName, IScore score)
    {
        switch (leaderboardName)
        {
            case "Количество пойманных фиксиков":
                {
                    if (score == null)
                    {
                        CatchedFixiesScore = 0;
                        break;
                    }
                    CatchedFixiesScore = score.value;
                    catchedFixiesScoreLoaded = true;
                }
                break;
            case "Количество пройденных игр":
                {
                    if (score == null)
                    {
                        TotalGamesScore = 0;
                        break;
                    }
                    TotalGamesScore = score.value;
                    totalGamesScoreLoaded = true;
                }
                break;
            case "Ничьи":
                {
                    if (score == null)
                    {
                        DrawGamesScore = 0;
                        break;
                    }
                    DrawGamesScore = score.value;
                    drawGamesScoreLoaded = true;
                }
                break;
            case "Победы":
                {
                    if (score == null)
                    {
                        WinGamesScore = 0;
                        break;
                    }
                    WinGamesScore = score.value;
                    winGamesScoreLoaded = true;
                }
                break;
            case "Поражения":
                {
                    if (score == null)
                    {
                        DefeatGamesScore = 0;
                        break;
                    }
                    DefeatGamesScore = score.value;
                    defeatGamesScoreLoaded = true;
                }
                break;
            case "Поражений при нулевом рейтинге":
                {
                    if (score == null)
                    {
                        DefeatNullScore = 0;
                        break;
                    }
                    DefeatNullScore = score.value;
                }
                break;
            default:
                break;
        }
    }

    public void LoadAllUsersScores()
    {
        AllUsersScoresLoad();
    }

    /// <summary>
    /// Merges a batch of leaderboard scores into per-user rows. Because allScores keeps entries
    /// from every earlier call, each user's row is rebuilt from all of them; if one user has two
    /// entries for the same leaderboard, the later one in allScores wins.
    /// </summary>
    private void OnGlobalScoreLoaded(string leaderboardName, IScore[] scores)
    {
        foreach (var item in scores)
        {
            allScores.Add(new KeyValuePair<string, IScore>(leaderboardName, item));
        }
        foreach (var item in allScores)
        {
            // Collects each user ID once, in the order first seen.
            if(!usersIDs.Contains(item.Value.userID)) { usersIDs.Add(item.Value.userID); }
        }

        foreach (var userID in usersIDs)
        {
            var userScore = new UserScore();
            userScore.userID = userID;
            
            foreach (var item in allScores)
            {
                if(item.Value.userID==userID)
                {
                    switch (item.Key)
                    {
                        case "Количество пойманных фиксиков":
                            userScore.catchedFixies = item.Value.value;
                            break;
                        case "Количество пройденных игр":
                            userScore.totalGames = item.Value.value;
                            break;
                        case "Ничьи":
                            userScore.draws = item.Value.value;
                            break;
                        case "Победы":
                            userScore.wins = item.Value.value;
                            break;
                        case "Поражения":
                            userScore.defeats = item.Value.value;
                            break;
                        case "Поражений при нулевом рейтинге":
                            userScore.nullDefeats = item.Value.value;
                            break;

                        default:
                            break;
                    }
                }
            }
            // The rating comes only from the six counters through ratingTableCalculator; a
            // leaderboard with no entry for this user leaves that counter at its default.
            userScore.totalScore = Singleton<RankManager>.Instance.ratingTableCalculator.GetScore(userScore.totalGames, userScore.catchedFixies, userScore.wins, userScore.defeats, userScore.draws, userScore.nullDefeats);

            // Users are matched by userID. An existing entry takes the totals rebuilt from all
            // scores so far and its rating is recomputed instead of gaining a second row.
            var found = false;
            foreach (var storedScore in usersScores)
            {
                if(storedScore.userID == userID)
                {
                    found = true;
                    storedScore.totalGames = userScore.totalGames;
                    storedScore.wins = userScore.wins;
                    storedScore.defeats = userScore.defeats;
                    storedScore.draws = userScore.draws;
                    storedScore.catchedFixies = userScore.catchedFixies;
                    storedScore.nullDefeats = userScore.nullDefeats;
                    storedScore.totalScore = Singleton<RankManager>.Instance.ratingTableCalculator.GetScore(storedScore.totalGames, storedScore.catchedFixies, storedScore.wins, storedScore.defeats, storedScore.draws, storedScore.nullDefeats);
                }
            }
            if(!found) { usersScores.Add(userScore); }

            // Sorting and saving run once per user inside the loop, so the file is rewritten each
            // time and the last write holds the full list, highest rating first.
            usersScores = (from u in usersScores orderby u.totalScore descending select u).ToList();
            UsersScoresContainer container = new UsersScoresContainer();
            container.userScores = usersScores;
            // This local json leaves the public json field unchanged.
            string json = JsonUtility.ToJson(container);
            // Overwrites usersScores.txt in the app's persistent data folder.
            File.WriteAllText(Application.persistentDataPath + "/usersScores.txt", json);
        }
    }
    /// <summary>
    /// JsonUtility needs an object at the top level, so the list is wrapped in this container for
    /// saving.
    /// </summary>
    [System.Serializable]
    public class UsersScoresContainer
    {
        public List<UserScore> userScores;
    }

    public void RaiseLocalUserScoreLoaded(bool arg)
    {
        
    }
}
