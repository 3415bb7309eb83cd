// Stand-in for the Steam client and servers behind Steamworks.NET: the in-memory state (user, achievements, leaderboards, cloud files) and the settings and inspection helpers for the host and tests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    /// <summary>
    /// Settings: STEAM_NOT_RUNNING ("1" or "true") makes Steam not running; STEAM_PERSONA_NAME is
    /// the user's persona name ("Player" when unset). Both are read at each use. The state lives
    /// for the whole process (as Steam's servers outlive a game session) until Reset.
    /// </summary>
    public static class InMemorySteam
    {
        internal sealed class Entry
        {
            public CSteamID User;
            public int Score;
            public int[] Details;
            public long Order;
        }

        internal sealed class Leaderboard
        {
            public string Name;
            public SteamLeaderboard_t Handle;
            public readonly List<Entry> Entries = new List<Entry>();

            /// <summary>Best score first; equal scores keep the order they were reached in.</summary>
            public List<Entry> Ranked()
            {
                return Entries.OrderByDescending(e => e.Score).ThenBy(e => e.Order).ToList();
            }

            /// <summary>The 1-based global rank of user, or 0 when the user has no entry.</summary>
            public int RankOf(CSteamID user)
            {
                return Ranked().FindIndex(e => e.User == user) + 1;
            }
        }

        internal static readonly Dictionary<string, bool> Achievements = new Dictionary<string, bool>();
        internal static readonly HashSet<string> Stored = new HashSet<string>();
        internal static readonly List<Leaderboard> Leaderboards = new List<Leaderboard>();
        internal static readonly Dictionary<ulong, (LeaderboardEntry_t Entry, int[] Details)[]> Downloads = new Dictionary<ulong, (LeaderboardEntry_t, int[])[]>();
        internal static readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        internal static ulong LastDownloadHandle;
        internal static long LastEntryOrder;

        /// <summary>The signed-in user (there are no friends).</summary>
        public static readonly CSteamID LocalUser = new CSteamID(76561197960265729UL);

        public static bool IsRunning
        {
            get
            {
                var value = Environment.GetEnvironmentVariable("STEAM_NOT_RUNNING");
                return !(value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase));
            }
        }

        public static string PersonaName
        {
            get
            {
                var value = Environment.GetEnvironmentVariable("STEAM_PERSONA_NAME");
                return string.IsNullOrEmpty(value) ? "Player" : value;
            }
        }

        /// <summary>Achievements sent to Steam by StoreStats.</summary>
        public static IReadOnlyCollection<string> StoredAchievements => Stored;

        /// <summary>The user's score on the named leaderboard, or null without an entry.</summary>
        public static int? GetScore(string leaderboardName)
        {
            var board = Leaderboards.Find(b => b.Name == leaderboardName);
            var entry = board?.Entries.Find(e => e.User == LocalUser);
            return entry?.Score;
        }

        /// <summary>A copy of the remote-storage file, or null when it does not exist.</summary>
        public static byte[] ReadCloudFile(string fileName)
        {
            return Files.TryGetValue(fileName, out var data) ? (byte[])data.Clone() : null;
        }

        /// <summary>Calls made but not yet completed by SteamAPI.RunCallbacks.</summary>
        public static int PendingCallResults => SteamAPI.PendingCount;

        /// <summary>Forgets everything: achievements, leaderboards, files and pending calls.</summary>
        public static void Reset()
        {
            Achievements.Clear();
            Stored.Clear();
            Leaderboards.Clear();
            Downloads.Clear();
            Files.Clear();
            SteamAPI.Reset();
        }

        /// <summary>Steamworks.NET refuses every call while Steam is not initialized.</summary>
        internal static void EnsureRunning()
        {
            if (!IsRunning)
            {
                throw new InvalidOperationException("Steamworks is not initialized.");
            }
        }

        internal static Leaderboard FindBoard(SteamLeaderboard_t handle)
        {
            return Leaderboards.Find(b => b.Handle.m_SteamLeaderboard == handle.m_SteamLeaderboard);
        }
    }
}
