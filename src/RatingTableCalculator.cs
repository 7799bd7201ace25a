using System;

namespace Assets.Scripts.Photon.Structs
{
    /// <summary>
    /// Turns a user's totals into a rating: a weighted sum. The default weights follow the game
    /// server (win +3, draw +1, defeat -1, but a defeat at zero rating costs nothing).
    /// </summary>
    [Serializable]
    public class RatingTableCalculator
    {
        public long totalGameWeight = 0;
        public long catchedFixieWeight = 0;
        public long winWeight = 3;
        public long defeatWeight = -1;
        public long drawWeight = 1;
        public long nullDefeatWeight = 1;

        public long GetScore(long totalGames, long catchedFixies, long wins, long defeats, long draws, long nullDefeats)
        {
            return totalGames * totalGameWeight
                + catchedFixies * catchedFixieWeight
                + wins * winWeight
                + defeats * defeatWeight
                + draws * drawWeight
                + nullDefeats * nullDefeatWeight;
        }
    }
}
