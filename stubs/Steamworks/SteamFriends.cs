// Stand-in for Steamworks.NET's SteamFriends (in-memory Steam client for this build): the user's persona name; the user has no friends.
namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            InMemorySteam.EnsureRunning();
            return InMemorySteam.PersonaName;
        }

        /// <summary>The name of a known user; only the local user is known.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            InMemorySteam.EnsureRunning();
            return steamIDFriend == InMemorySteam.LocalUser ? InMemorySteam.PersonaName : "[unknown]";
        }
    }
}
