/*
 * Connects the game to Steam through Steamworks: a startup check with a greeting, achievement
 * syncing, cloud save and read, and leaderboard upload and query. Most entry points first check
 * SteamManager.Initialized and do nothing, or show a message, when Steam is not ready.
 * Achievements depend on InitAchievements supplying the UnlockManager, and the leaderboard methods
 * depend on GetAllLeaderboardReferences having filled the 21 leaderboard fields. Cloud save and
 * read report their outcome later through CallResult handlers, and leaderboard queries hand their
 * results to a callback passed in, not as return values.
 */
using System;
using System.Collections.Generic;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.UI;
using _ValsaDex.Scripts.Unlocks;
using Steamworks;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Debug = UnityEngine.Debug;

namespace _ValsaDex.Scripts.Steam
{
    public class SteamHelper : MonoBehaviour
    {
        /// <summary>
        /// One reference per Steam leaderboard: the highest-level board plus a most-kills board for
        /// each of five worlds and four run modes; all are null until GetAllLeaderboardReferences
        /// runs.
        /// </summary>
        private LeaderboardReference PlaytestHighestLevel;
        private LeaderboardReference PlaytestWorldOneMostKillsInClassic;
        private LeaderboardReference PlaytestWorldOneMostKillsInRandom;
        private LeaderboardReference PlaytestWorldOneMostKillsInPlanned;
        private LeaderboardReference PlaytestWorldOneMostKillsInDIY;
        private LeaderboardReference PlaytestWorldTwoMostKillsInClassic;
        private LeaderboardReference PlaytestWorldTwoMostKillsInRandom;
        private LeaderboardReference PlaytestWorldTwoMostKillsInPlanned;
        private LeaderboardReference PlaytestWorldTwoMostKillsInDIY;
        private LeaderboardReference PlaytestWorldThreeMostKillsInClassic;
        private LeaderboardReference PlaytestWorldThreeMostKillsInRandom;
        private LeaderboardReference PlaytestWorldThreeMostKillsInPlanned;
        private LeaderboardReference PlaytestWorldThreeMostKillsInDIY;
        private LeaderboardReference PlaytestWorldFourMostKillsInClassic;
        private LeaderboardReference PlaytestWorldFourMostKillsInRandom;
        private LeaderboardReference PlaytestWorldFourMostKillsInPlanned;
        private LeaderboardReference PlaytestWorldFourMostKillsInDIY;
        private LeaderboardReference PlaytestWorldFiveMostKillsInClassic;
        private LeaderboardReference PlaytestWorldFiveMostKillsInRandom;
        private LeaderboardReference PlaytestWorldFiveMostKillsInPlanned;
        private LeaderboardReference PlaytestWorldFiveMostKillsInDIY;

        /// <summary>
        /// Becomes true only after a successful Init; Init never sets it back to false.
        /// </summary>
        public bool IsInit { get; private set; }
        /// <summary>
        /// Set from SteamFriends.GetPersonaName during Init; null until Init succeeds.
        /// </summary>
        public string SteamPersonaName { get; private set;}

        /// <summary>
        /// Returns true and greets the player by Steam name when the client is ready, false with an
        /// on-screen message otherwise.
        /// </summary>
        public bool Init()
        {
            // Returns false before touching SteamFriends, leaving IsInit and SteamPersonaName as
            // they were.
            if (!SteamManager.Initialized)
            {
                GlobalMessageManager.Instance.Show("Steam is not initialized!", 10);
                return false;
            }

            IsInit = true;
            SteamPersonaName = SteamFriends.GetPersonaName();
            // The greeting goes both to the on-screen message manager and to the Unity log.
            var joinMessage = $"Welcome {SteamPersonaName}!";
            GlobalMessageManager.Instance.Show(joinMessage);
            Debug.Log(joinMessage);
            return IsInit= true;
        }

        #region Achievements
        /// <summary>
        /// Achievement IDs set during the current CheckAchievements pass; rebuilt on each pass, so
        /// it is null until a pass gets past the stats request.
        /// </summary>
        private List<string> _unlocked;
        private UnlockManager _unlockManager;
        /// <summary>
        /// Stores the manager and runs a check at once; later calls to CheckAchievements reuse the
        /// stored manager.
        /// </summary>
        public void InitAchievements(UnlockManager unlockManager)
        {
            _unlockManager = unlockManager;
            CheckAchievements();
        }
        
        /// <summary>
        /// Pushes achievements to Steam for each unlock whose Skip flag is set, then commits them
        /// with StoreStats. Returns early with nothing changed when no manager was given, Steam is
        /// not initialized or the current stats request fails.
        /// </summary>
        public void CheckAchievements()
        {
            // A missing manager means InitAchievements has not run, so there is no unlock list to
            // check.
            if (_unlockManager == null)
                return;

            if (!SteamManager.Initialized)
                return;

            // RequestCurrentStats must succeed before GetAchievement and SetAchievement can be
            // used, so a failed request ends the pass with _unlocked untouched.
            if (!SteamUserStats.RequestCurrentStats())
                return;

            // A fresh list per pass, so the IDs read after StoreStats are only those set in this
            // pass.
            _unlocked = new List<string>();

            foreach (var unlock in _unlockManager.Unlocks)
            {
                // Only unlocks with Skip set are pushed; the others are left as they are on Steam.
                if (unlock.Skip)
                {
                    AchievementCheck(unlock.ID);
                }
            }
            
            // SetAchievement changes stay local until StoreStats sends them; the display
            // attributes are read only when that store call succeeds.
            if (SteamUserStats.StoreStats())
            {
                // Reads the display name and description of each achievement set in this pass.
                foreach (var u in _unlocked)
                {
                    string n = SteamUserStats.GetAchievementDisplayAttribute(u, "name");
                    string d = SteamUserStats.GetAchievementDisplayAttribute(u, "desc");
                }
            }
        }

        /// <summary>
        /// Already achieved IDs are skipped, so _unlocked holds only newly set ones; the method
        /// relies on CheckAchievements having created the list first.
        /// </summary>
        private void AchievementCheck(string achievementID)
        {
            SteamUserStats.GetAchievement(achievementID, out var achieved);

            if (achieved)
            {
                return;
            }
            
            SteamUserStats.SetAchievement(achievementID);
            _unlocked.Add(achievementID);
        }
        #endregion
        
        #region Cloud storage

        /// <summary>
        /// Keeps the pending write's callback registration alive; created with a null callback and
        /// given its handler per call through Set.
        /// </summary>
        private CallResult<RemoteStorageFileWriteAsyncComplete_t> m_RemoteStorageFileWriteAsyncComplete = new(null);
        /// <summary>
        /// Treats a non-OK result or an IO failure as failure; either one shows and logs the error
        /// message instead of the success one.
        /// </summary>
        private void OnRemoteStorageFileWriteAsyncComplete(RemoteStorageFileWriteAsyncComplete_t pCallback, bool bIOFailure)
        {
            if ((pCallback.m_eResult != EResult.k_EResultOK) || bIOFailure)
            {
                GlobalMessageManager.Instance.Show("There was an error trying to cloud save.", 15);
                Debug.LogError("There was an error trying to cloud save.");
                return;
            }
            GlobalMessageManager.Instance.Show("Steam Cloud Save Successful!");
            Debug.Log("Steam Cloud Save Successful");
        }

        /// <summary>
        /// Writes the save string to the Steam Cloud file under a fixed name, replacing its
        /// contents; the call returns before the write finishes and the outcome is reported by
        /// OnRemoteStorageFileWriteAsyncComplete.
        /// </summary>
        public void CloudSave(string jsonSaveData)
        {
            if (!SteamManager.Initialized)
                return;
            BinaryFormatter bf = new BinaryFormatter();
            // Must match the file name CloudRead uses, since both sides address the same Steam
            // Cloud file.
            const string fileName = "MSDATA";

            MemoryStream ms = new MemoryStream();
            // The string is wrapped by BinaryFormatter rather than written as raw text, so
            // whatever reads MSDATA back must deserialize it with BinaryFormatter to recover the
            // string.
            bf.Serialize(ms, jsonSaveData);
            // ToArray copies the stream contents, so the byte count passed to FileWriteAsync
            // matches the array exactly.
            byte[] dataToWrite = ms.ToArray();

            // FileWriteAsync takes the data and its length; the returned handle identifies the
            // pending call.
            var handle = SteamRemoteStorage.FileWriteAsync(fileName, dataToWrite, (uint)dataToWrite.Length);
            // An invalid handle means Steam did not start the write, so no handler is registered
            // and nothing is reported.
            if (handle == SteamAPICall_t.Invalid) return;
            // Registering on the shared CallResult ties OnRemoteStorageFileWriteAsyncComplete to
            // this specific write handle.
            m_RemoteStorageFileWriteAsyncComplete.Set(handle, OnRemoteStorageFileWriteAsyncComplete);
        }

        /// <summary>
        /// Same pattern as the write CallResult, for the pending read.
        /// </summary>
        private CallResult<RemoteStorageFileReadAsyncComplete_t> m_RemoteStorageFileReadAsyncComplete = new(null);
        /// <summary>
        /// Starts a read of the whole MSDATA file; the result goes to
        /// OnRemoteStorageFileReadAsyncComplete.
        /// </summary>
        public void CloudRead()
        {
            if (!SteamManager.Initialized)
                return;
            
            const string fileName = "MSDATA";
            // The whole file is requested, from offset 0 up to this size.
            var size = (uint)SteamRemoteStorage.GetFileSize(fileName);
            if(size > 0)
            {
                var handle = SteamRemoteStorage.FileReadAsync(fileName, 0, size);
                // Invalid means nothing was started, so no handler is registered and no message is
                // shown.
                if (handle == SteamAPICall_t.Invalid) return;
                m_RemoteStorageFileReadAsyncComplete.Set(handle, OnRemoteStorageFileReadAsyncComplete);
            }
            else
            {                
                // Shown when the size is 0, so an empty file and an absent one are reported the
                // same way.
                GlobalMessageManager.Instance.Show("No Cloud data found on Steam.");
            }
        }

        /// <summary>
        /// Checks the same two failure signals as the write handler; on success it reports and logs
        /// the read.
        /// </summary>
        private void OnRemoteStorageFileReadAsyncComplete(RemoteStorageFileReadAsyncComplete_t pCallback, bool bIOFailure)
        {
            if ((pCallback.m_eResult != EResult.k_EResultOK) || bIOFailure)
            {
                GlobalMessageManager.Instance.Show("There was an error trying to read the cloud.", 15);
                Debug.LogError("There was an error trying to read the cloud.");
                return;
            }
            GlobalMessageManager.Instance.Show("Steam Cloud Read Successful!");
            Debug.Log("Steam Cloud Read Successful");
        }
        #endregion

        #region Leaderboard

        /// <summary>
        /// Builds all 21 references with their Steam ID and display name, then calls SetSteamHandle
        /// on each. It does not check SteamManager.Initialized itself, and it must run before the
        /// upload and query methods, whose fields are null until then.
        /// </summary>
        public void GetAllLeaderboardReferences()
        {
            // Fields are replaced with new references on each call, so calling this again discards
            // any earlier references.
            PlaytestHighestLevel = new LeaderboardReference() { LeaderboardId = "PlaytestHighestLevel", LeaderboardName = "Playtest Highest Level" };
            PlaytestWorldOneMostKillsInClassic = new LeaderboardReference() { LeaderboardId = "PlaytestWorldOneMostKillsInClassic", LeaderboardName = "Playtest World One Most Kills In Classic" };
            PlaytestWorldOneMostKillsInRandom = new LeaderboardReference() { LeaderboardId = "PlaytestWorldOneMostKillsInRandom", LeaderboardName = "Playtest World One Most Kills In Random" };
            PlaytestWorldOneMostKillsInPlanned = new LeaderboardReference() { LeaderboardId = "PlaytestWorldOneMostKillsInPlanned", LeaderboardName = "Playtest World One Most Kills In Planned" };
            PlaytestWorldOneMostKillsInDIY = new LeaderboardReference() { LeaderboardId = "PlaytestWorldOneMostKillsInDIY", LeaderboardName = "Playtest World One Most Kills In DIY" };
            PlaytestWorldTwoMostKillsInClassic = new LeaderboardReference() { LeaderboardId = "PlaytestWorldTwoMostKillsInClassic", LeaderboardName = "Playtest World Two Most Kills In Classic" };
            PlaytestWorldTwoMostKillsInRandom = new LeaderboardReference() { LeaderboardId = "PlaytestWorldTwoMostKillsInRandom", LeaderboardName = "Playtest World Two Most Kills In Random" };
            PlaytestWorldTwoMostKillsInPlanned = new LeaderboardReference() { LeaderboardId = "PlaytestWorldTwoMostKillsInPlanned", LeaderboardName = "Playtest World Two Most Kills In Planned" };
            PlaytestWorldTwoMostKillsInDIY = new LeaderboardReference() { LeaderboardId = "PlaytestWorldTwoMostKillsInDIY", LeaderboardName = "Playtest World Two Most Kills In DIY" };
            PlaytestWorldThreeMostKillsInClassic = new LeaderboardReference() { LeaderboardId = "PlaytestWorldThreeMostKillsInClassic", LeaderboardName = "Playtest World Three Most Kills In Classic" };
            PlaytestWorldThreeMostKillsInRandom = new LeaderboardReference() { LeaderboardId = "PlaytestWorldThreeMostKillsInRandom", LeaderboardName = "Playtest World Three Most Kills In Random" };
            PlaytestWorldThreeMostKillsInPlanned = new LeaderboardReference() { LeaderboardId = "PlaytestWorldThreeMostKillsInPlanned", LeaderboardName = "Playtest World Three Most Kills In Planned" };
            PlaytestWorldThreeMostKillsInDIY = new LeaderboardReference() { LeaderboardId = "PlaytestWorldThreeMostKillsInDIY", LeaderboardName = "Playtest World Three Most Kills In DIY" };
            PlaytestWorldFourMostKillsInClassic = new LeaderboardReference() { LeaderboardId = "PlaytestWorldFourMostKillsInClassic", LeaderboardName = "Playtest World Four Most Kills In Classic" };
            PlaytestWorldFourMostKillsInRandom = new LeaderboardReference() { LeaderboardId = "PlaytestWorldFourMostKillsInRandom", LeaderboardName = "Playtest World Four Most Kills In Random" };
            PlaytestWorldFourMostKillsInPlanned = new LeaderboardReference() { LeaderboardId = "PlaytestWorldFourMostKillsInPlanned", LeaderboardName = "Playtest World Four Most Kills In Planned" };
            PlaytestWorldFourMostKillsInDIY = new LeaderboardReference() { LeaderboardId = "PlaytestWorldFourMostKillsInDIY", LeaderboardName = "Playtest World Four Most Kills In DIY" };
            PlaytestWorldFiveMostKillsInClassic = new LeaderboardReference() { LeaderboardId = "PlaytestWorldFiveMostKillsInClassic", LeaderboardName = "Playtest World Five Most Kills In Classic" };
            PlaytestWorldFiveMostKillsInRandom = new LeaderboardReference() { LeaderboardId = "PlaytestWorldFiveMostKillsInRandom", LeaderboardName = "Playtest World Five Most Kills In Random" };
            PlaytestWorldFiveMostKillsInPlanned = new LeaderboardReference() { LeaderboardId = "PlaytestWorldFiveMostKillsInPlanned", LeaderboardName = "Playtest World Five Most Kills In Planned" };
            PlaytestWorldFiveMostKillsInDIY = new LeaderboardReference() { LeaderboardId = "PlaytestWorldFiveMostKillsInDIY", LeaderboardName = "Playtest World Five Most Kills In DIY" };

            PlaytestHighestLevel.SetSteamHandle();
            PlaytestWorldOneMostKillsInClassic.SetSteamHandle();
            PlaytestWorldOneMostKillsInRandom.SetSteamHandle();
            PlaytestWorldOneMostKillsInPlanned.SetSteamHandle();
            PlaytestWorldOneMostKillsInDIY.SetSteamHandle();
            PlaytestWorldTwoMostKillsInClassic.SetSteamHandle();
            PlaytestWorldTwoMostKillsInRandom.SetSteamHandle();
            PlaytestWorldTwoMostKillsInPlanned.SetSteamHandle();
            PlaytestWorldTwoMostKillsInDIY.SetSteamHandle();
            PlaytestWorldThreeMostKillsInClassic.SetSteamHandle();
            PlaytestWorldThreeMostKillsInRandom.SetSteamHandle();
            PlaytestWorldThreeMostKillsInPlanned.SetSteamHandle();
            PlaytestWorldThreeMostKillsInDIY.SetSteamHandle();
            PlaytestWorldFourMostKillsInClassic.SetSteamHandle();
            PlaytestWorldFourMostKillsInRandom.SetSteamHandle();
            PlaytestWorldFourMostKillsInPlanned.SetSteamHandle();
            PlaytestWorldFourMostKillsInDIY.SetSteamHandle();
            PlaytestWorldFiveMostKillsInClassic.SetSteamHandle();
            PlaytestWorldFiveMostKillsInRandom.SetSteamHandle();
            PlaytestWorldFiveMostKillsInPlanned.SetSteamHandle();
            PlaytestWorldFiveMostKillsInDIY.SetSteamHandle();
        }

        /// <summary>
        /// Uploads only positive levels; a level of 0 or below, or an uninitialized Steam client,
        /// uploads nothing.
        /// </summary>
        public void UpdateHighestLevelScore(int highestLevel)
        {
            if (!SteamManager.Initialized)
                return;

            if (highestLevel < 1)
                return;

            PlaytestHighestLevel.UploadScore(highestLevel);
        }

        /// <summary>
        /// Picks the board from mode and zero-based worldIndex: Random with worldIndex 2 uploads to
        /// PlaytestWorldThreeMostKillsInRandom. Kill counts below 1, indices outside 0 to 4, and
        /// modes other than the four listed upload nothing.
        /// </summary>
        public void UpdateMostKillsScore(int mostKills, RunMode mode, int worldIndex)
        {
            if (!SteamManager.Initialized)
                return;

            if (mostKills < 1)
                return;

            switch (mode)
            {
                // Each inner switch maps worldIndex 0 to 4 to worlds One to Five; the same layout
                // repeats for every mode.
                case RunMode.Classic:
                    switch (worldIndex)
                    {
                        case 0:
                            PlaytestWorldOneMostKillsInClassic.UploadScore(mostKills);
                            break;
                        case 1:
                            PlaytestWorldTwoMostKillsInClassic.UploadScore(mostKills);
                            break;
                        case 2:
                            PlaytestWorldThreeMostKillsInClassic.UploadScore(mostKills);
                            break;
                        case 3:
                            PlaytestWorldFourMostKillsInClassic.UploadScore(mostKills);
                            break;
                        case 4:
                            PlaytestWorldFiveMostKillsInClassic.UploadScore(mostKills);
                            break;
                    }
                    break;
                case RunMode.Random:
                    switch (worldIndex)
                    {
                        case 0:
                            PlaytestWorldOneMostKillsInRandom.UploadScore(mostKills);
                            break;
                        case 1:
                            PlaytestWorldTwoMostKillsInRandom.UploadScore(mostKills);
                            break;
                        case 2:
                            PlaytestWorldThreeMostKillsInRandom.UploadScore(mostKills);
                            break;
                        case 3:
                            PlaytestWorldFourMostKillsInRandom.UploadScore(mostKills);
                            break;
                        case 4:
                            PlaytestWorldFiveMostKillsInRandom.UploadScore(mostKills);
                            break;
                    }
                    break;
                case RunMode.Planned:
                    switch (worldIndex)
                    {
                        case 0:
                            PlaytestWorldOneMostKillsInPlanned.UploadScore(mostKills);
                            break;
                        case 1:
                            PlaytestWorldTwoMostKillsInPlanned.UploadScore(mostKills);
                            break;
                        case 2:
                            PlaytestWorldThreeMostKillsInPlanned.UploadScore(mostKills);
                            break;
                        case 3:
                            PlaytestWorldFourMostKillsInPlanned.UploadScore(mostKills);
                            break;
                        case 4:
                            PlaytestWorldFiveMostKillsInPlanned.UploadScore(mostKills);
                            break;
                    }

                    break;
                case RunMode.DIY:
                    switch (worldIndex)
                    {
                        case 0:
                            PlaytestWorldOneMostKillsInDIY.UploadScore(mostKills);
                            break;
                        case 1:
                            PlaytestWorldTwoMostKillsInDIY.UploadScore(mostKills);
                            break;
                        case 2:
                            PlaytestWorldThreeMostKillsInDIY.UploadScore(mostKills);
                            break;
                        case 3:
                            PlaytestWorldFourMostKillsInDIY.UploadScore(mostKills);
                            break;
                        case 4:
                            PlaytestWorldFiveMostKillsInDIY.UploadScore(mostKills);
                            break;
                    }
                    break;
            }
        }

        //Leaderboard Options On Leaderboard Panel
        public void GetLeaderboardData(int rankOption, int leaderboardOption, int runOption, int worldOption, Action<List<LeaderboardData>> leaderboardDataResults)
        {
            if (!SteamManager.Initialized)
                return;

            // rankOption 1 selects the global list, 2 the friends list, and 0 or any other value
            // falls back to entries around the current user.
            var request = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser;
            if (rankOption == 1)
            {
                request = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal;
            }

            if (rankOption == 2)
            {
                request = ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends;
            }

            // leaderboardOption 0 is the highest-level board and ignores runOption and
            // worldOption; 1 selects a most-kills board; other values request nothing.
            if (leaderboardOption == 0)
            {
                PlaytestHighestLevel.GetLeaderBoardData(request, leaderboardDataResults, 10);
            }
            else if (leaderboardOption == 1)
            {
                // runOption follows the order Classic 0, Random 1, Planned 2, DIY 3, and
                // worldOption 0 to 4 maps to worlds One to Five; runOption 2 with worldOption 0
                // queries PlaytestWorldOneMostKillsInPlanned.
                switch (runOption)
                {
                    case 0:
                        switch (worldOption)
                        {
                            case 0:
                                PlaytestWorldOneMostKillsInClassic.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 1:
                                PlaytestWorldTwoMostKillsInClassic.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 2:
                                PlaytestWorldThreeMostKillsInClassic.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 3:
                                PlaytestWorldFourMostKillsInClassic.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 4:
                                PlaytestWorldFiveMostKillsInClassic.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                        }

                        break;
                    case 1:
                        switch (worldOption)
                        {
                            case 0:
                                PlaytestWorldOneMostKillsInRandom.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 1:
                                PlaytestWorldTwoMostKillsInRandom.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 2:
                                PlaytestWorldThreeMostKillsInRandom.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 3:
                                PlaytestWorldFourMostKillsInRandom.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 4:
                                PlaytestWorldFiveMostKillsInRandom.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                        }

                        break;
                    case 2:
                        switch (worldOption)
                        {
                            case 0:
                                PlaytestWorldOneMostKillsInPlanned.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 1:
                                PlaytestWorldTwoMostKillsInPlanned.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 2:
                                PlaytestWorldThreeMostKillsInPlanned.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 3:
                                PlaytestWorldFourMostKillsInPlanned.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 4:
                                PlaytestWorldFiveMostKillsInPlanned.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                        }

                        break;
                    case 3:
                        switch (worldOption)
                        {
                            case 0:
                                PlaytestWorldOneMostKillsInDIY.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 1:
                                PlaytestWorldTwoMostKillsInDIY.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 2:
                                PlaytestWorldThreeMostKillsInDIY.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 3:
                                PlaytestWorldFourMostKillsInDIY.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                            case 4:
                                PlaytestWorldFiveMostKillsInDIY.GetLeaderBoardData(request, leaderboardDataResults, 10);
                                break;
                        }

                        break;
                }
            }
        }
        #endregion
    }
}
