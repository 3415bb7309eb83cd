using System.Collections.Generic;
using _ValsaDex.Scripts.UI;
using UnityEngine;

namespace _ValsaDex.Scripts.Steam
{
	public class LeaderboardUIManager : MonoBehaviour
	{
		[SerializeField] private GameObject[] hideIfHighestLevelOption;
		[SerializeField] private LeaderboardEntry[] leaderboardEntries;
		[SerializeField] private LeaderboardEntry leaderboardEntrySelf;
		[SerializeField] private GameObject loadingMessage;
		private int _leaderboardOption;

		private int _rankOption;
		private int _runOption;
		private SteamHelper _steamHelper;
		private int _worldOption;

		private void Awake()
		{
			CloseEntries();
		}

		private void CloseEntries()
		{
			leaderboardEntrySelf.gameObject.SetActive(false);
			foreach (var t in leaderboardEntries) t.gameObject.SetActive(false);
		}

		public void Init(SteamHelper steamHelper)
		{
			_steamHelper = steamHelper;
			if (steamHelper.IsInit) steamHelper.GetAllLeaderboardReferences();
		}

		/// <summary>
		/// Shows a message and stops when Steam is absent or not initialised, leaving the current
		/// rows untouched.
		/// </summary>
		public void RefreshLeaderboard()
		{
			if (_steamHelper == null)
			{
				InformationWindowUI.Instance.Show("Only available in the Steam version");
				return;
			}

			if (!_steamHelper.IsInit)
			{
				InformationWindowUI.Instance.Show("Unable to communicate with the Steam servers");
				return;
			}

			// Rows are hidden first because activeSelf marks which rows are free for the incoming
			// results.
			CloseEntries();
			loadingMessage.SetActive(true);
			_steamHelper.GetLeaderboardData(_rankOption, _leaderboardOption, _runOption, _worldOption,
				LeaderboardDataResults);
		}

		private void LeaderboardDataResults(List<LeaderboardData> leaderboardDataResults)
		{
			loadingMessage.SetActive(false);
			// An empty result keeps every row hidden; the loading message is already gone.
			if (leaderboardDataResults.Count == 0) return;

			var foundSelf = false;
			foreach (var result in leaderboardDataResults)
			{
				// The player is matched by display name, so another user with the same persona
				// name also lands in the self row.
				if (result.username == _steamHelper.SteamPersonaName)
				{
					leaderboardEntrySelf.Init(result.rank, result.username, result.score);
					foundSelf = true;
				}

				// Takes the first inactive row; results beyond the number of rows are dropped.
				foreach (var leaderboardEntry in leaderboardEntries)
					if (!leaderboardEntry.gameObject.activeSelf)
					{
						leaderboardEntry.Init(result.rank, result.username, result.score);
						break;
					}
			}

			// The player was not in the fetched page, so a second request with rank option 0 is
			// made to find the player's own entry.
			if (!foundSelf)
				_steamHelper.GetLeaderboardData(0, _leaderboardOption, _runOption,
					_worldOption,
					SelfLeaderboardDataResults);
		}

		private void SelfLeaderboardDataResults(List<LeaderboardData> leaderboardDataResults)
		{
			if (leaderboardDataResults.Count == 0) return;

			foreach (var result in leaderboardDataResults)
				if (result.username == _steamHelper.SteamPersonaName)
					leaderboardEntrySelf.Init(result.rank, result.username, result.score);
		}

		public void WorldDropdown(int option)
		{
			_worldOption = option;
		}

		public void RunDropdown(int option)
		{
			_runOption = option;
		}

		public void RankTypeDropdown(int option)
		{
			_rankOption = option;
		}

		public void LeaderboardTypeDropdown(int option)
		{
			_leaderboardOption = option;
			// The objects in this list are shown only while leaderboard option 1 is selected.
			foreach (var go in hideIfHighestLevelOption) go.SetActive(option == 1);
		}
	}
}
