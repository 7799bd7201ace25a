using System;

namespace Assets.Scripts.Photon.Structs
{
    /// <summary>
    /// One user's leaderboard totals and the rating worked out from them.
    /// </summary>
    [Serializable]
    public class UserScore
    {
        public string userID;
        public long catchedFixies;
        public long totalGames;
        public long draws;
        public long wins;
        public long defeats;
        public long nullDefeats;
        public long totalScore;
    }
}
