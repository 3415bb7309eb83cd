// Stand-in for Steamworks.NET's handle and id types (SteamAPICall_t, CSteamID, SteamLeaderboard_t, SteamLeaderboardEntries_t) and the enums the game uses.
using System;

namespace Steamworks
{
    /// <summary>
    /// Steamworks.NET's EResult has many more values.
    /// </summary>
    public enum EResult
    {
        k_EResultOK = 1,
    }

    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0,
        k_ELeaderboardDataRequestGlobalAroundUser = 1,
        k_ELeaderboardDataRequestFriends = 2,
    }

    /// <summary>
    /// Only KeepBest exists here; Steamworks.NET also defines None and ForceUpdate.
    /// </summary>
    public enum ELeaderboardUploadScoreMethod
    {
        k_ELeaderboardUploadScoreMethodKeepBest = 1,
    }

    public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0x0);

        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }

        public static bool operator ==(SteamAPICall_t x, SteamAPICall_t y)
        {
            return x.m_SteamAPICall == y.m_SteamAPICall;
        }

        public static bool operator !=(SteamAPICall_t x, SteamAPICall_t y)
        {
            return !(x == y);
        }

        public bool Equals(SteamAPICall_t other)
        {
            return m_SteamAPICall == other.m_SteamAPICall;
        }

        public override bool Equals(object other)
        {
            return other is SteamAPICall_t call && Equals(call);
        }

        public override int GetHashCode()
        {
            return m_SteamAPICall.GetHashCode();
        }

        public override string ToString()
        {
            return m_SteamAPICall.ToString();
        }
    }

    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public static bool operator ==(CSteamID x, CSteamID y)
        {
            return x.m_SteamID == y.m_SteamID;
        }

        public static bool operator !=(CSteamID x, CSteamID y)
        {
            return !(x == y);
        }

        public bool Equals(CSteamID other)
        {
            return m_SteamID == other.m_SteamID;
        }

        public override bool Equals(object other)
        {
            return other is CSteamID id && Equals(id);
        }

        public override int GetHashCode()
        {
            return m_SteamID.GetHashCode();
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    /// <summary>
    /// Unlike in Steamworks.NET, this struct has no == operator.
    /// </summary>
    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;

        public SteamLeaderboard_t(ulong value)
        {
            m_SteamLeaderboard = value;
        }
    }

    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;

        public SteamLeaderboardEntries_t(ulong value)
        {
            m_SteamLeaderboardEntries = value;
        }
    }
}
