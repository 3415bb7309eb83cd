using System;
using System.Collections.Generic;
using _ValsaDex.Scripts.UI;
using Steamworks;
using UnityEngine;

namespace _ValsaDex.Scripts.Steam
{
	/// <summary>
	/// Wraps one Steam leaderboard; SetSteamHandle must complete before uploads or downloads do
	/// anything.
	/// </summary>
	internal class LeaderboardReference
	{
		private readonly CallResult<LeaderboardFindResult_t> m_findResult =
			CallResult<LeaderboardFindResult_t>.Create();

		private readonly CallResult<LeaderboardScoresDownloaded_t> m_downloadResult =
			CallResult<LeaderboardScoresDownloaded_t>.Create();

		private readonly CallResult<LeaderboardScoreUploaded_t> m_uploadResult =
			CallResult<LeaderboardScoreUploaded_t>.Create();

		private List<LeaderboardData> _leaderboardDataset;
		private bool _isInit;
		private Action<List<LeaderboardData>> _leaderboardDataResults;

		private SteamLeaderboard_t _steamLeaderboard;
		public string LeaderboardId;
		public string LeaderboardName;

		public void SetSteamHandle()
		{
			var handle = SteamUserStats.FindLeaderboard(LeaderboardId);
			m_findResult.Set(handle, PopulateLeaderboardReference);
		}

		/// <summary>
		/// On failure the reference stays uninitialised, so later upload and download calls return
		/// silently.
		/// </summary>
		private void PopulateLeaderboardReference(LeaderboardFindResult_t pCallback, bool bIOFailure)
		{
			if (pCallback.m_bLeaderboardFound == 0 || bIOFailure)
			{
				GlobalMessageManager.Instance.Show("There was an error trying to find leaderboard " + LeaderboardName, 10f);
				Debug.LogError("There was an error trying to find leaderboard " + LeaderboardName);
				_isInit = false;
				return;
			}

			_steamLeaderboard = pCallback.m_hSteamLeaderboard;
			_isInit = true;
		}

		public void UploadScore(int score)
		{
			if (!_isInit) return;

			// KeepBest makes Steam ignore a score lower than the stored one; m_bScoreChanged then
			// reports 0.
			var handle = SteamUserStats.UploadLeaderboardScore(_steamLeaderboard,
				ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, null, 0);
			m_uploadResult.Set(handle, OnLeaderboardScoreUploadAsyncComplete);
		}

		private void OnLeaderboardScoreUploadAsyncComplete(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
		{
			if (pCallback.m_bSuccess != 1 || bIOFailure)
			{
				GlobalMessageManager.Instance.Show("There was an error trying to upload to leaderboard " +
				                                   LeaderboardName, 10f);
				Debug.LogError("There was an error trying to upload to leaderboard " + LeaderboardName);
				return;
			}

			// Only a score that replaced the stored one produces the high score message.
			if (pCallback.m_bScoreChanged == 1)
			{
				var infoMessage = "";
				infoMessage += LeaderboardName + " New High Score!\n";
				infoMessage += "Score: " + pCallback.m_nScore + "\n";
				infoMessage += "Old Global Rank: " + pCallback.m_nGlobalRankPrevious + " -> New Global Rank: " +
				               pCallback.m_nGlobalRankNew;

				InformationWindowUI.Instance.Show(infoMessage);
			}
		}

		public void GetLeaderBoardData(ELeaderboardDataRequest _type = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal,
			Action<List<LeaderboardData>> leaderboardDataResults = null, int entries = 10)
		{
			if (!_isInit) return;
			// Only one callback is held; a second request before the first completes makes both
			// results go to the newer callback.
			_leaderboardDataResults = leaderboardDataResults;
			SteamAPICall_t handle;
			switch (_type)
			{
				case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
					handle = SteamUserStats.DownloadLeaderboardEntries(_steamLeaderboard, _type, 1, entries);
					m_downloadResult.Set(handle, OnLeaderboardScoresDownloadedAsyncComplete);
					break;
				case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
					// With the default of 10 entries this asks for 5 ranks above and 5 below the
					// user, range -5 to 5.
					handle = SteamUserStats.DownloadLeaderboardEntries(_steamLeaderboard, _type, -entries / 2,
						entries / 2);
					m_downloadResult.Set(handle, OnLeaderboardScoresDownloadedAsyncComplete);
					break;
				case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
					handle = SteamUserStats.DownloadLeaderboardEntries(_steamLeaderboard, _type, 1, entries);
					m_downloadResult.Set(handle, OnLeaderboardScoresDownloadedAsyncComplete);
					break;
				default:
					// Any other request type starts no download, so the caller's callback is never
					// invoked.
					_leaderboardDataResults = null;
					break;
			}
		}

		private void OnLeaderboardScoresDownloadedAsyncComplete(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
		{
			// An empty result is checked before bIOFailure, so a failed call reporting zero
			// entries shows "no data" instead of the error.
			if (pCallback.m_cEntryCount == 0)
			{
				InformationWindowUI.Instance.Show("No data available for leaderboard " + LeaderboardName);
				_leaderboardDataset = new List<LeaderboardData>();
				_leaderboardDataResults?.Invoke(_leaderboardDataset);
				return;
			}

			if (bIOFailure)
			{
				GlobalMessageManager.Instance.Show("There was an error trying to get data from leaderboard " +
				                                   LeaderboardName, 10f);
				Debug.LogError("There was an error trying to upload to get data from leaderboard " + LeaderboardName);
				_leaderboardDataset = new List<LeaderboardData>();
				_leaderboardDataResults?.Invoke(_leaderboardDataset);
				return;
			}

			_leaderboardDataset = new List<LeaderboardData>();

			for (var i = 0; i < pCallback.m_cEntryCount; ++i)
			{
				SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, i,
					out var leaderboardEntry, null, 0);

				LeaderboardData leaderboardData;
				// Names of users not known locally may not be available yet when read here.
				leaderboardData.username = SteamFriends.GetFriendPersonaName(leaderboardEntry.m_steamIDUser);
				leaderboardData.rank = leaderboardEntry.m_nGlobalRank;
				leaderboardData.score = leaderboardEntry.m_nScore;

				_leaderboardDataset.Add(leaderboardData);
			}

			// Entries keep the order Steam returned them in.
			_leaderboardDataResults?.Invoke(_leaderboardDataset);
		}
	}
}
