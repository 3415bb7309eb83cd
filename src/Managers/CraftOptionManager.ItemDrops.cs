using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.UI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace _ValsaDex.Scripts.Managers
{
    public partial class CraftOptionManager : MonoBehaviour, ISaveable
    {
        void RefundAllStatPowerUp()
        {
            CheckGoldIssues();
            // Refunding requires at least one stat above level 1. Level 1 is the base, and only
            // levels bought beyond it are paid back.
            if (!_jsonStatsRuntime.Any(x => x.Value.Level > 1))
            {
                TooltipUI.Instance.Show("Not possible", 2);
                return;
            }
            // The tree nodes are removed before levels change and re-added after, so they are
            // rebuilt from the reset stats.
            _removeAllNodesStatsFromAllTree?.Invoke(); 

            foreach (var skillState in _jsonStatsRuntime.Values)
            {
                double goldTotal = 0;

            // This sums the price paid for every level from 1 up to one below the current level.
            // Example: at level 4 it refunds the costs at levels 1, 2 and 3.
            for (var i = 1; i < skillState.Level; i++)
            {
                goldTotal += skillState.CostToBuyAtLevel(i);
            }

            _gameStateSo.ModifyGold(goldTotal);
            // The stat's current contribution must be removed before Reset. Otherwise the
            // controller would subtract the reset value and leave the bought bonus applied.
            _levelController.RemoveStats(skillState);

                skillState.Reset();
                // Level 1 is set after Reset, so the stat goes back to its base level rather than
                // whatever Reset leaves.
                skillState.ModifyLevel(1);

                _levelController.AddStats(skillState);
            }
            UpdateUIStatsUpgradeSlots();

            _allNodesStatsFromAllTree?.Invoke();
            OnGoldChanged();
        }

        public void RewardThisAbility(string abilityId)
        {
            // First throws if no unlock matches the given ID.
            var jsonAbilityUnlock = _jsonAbilityUnlocks.First(x => x.Json.AbilityID == abilityId);
            AbilityItem item = new AbilityItem(jsonAbilityUnlock.Json, Rarity.Common, 1,
                jsonAbilityUnlock.GenerateImplicitJsonStats());
            // The reward's gold cost is set to the unlock's CostToBuy, unlike dropped items, whose
            // cost builds up from slots and stats.
            item.AddToGoldCost(jsonAbilityUnlock.CostToBuy);
            //[NOTE] If it's shockwave, it goes to allies!
            if (abilityId == "shockwave")
            {
                // "shockwave" goes to the fourth player unit's Ability2 slot, not the first empty
                // slot. This requires at least four entries in _playerUnits.
                _playerUnits[3].AbilityManager.AddItem(Item.ItemSlot.Ability2, item);
            }
            else
            {
                _abilityController.AddToFirstEmptySlot(item, 1);
            }
        }

        public List<Item> GetItemDrops(int worldId)
        {
            // Each call adds worldId + 10 percentage points to the running drop chance, and the
            // chance resets to zero only on a successful roll. Example: with worldId 2, misses
            // build it to 12, 24, 36 and so on. A value of 100 or more always succeeds.
            _currentDropPercent += worldId + 10;

            // Random.Range with int arguments excludes the upper bound, so this draws from 0 to
            // 100. A drop chance of 0 still succeeds on a roll of 0, roughly one time in 101.
            if (Random.Range(0, 101) <= _currentDropPercent)
            {
                // The counter is cleared before the shuriken check below. A successful roll that
                // returns an empty list still uses up the accumulated chance.
                _currentDropPercent = 0;
                List<Item> toReturn = new List<Item>();

                // Random.Range(0, 2) yields 0 or 1: 0 drops equipment and 1 drops abilities, each
                // with even odds when not forced.
                int rand = Random.Range(0, 2);
                // Until "shuriken" has been rewarded, a winning roll drops nothing.
                if (!_unlockManager.AbilitiesRewarded.Contains("shuriken"))
                {
                    return toReturn;
                }

                // Until "bubble" has been rewarded, the drop is forced to abilities. Equipment can
                // only drop once both are rewarded.
                if (!_unlockManager.AbilitiesRewarded.Contains("bubble"))
                {
                    rand = 1;
                }

                // Each drop is three items of a single kind, never a mix.
                if (rand == 0)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        toReturn.Add(DropEquipment());
                    }
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        toReturn.Add(DropAbility());
                    }
                }

                return toReturn;
            }

            return new List<Item>();
        }

        Item DropEquipment()
        {
            // Only equipment whose stat runtime is at level one or higher can drop. If none
            // qualifies, the index below throws.
            var getListJsonsByEquipmentOnly = _jsonItemUnlocks.Where(x => x.Json.itemType == "Equipment").ToList();
            var getListJsonsByEquipmentOnlyAndLevelOne =
                getListJsonsByEquipmentOnly.Where(x => x.IsJsonStatRuntimeOneAndUp()).ToList();
            // Random.Range with int arguments excludes the upper bound, so every index in the list
            // can be picked.
            var jsonItemUnlock = getListJsonsByEquipmentOnlyAndLevelOne[Random.Range(0, getListJsonsByEquipmentOnlyAndLevelOne.Count)];

            EquipmentItem item = new EquipmentItem(jsonItemUnlock.Json, Rarity.Magic,
                jsonItemUnlock.Json.scaling.minimumLevel, jsonItemUnlock.GenerateImplicitJsonStats());
            AddModsToItem(item);
            return item;
        }

        Item DropAbility()
        {
            // Only abilities already rewarded to the player can drop. The caller only gets here
            // once "shuriken" is in that set.
            var getListJsonsByAbilityOnly = _jsonAbilityUnlocks.Where(x=> _unlockManager.AbilitiesRewarded.Contains(x.Json.AbilityID)).ToList();
            var jsonAbilityUnlock = getListJsonsByAbilityOnly[Random.Range(0 , getListJsonsByAbilityOnly.Count)];
            AbilityItem item = new AbilityItem(jsonAbilityUnlock.Json, Rarity.Magic, 1,
            jsonAbilityUnlock.GenerateImplicitJsonStats());
            AddModsToItem(item);
            return item;
        }

        
        void AddModsToItem(AbilityItem item)
        {
            // The default budget is 5% of GoldMax and applies only to Common. The switch below
            // replaces it with 10%, 15%, 20% or 25% for Magic through Legendary. Example: with
            // GoldMax 1000, a Rare item gets 150 gold.
            var goldToAllocate = _gameStateSo.GoldMax * .05f;
            
            // Determine possible modifiers available to item
            var possibleRolls = GetMaxPossibleRolls(999, item, 1e100);

            // For each random roll possible, add a modifier based on rarity
            item.rarity = GetRandomRarity(possibleRolls);
            switch (item.rarity)
            {
                case Rarity.Common:
                    break;
                case Rarity.Magic:

                    
                    goldToAllocate = _gameStateSo.GoldMax * .10f;
                    // Implicit stats are chosen with an effectively unlimited budget and are not
                    // charged to goldToAllocate or the item's gold cost. Only slot purchases and
                    // slot stats are charged.
                    var oneImplicitJsonStat = GetBestStatUnlock(999, item, 1e100, "ignore");
                    // A null jsonRuntimeStatReference means no eligible stat was found. The
                    // implicit is skipped, so an item can end up with fewer implicits than its
                    // rarity grants.
                    if (oneImplicitJsonStat.jsonRuntimeStatReference != null)
                    {
                        item.AddImplicit(new List<JsonStatValue>()
                        {
                            oneImplicitJsonStat
                        });
                    }

                    break;
                case Rarity.Rare:

                    goldToAllocate = _gameStateSo.GoldMax * .15f;
                    // Rarity decides the implicit count: Magic gets 1, Rare 2, Epic 3 and
                    // Legendary 4, each added one at a time so later picks can see earlier ones.
                    for (int i = 0; i < 2; i++)
                    {
                        var twoImplicitJsonStat = GetBestStatUnlock(999, item, 1e100, "ignore");
                        if (twoImplicitJsonStat.jsonRuntimeStatReference != null)
                        {
                            item.AddImplicit(new List<JsonStatValue>()
                            {
                                twoImplicitJsonStat
                            });
                        }
                    }
                    break;
                case Rarity.Epic:

                    goldToAllocate = _gameStateSo.GoldMax * .20f;
                    for (int i = 0; i < 3; i++)
                    {
                        var threeImplicitJsonStat = GetBestStatUnlock(999, item, 1e100, "ignore");
                        if (threeImplicitJsonStat.jsonRuntimeStatReference != null)
                        {
                            item.AddImplicit(new List<JsonStatValue>()
                            {
                                threeImplicitJsonStat
                            });
                        }
                    }
                    break;
                case Rarity.Legendary:

                    goldToAllocate = _gameStateSo.GoldMax * .25f;
                    for (int i = 0; i < 4; i++)
                    {
                        var fourImplicitJsonStat = GetBestStatUnlock(999, item, 1e100, "ignore");
                        if (fourImplicitJsonStat.jsonRuntimeStatReference != null)
                        {
                            item.AddImplicit(new List<JsonStatValue>()
                            {
                                fourImplicitJsonStat
                            });
                        }
                    }
                    break;
            }
            
            for (int i = 0; i < item.allSlotsLocked.Length; i++)
            {
                // Slots 6, 7 and 8 are never bought here. The first pass can therefore never lock
                // them, and the allSlotsLocked index that maps them is skipped.
                if(i == 6 || i == 7 || i == 8)
                {
                    continue;
                }
                // First throws if _itemStatTypeSlotBonus has no entry for a visited slot index.
                // Every index below allSlotsLocked.Length except 6 to 8 needs one.
                var cost = _itemStatTypeSlotBonus.First(x => x.slotIndex == i).Cost;

                // A slot that is too expensive is skipped, not treated as the end. A cheaper later
                // slot can still be bought with the remaining budget.
                if (goldToAllocate < cost)
                {
                    continue;
                }
                
                // The slot price is taken from the same budget the stat rolls draw from. Buying
                // slots early leaves less gold for the stats that fill them.
                goldToAllocate -= cost;
                item.AddToGoldCost(cost);
                item.allSlotsLocked[i] = true;

                // After each slot purchase every locked slot that is still empty is filled, so each
                // slot is filled and paid for once.
                for (int p = 0; p < item.prefixStats.Length; p++)
                {
                    if (item.allSlotsLocked[p] && item.allStats[p].rolledValue == 0)
                    {
                        // In this pass each group asks for a preferred stat category: damage for
                        // prefixes, resource for suffixes, defence for corrupted and utility for
                        // essence. The second pass uses "ignore" instead.
                        var prefix = GetBestStatUnlock(p, item, goldToAllocate, "damage");
                        if (prefix.jsonRuntimeStatReference != null)
                        {
                            item.prefixStats[p] = prefix;
                            item.allStats[p] = prefix;
                            // A stat's price is its CostToOther scaled by the bonus for the slot
                            // it sits in, so the same stat can cost a different amount in
                            // different slots.
                            var itemPrefixCost = (prefix.jsonRuntimeStatReference.CostToOther *
                                                             prefix.jsonRuntimeStatReference.GetSlotBonusValue(p));
                            item.AddToGoldCost(itemPrefixCost);
                            // goldToAllocate is never checked for going below zero after a stat is
                            // bought. Whether it can go negative depends on GetBestStatUnlock
                            // respecting the budget it is given.
                            goldToAllocate -= itemPrefixCost;
                        }
                    }
                }

                for (int s = 0; s < item.suffixStats.Length; s++)
                {
                    // Suffix stats start at allStats index 3, so suffix s occupies slot s + 3.
                    var value = 3;
                    if (item.allSlotsLocked[s + value] && item.allStats[s + value].rolledValue == 0)
                    {
                        var suffix = GetBestStatUnlock(s + value, item, goldToAllocate, "resource");
                        if (suffix.jsonRuntimeStatReference != null)
                        {
                            item.suffixStats[s] = suffix;
                            item.allStats[s + value] = suffix;
                            var itemSuffixCost = (suffix.jsonRuntimeStatReference.CostToOther *
                                                             suffix.jsonRuntimeStatReference.GetSlotBonusValue(s + value));
                            item.AddToGoldCost(itemSuffixCost);
                            goldToAllocate -= itemSuffixCost;
                        }
                    }
                }

                for (int co = 0; co < item.corruptedStats.Length; co++)
                {
                    // Corrupted stats start at allStats index 9, so corrupted co occupies slot co
                    // + 9.
                    var value = 9;
                    if (item.allSlotsLocked[co + value] && item.allStats[co + value].rolledValue == 0)
                    {
                        var corrupted = GetBestStatUnlock(co + value, item, goldToAllocate, "defence");
                        if (corrupted.jsonRuntimeStatReference != null)
                        {
                            item.corruptedStats[co] = corrupted;
                            item.allStats[co + value] = corrupted;
                            var itemCorrCost = (corrupted.jsonRuntimeStatReference.CostToOther *
                                                              corrupted.jsonRuntimeStatReference.GetSlotBonusValue(
                                                                  co + value));
                            item.AddToGoldCost(itemCorrCost);
                            goldToAllocate -= itemCorrCost;
                        }
                    }
                }

                for (int e = 0; e < item.essenceStats.Length; e++)
                {
                    // Essence stats start at allStats index 12, so essence e occupies slot e + 12.
                    var value = 12;
                    if (item.allSlotsLocked[e + value] && item.allStats[e + value].rolledValue == 0)
                    {
                        var essence = GetBestStatUnlock(e + value, item, goldToAllocate, "utility");
                        if (essence.jsonRuntimeStatReference != null)
                        {
                            item.essenceStats[e] = essence;
                            item.allStats[e + value] = essence;
                            var itemEssenceCost = (essence.jsonRuntimeStatReference.CostToOther *
                                                                essence.jsonRuntimeStatReference.GetSlotBonusValue(e + value));
                            item.AddToGoldCost(itemEssenceCost);
                            goldToAllocate -= itemEssenceCost;
                        }
                    }
                }

            }
            //It will add more if there are slots
            for (int i = 0; i < item.allSlotsLocked.Length; i++)
            {
                for (int p = 0; p < item.prefixStats.Length; p++)
                {
                    // A rolledValue of 0 marks a locked slot that the first pass could not fill.
                    // This pass retries only those slots, with no category preference.
                    if (item.allSlotsLocked[p] && item.allStats[p].rolledValue == 0)
                    {
                        var prefix = GetBestStatUnlock(p, item, goldToAllocate, "ignore");
                        if (prefix.jsonRuntimeStatReference != null)
                        {
                            item.prefixStats[p] = prefix;
                            item.allStats[p] = prefix;
                            var itemPrefixCost = (prefix.jsonRuntimeStatReference.CostToOther *
                                                             prefix.jsonRuntimeStatReference.GetSlotBonusValue(p));
                            item.AddToGoldCost(itemPrefixCost);
                            goldToAllocate -= itemPrefixCost;
                        }
                    }
                }
                
                for (int s = 0; s < item.suffixStats.Length; s++)
                {
                    var value = 3;
                    if (item.allSlotsLocked[s + value] && item.allStats[s + value].rolledValue == 0)
                    {
                        var suffix = GetBestStatUnlock(s + value, item, goldToAllocate, "ignore");
                        if (suffix.jsonRuntimeStatReference != null)
                        {
                            item.suffixStats[s] = suffix;
                            item.allStats[s + value] = suffix;
                            var itemSuffixCost = (suffix.jsonRuntimeStatReference.CostToOther *
                                                             suffix.jsonRuntimeStatReference.GetSlotBonusValue(s + value));
                            item.AddToGoldCost(itemSuffixCost);
                            goldToAllocate -= itemSuffixCost;
                        }
                    }
                }

                for (int co = 0; co < item.corruptedStats.Length; co++)
                {
                    var value = 9;
                    if (item.allSlotsLocked[co + value] && item.allStats[co + value].rolledValue == 0)
                    {
                        var corrupted = GetBestStatUnlock(co + value, item, goldToAllocate, "ignore");
                        if (corrupted.jsonRuntimeStatReference != null)
                        {
                            item.corruptedStats[co] = corrupted;
                            item.allStats[co + value] = corrupted;
                            var itemCorrCost = (corrupted.jsonRuntimeStatReference.CostToOther *
                                                              corrupted.jsonRuntimeStatReference
                                                                  .GetSlotBonusValue(co + value));
                            item.AddToGoldCost(itemCorrCost);
                            goldToAllocate -= itemCorrCost;
                        }
                    }
                }

                for (int e = 0; e < item.essenceStats.Length; e++)
                {
                    var value = 12;
                    if (item.allSlotsLocked[e + value] && item.allStats[e + value].rolledValue == 0)
                    {
                        var essence = GetBestStatUnlock(e + value, item, goldToAllocate, "ignore");
                        if (essence.jsonRuntimeStatReference != null)
                        {
                            item.essenceStats[e] = essence;
                            item.allStats[e + value] = essence;
                            var itemEssenceCost = (essence.jsonRuntimeStatReference.CostToOther *
                                                                essence.jsonRuntimeStatReference
                                                                    .GetSlotBonusValue(e + value));
                            item.AddToGoldCost(itemEssenceCost);
                            goldToAllocate -= itemEssenceCost;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This is the same allocation as the AbilityItem overload, rolled on an EquipmentItem. A
        /// change to either copy should be made to both.
        /// </summary>
        void AddModsToItem(EquipmentItem item)
        {
            var goldToAllocate = _gameStateSo.GoldMax * .05f;
            
            // Determine possible modifiers available to item
            var possibleRolls = GetMaxPossibleRolls(999, item, 1e100);

            // For each random roll possible, add a modifier based on rarity
            item.rarity = GetRandomRarity(possibleRolls);
            switch (item.rarity)
            {
                case Rarity.Common:
                    break;
                case Rarity.Magic:

                    
                    goldToAllocate = _gameStateSo.GoldMax * .10f;
                    var oneImplicitJsonStat = GetBestStatUnlock(999, item, 1e100, "ignore");
                    if (oneImplicitJsonStat.jsonRuntimeStatReference != null)
                    {
                        item.AddImplicit(new List<JsonStatValue>()
                        {
                            oneImplicitJsonStat
                        });
                    }

                    break;
                case Rarity.Rare:

                    goldToAllocate = _gameStateSo.GoldMax * .15f;
                    for (int i = 0; i < 2; i++)
                    {
                        var twoImplicitJsonStat = GetBestStatUnlock(999, item, 1e100, "ignore");
                        if (twoImplicitJsonStat.jsonRuntimeStatReference != null)
                        {
                            item.AddImplicit(new List<JsonStatValue>()
                            {
                                twoImplicitJsonStat
                            });
                        }
                    }
                    break;
                case Rarity.Epic:

                    goldToAllocate = _gameStateSo.GoldMax * .20f;
                    for (int i = 0; i < 3; i++)
                    {
                        var threeImplicitJsonStat = GetBestStatUnlock(999, item, 1e100, "ignore");
                        if (threeImplicitJsonStat.jsonRuntimeStatReference != null)
                        {
                            item.AddImplicit(new List<JsonStatValue>()
                            {
                                threeImplicitJsonStat
                            });
                        }
                    }
                    break;
                case Rarity.Legendary:

                    goldToAllocate = _gameStateSo.GoldMax * .25f;
                    for (int i = 0; i < 4; i++)
                    {
                        var fourImplicitJsonStat = GetBestStatUnlock(999, item, 1e100, "ignore");
                        if (fourImplicitJsonStat.jsonRuntimeStatReference != null)
                        {
                            item.AddImplicit(new List<JsonStatValue>()
                            {
                                fourImplicitJsonStat
                            });
                        }
                    }
                    break;
            }
            
            for (int i = 0; i < item.allSlotsLocked.Length; i++)
            {
                if(i == 6 || i == 7 || i == 8)
                {
                    continue;
                }
                var cost = _itemStatTypeSlotBonus.First(x => x.slotIndex == i).Cost;

                if (goldToAllocate < cost)
                {
                    continue;
                }
                
                goldToAllocate -= cost;
                item.AddToGoldCost(cost);
                item.allSlotsLocked[i] = true;

                for (int p = 0; p < item.prefixStats.Length; p++)
                {
                    if (item.allSlotsLocked[p] && item.allStats[p].rolledValue == 0)
                    {
                        var prefix = GetBestStatUnlock(p, item, goldToAllocate, "damage");
                        if (prefix.jsonRuntimeStatReference != null)
                        {
                            item.prefixStats[p] = prefix;
                            item.allStats[p] = prefix;
                            var itemPrefixCost = (prefix.jsonRuntimeStatReference.CostToOther *
                                                             prefix.jsonRuntimeStatReference.GetSlotBonusValue(p));
                            item.AddToGoldCost(itemPrefixCost);
                            goldToAllocate -= itemPrefixCost;
                        }
                    }
                }

                for (int s = 0; s < item.suffixStats.Length; s++)
                {
                    var value = 3;
                    if (item.allSlotsLocked[s + value] && item.allStats[s + value].rolledValue == 0)
                    {
                        var suffix = GetBestStatUnlock(s + value, item, goldToAllocate, "resource");
                        if (suffix.jsonRuntimeStatReference != null)
                        {
                            item.suffixStats[s] = suffix;
                            item.allStats[s + value] = suffix;
                            var itemSuffixCost = (suffix.jsonRuntimeStatReference.CostToOther *
                                                             suffix.jsonRuntimeStatReference.GetSlotBonusValue(s + value));
                            item.AddToGoldCost(itemSuffixCost);
                            goldToAllocate -= itemSuffixCost;
                        }
                    }
                }

                for (int co = 0; co < item.corruptedStats.Length; co++)
                {
                    var value = 9;
                    if (item.allSlotsLocked[co + value] && item.allStats[co + value].rolledValue == 0)
                    {
                        var corrupted = GetBestStatUnlock(co + value, item, goldToAllocate, "defence");
                        if (corrupted.jsonRuntimeStatReference != null)
                        {
                            item.corruptedStats[co] = corrupted;
                            item.allStats[co + value] = corrupted;
                            var itemCorrCost = (corrupted.jsonRuntimeStatReference.CostToOther *
                                                              corrupted.jsonRuntimeStatReference.GetSlotBonusValue(
                                                                  co + value));
                            item.AddToGoldCost(itemCorrCost);
                            goldToAllocate -= itemCorrCost;
                        }
                    }
                }

                for (int e = 0; e < item.essenceStats.Length; e++)
                {
                    var value = 12;
                    if (item.allSlotsLocked[e + value] && item.allStats[e + value].rolledValue == 0)
                    {
                        var essence = GetBestStatUnlock(e + value, item, goldToAllocate, "utility");
                        if (essence.jsonRuntimeStatReference != null)
                        {
                            item.essenceStats[e] = essence;
                            item.allStats[e + value] = essence;
                            var itemEssenceCost = (essence.jsonRuntimeStatReference.CostToOther *
                                                                essence.jsonRuntimeStatReference.GetSlotBonusValue(e + value));
                            item.AddToGoldCost(itemEssenceCost);
                            goldToAllocate -= itemEssenceCost;
                        }
                    }
                }

            }
            //It will add more if there are slots
            for (int i = 0; i < item.allSlotsLocked.Length; i++)
            {
                for (int p = 0; p < item.prefixStats.Length; p++)
                {
                    if (item.allSlotsLocked[p] && item.allStats[p].rolledValue == 0)
                    {
                        var prefix = GetBestStatUnlock(p, item, goldToAllocate, "ignore");
                        if (prefix.jsonRuntimeStatReference != null)
                        {
                            item.prefixStats[p] = prefix;
                            item.allStats[p] = prefix;
                            var itemPrefixCost = (prefix.jsonRuntimeStatReference.CostToOther *
                                                             prefix.jsonRuntimeStatReference.GetSlotBonusValue(p));
                            item.AddToGoldCost(itemPrefixCost);
                            goldToAllocate -= itemPrefixCost;
                        }
                    }
                }
                
                for (int s = 0; s < item.suffixStats.Length; s++)
                {
                    var value = 3;
                    if (item.allSlotsLocked[s + value] && item.allStats[s + value].rolledValue == 0)
                    {
                        var suffix = GetBestStatUnlock(s + value, item, goldToAllocate, "ignore");
                        if (suffix.jsonRuntimeStatReference != null)
                        {
                            item.suffixStats[s] = suffix;
                            item.allStats[s + value] = suffix;
                            var itemSuffixCost = (suffix.jsonRuntimeStatReference.CostToOther *
                                                             suffix.jsonRuntimeStatReference.GetSlotBonusValue(s + value));
                            item.AddToGoldCost(itemSuffixCost);
                            goldToAllocate -= itemSuffixCost;
                        }
                    }
                }

                for (int co = 0; co < item.corruptedStats.Length; co++)
                {
                    var value = 9;
                    if (item.allSlotsLocked[co + value] && item.allStats[co + value].rolledValue == 0)
                    {
                        var corrupted = GetBestStatUnlock(co + value, item, goldToAllocate, "ignore");
                        if (corrupted.jsonRuntimeStatReference != null)
                        {
                            item.corruptedStats[co] = corrupted;
                            item.allStats[co + value] = corrupted;
                            var itemCorrCost = (corrupted.jsonRuntimeStatReference.CostToOther *
                                                              corrupted.jsonRuntimeStatReference
                                                                  .GetSlotBonusValue(co + value));
                            item.AddToGoldCost(itemCorrCost);
                            goldToAllocate -= itemCorrCost;
                        }
                    }
                }

                for (int e = 0; e < item.essenceStats.Length; e++)
                {
                    var value = 12;
                    if (item.allSlotsLocked[e + value] && item.allStats[e + value].rolledValue == 0)
                    {
                        var essence = GetBestStatUnlock(e + value, item, goldToAllocate, "ignore");
                        if (essence.jsonRuntimeStatReference != null)
                        {
                            item.essenceStats[e] = essence;
                            item.allStats[e + value] = essence;
                            var itemEssenceCost = (essence.jsonRuntimeStatReference.CostToOther *
                                                                essence.jsonRuntimeStatReference
                                                                    .GetSlotBonusValue(e + value));
                            item.AddToGoldCost(itemEssenceCost);
                            goldToAllocate -= itemEssenceCost;
                        }
                    }
                }
            }
        }

        
        /// <summary>
        /// Weights are Magic 40, Rare 40, Epic 15 and Legendary 5, out of a total of 100. Common
        /// has weight 0, so it is only reached as the fallback.
        /// </summary>
        Rarity GetRandomRarity(int maxRolls)
        {
            // Common, Magic, Rare, Epic, Legendary
            float commonWeight = 0;

            float magicWeight = 40;
            float rareWeight = 40;
            float epicWeight = 15;
            float legendaryWeight = 5;

            var total = commonWeight + magicWeight + rareWeight + epicWeight + legendaryWeight;

            // There are at most 10 draws. With maxRolls 0 every draw fails and the result is
            // Common. With maxRolls 1 each draw succeeds with about 40% odds, giving roughly a
            // 0.6% chance of ending at Common.
            for (int r = 0; r < 10; r++)
            {
                float randomValue = Random.value * total;

                float totalWeight = 0;

                totalWeight += commonWeight;
                // Random.value can be exactly 0, and with commonWeight 0 such a draw returns
                // Common immediately.
                if (randomValue <= totalWeight)
                    return Rarity.Common;

                totalWeight += magicWeight;
                // A tier is granted only if maxRolls covers its implicit count. Otherwise the draw
                // falls through to higher tiers, which need even more rolls, and the whole draw is
                // repeated.
                if (randomValue <= totalWeight && maxRolls >= 1)
                    return Rarity.Magic;

                totalWeight += rareWeight;
                if (randomValue <= totalWeight && maxRolls >= 2)
                    return Rarity.Rare;

                totalWeight += epicWeight;
                if (randomValue <= totalWeight && maxRolls >= 3)
                    return Rarity.Epic;

                totalWeight += legendaryWeight;
                if (randomValue <= totalWeight && maxRolls >= 4)
                    return Rarity.Legendary;
            }

            return Rarity.Common;
        }
        /// <summary>
        /// This counts the distinct stats that could still be added to the item. Each filter
        /// returns 0 as soon as nothing is left. The i parameter is not read.
        /// </summary>
        int GetMaxPossibleRolls(int i, AbilityItem abilityItem, double startingGold)
        {
        
            // A stat is eligible if it shares at least one spawn weight entry with the item.
            var list = _jsonStatUnlocks.Where(x =>
                x.Json.spawnWeights.Any(y => abilityItem.spawnWeights.Contains(y))).ToList();

            if (list.Count == 0)
            {
                return 0;
            }

            // This excludes stats already present as implicits, matched by stat id.
            var list2 = list.Where(x => abilityItem.implicitMods.All(y => y.jsonStatReferenceId != x.Json.statDefId)).ToList();
            if ( list2.Count == 0)
            {
                return 0;
            }

            // This excludes stats already in any of the item's slots, matched by stat id.
            var list3 = list2.Where(x => abilityItem.allStats.All(y => y.jsonStatReferenceId != x.Json.statDefId)).ToList();

            if (list3.Count == 0)
            {
                return 0;
            }

            var canShowList = list3.Where(x => x.CanShow(abilityItem.rarity)).ToList();

            if (canShowList.Count == 0)
            {
                return 0;
            }
            // Only stats whose CostToBuy fits within startingGold are counted.
            var lastFinalList = canShowList.Where(x => x.CostToBuy <= startingGold).ToList();

            return lastFinalList.Count;
        }
    }
}
