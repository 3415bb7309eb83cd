// Stand-in for Steamworks.NET's SteamRemoteStorage (in-memory Steam Cloud for this build): files written and read asynchronously.
using System;

namespace Steamworks
{
    public static class SteamRemoteStorage
    {
        private const uint MaxFileSize = 100 * 1024 * 1024;

        /// <summary>The file's size in bytes, 0 when it does not exist.</summary>
        public static int GetFileSize(string pchFile)
        {
            InMemorySteam.EnsureRunning();
            return pchFile != null && InMemorySteam.Files.TryGetValue(pchFile, out var data) ? data.Length : 0;
        }

        /// <summary>
        /// Copies the first cubData bytes now and writes them to the file when the call
        /// completes. Invalid for a missing name or data, or more bytes than given or allowed.
        /// </summary>
        public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData)
        {
            InMemorySteam.EnsureRunning();
            if (string.IsNullOrEmpty(pchFile) || pvData == null || cubData > pvData.Length || cubData > MaxFileSize)
            {
                return SteamAPICall_t.Invalid;
            }

            var bytes = new byte[cubData];
            Array.Copy(pvData, bytes, cubData);
            return SteamAPI.Queue(handle =>
            {
                InMemorySteam.Files[pchFile] = bytes;
                return new RemoteStorageFileWriteAsyncComplete_t { m_eResult = EResult.k_EResultOK };
            });
        }

        /// <summary>
        /// Reads cubToRead bytes from nOffset. Invalid when the file does not exist or the range
        /// goes past its end. (The game does not call FileReadAsyncComplete, so the bytes read are
        /// not handed out; InMemorySteam.ReadCloudFile shows the file.)
        /// </summary>
        public static SteamAPICall_t FileReadAsync(string pchFile, uint nOffset, uint cubToRead)
        {
            InMemorySteam.EnsureRunning();
            if (pchFile == null || !InMemorySteam.Files.TryGetValue(pchFile, out var data) || (ulong)nOffset + cubToRead > (ulong)data.Length)
            {
                return SteamAPICall_t.Invalid;
            }

            return SteamAPI.Queue(handle =>
            {
                var length = InMemorySteam.Files.TryGetValue(pchFile, out var current) ? current.Length : 0;
                var read = length > nOffset ? Math.Min(cubToRead, (uint)length - nOffset) : 0u;
                return new RemoteStorageFileReadAsyncComplete_t
                {
                    m_hFileReadAsync = handle,
                    m_eResult = EResult.k_EResultOK,
                    m_nOffset = nOffset,
                    m_cubRead = read,
                };
            });
        }
    }
}
