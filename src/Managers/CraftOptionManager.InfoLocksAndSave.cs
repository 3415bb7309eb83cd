using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.UI;
using TMPro;
using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Scriptable.Components;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.Managers
{
    public partial class CraftOptionManager : MonoBehaviour, ISaveable
    {
        /// <summary>
        /// Refunding needs a selected stat above level 1, so no stat can be refunded below level 1.
        /// The actual refund runs only after the player confirms.
        /// </summary>
        public void RefundStatUpgrade()
        {
            if (_lastSelectedStatRuntimeUnlock == null)
            {
                TooltipUI.Instance.Show("Please select a Stat Power Up", 0f);
                return;
            }
            
            if (_lastSelectedStatRuntimeUnlock.Level <= 1)
            {
                GlobalMessageManager.Instance.Show("Cannot refund!", 3f);
                return;
            }
            
            ConfirmationWindowUI.Instance.Show("Are you sure you want to make this refund?", RefundStatPowerUp);
        }

        public void RefundAllStatUpgrade()
        {
            ConfirmationWindowUI.Instance.Show("Are you sure you want to make this refund?", RefundAllStatPowerUp);
        }

        /// <summary>
        /// Hides every unlock panel and clears all selections, including the runtime stat. This
        /// keeps later refund and lock calls from acting on a stale choice.
        /// </summary>
        public void CloseUnlockableCrafts()
        {
            unlockableCrafts.gameObject.SetActive(false);
            _lastSelectedStatUnlock = null;

            unlockableCraftsItem.gameObject.SetActive(false);
            _lastSelectedItemUnlock = null;

            _lastSelectedStatRuntimeUnlock = null;

            unlockableCraftsAbilityStat.gameObject.SetActive(false);
            unlockableCraftsAbility.gameObject.SetActive(false);
            _lastSelectedAbilityUnlock = null;

            _isStats = false;
        }


        /// <summary>
        /// Pools buttons: all are hidden first, then each applicable entry takes the first inactive
        /// button. Entries beyond the pool size get no button.
        /// </summary>
        private void UpdateUIAbilitySlots()
        {
            foreach (UnlockableButton unlockableButton in unlockableButtonsLockedAbility)
            {
                unlockableButton.gameObject.SetActive(false);
            }

            for (int i = 0; i < _jsonAbilityApplicable.Count; i++)
            {
                foreach (UnlockableButton unlockableButton in unlockableButtonsLockedAbility)
                {
                    if (!unlockableButton.gameObject.activeSelf)
                    {
                        unlockableButton.Init(this, _jsonAbilityApplicable[i]);

                        unlockableButton.gameObject.SetActive(true);
                        break;
                    }
                }
            }
        }

        private void UpdateUIItemSlots()
        {
            foreach (UnlockableButton unlockableButton in unlockableButtonsLockedItem)
            {
                unlockableButton.gameObject.SetActive(false);
            }

            for (int i = 0; i < _jsonItemApplicable.Count; i++)
            {
                foreach (UnlockableButton unlockableButton in unlockableButtonsLockedItem)
                {
                    if (!unlockableButton.gameObject.activeSelf)
                    {
                        unlockableButton.Init(this, _jsonItemApplicable[i]);

                        unlockableButton.gameObject.SetActive(true);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same pooling as the ability list. Each stat is also colored by whether its tags contain
        /// the slot type of the currently selected stat slot.
        /// </summary>
        private void UpdateUISlots()
        {
            foreach (UnlockableButton unlockableButton in unlockableButtonsLocked)
            {
                unlockableButton.gameObject.SetActive(false);
            }

            for (int i = 0; i < _jsonStatApplicable.Count; i++)
            {
                foreach (UnlockableButton unlockableButton in unlockableButtonsLocked)
                {
                    if (!unlockableButton.gameObject.activeSelf)
                    {
                        unlockableButton.Init(this, _jsonStatApplicable[i]);

                        // Needs _lastSelectedStatSlotUI to be set and to have a matching entry in
                        // _itemStatTypeSlotBonus, otherwise First throws. The lookup is the same
                        // for every button.
                        var requiredSLotTag = _itemStatTypeSlotBonus.First(x => x.slotIndex == _lastSelectedStatSlotUI.allModIndex).SlotType;
                        unlockableButton.TextColor(_jsonStatApplicable[i].Json.Json.tags.Contains(requiredSLotTag));


                        unlockableButton.gameObject.SetActive(true);
                        break;
                    }
                }
            }
        }

        private void UpdateUIAbilityStatSlots()
        {
            foreach (UnlockableButton unlockableButton in unlockableButtonsLockedAbilityStat)
            {
                unlockableButton.gameObject.SetActive(false);
            }

            for (int i = 0; i < _jsonStatApplicable.Count; i++)
            {
                foreach (UnlockableButton unlockableButton in unlockableButtonsLockedAbilityStat)
                {
                    if (!unlockableButton.gameObject.activeSelf)
                    {
                        unlockableButton.Init(this, _jsonStatApplicable[i]);

                        var requiredSLotTag = _itemStatTypeSlotBonus.First(x => x.slotIndex == _lastSelectedStatSlotUI.allModIndex).SlotType;
                        unlockableButton.TextColor(_jsonStatApplicable[i].Json.Json.tags.Contains(requiredSLotTag));

                        unlockableButton.gameObject.SetActive(true);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Lists runtime upgrades, leaving out those tagged "unique", using the same
        /// first-inactive-button pooling.
        /// </summary>
        private void UpdateUIStatsUpgradeSlots()
        {
            foreach (UnlockableButton unlockableButton in unlockableButtonsLockedStat)
            {
                unlockableButton.gameObject.SetActive(false);
            }

            for (int i = 0; i < _jsonStatsRuntime.Count; i++)
            {
                // ElementAt on a dictionary walks it from the start each time, so each step of
                // this loop costs time in proportion to i.
                if (!_jsonStatsRuntime.ElementAt(i).Value.Json.tags.Contains("unique"))
                {
                    foreach (UnlockableButton unlockableButton in unlockableButtonsLockedStat)
                    {
                        if (!unlockableButton.gameObject.activeSelf)
                        {
                            unlockableButton.Init(this, _jsonStatsRuntime.ElementAt(i).Value);
                            unlockableButton.gameObject.SetActive(true);
                            break;
                        }
                    }
                }
            }
        }

        public void UpdateInfo(JsonStatUnlock unlock)
        {
            unlockableInfo.UpdateInfo(unlock);
            unlockableInfoAbilityStat.UpdateInfo(unlock);
            _lastSelectedStatUnlock = unlock;
        }

        public void UpdateInfo(JsonItemUnlock unlock)
        {
            unlockableInfoItem.UpdateInfo(unlock);
            _lastSelectedItemUnlock = unlock;
        }

        public void UpdateInfo(JsonAbilityUnlock unlock)
        {
            unlockableInfoAbility.UpdateInfo(unlock);
            _lastSelectedAbilityUnlock = unlock;
        }

        /// <summary>
        /// Remembering this selection is what enables RefundStatUpgrade. The Yes/No label mirrors
        /// ShowInReward.
        /// </summary>
        public void UpdateInfo(JsonStatRuntime unlock)
        {
            unlockableInfStat.UpdateInfo(unlock);
            _lastSelectedStatRuntimeUnlock = unlock;

            runTimeStatEnableText.text = _lastSelectedStatRuntimeUnlock.ShowInReward ? "Yes" : "No";
            runTimeStatEnableColor.color = _lastSelectedStatRuntimeUnlock.ShowInReward ? Color.green : Color.red;
        }

        #region Item

        /// <summary>
        /// The equipped slot and the inventory slot are checked in turn. If both hold an item, two
        /// confirmation requests are made in a row. A locked item returns before the other slot is
        /// looked at.
        /// </summary>
        public void DiscardItem()
        {
            if (_itemController.GetlastSelectedEquipSlot() != null && _itemController.GetlastSelectedEquipSlot().GetItem() != null)
            {
                if (_itemController.GetlastSelectedEquipSlot().GetItem().locked)
                {
                    TooltipUI.Instance.Show("Item is locked", 3f);
                    return;
                }

                ConfirmationWindowUI.Instance.Show("Are you sure you want to discard this?", () =>
                {
                    CheckGoldIssues();
                    // Refunds 70% of the gold spent on the item. For example, accumulatedGoldCost
                    // 200 gives back 140.
                    _gameStateSo.ModifyGold(_itemController.GetlastSelectedEquipSlot().GetItem().accumulatedGoldCost * 0.7);
                    // The refund is read before RemoveItems, because after removal the slot has no
                    // item to read the cost from.
                    _itemController.GetlastSelectedEquipSlot().RemoveItems(1, false);
                    _itemController.GetCraftInvSlot().RemoveItems();
                    _itemController.UpdateCraftStatsSlots();
                    itemCraftWindow.SetActive(false);
                    CloseUnlockableCrafts();
                });
            }
            if (_itemController.GetlastSelectedInvSlot() != null && _itemController.GetlastSelectedInvSlot().GetItem() != null)
            {
                if (_itemController.GetlastSelectedInvSlot().GetItem().locked)
                {
                    TooltipUI.Instance.Show("Item is locked", 3f);
                    return;
                }

                ConfirmationWindowUI.Instance.Show("Are you sure you want to discard this?", () =>
                {
                    CheckGoldIssues();
                    _gameStateSo.ModifyGold(_itemController.GetlastSelectedInvSlot().GetItem().accumulatedGoldCost * 0.7);
                    _itemController.GetlastSelectedInvSlot().RemoveItems(1, false);
                    _itemController.GetCraftInvSlot().RemoveItems();
                    _itemController.UpdateCraftStatsSlots();
                    itemCraftWindow.SetActive(false);
                    CloseUnlockableCrafts();
                });
            }
        }

        /// <summary>
        /// Flips the lock on the equipped and the inventory selection alike. If both are selected,
        /// each one is toggled.
        /// </summary>
        public void LockItem()
        {
            if (_itemController.GetlastSelectedEquipSlot() != null)
            {
                Item item = _itemController.GetlastSelectedEquipSlot().GetItem();
                if (item != null)
                {
                    item.locked = !item.locked;
                    _itemController.GetlastSelectedEquipSlot().UpdateSlot();
                    _itemController.UpdateCraftStatsSlots();
                    TooltipUI.Instance.Show(item.locked ? "Item is locked" : "Item is not locked", 3f);
                }
            }
            if (_itemController.GetlastSelectedInvSlot() != null)
            {
                Item item = _itemController.GetlastSelectedInvSlot().GetItem();
                if (item != null)
                {
                    item.locked = !item.locked;
                    _itemController.GetlastSelectedInvSlot().UpdateSlot();
                    _itemController.UpdateCraftStatsSlots();
                    TooltipUI.Instance.Show(item.locked ? "Item is locked" : "Item is not locked", 3f);
                }
            }
        }

        /// <summary>
        /// Flips the lock on the stat at the selected stat slot's allModIndex. The whole-item lock
        /// takes priority, and the applicable crafts list is rebuilt so locked stats drop out of
        /// the offers.
        /// </summary>
        public void LockItemStat()
        {
            if (_itemController.GetlastSelectedEquipSlot() != null && _itemController.GetlastSelectedEquipSlot().GetItem() != null)
            {
                // Like LockItem, a slot with no item is skipped.
                if (_itemController.GetlastSelectedEquipSlot().GetItem().locked)
                {
                    TooltipUI.Instance.Show("Item is locked", 2f);
                    return;
                }
                if (_itemController.GetlastSelectedEquipSlot().GetItem() is EquipmentItem equipmentItem)
                {
                    equipmentItem.statLocked[_lastSelectedStatSlotUI.allModIndex] = !equipmentItem.statLocked[_lastSelectedStatSlotUI.allModIndex];
                    _itemController.GetlastSelectedEquipSlot().UpdateSlot();
                    _itemController.UpdateCraftStatsSlots();
                    GetApplicableCrafts();
                    TooltipUI.Instance.Show(equipmentItem.statLocked[_lastSelectedStatSlotUI.allModIndex] ? "Stat is locked" : "Stat is not locked", 2f);
                }
            }
            if (_itemController.GetlastSelectedInvSlot() != null && _itemController.GetlastSelectedInvSlot().GetItem() != null)
            {
                if (_itemController.GetlastSelectedInvSlot().GetItem().locked)
                {
                    TooltipUI.Instance.Show("Item is locked", 2f);
                    return;
                }
                if (_itemController.GetlastSelectedInvSlot().GetItem() is EquipmentItem equipmentItem)
                {
                    equipmentItem.statLocked[_lastSelectedStatSlotUI.allModIndex] = !equipmentItem.statLocked[_lastSelectedStatSlotUI.allModIndex];
                    _itemController.GetlastSelectedInvSlot().UpdateSlot();
                    _itemController.UpdateCraftStatsSlots();
                    GetApplicableCrafts();
                    TooltipUI.Instance.Show(equipmentItem.statLocked[_lastSelectedStatSlotUI.allModIndex] ? "Stat is locked" : "Stat is not locked", 2f);
                }
            }
        }

        #endregion

        #region Ability

        public void DiscardAbility()
        {
            if (_abilityController.GetlastSelectedEquipSlot() != null && _abilityController.GetlastSelectedEquipSlot().GetItem() != null)
            {
                if (_abilityController.GetlastSelectedEquipSlot().GetItem().locked)
                {
                    TooltipUI.Instance.Show("Ability is locked", 3f);
                    return;
                }

                ConfirmationWindowUI.Instance.Show("Are you sure you want to discard this?", () =>
                {
                    CheckGoldIssues();
                    _gameStateSo.ModifyGold(_abilityController.GetlastSelectedEquipSlot().GetItem().accumulatedGoldCost * 0.7);
                    _abilityController.GetlastSelectedEquipSlot().RemoveItems(1, false);
                    _abilityController.GetCraftInvSlot().RemoveItems();
                    _abilityController.UpdateCraftStatsSlots();
                    abilityCraftWindow.SetActive(false);
                    CloseUnlockableCrafts();
                });
            }
            if (_abilityController.GetlastSelectedInvSlot() != null && _abilityController.GetlastSelectedInvSlot().GetItem() != null)
            {
                if (_abilityController.GetlastSelectedInvSlot().GetItem().locked)
                {
                    TooltipUI.Instance.Show("Ability is locked", 3f);
                    return;
                }

                ConfirmationWindowUI.Instance.Show("Are you sure you want to discard this?", () =>
                {
                    CheckGoldIssues();
                    _gameStateSo.ModifyGold(_abilityController.GetlastSelectedInvSlot().GetItem().accumulatedGoldCost * 0.7);
                    _abilityController.GetlastSelectedInvSlot().RemoveItems(1, false);
                    _abilityController.GetCraftInvSlot().RemoveItems();
                    _abilityController.UpdateCraftStatsSlots();
                    abilityCraftWindow.SetActive(false);
                    CloseUnlockableCrafts();
                });
            }
        }

        public void LockAbility()
        {
            if (_abilityController.GetlastSelectedEquipSlot() != null)
            {
                Item item = _abilityController.GetlastSelectedEquipSlot().GetItem();
                if (item != null)
                {
                    item.locked = !item.locked;
                    _abilityController.GetlastSelectedEquipSlot().UpdateSlot();
                    _abilityController.UpdateCraftStatsSlots();
                    TooltipUI.Instance.Show(item.locked ? "Ability is locked" : "Ability is not locked", 2f);
                }
            }
            if (_abilityController.GetlastSelectedInvSlot() != null)
            {
                Item item = _abilityController.GetlastSelectedInvSlot().GetItem();
                if (item != null)
                {
                    item.locked = !item.locked;
                    _abilityController.GetlastSelectedInvSlot().UpdateSlot();
                    _abilityController.UpdateCraftStatsSlots();
                    TooltipUI.Instance.Show(item.locked ? "Ability is locked" : "Ability is not locked", 2f);
                }
            }
        }

        public void LockAbilityStat()
        {
            if (_abilityController.GetlastSelectedEquipSlot() != null && _abilityController.GetlastSelectedEquipSlot().GetItem() != null)
            {
                if (_abilityController.GetlastSelectedEquipSlot().GetItem().locked)
                {
                    TooltipUI.Instance.Show("Ability is locked", 2f);
                    return;
                }
                if (_abilityController.GetlastSelectedEquipSlot().GetItem() is AbilityItem abilityItem)
                {
                    abilityItem.statLocked[_lastSelectedStatSlotUI.allModIndex] = !abilityItem.statLocked[_lastSelectedStatSlotUI.allModIndex];
                    _abilityController.GetlastSelectedEquipSlot().UpdateSlot();
                    _abilityController.UpdateCraftStatsSlots();
                    GetApplicableCraftsAbility();
                    TooltipUI.Instance.Show(abilityItem.statLocked[_lastSelectedStatSlotUI.allModIndex] ? "Stat is locked" : "Stat is not locked", 2f);
                }
            }
            if (_abilityController.GetlastSelectedInvSlot() != null && _abilityController.GetlastSelectedInvSlot().GetItem() != null)
            {
                if (_abilityController.GetlastSelectedInvSlot().GetItem().locked)
                {
                    TooltipUI.Instance.Show("Ability is locked", 2f);
                    return;
                }
                if (_abilityController.GetlastSelectedInvSlot().GetItem() is AbilityItem abilityItem)
                {
                    abilityItem.statLocked[_lastSelectedStatSlotUI.allModIndex] = !abilityItem.statLocked[_lastSelectedStatSlotUI.allModIndex];
                    _abilityController.GetlastSelectedInvSlot().UpdateSlot();
                    _abilityController.UpdateCraftStatsSlots();
                    GetApplicableCraftsAbility();
                    TooltipUI.Instance.Show(abilityItem.statLocked[_lastSelectedStatSlotUI.allModIndex] ? "Stat is locked" : "Stat is not locked", 2f);
                }
            }
        }

        #endregion

        #region Save
        /// <summary>
        /// Writes one level and one reward flag per stat, keyed by statDefId. Dictionary.Add throws
        /// on a duplicate key, so gameState's dictionaries must not already hold these ids when
        /// this is called.
        /// </summary>
        public void PrepareForSave(SaveGameState gameState)
        {
            foreach (JsonStatRuntime jsonStatRuntime in _jsonStatsRuntime.Values)
            {
                gameState.jsonStatRuntimeLevel.Add(jsonStatRuntime.statDefId, jsonStatRuntime.Level);
                gameState.jsonStatRuntimeShowInReward.Add(jsonStatRuntime.statDefId, jsonStatRuntime.ShowInReward);
            }
        }

        /// <summary>
        /// Registers this object for saving before any state is touched. A new game seeds every
        /// stat at level 1 and gives each player unit a starter main hand. A loaded game applies
        /// the saved levels, then runs migrations keyed on the save's build number.
        /// </summary>
        private void Load(SaveLoadManager saveLoadManager)
        {
            saveLoadManager.RegisterHandler(this);

            if (saveLoadManager.IsNewGame)
            {
                foreach (JsonStatRuntime jsonStatRuntime in _jsonStatsRuntime.Values)
                {
                    jsonStatRuntime.Reset();
                    jsonStatRuntime.ModifyLevel(1);
                }

                foreach (UnitComponentManager unitComponentManager in _playerUnits)
                {
                    // The starter item comes from the "MainHand0" definition. First throws if that
                    // definition or the stat below is absent from the unlock lists.
                    var baseMainHandJson = _jsonItemUnlocks.First(x => x.Json.itemDefinitionName == "MainHand0");
                    var itemToAdd = new EquipmentItem(baseMainHandJson.Json, Rarity.Common, baseMainHandJson.Json.scaling.minimumLevel, baseMainHandJson.GenerateImplicitJsonStats());
                    // Seeds a gold cost of 1 so the discard refund of this item starts from a
                    // known base.
                    itemToAdd.AddToGoldCost(1);
                    itemToAdd.allSlotsLocked[0] = true;
                    itemToAdd.allSlotsLocked[3] = true;

                    var jsonStatUnlock = _jsonStatUnlocks.First(x => x.Json.Json.statDefId == "#% increased Physical Damage");
                    var jsonStatValue = new JsonStatValue
                    {
                        jsonStatReferenceId = jsonStatUnlock.Json.statDefId, jsonRuntimeStatReference = jsonStatUnlock.Json, rolledValue = jsonStatUnlock.GetRandomValue(0, itemToAdd.rarity), modIndex = 0
                    };
                    // The same JsonStatValue is stored at both allStats[0] and prefixStats[0],
                    // with modIndex 0 matching that slot.
                    itemToAdd.allStats[0] = jsonStatValue;
                    itemToAdd.prefixStats[0] = jsonStatValue;

                    unitComponentManager.EquipmentManager.AddItem(Item.ItemSlot.MainHand, itemToAdd);
                }
            }
            else
            {
                // Saves older than build 7 get 100000 gold and have every stat reset. Twelve
                // listed stats are raised to level 1. This runs before the saved levels are
                // applied, so LoadLevel below can replace these levels for any stat the save
                // contains.
                if (saveLoadManager.SavedState.header.BuildNumber < 7)
                {
                    _gameStateSo.Gold += 100000;
                    foreach (JsonStatRuntime jsonStatRuntime in _jsonStatsRuntime.Values)
                    {
                        jsonStatRuntime.Reset();
                    }

                    // Indexing the dictionary throws KeyNotFoundException if any of these ids is
                    // ever renamed or removed.
                    _jsonStatsRuntime["+# Base Physical Damage"].ModifyLevel(1);
                    _jsonStatsRuntime["#% increased Physical Damage"].ModifyLevel(1);
                    _jsonStatsRuntime["#% increased Damage"].ModifyLevel(1);
                    _jsonStatsRuntime["+#% Chance to Block Damage"].ModifyLevel(1);
                    _jsonStatsRuntime["+#% Chance to Suppress Damage"].ModifyLevel(1);
                    _jsonStatsRuntime["+#% to Physical Resistance"].ModifyLevel(1);
                    _jsonStatsRuntime["+# to maximum Life"].ModifyLevel(1);
                    _jsonStatsRuntime["+# to maximum Energy Shield"].ModifyLevel(1);
                    _jsonStatsRuntime["+# to maximum Mana"].ModifyLevel(1);
                    _jsonStatsRuntime["#% Chance to Maim on Hit"].ModifyLevel(1);
                    _jsonStatsRuntime["#% increased Movement Speed"].ModifyLevel(1);
                    _jsonStatsRuntime["#% Chance to Blind on Hit"].ModifyLevel(1);
                }

                // Saved ids that no longer exist are logged and skipped rather than failing the
                // load. Stats missing from the save keep whatever level the steps above gave them.
                foreach (KeyValuePair<string, int> jsonStatRuntime in saveLoadManager.SavedState.jsonStatRuntimeLevel)
                {
                    if (_jsonStatsRuntime.ContainsKey(jsonStatRuntime.Key))
                    {
                        _jsonStatsRuntime[jsonStatRuntime.Key].LoadLevel(jsonStatRuntime.Value);
                    }
                    else
                    {
                        Debug.LogError(jsonStatRuntime.Key + " not found in game!");
                    }
                }

                foreach (KeyValuePair<string, bool> jsonStatRuntime in saveLoadManager.SavedState.jsonStatRuntimeShowInReward)
                {
                    if (_jsonStatsRuntime.ContainsKey(jsonStatRuntime.Key))
                    {
                        _jsonStatsRuntime[jsonStatRuntime.Key].LoadShowInReward(jsonStatRuntime.Value);
                    }
                    else
                    {
                        Debug.LogError(jsonStatRuntime.Key + " not found in game!");
                    }
                }

                // Saves older than build 9 had no reward flag worth keeping, so every stat is
                // forced back into reward offers after the saved values load.
                if (saveLoadManager.SavedState.header.BuildNumber < 9)
                {
                    foreach (JsonStatRuntime jsonStatRuntime in _jsonStatsRuntime.Values)
                    {
                        jsonStatRuntime.LoadShowInReward(true);
                    }
                }

                // Runs only when the stat is still at level 0 after loading, so a level the player
                // already owns is kept.
                if (saveLoadManager.SavedState.header.BuildNumber < 11 && _jsonStatsRuntime["Kill enemies with less than #% Life"].Level == 0)
                {
                    _jsonStatsRuntime["Kill enemies with less than #% Life"].ModifyLevel(1);
                }

                // Saves older than build 15 have every "unique" stat reset to level 1, overriding
                // the saved level. Non-unique stats keep theirs.
                if (saveLoadManager.SavedState.header.BuildNumber < 15)
                {
                    foreach (JsonStatRuntime jsonStatRuntime in _jsonStatsRuntime.Values)
                    {
                        if (jsonStatRuntime.Json.tags.Contains("unique"))
                        {
                            jsonStatRuntime.Reset();
                            jsonStatRuntime.ModifyLevel(1);
                        }
                    }
                }
            }

        }


        #endregion

        /// <summary>
        /// Draws three distinct stats that are enabled for rewards, carry requiredTag and have
        /// Level above zero. Returns an empty list when fewer than three pass any filter. The
        /// earlier count checks keep the loop below from running forever, since it can only finish
        /// once three different statDefIds exist in the pool.
        /// </summary>
        public List<JsonStatRuntime> GetRandomJsonStatRuntime(string requiredTag)
        {
            var jsonStatRuntimeRandom = new List<JsonStatRuntime>();

            var tmp1 = _jsonStatsRuntime.Where(x => x.Value.ShowInReward).ToList();
            if (tmp1.Count < 3) return jsonStatRuntimeRandom;

            var tmp2 = tmp1.Where(x => x.Value.Json.tags.Contains(requiredTag)).ToList();
            if (tmp2.Count < 3) return jsonStatRuntimeRandom;

            var tmp3 = tmp2.Where(x => x.Value.Level > 0).ToList();
            if (tmp3.Count < 3) return jsonStatRuntimeRandom;

            // Samples with replacement and drops repeats by statDefId, so the number of draws is
            // random. With a pool of 3 the last pick hits the one remaining stat only a third of
            // the time.
            do
            {
                var jsonStatRuntime = tmp3.ElementAt(UnityEngine.Random.Range(0, tmp3.Count)).Value;

                var sameStat = false;
                foreach (JsonStatRuntime jsonStat in jsonStatRuntimeRandom)
                {
                    if (jsonStat.statDefId == jsonStatRuntime.statDefId)
                    {
                        sameStat = true;
                        break;
                    }
                }

                if (!sameStat)
                {
                    jsonStatRuntimeRandom.Add(jsonStatRuntime);
                }
            } while (jsonStatRuntimeRandom.Count < 3);

            return jsonStatRuntimeRandom;
        }

        public bool CanBePurchased(JsonStatUnlock jsonStat)
        {
            // Gold is normalized by CheckGoldIssues before it is compared with the cost.
            CheckGoldIssues();
            return jsonStat.CostToBuy <= _gameStateSo.Gold;
        }

        public bool CanBePurchased(JsonItemUnlock itemUnlock)
        {
            CheckGoldIssues();
            return itemUnlock.CostToBuy <= _gameStateSo.Gold;
        }

        /// <summary>
        /// Max level blocks purchase outright. Otherwise the player needs both the gold and a
        /// current level of at least the next level's requirement.
        /// </summary>
        public bool CanBePurchased(JsonStatRuntime jsonStatRuntime)
        {
            if (jsonStatRuntime.IsMaxLevel)
                return false;

            CheckGoldIssues();
            return jsonStatRuntime.CostToBuy <= _gameStateSo.Gold && jsonStatRuntime.NextMinLevelToBuy() <= _gameStateSo.LevelCurrent;
        }

        public bool CanBePurchased(JsonAbilityUnlock abilityUnlock)
        {
            CheckGoldIssues();
            return abilityUnlock.CostToBuy <= _gameStateSo.Gold;
        }
    }
}
