using System.Linq;
using UnityEngine;
using UnityEngine.UI;					// For interacting with UI elements (Image, Text)
using _ValsaDex.Scripts.UI;
using _ValsaDex.Scripts.Scriptable;	// For accessing GameStateSo
using _ValsaDex.Scripts.Save;		// For implementing ISaveable interface
using ValsaDexStats;
using TMPro;
using _ValsaDex.Scripts.Scriptable.Components;


namespace _ValsaDex.Scripts.Managers
{
	public partial class CraftOptionManager : MonoBehaviour, ISaveable
	{
		/// <summary>
		/// Rerolls the unlocked stats of the parent item
		/// </summary>
		private void ReRollModOnParentItem()
        {
			EquipmentItem item = _itemController.GetParentItem();
			if (item == null)
			{
				TooltipUI.Instance.Show("No item available");
				return;
			}

			if (item.locked)
			{
				TooltipUI.Instance.Show("Item is locked");
				return;
            }

			//Instead of auto adding, we will just remove the original item and let the player add it manually back
			_itemController.GetlastSelectedEquipSlot()?.RemoveItems(1, false);

			CheckGoldIssues();

			for (int i = 0; i < item.prefixStats.Length; i++)
			{
                // statLocked is one flat array shared by all groups: prefixes use offset 0,
                // suffixes 3, corrupted 9, essence 12. A slot is skipped when the player locked
                // it, when it has no stat, or when it already sits at or above the rarity's
                // maximum, so no gold is spent on it.
                if (item.statLocked[i] || null == item.prefixStats[i].jsonRuntimeStatReference || item.prefixStats[i].jsonRuntimeStatReference.MaxValue(item.prefixStats[i].modIndex, item.rarity) <= item.prefixStats[i].rolledValue)
                {
                    continue;
				}

                // Each slot is paid for on its own. Cost is the stat's CostToOther scaled by its
                // slot bonus, so with CostToOther 50 and a bonus of 3 one roll costs 150 gold.
                double goldCost = item.prefixStats[i].jsonRuntimeStatReference.CostToOther * item.prefixStats[i].jsonRuntimeStatReference.GetSlotBonusValue(item.prefixStats[i].modIndex);
                // When gold runs short the slot is simply left alone and the loop goes on, so a
                // reroll can cover only some slots; a later, cheaper slot can still be paid for.
                if (_gameStateSo.Gold >= goldCost)
                {
                    _gameStateSo.ModifyGold(-goldCost);
                    // The spend is added to the item's running total, which later prices
                    // duplication and rarity raises.
                    item.AddToGoldCost(goldCost);

                    int rollValue = item.prefixStats[i].jsonRuntimeStatReference.RollRandomMedianValue(item.prefixStats[i].modIndex, item.rarity);
                    // A reroll only ever raises a value: the gold is spent even when the new roll
                    // is lower and gets thrown away. Rolling 40 against a current 55 keeps 55.
                    if (item.prefixStats[i].rolledValue < rollValue)
					{
						item.prefixStats[i].rolledValue = rollValue;
						// The same value is written into allStats at modIndex so the two views of
						// the stat stay equal.
						item.allStats[item.prefixStats[i].modIndex].rolledValue = rollValue;
                    }
                }
			}
			for (int i = 0; i < item.suffixStats.Length; i++)
			{
                // The +3 offset picks the suffix entries out of the shared statLocked array.
                if (item.statLocked[i + 3] || null == item.suffixStats[i].jsonRuntimeStatReference || item.suffixStats[i].jsonRuntimeStatReference.MaxValue(item.suffixStats[i].modIndex, item.rarity) <= item.suffixStats[i].rolledValue)
                {
					continue;
				}
                

                double goldCost = item.suffixStats[i].jsonRuntimeStatReference.CostToOther * item.suffixStats[i].jsonRuntimeStatReference.GetSlotBonusValue(item.suffixStats[i].modIndex);
                if (_gameStateSo.Gold >= goldCost)
                {
                    _gameStateSo.ModifyGold(-goldCost);
                    item.AddToGoldCost(goldCost);
                    int rollValue = item.suffixStats[i].jsonRuntimeStatReference.RollRandomMedianValue(item.suffixStats[i].modIndex, item.rarity);
                    if (item.suffixStats[i].rolledValue < rollValue)
                    {
						item.suffixStats[i].rolledValue = rollValue;
                        item.allStats[item.suffixStats[i].modIndex].rolledValue = rollValue;
                    }

                }
            }
			for (int i = 0; i < item.corruptedStats.Length; i++)
			{

                // The +9 offset picks the corrupted entries out of the shared statLocked array.
                if (item.statLocked[i + 9] || null == item.corruptedStats[i].jsonRuntimeStatReference || item.corruptedStats[i].jsonRuntimeStatReference.MaxValue(item.corruptedStats[i].modIndex, item.rarity) <= item.corruptedStats[i].rolledValue)
                {
                    continue;
				}

               

                double goldCost = item.corruptedStats[i].jsonRuntimeStatReference.CostToOther * item.corruptedStats[i].jsonRuntimeStatReference.GetSlotBonusValue(item.corruptedStats[i].modIndex);
                if (_gameStateSo.Gold >= goldCost)
                {
                    _gameStateSo.ModifyGold(-goldCost);
                    item.AddToGoldCost(goldCost);
                    int rollValue = item.corruptedStats[i].jsonRuntimeStatReference.RollRandomMedianValue (item.corruptedStats[i].modIndex, item.rarity);
                    if (item.corruptedStats[i].rolledValue < rollValue)
                    {
						item.corruptedStats[i].rolledValue = rollValue;
                        item.allStats[item.corruptedStats[i].modIndex].rolledValue = rollValue;
                    }

                }
            }
			for (int i = 0; i < item.essenceStats.Length; i++)
			{

                // The +12 offset picks the essence entries out of the shared statLocked array.
                if (item.statLocked[i + 12] || null == item.essenceStats[i].jsonRuntimeStatReference || item.essenceStats[i].jsonRuntimeStatReference.MaxValue(item.essenceStats[i].modIndex, item.rarity) <= item.essenceStats[i].rolledValue)
                {
                    continue;
				}

                

                double goldCost = item.essenceStats[i].jsonRuntimeStatReference.CostToOther * item.essenceStats[i].jsonRuntimeStatReference.GetSlotBonusValue(item.essenceStats[i].modIndex);
                if (_gameStateSo.Gold >= goldCost)
                {
                    _gameStateSo.ModifyGold(-goldCost);
                    item.AddToGoldCost(goldCost);
                    int rollValue = item.essenceStats[i].jsonRuntimeStatReference.RollRandomMedianValue(item.essenceStats[i].modIndex, item.rarity);                  
                    if (item.essenceStats[i].rolledValue < rollValue)
					{
						item.essenceStats[i].rolledValue = rollValue;
						item.allStats[item.essenceStats[i].modIndex].rolledValue = rollValue;
                    }

                }
            }

			// Redraw the craft stat slots so the new values show.
			_itemController.UpdateCraftStatsSlots(true);
        }

		/// <summary>
		/// Rerolls the unlocked stats of the parent ability
		/// </summary>
		private void ReRollModOnParentAbility()
        {
			AbilityItem item = _abilityController.GetParentItem();
			if (item == null)
			{
				TooltipUI.Instance.Show("No ability available");
				return;
			}

			if (item.locked)
			{
				TooltipUI.Instance.Show("Ability is locked");
				return;
            }

			//Instead of auto adding, we will just remove the original item and let the player add it manually back
			_abilityController.GetlastSelectedEquipSlot()?.RemoveItems(1, false);

			for (int i = 0; i < item.prefixStats.Length; i++)
			{
                // Same skip rule and statLocked offsets (0, 3, 9, 12) as the item reroll.
                if (item.statLocked[i] || null == item.prefixStats[i].jsonRuntimeStatReference || item.prefixStats[i].jsonRuntimeStatReference.MaxValue(item.prefixStats[i].modIndex, item.rarity) <= item.prefixStats[i].rolledValue)
                {
                    continue;
				}

                double goldCost = item.prefixStats[i].jsonRuntimeStatReference.CostToOther * item.prefixStats[i].jsonRuntimeStatReference.GetSlotBonusValue(item.prefixStats[i].modIndex);
                if (_gameStateSo.Gold >= goldCost)
                {
                    _gameStateSo.ModifyGold(-goldCost);

                    item.AddToGoldCost(goldCost);

                    int rollValue = item.prefixStats[i].jsonRuntimeStatReference.RollRandomMedianValue(item.prefixStats[i].modIndex, item.rarity);
                    // Only a higher roll replaces the current value; the gold is spent either way.
                    if (item.prefixStats[i].rolledValue < rollValue)
                    {
						item.prefixStats[i].rolledValue = rollValue;
                        item.allStats[item.prefixStats[i].modIndex].rolledValue = rollValue;
                    }
                }
			}
			for (int i = 0; i < item.suffixStats.Length; i++)
			{
                if (item.statLocked[i + 3] || null == item.suffixStats[i].jsonRuntimeStatReference || item.suffixStats[i].jsonRuntimeStatReference.MaxValue(item.suffixStats[i].modIndex, item.rarity) <= item.suffixStats[i].rolledValue)
                {
					continue;
				}
                
                double goldCost = item.suffixStats[i].jsonRuntimeStatReference.CostToOther * item.suffixStats[i].jsonRuntimeStatReference.GetSlotBonusValue(item.suffixStats[i].modIndex);
                if (_gameStateSo.Gold >= goldCost)
                {
                    _gameStateSo.ModifyGold(-goldCost);
                    item.AddToGoldCost(goldCost);
                    int rollValue = item.suffixStats[i].jsonRuntimeStatReference.RollRandomMedianValue(item.suffixStats[i].modIndex, item.rarity);
                    if (item.suffixStats[i].rolledValue < rollValue)
                    {
						item.suffixStats[i].rolledValue = rollValue;
                        item.allStats[item.suffixStats[i].modIndex].rolledValue = rollValue;
                    }

                }
            }
			for (int i = 0; i < item.corruptedStats.Length; i++)
			{

                if (item.statLocked[i + 9] || null == item.corruptedStats[i].jsonRuntimeStatReference || item.corruptedStats[i].jsonRuntimeStatReference.MaxValue(item.corruptedStats[i].modIndex, item.rarity) <= item.corruptedStats[i].rolledValue)
                {
                    continue;
				}               

                double goldCost = item.corruptedStats[i].jsonRuntimeStatReference.CostToOther * item.corruptedStats[i].jsonRuntimeStatReference.GetSlotBonusValue(item.corruptedStats[i].modIndex);
                if (_gameStateSo.Gold >= goldCost)
                {
                    _gameStateSo.ModifyGold(-goldCost);
                    item.AddToGoldCost(goldCost);
                    int rollValue = item.corruptedStats[i].jsonRuntimeStatReference.RollRandomMedianValue(item.corruptedStats[i].modIndex, item.rarity);
                    if (item.corruptedStats[i].rolledValue < rollValue)
                    {
						item.corruptedStats[i].rolledValue = rollValue;
                        item.allStats[item.corruptedStats[i].modIndex].rolledValue = rollValue;
                    }

                }
            }
			for (int i = 0; i < item.essenceStats.Length; i++)
			{

                if (item.statLocked[i + 12] || null == item.essenceStats[i].jsonRuntimeStatReference || item.essenceStats[i].jsonRuntimeStatReference.MaxValue(item.essenceStats[i].modIndex, item.rarity) <= item.essenceStats[i].rolledValue)
                {
                    continue;
				}
                double goldCost = item.essenceStats[i].jsonRuntimeStatReference.CostToOther * item.essenceStats[i].jsonRuntimeStatReference.GetSlotBonusValue(item.essenceStats[i].modIndex);
                if (_gameStateSo.Gold >= goldCost)
                {
                    _gameStateSo.ModifyGold(-goldCost);
                    item.AddToGoldCost(goldCost);
                    int rollValue = item.essenceStats[i].jsonRuntimeStatReference.RollRandomMedianValue(item.essenceStats[i].modIndex, item.rarity);
                    if (item.essenceStats[i].rolledValue < rollValue)
                    {
						item.essenceStats[i].rolledValue = rollValue;
                        item.allStats[item.essenceStats[i].modIndex].rolledValue = rollValue;
                    }

                }
            }
            // Redraw the ability craft slots so the new values show.
            _abilityController.UpdateCraftStatsSlots(true);
        }

        /// <summary>
        /// Buys a fresh Common item at its minimum scaling level and puts it in the selected slot.
        /// An equipment slot is preferred; otherwise the selected inventory slot takes it.
        /// </summary>
        private void AddParentItem(JsonItemUnlock unlockItem)
        {
            CheckGoldIssues();
            if (_gameStateSo.Gold >= unlockItem.CostToBuy)
            {
                // The cost is cast to int for the charge, but the full CostToBuy is what gets
                // recorded on the item.
                _gameStateSo.ModifyGold((int)(-unlockItem.CostToBuy));
                if (!ReferenceEquals(_lastSelectedEquipSlotUI, null))
                {
                    // The right click on the equip slot comes before anything is added, and the
                    // left click after, so the new item becomes the selected parent.
                    _itemController.OnEquipmentSlotRightClick(_lastSelectedEquipSlotUI);
                    var tmpItem = new EquipmentItem(unlockItem.Json, Rarity.Common, unlockItem.Json.scaling.minimumLevel, unlockItem.GenerateImplicitJsonStats());
                    // Start the item's accumulated cost at its buy price, so later duplicate and
                    // rarity costs include it.
                    tmpItem.AddToGoldCost(unlockItem.CostToBuy);
                    _lastSelectedEquipSlotUI.AddItems(tmpItem, 1);
                    _itemController.OnEquipmentSlotLeftClick(_lastSelectedEquipSlotUI);
                }
                else
                {
                    var tmpItem = new EquipmentItem(unlockItem.Json, Rarity.Common, unlockItem.Json.scaling.minimumLevel, unlockItem.GenerateImplicitJsonStats());
                    tmpItem.AddToGoldCost(unlockItem.CostToBuy);
                    _lastSelectedInvSlotUI.AddItems(tmpItem, 1);
                    _itemController.OnInventorySlotLeftClick(_lastSelectedInvSlotUI);
                }
            }
            else
            {
                // If the gold runs short, return before the craft list is refreshed.
                GlobalMessageManager.Instance.Show("Not enough gold!", 5f);
                return;
            }

            // Refresh which crafts apply, now that a parent item exists.
            GetApplicableItemCrafts();
        }

        /// <summary>
        /// Ability counterpart of AddParentItem. New abilities start Common at level 1.
        /// </summary>
        private void AddParentAbility(JsonAbilityUnlock unlockItem)
        {
            CheckGoldIssues();
            if (_gameStateSo.Gold >= unlockItem.CostToBuy)
            {
                _gameStateSo.ModifyGold((int)(-unlockItem.CostToBuy));

                if (!ReferenceEquals(_lastSelectedEquipAbilitySlotUI, null))
                {
                    _abilityController.OnEquipmentSlotRightClick(_lastSelectedEquipAbilitySlotUI);

                    var tmpItem = new AbilityItem(unlockItem.Json, Rarity.Common, 1, unlockItem.GenerateImplicitJsonStats(), false);
                    tmpItem.AddToGoldCost(unlockItem.CostToBuy);
                    _lastSelectedEquipAbilitySlotUI.AddItems(tmpItem, 1);

                    _abilityController.OnEquipmentSlotLeftClick(_lastSelectedEquipAbilitySlotUI);
                }
                else
                {
                    var tmpItem = new AbilityItem(unlockItem.Json, Rarity.Common, 1, unlockItem.GenerateImplicitJsonStats(), false);
                    tmpItem.AddToGoldCost(unlockItem.CostToBuy);
					_lastSelectedAbilityInvSlotUI.AddItems(tmpItem, 1);

					_abilityController.OnInventorySlotLeftClick(_lastSelectedAbilityInvSlotUI);
                }
            }
            else
            {
                GlobalMessageManager.Instance.Show("Not enough gold!", 5f);
                return;
            }

            GetApplicableAbilityCrafts();
        }

        /// <summary>
        /// Buys one level of a stat power-up. The global level check comes first, so a low-level
        /// player gets that message even when gold is short.
        /// </summary>
        private void UpgradeStatRuntime(JsonStatRuntime unlockItem)
        {
            CheckGoldIssues();
            if (unlockItem.NextMinLevelToBuy() > _gameStateSo.LevelCurrent)
            {
                GlobalMessageManager.Instance.Show("Global level too low!", 5f);
            }
            else if (_gameStateSo.Gold >= unlockItem.CostToBuy)
            {               
                _gameStateSo.ModifyGold(-unlockItem.CostToBuy);

                // Tree-node stats and this stat's current contribution are taken off before the
                // level changes and put back afterwards. That way the old level's values are
                // removed and the new level's values applied; reversing the order would stack
                // both.
                _removeAllNodesStatsFromAllTree?.Invoke();
                _levelController.RemoveStats(_lastSelectedStatRuntimeUnlock);
				

                unlockItem.ModifyLevel(1);
				_allNodesStatsFromAllTree?.Invoke();

                _levelController.AddStats(_lastSelectedStatRuntimeUnlock);
				UpdateUIStatsUpgradeSlots();

				unlockableInfStat.UpdateInfo(unlockItem);
            }
            else
            {
                GlobalMessageManager.Instance.Show("Not enough gold!", 5f);
            }
        }

		/// <summary>
		/// Bulk upgrade: buys levels across all stat power-ups for up to 10 rounds, each round at
		/// most one level per stat.
		/// </summary>
		private void UpgradeAllStatRuntime()
		{
			CheckGoldIssues();
			// Bail out early when not even one stat is affordable, so the tree stats are never
			// removed for nothing.
			if (!_jsonStatsRuntime.Any(x => x.Value.CostToBuy <= _gameStateSo.Gold))
			{
				TooltipUI.Instance.Show("Not enough gold");
				return;
			}
			_removeAllNodesStatsFromAllTree?.Invoke();

			// The most expensive stats come first in each round and get gold first; the cheaper
			// ones take what is left.
			var itemsDictionary = _jsonStatsRuntime.OrderByDescending(x => x.Value.CostToBuy).ToDictionary(x => x.Key, x=> x.Value);
			for (var i = 0; i < 10; i++)
			{
				foreach (var item in itemsDictionary.Values)
				{
					// Stats are bought only when the level requirement is met, the cost is
					// covered, and CanBePurchased allows it.
					if (item.NextMinLevelToBuy() <= _gameStateSo.LevelCurrent && item.CostToBuy <= _gameStateSo.Gold && CanBePurchased(item))
					{
						_gameStateSo.ModifyGold(-item.CostToBuy);
						// Each stat's contribution is removed and re-added around its level
						// change, just as in the single upgrade.
						_levelController.RemoveStats(item);
						item.ModifyLevel(1);
						_levelController.AddStats(item);
						unlockableInfStat.UpdateInfo(item);
					}
				}

				// Stop early once nothing with a positive cost can be afforded. Zero-cost entries
				// do not keep the loop running.
				if (!_jsonStatsRuntime.Any(x => x.Value.CostToBuy <= _gameStateSo.Gold && x.Value.CostToBuy > 0))
				{
					break;
				}
			}

			UpdateUIStatsUpgradeSlots();
			// Tree-node stats are re-applied once, after all purchases, matching the single
			// removal made before the loop.
			_allNodesStatsFromAllTree?.Invoke();

			OnGoldChanged();
        }

		/// <summary>
		/// Public entry points only open a confirmation; the real work runs in the callback.
		/// </summary>
		public void PurchaseStat()
        {
            if (_lastSelectedStatUnlock == null)
            {
                return;
            }

            ConfirmationWindowUI.Instance.Show("Are you sure you want to make this purchase?", () =>
            {
                AddModToParentItem(_lastSelectedStatUnlock);
            });
		}
        public void PurchaseStatAbility()
        {
            if (_lastSelectedStatUnlock == null)
            {
                return;
            }

            ConfirmationWindowUI.Instance.Show("Are you sure you want to make this purchase?", () =>
            {
                AddModToParentAbility(_lastSelectedStatUnlock);
            });
		}

        public void ReRollStatAbility()
        {
            ConfirmationWindowUI.Instance.Show("Are you sure you want to reroll all stats?", ReRollModOnParentAbility);
        }

        public void ReRollStatItem()
        {
            ConfirmationWindowUI.Instance.Show("Are you sure you want to reroll all stats?", ReRollModOnParentItem);

		}

        public void DuplicateItem()
        {
            if (_itemController.InventoryFull())
            {
                TooltipUI.Instance.Show("Inventory Full!");
                return;
            }

            var parentItem = _itemController.GetParentItem();
			if (parentItem == null)
			{
				TooltipUI.Instance.Show("No item available!");
				return;
			}

			CheckGoldIssues();

			// Duplication is paid in Currency2 stones by rarity. Magic costs 1 and each tier up
			// costs ten times more, up to 10000 for Unique. Any other rarity keeps goldMulti 1 and
			// 0 stones, so it is charged the item's full accumulated gold cost.
			var goldMulti = 1;
			var stoneMulti = 0;
			switch (parentItem.rarity)
			{
				case Rarity.Magic:
					goldMulti = 0;
					stoneMulti = 1;
					break;
				case Rarity.Rare:
					goldMulti = 0;
					stoneMulti = 10;
					break;
				case Rarity.Epic:
					goldMulti = 0;
					stoneMulti = 100;
					break;
				case Rarity.Legendary:
					goldMulti = 0;
					stoneMulti = 1000;
					break;
				case Rarity.Unique:
					goldMulti = 0;
					stoneMulti = 10000;
					break;
			}

			var goldCost = goldMulti * parentItem.accumulatedGoldCost;
			// Gold and stones are checked here for the message, but the charge happens only in the
			// confirmation callback, at the prices fixed now.
			if (_gameStateSo.Gold < goldCost)
			{
				// The shortfall is shown to the player: with a cost of 1,500 and 1,000 gold held,
				// it reads "Need 500 more".
				TooltipUI.Instance?.Show("Not enough gold!\nNeed " + (goldCost - _gameStateSo.Gold).ToString("n0") + " more!");
				return;
			}

			var currencyQty = _currencyController.GetItemQtyByID("Currency2");
			if (currencyQty < stoneMulti)
			{
				TooltipUI.Instance?.Show("Not enough Stone of Duplication!\nNeed " + (stoneMulti - currencyQty).ToString("n0") + " more!");
				return;
			}

			var message = "Are you sure you want to duplicate this item?";
			message += "\nGold Cost: " + goldCost.ToString("n0");
            message += "\nStone of Duplication Cost: " + stoneMulti.ToString("n0");


			ConfirmationWindowUI.Instance.Show(message, () =>
			{
				TryToDuplicateItem(goldCost, stoneMulti);
			});
        }
		public void RaiseItemRarity()
        {
            if (_itemController.InventoryFull())
            {
                TooltipUI.Instance.Show("Inventory Full!");
                return;
            }

            var parentItem = _itemController.GetParentItem();
            if (parentItem == null)
            {
                TooltipUI.Instance.Show("No item available!");
                return;
            }
            if (parentItem.locked)
            {
                TooltipUI.Instance.Show("Item is locked!");
                return;
            }

			// Legendary and Unique can't be raised any further.
			switch (parentItem.rarity)
			{
				case Rarity.Legendary:
                case Rarity.Unique:

                    TooltipUI.Instance.Show("Unable to appraise further!");
                    return;
			}

            // Refuse the raise when not even one distinct stat power-up roll is possible. The
            // large arguments act as loose limits on the count and the cost.
            if (GetMaxPossibleRolls(999, parentItem, 1e100) < 1)
            {

				TooltipUI.Instance.Show("Not enough distinct Stat Power Ups available to appraise further!", 5f);
                return;
			}

				

			CheckGoldIssues();

			// Rarity raise costs Currency3 stones (1, 10, 100, 1000 going from Common to Epic)
			// plus a share of the accumulated gold: 0%, 10%, 20%, 30%. An Epic item with 10,000
			// accumulated gold costs 3,000 gold and 1000 stones.
			var goldMulti = 1.0f;
			var stoneMulti = 0;
			switch (parentItem.rarity)
			{
				case Rarity.Common:
					goldMulti =  0f;
                    stoneMulti = 1;
                    break;
				case Rarity.Magic:
                    goldMulti = 0.1f;
					stoneMulti = 10;
                    break;
                case Rarity.Rare:
                    goldMulti = 0.2f;
					stoneMulti = 100;
                    break;
				case Rarity.Epic:
					goldMulti = 0.3f;
                    stoneMulti = 1000;
                    break;
			}
			// goldMulti is a float, so the cost can be fractional; "n0" rounds it for display
			// only.
			var goldCost = goldMulti * parentItem.accumulatedGoldCost;
			if (_gameStateSo.Gold < goldCost)
			{
				TooltipUI.Instance?.Show("Not enough gold!\nNeed " + (goldCost - _gameStateSo.Gold).ToString("n0") + " more!");
				return;
			}

			var currencyQty = _currencyController.GetItemQtyByID("Currency3");
			if (currencyQty < stoneMulti)
			{
				TooltipUI.Instance?.Show("Not enough Stone of Rarity!\nNeed " + (stoneMulti - currencyQty).ToString("n0") + " more!");
				return;
			}

			var message = "Are you sure you want to raise the rarity this item?";
			message += "\nGold Cost: " + goldCost.ToString("n0");
			message += "\nStone of Rarity Cost: " + stoneMulti.ToString("n0");

			ConfirmationWindowUI.Instance.Show(message, () =>
			{
			    TryToRaiseRarityItem(goldCost, stoneMulti);
			});
        }
		/// <summary>
		/// Ability counterpart of RaiseItemRarity, with the same tiers and costs.
		/// </summary>
		public void RaiseAbilityRarity()
        {
            if (_abilityController.InventoryFull())
            {
                TooltipUI.Instance.Show("Inventory Full!");
                return;
            }

            var parentItem = _abilityController.GetParentItem();
            if (parentItem == null)
            {
                TooltipUI.Instance.Show("No item available!");
                return;
            }
            if (parentItem.locked)
            {
                TooltipUI.Instance.Show("Item is locked!");
                return;
            }

			switch (parentItem.rarity)
			{
				case Rarity.Legendary:
                case Rarity.Unique:

                    TooltipUI.Instance.Show("Unable to appraise further!");
                    return;
			}

            if (GetMaxPossibleRolls(999, parentItem, 1e100) < 1)
            {

				TooltipUI.Instance.Show("Not enough unique Stat Power Ups available to appraise further!", 5f);
                return;
			}

				

			CheckGoldIssues();

			var goldMulti = 1.0f;
			var stoneMulti = 0;
			switch (parentItem.rarity)
			{
				case Rarity.Common:
					goldMulti =  0f;
                    stoneMulti = 1;
                    break;
				case Rarity.Magic:
                    goldMulti = 0.1f;
					stoneMulti = 10;
                    break;
                case Rarity.Rare:
                    goldMulti = 0.2f;
					stoneMulti = 100;
                    break;
				case Rarity.Epic:
					goldMulti = 0.3f;
                    stoneMulti = 1000;
                    break;
			}
			var goldCost = goldMulti * parentItem.accumulatedGoldCost;
			if (_gameStateSo.Gold < goldCost)
			{
				TooltipUI.Instance?.Show("Not enough gold!\nNeed " + (goldCost - _gameStateSo.Gold).ToString("n0") + " more!");
				return;
			}

			var currencyQty = _currencyController.GetItemQtyByID("Currency3");
			if (currencyQty < stoneMulti)
			{
				TooltipUI.Instance?.Show("Not enough Stone of Rarity!\nNeed " + (stoneMulti - currencyQty).ToString("n0") + " more!");
				return;
			}

			var message = "Are you sure you want to raise the rarity this ability?";
			message += "\nGold Cost: " + goldCost.ToString("n0");
			message += "\nStone of Rarity Cost: " + stoneMulti.ToString("n0");

			ConfirmationWindowUI.Instance.Show(message, () =>
			{
			    TryToRaiseRarityAbility(goldCost, stoneMulti);
			});
        }
		
		 /// <summary>
		 /// Ability counterpart of DuplicateItem, with the same stone tiers and the same gold
		 /// fallback for rarities not listed.
		 /// </summary>
		 public void DuplicateAbility()
        {
            if (_abilityController.InventoryFull())
            {
                TooltipUI.Instance.Show("Inventory Full!");
                return;
            }

            var parentItem = _abilityController.GetParentItem();
			if (parentItem == null)
			{
				TooltipUI.Instance.Show("No ability available!");
				return;
			}

			CheckGoldIssues();

			var goldMulti = 1;
			var stoneMulti = 0;
			switch (parentItem.rarity)
			{
				case Rarity.Magic:
					goldMulti = 0;
					stoneMulti = 1;
					break;
				case Rarity.Rare:
					goldMulti = 0;
					stoneMulti = 10;
					break;
				case Rarity.Epic:
					goldMulti = 0;
					stoneMulti = 100;
					break;
				case Rarity.Legendary:
					goldMulti = 0;
					stoneMulti = 1000;
					break;
				case Rarity.Unique:
					goldMulti = 0;
					stoneMulti = 10000;
					break;
			}

			var goldCost = goldMulti * parentItem.accumulatedGoldCost;
			if (_gameStateSo.Gold < goldCost)
			{
				TooltipUI.Instance?.Show("Not enough gold!\nNeed " + (goldCost - _gameStateSo.Gold).ToString("n0") + " more!");
				return;
			}

			var currencyQty = _currencyController.GetItemQtyByID("Currency2");
			if (currencyQty < stoneMulti)
			{
				TooltipUI.Instance?.Show("Not enough Stone of Duplication!\nNeed " + (stoneMulti - currencyQty).ToString("n0") + " more!");
				return;
			}

			var message = "Are you sure you want to duplicate this ability?";
			message += "\nGold Cost: " + goldCost.ToString("n0");
            message += "\nStone of Duplication Cost: " + stoneMulti.ToString("n0");


			ConfirmationWindowUI.Instance.Show(message, () =>
			{
				TryToDuplicateAbility(goldCost, stoneMulti);
			});
        }
		
        public void PurchaseItem()
        {
            if (_lastSelectedItemUnlock == null)
            {
                return;
            }

            ConfirmationWindowUI.Instance.Show("Are you sure you want to make this purchase?", () =>
            {
                AddParentItem(_lastSelectedItemUnlock);
            });
		}
        public void PurchaseAbility()
        {
            if (_lastSelectedAbilityUnlock == null)
            {
                return;
            }

            ConfirmationWindowUI.Instance.Show("Are you sure you want to make this purchase?", () =>
            {
                AddParentAbility(_lastSelectedAbilityUnlock);
            });
		}

        /// <summary>
        /// Max level, global level and gold are checked before confirming, so the dialog only opens
        /// for a purchase that can go through. UpgradeStatRuntime checks level and gold again when
        /// it runs.
        /// </summary>
        public void PurchaseStatUpgrade()
        {
            if (_lastSelectedStatRuntimeUnlock == null)
            {
                TooltipUI.Instance.Show("Please select a Stat Power Up", 0f);
                return;
            }

			if (_lastSelectedStatRuntimeUnlock.IsMaxLevel)
			{
                 GlobalMessageManager.Instance.Show("Max Level Reached!", 3);
				return;
			}

			if (_lastSelectedStatRuntimeUnlock.NextMinLevelToBuy() > _gameStateSo.LevelCurrent)
			{
				GlobalMessageManager.Instance.Show("Global level too low!", 3);
				return;
			}

			CheckGoldIssues();
			if (_gameStateSo.Gold < _lastSelectedStatRuntimeUnlock.CostToBuy)
			{
				GlobalMessageManager.Instance.Show("Not enough gold!", 3);
				return;
			}
            
            ConfirmationWindowUI.Instance.Show("Are you sure you want to make this purchase?", () =>
            {
                UpgradeStatRuntime(_lastSelectedStatRuntimeUnlock);
            });
            
        }

        public void RemoveStatFromItem()
        {
            ConfirmationWindowUI.Instance.Show("Are you sure you want to remove this Stat?", RemoveModFromParentItem);
        }
        public void RemoveStatFromAbility()
        {
            ConfirmationWindowUI.Instance.Show("Are you sure you want to remove this Stat?", RemoveModFromParentAbility);
        }
        public void PurchaseAllStatUpgrade()
        {
            ConfirmationWindowUI.Instance.Show("Are you sure you want to make this purchase?", UpgradeAllStatRuntime);
            
        }
    }
}
