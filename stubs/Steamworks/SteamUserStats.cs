// Stand-in for Steamworks.NET's SteamUserStats (in-memory Steam client for this build): achievements and leaderboards of the local user.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private const int MaxDetails = 64;

        /// <summary>The user's stats are already held in memory, so the request always succeeds.</summary>
        public static bool RequestCurrentStats()
        {
            InMemorySteam.EnsureRunning();
            // No UserStatsReceived_t callback follows, unlike Steam.
            return true;
        }

        /// <summary>Reads the local state, including achievements set but not yet stored.</summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            InMemorySteam.EnsureRunning();
            pbAchieved = false;
            if (string.IsNullOrEmpty(pchName))
            {
                return false;
            }

            pbAchieved = InMemorySteam.Achievements.TryGetValue(pchName, out var achieved) && achieved;
            return true;
        }

        /// <summary>Sets the achievement locally; StoreStats sends it to Steam.</summary>
        public static bool SetAchievement(string pchName)
        {
            InMemorySteam.EnsureRunning();
            if (string.IsNullOrEmpty(pchName))
            {
                return false;
            }

            InMemorySteam.Achievements[pchName] = true;
            return true;
        }

        public static bool StoreStats()
        {
            InMemorySteam.EnsureRunning();
            // The achievements are stored at once, with no UserStatsStored_t callback, unlike
            // Steam.
            foreach (var achievement in InMemorySteam.Achievements)
            {
                if (achievement.Value)
                {
                    InMemorySteam.Stored.Add(achievement.Key);
                }
            }
            return true;
        }

        /// <summary>"name" gives the achievement's name (its API name here), "hidden" "0", any other key "".</summary>
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            InMemorySteam.EnsureRunning();
            if (string.IsNullOrEmpty(pchName))
            {
                return "";
            }

            switch (pchKey)
            {
                case "name":
                    return pchName;
                case "hidden":
                    return "0";
                default:
                    return "";
            }
        }

        /// <summary>Finds the leaderboard, creating it (higher scores first) when it does not exist yet.</summary>
        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            InMemorySteam.EnsureRunning();
            if (string.IsNullOrEmpty(pchLeaderboardName) || pchLeaderboardName.Length > 128)
            {
                return SteamAPICall_t.Invalid;
            }

            // Steam's FindLeaderboard does not create a missing board and reports it not found;
            // only FindOrCreateLeaderboard creates one.
            return SteamAPI.Queue(handle =>
            {
                var board = InMemorySteam.Leaderboards.Find(b => b.Name == pchLeaderboardName);
                if (board == null)
                {
                    board = new InMemorySteam.Leaderboard
                    {
                        Name = pchLeaderboardName,
                        Handle = new SteamLeaderboard_t((ulong)InMemorySteam.Leaderboards.Count + 1),
                    };
                    InMemorySteam.Leaderboards.Add(board);
                }

                return new LeaderboardFindResult_t { m_hSteamLeaderboard = board.Handle, m_bLeaderboardFound = 1 };
            });
        }

        /// <summary>
        /// Uploads the user's score with KeepBest: a score not above the stored one leaves the
        /// entry as it is and reports m_bScoreChanged 0.
        /// </summary>
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            InMemorySteam.EnsureRunning();
            var count = Math.Min(Math.Min(cScoreDetailsCount, pScoreDetails?.Length ?? 0), MaxDetails);
            var details = pScoreDetails == null || count <= 0 ? Array.Empty<int>() : pScoreDetails.Take(count).ToArray();

            return SteamAPI.Queue(handle =>
            {
                var result = new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore };
                var board = InMemorySteam.FindBoard(hSteamLeaderboard);
                if (board == null)
                {
                    return result;
                }

                var user = InMemorySteam.LocalUser;
                var previousRank = board.RankOf(user);
                var entry = board.Entries.Find(e => e.User == user);
                // The method argument is ignored: every upload acts as KeepBest, even where Steam
                // would force the update.
                var changed = entry == null || nScore > entry.Score;
                if (changed)
                {
                    if (entry == null)
                    {
                        entry = new InMemorySteam.Entry { User = user };
                        board.Entries.Add(entry);
                    }

                    entry.Score = nScore;
                    entry.Details = details;
                    entry.Order = ++InMemorySteam.LastEntryOrder;
                }

                result.m_bSuccess = 1;
                result.m_bScoreChanged = (byte)(changed ? 1 : 0);
                result.m_nGlobalRankPrevious = previousRank;
                result.m_nGlobalRankNew = board.RankOf(user);
                return result;
            });
        }

        /// <summary>
        /// Global: the entries ranked nRangeStart..nRangeEnd (1-based). GlobalAroundUser: the
        /// entries from nRangeStart to nRangeEnd ranks around the user's (shifted to stay inside
        /// the board, none when the user has no entry). Friends: the user's own entry (no friends),
        /// range ignored. Entries come with their global ranks, best first.
        /// </summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            InMemorySteam.EnsureRunning();
            return SteamAPI.Queue(handle =>
            {
                var board = InMemorySteam.FindBoard(hSteamLeaderboard);
                var ranked = board?.Ranked() ?? new List<InMemorySteam.Entry>();
                int first, last;
                switch (eLeaderboardDataRequest)
                {
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
                        first = Math.Max(1, nRangeStart);
                        last = Math.Min(ranked.Count, nRangeEnd);
                        break;
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
                        var userRank = ranked.FindIndex(e => e.User == InMemorySteam.LocalUser) + 1;
                        first = userRank + nRangeStart;
                        last = userRank + nRangeEnd;
                        if (first < 1)
                        {
                            last += 1 - first;
                            first = 1;
                        }
                        if (last > ranked.Count)
                        {
                            first = Math.Max(1, first - (last - ranked.Count));
                            last = ranked.Count;
                        }
                        if (userRank == 0)
                        {
                            last = 0;
                        }
                        break;
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
                        first = 1;
                        last = ranked.Count;
                        break;
                    default:
                        first = 1;
                        last = 0;
                        break;
                }

                var entries = new List<(LeaderboardEntry_t, int[])>();
                for (var rank = first; rank <= last; rank++)
                {
                    var entry = ranked[rank - 1];
                    if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends && entry.User != InMemorySteam.LocalUser)
                    {
                        continue;
                    }

                    entries.Add((new LeaderboardEntry_t
                    {
                        m_steamIDUser = entry.User,
                        m_nGlobalRank = rank,
                        m_nScore = entry.Score,
                        m_cDetails = entry.Details.Length,
                    }, entry.Details));
                }

                var entriesHandle = new SteamLeaderboardEntries_t(++InMemorySteam.LastDownloadHandle);
                InMemorySteam.Downloads[entriesHandle.m_SteamLeaderboardEntries] = entries.ToArray();
                return new LeaderboardScoresDownloaded_t
                {
                    m_hSteamLeaderboard = hSteamLeaderboard,
                    m_hSteamLeaderboardEntries = entriesHandle,
                    m_cEntryCount = entries.Count,
                };
            });
        }

        /// <summary>Reads entry index of a download; pDetails receives up to cDetailsMax of its details.</summary>
        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            InMemorySteam.EnsureRunning();
            pLeaderboardEntry = default;
            if (!InMemorySteam.Downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out var entries) || index < 0 || index >= entries.Length)
            {
                return false;
            }

            pLeaderboardEntry = entries[index].Entry;
            if (pDetails != null)
            {
                var details = entries[index].Details;
                Array.Copy(details, pDetails, Math.Max(0, Math.Min(Math.Min(cDetailsMax, pDetails.Length), details.Length)));
            }
            return true;
        }
    }
}
