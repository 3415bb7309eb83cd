using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.Steam
{
    /// <summary>
    /// A value type holding one row of leaderboard data.
    /// </summary>
    public struct LeaderboardData
    {
        public string username;
        public int    rank;
        public int    score;
    }
}
