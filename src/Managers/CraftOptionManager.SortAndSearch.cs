using System;
using System.Linq;
using System.Collections.Generic;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.UI;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers
{
	public partial class CraftOptionManager : MonoBehaviour, ISaveable
	{
		/// <summary>
		/// Slot picks the sort key: 1 is name, 2 is cost, 3 is level from high to low, and 4 is
		/// first tag. Any other value leaves the order unchanged but still refreshes the buttons. A
		/// non-empty search result is sorted and shown; otherwise the full runtime list is.
		/// </summary>
		public void SortItems(int slot)
		{
			if (_matchingStats.Count > 0)
			{
				if (slot == 1)
				{
					// Rebuilding the Dictionary in sorted order relies on its enumeration order
					// following insertion order, and ElementAt below reads that order. Keys stay
					// the same and only their order changes.
					_matchingStats = _matchingStats.OrderBy(x => x.Value.DisplayName).ToDictionary(x => x.Key, x => x.Value);
				}
				else if (slot == 2)
				{
					_matchingStats = _matchingStats.OrderBy(x => x.Value.CostToBuy).ToDictionary(x => x.Key, x => x.Value);
				}
				else if (slot == 3)
				{
					_matchingStats = _matchingStats.OrderByDescending(x => x.Value.Level).ToDictionary(x => x.Key, x => x.Value);
				}
				else if (slot == 4)
				{
					// Sorting by the first tag needs every entry to have at least one tag. An
					// empty tags array throws here.
					_matchingStats = _matchingStats.OrderBy(x => x.Value.Json.tags[0]).ToDictionary(x => x.Key, x => x.Value);
				}

				foreach (UnlockableButton button in unlockableButtonsLockedStat)
				{
					button.gameObject.SetActive(false);
				}

				// Each match takes the first inactive button, so the buttons follow the sorted
				// order. Matches beyond the number of buttons are not shown.
				for (int i = 0; i < _matchingStats.Count; i++)
				{
					if (!_matchingStats.ElementAt(i).Value.Json.tags.Contains("unique"))
					{
						foreach (UnlockableButton button in unlockableButtonsLockedStat)
						{
							if (!button.gameObject.activeSelf)
							{
								button.Init(this, _matchingStats.ElementAt(i).Value);
								button.gameObject.SetActive(true);
								break;
							}
						}
					}
				}

				// This check is always true here because the outer branch already requires a
				// non-empty result.
				if (_matchingStats.Count > 0)
				{
					unlockableInfStat.UpdateInfo(_matchingStats.ElementAt(0).Value);
				}
				
				_isStats = false;
			}
			else
			{
				if (slot == 1)
				{
					_jsonStatsRuntime = _jsonStatsRuntime.OrderBy(x => x.Value.DisplayName).ToDictionary(x => x.Key, x => x.Value);
				}
				else if (slot == 2)
				{
					_jsonStatsRuntime = _jsonStatsRuntime.OrderBy(x => x.Value.CostToBuy).ToDictionary(x => x.Key, x => x.Value);
				}
				else if (slot == 3)
				{
					_jsonStatsRuntime = _jsonStatsRuntime.OrderByDescending(x => x.Value.Level).ToDictionary(x => x.Key, x => x.Value);
				}
				else if (slot == 4)
				{
					_jsonStatsRuntime = _jsonStatsRuntime.OrderBy(x => x.Value.Json.tags[0]).ToDictionary(x => x.Key, x => x.Value);
				}
				
				UpdateUIStatsUpgradeSlots();
				// ElementAt(0) throws if _jsonStatsRuntime is empty.
				unlockableInfStat.UpdateInfo(_jsonStatsRuntime.ElementAt(0).Value);
				_isStats = false;
			}
		}

		public void SearchItems(string search)
		{
			// Both the query and the stat text are lowercased with the invariant culture, so
			// matching ignores case whatever the device locale.
			_search = search.ToLowerInvariant();
			_matchingStats = new Dictionary<string, JsonStatRuntime>();

			// An empty query clears the matches and shows the full list again, so later sorts go
			// through the unfiltered branch.
			if (_search.Length == 0)
			{
				UpdateUIStatsUpgradeSlots();
				this.unlockableInfStat.UpdateInfo(this._jsonStatsRuntime.ElementAt(0).Value);
				this._isStats = false;
				return;
			}

			foreach (KeyValuePair<string, JsonStatRuntime> pair in this._jsonStatsRuntime)
			{
				// Entries tagged "unique" are left out of the results, so the check in the loop
				// below never skips anything.
				if (!pair.Value.Json.tags.Contains("unique") && pair.Value.CurrentStatInfo().ToLowerInvariant().Contains(this._search))
				{
					this._matchingStats.Add(pair.Key, pair.Value);
				}
			}

			foreach (UnlockableButton button in this.unlockableButtonsLockedStat)
			{
				button.gameObject.SetActive(false);
			}

			for (int i = 0; i < this._matchingStats.Count; i++)
			{
				if (!this._matchingStats.ElementAt(i).Value.Json.tags.Contains("unique"))
				{
					foreach (UnlockableButton button in this.unlockableButtonsLockedStat)
					{
						if (!button.gameObject.activeSelf)
						{
							button.Init(this, this._matchingStats.ElementAt(i).Value);
							button.gameObject.SetActive(true);
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Same slot meanings as SortItems, applied to the item craft options. When there is no
		/// search result, this sorts _jsonStatApplicable, which SortItemsInStatsAbility also sorts.
		/// </summary>
		public void SortItemsInStats(int slot)
		{
			if (_matchingStatsInStats.Count > 0)
			{
				if (slot == 1)
				{
					_matchingStatsInStats = _matchingStatsInStats.OrderBy(x => x.Json.DisplayName).ToList();
				}
				else if (slot == 2)
				{
					_matchingStatsInStats = _matchingStatsInStats.OrderBy(x => x.CostToBuy).ToList();
				}
				else if (slot == 3)
				{
					_matchingStatsInStats = _matchingStatsInStats.OrderByDescending(x => x.Json.Level).ToList();
				}
				else if (slot == 4)
				{
					_matchingStatsInStats = _matchingStatsInStats.OrderBy(x => x.Json.Json.tags[0]).ToList();
				}

				foreach (UnlockableButton button in unlockableButtonsLocked)
				{
					button.gameObject.SetActive(false);
				}

				for (int i = 0; i < _matchingStatsInStats.Count; i++)
				{
					foreach (UnlockableButton button in unlockableButtonsLocked)
					{
						if (!button.gameObject.activeSelf)
						{
							button.Init(this, _matchingStatsInStats[i]);
							// First throws if no slot bonus matches the selected slot's
							// allModIndex, so a stat slot must be selected before this runs.
							string slotType = _itemStatTypeSlotBonus.First(x => x.slotIndex == _lastSelectedStatSlotUI.allModIndex).SlotType;
							// Marks an option whose tags include the selected slot's type.
							button.TextColor(_matchingStatsInStats[i].Json.Json.tags.Contains(slotType));
							button.gameObject.SetActive(true);
							break;
						}
					}
				}
				_itemController.UpdateCraftStatsSlots(true);
				unlockableCrafts.gameObject.SetActive(true);
				_isStats = true;
			}
			else
			{
				if (slot == 1)
				{
					_jsonStatApplicable = _jsonStatApplicable.OrderBy(x => x.Json.DisplayName).ToList();
				}
				else if (slot == 2)
				{
					_jsonStatApplicable = _jsonStatApplicable.OrderBy(x => x.CostToBuy).ToList();
				}
				else if (slot == 3)
				{
					_jsonStatApplicable = _jsonStatApplicable.OrderByDescending(x => x.Json.Level).ToList();
				}
				else if (slot == 4)
				{
					_jsonStatApplicable = _jsonStatApplicable.OrderBy(x => x.Json.Json.tags[0]).ToList();
				}
				
				UpdateUISlots();
				_itemController.UpdateCraftStatsSlots(true);
				unlockableCrafts.gameObject.SetActive(true);
				_isStats = true;
			}
		}

		public void SearchItemsInStats(string search)
		{
			_searchInStats = search.ToLowerInvariant();
			_matchingStatsInStats = new List<JsonStatUnlock>();

			// An empty query rebuilds the list of applicable crafts instead of filtering it.
			if (_searchInStats.Length == 0)
			{
				GetApplicableCrafts();
				return;
			}

			foreach (JsonStatUnlock item in this._jsonStatApplicable)
			{
				if (item.SelectedStatInfo().ToLowerInvariant().Contains(this._searchInStats))
				{
					this._matchingStatsInStats.Add(item);
				}
			}

			foreach (UnlockableButton button in this.unlockableButtonsLocked)
			{
				button.gameObject.SetActive(false);
			}

			for (int i = 0; i < this._matchingStatsInStats.Count; i++)
			{
				foreach (UnlockableButton button in this.unlockableButtonsLocked)
				{
					if (!button.gameObject.activeSelf)
					{
						button.Init(this, _matchingStatsInStats[i]);
						string slotType = _itemStatTypeSlotBonus.First(x => x.slotIndex == _lastSelectedStatSlotUI.allModIndex).SlotType;
						button.TextColor(_matchingStatsInStats[i].Json.Json.tags.Contains(slotType));
						button.gameObject.SetActive(true);
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Mirrors SortItemsInStats for ability craft options, using the ability buttons and
		/// controller.
		/// </summary>
		public void SortItemsInStatsAbility(int slot)
		{
			if (_matchingStatsInStatsAbility.Count > 0)
			{
				if (slot == 1)
				{
					_matchingStatsInStatsAbility = _matchingStatsInStatsAbility.OrderBy(x => x.Json.DisplayName).ToList();
				}
				else if (slot == 2)
				{
					_matchingStatsInStatsAbility = _matchingStatsInStatsAbility.OrderBy(x => x.CostToBuy).ToList();
				}
				else if (slot == 3)
				{
					_matchingStatsInStatsAbility = _matchingStatsInStatsAbility.OrderByDescending(x => x.Json.Level).ToList();
				}
				else if (slot == 4)
				{
					_matchingStatsInStatsAbility = _matchingStatsInStatsAbility.OrderBy(x => x.Json.Json.tags[0]).ToList();
				}

				foreach (UnlockableButton button in unlockableButtonsLockedAbilityStat)
				{
					button.gameObject.SetActive(false);
				}

				for (int i = 0; i < _matchingStatsInStatsAbility.Count; i++)
				{
					foreach (UnlockableButton button in unlockableButtonsLockedAbilityStat)
					{
						if (!button.gameObject.activeSelf)
						{
							button.Init(this, _matchingStatsInStatsAbility[i]);
							string slotType = _itemStatTypeSlotBonus.First(x => x.slotIndex == _lastSelectedStatSlotUI.allModIndex).SlotType;
							button.TextColor(_matchingStatsInStatsAbility[i].Json.Json.tags.Contains(slotType));
							button.gameObject.SetActive(true);
							break;
						}
					}
				}
				_abilityController.UpdateCraftStatsSlots(true);
				unlockableCraftsAbilityStat.gameObject.SetActive(true);
				_isStats = true;
			}
			else
			{
				if (slot == 1)
				{
					_jsonStatApplicable = _jsonStatApplicable.OrderBy(x => x.Json.DisplayName).ToList();
				}
				else if (slot == 2)
				{
					_jsonStatApplicable = _jsonStatApplicable.OrderBy(x => x.CostToBuy).ToList();
				}
				else if (slot == 3)
				{
					_jsonStatApplicable = _jsonStatApplicable.OrderByDescending(x => x.Json.Level).ToList();
				}
				else if (slot == 4)
				{
					_jsonStatApplicable = _jsonStatApplicable.OrderBy(x => x.Json.Json.tags[0]).ToList();
				}
				
				UpdateUIAbilityStatSlots();
				_abilityController.UpdateCraftStatsSlots(true);
				unlockableCraftsAbilityStat.gameObject.SetActive(true);
				_isStats = true;
			}
		}

		public void SearchItemsInStatsAbility(string search)
		{
			_searchInStatsAbility = search.ToLowerInvariant();
			_matchingStatsInStatsAbility = new List<JsonStatUnlock>();

			if (_searchInStatsAbility.Length == 0)
			{
				GetApplicableCraftsAbility();
				return;
			}

			foreach (JsonStatUnlock item in this._jsonStatApplicable)
			{
				if (item.SelectedStatInfo().ToLowerInvariant().Contains(this._searchInStatsAbility))
				{
					this._matchingStatsInStatsAbility.Add(item);
				}
			}

			foreach (UnlockableButton button in this.unlockableButtonsLockedAbilityStat)
			{
				button.gameObject.SetActive(false);
			}

			for (int i = 0; i < this._matchingStatsInStatsAbility.Count; i++)
			{
				foreach (UnlockableButton button in this.unlockableButtonsLockedAbilityStat)
				{
					if (!button.gameObject.activeSelf)
					{
						button.Init(this, _matchingStatsInStatsAbility[i]);
						string slotType = _itemStatTypeSlotBonus.First(x => x.slotIndex == _lastSelectedStatSlotUI.allModIndex).SlotType;
						button.TextColor(_matchingStatsInStatsAbility[i].Json.Json.tags.Contains(slotType));
						button.gameObject.SetActive(true);
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Does nothing but show a tooltip when no stat is selected. _onStartRun is raised after
		/// the toggle so its listeners see the new setting.
		/// </summary>
		public void EnableDisableRunReward()
		{
			if (_lastSelectedStatRuntimeUnlock == null)
			{
				TooltipUI.Instance.Show("Please select a Stat Power Up", 0f, null, false);
			}
			else
			{
				_lastSelectedStatRuntimeUnlock.ToggleShowInReward();
				_onStartRun?.Invoke();
				UpdateInfo(_lastSelectedStatRuntimeUnlock);
			}
		}

		private void RefundStatPowerUp()
		{
			if (_lastSelectedStatRuntimeUnlock == null)
			{
				TooltipUI.Instance.Show("Please select a Stat Power Up", 0f, null, false);
				return;
			}

			double refundCost = 0;
			// Sums the cost of every level bought above 1 and skips level 1 itself. For example,
			// at level 4 the refund is CostToBuyAtLevel(1) + CostToBuyAtLevel(2) +
			// CostToBuyAtLevel(3). At level 1 or below the loop never runs, so the refund is zero.
			for (int i = 1; i < _lastSelectedStatRuntimeUnlock.Level; i++)
			{
				refundCost += _lastSelectedStatRuntimeUnlock.CostToBuyAtLevel(i);
			}
			
			CheckGoldIssues();
			
			// Order matters from here on. Tree node stats and level stats are taken off while the
			// old level is still in place, then the stat is reset to level 1, and only then are
			// they added back. Swapping these steps would remove or add stats for the wrong level.
			_gameStateSo.ModifyGold(refundCost);
			_removeAllNodesStatsFromAllTree?.Invoke();
			_levelController.RemoveStats(_lastSelectedStatRuntimeUnlock);
			_lastSelectedStatRuntimeUnlock.Reset();
			_lastSelectedStatRuntimeUnlock.ModifyLevel(1);
			_allNodesStatsFromAllTree?.Invoke();
			_levelController.AddStats(_lastSelectedStatRuntimeUnlock);
			UpdateUIStatsUpgradeSlots();
			this.unlockableInfStat.UpdateInfo(_lastSelectedStatRuntimeUnlock);
			OnGoldChanged();
		}
	}
}
