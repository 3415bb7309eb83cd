using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Components;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.UI;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers
{
    public partial class CraftOptionManager : MonoBehaviour, ISaveable
    {
        /// <summary>
        /// Counts the stats that could still roll on this item under the same filters as
        /// GetBestStatUnlock, except that unique-tagged stats are counted here. Each step returns 0
        /// early once nothing is left.
        /// </summary>
        private int GetMaxPossibleRolls(int i, EquipmentItem equipmentItem, double startingGold)
        {
            // A stat is a candidate when it shares at least one spawn weight entry with the item.
            var validStatValues = _jsonStatUnlocks
                .Where(x => x.Json.spawnWeights
                    .Any(y => equipmentItem.spawnWeights
                        .Contains(y))).ToList();
            
            
            if (validStatValues.Count == 0)
            {
                return 0;
            }

            var validNonImplicitStatValues = validStatValues
                .Where(x => equipmentItem.implicitMods
                    .All(y => y.jsonStatReferenceId != x.Json.statDefId)).ToList();
            
            if (validNonImplicitStatValues.Count == 0)
            {
                return 0;
            }
            
            // Removes stats the item already has in any slot, so the same stat never appears twice
            // on one item.
            var validNonDuplicateStatValues = validNonImplicitStatValues
                .Where(x => equipmentItem.allStats
                    .All(y => y.jsonStatReferenceId != x.Json.statDefId)).ToList();

            if (validNonDuplicateStatValues.Count == 0)
            {
                return 0;
            }
            
            var validToShowStatValues = validNonDuplicateStatValues
                .Where(x => x.CanShow(equipmentItem.rarity)).ToList();

            if (validToShowStatValues.Count == 0)
            {
                return 0;
            }
            
            // Keeps stats whose CostToBuy is at most startingGold. A NaN cost still passes,
            // because !(NaN > x) is true.
            var validAndAboveGoldCostStatValues = validToShowStatValues
                .Where(x => !(x.CostToBuy > startingGold)).ToList();
            
            return validAndAboveGoldCostStatValues.Count;
        }
        
        /// <summary>
        /// Picks one random stat that can roll on the item and that the budget can cover. A default
        /// JsonStatValue, with a null jsonRuntimeStatReference, means nothing qualified; callers
        /// check for that null.
        /// </summary>
        private JsonStatValue GetBestStatUnlock(int i, AbilityItem abilityItem, double startingGold, string statTag = "ignore")
        {
            var validStatValues = _jsonStatUnlocks
                .Where(x => x.Json.spawnWeights
                    .Any(y => abilityItem.spawnWeights
                        .Contains(y))).ToList();
            
            
            if (validStatValues.Count == 0)
            {
                return new JsonStatValue();
            }

            var validNonImplicitStatValues = validStatValues
                .Where(x => abilityItem.implicitMods
                    .All(y => y.jsonStatReferenceId != x.Json.statDefId)).ToList();
            
            if (validNonImplicitStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            var validNonDuplicateStatValues = validNonImplicitStatValues
                .Where(x => abilityItem.allStats
                    .All(y => y.jsonStatReferenceId != x.Json.statDefId)).ToList();

            if (validNonDuplicateStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            var validToShowStatValues = validNonDuplicateStatValues
                .Where(x => x.CanShow(abilityItem.rarity)).ToList();

            if (validToShowStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            // Unique-tagged stats are kept out of ordinary rolls. GetBestStatUnlockWithUniques is
            // the same method without this filter.
            var validNonUniqueStatValues = validToShowStatValues
                .Where(x => !x.Json.Json.tags.Contains("unique")).ToList();
            
            if (validNonUniqueStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            var validAndAboveGoldCostStatValues = validNonUniqueStatValues
                .Where(x => !(x.CostToBuy > startingGold)).ToList();

            if (validAndAboveGoldCostStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            // The string "ignore" means no tag filter. With a tag set and no stat carrying it,
            // this falls through to the empty result below rather than picking an untagged stat.
            if (statTag != "ignore")
            {
                var validStatTagValues = validAndAboveGoldCostStatValues
                    .Where(x => x.Json.Json.tags.Contains(statTag)).ToList();

                if (validStatTagValues.Count > 0)
                {
                    var selectedStatValue = validStatTagValues[UnityEngine.Random.Range(0, validStatTagValues.Count)];
                        
                    return new JsonStatValue
                    {
                        jsonStatReferenceId = selectedStatValue.Json.statDefId,
                        jsonRuntimeStatReference = selectedStatValue.Json,
                        rolledValue = selectedStatValue.GetRandomNonZeroValue(i, abilityItem.rarity),
                        modIndex = i
                    };
                }
            }
            else
            {
                var selectedStatValue = validAndAboveGoldCostStatValues[UnityEngine.Random.Range(0, validAndAboveGoldCostStatValues.Count)];
                    
                return new JsonStatValue
                {
                    jsonStatReferenceId = selectedStatValue.Json.statDefId,
                    jsonRuntimeStatReference = selectedStatValue.Json,
                    rolledValue = selectedStatValue.GetRandomNonZeroValue(i, abilityItem.rarity),
                    modIndex = i
                };
            }

            return new JsonStatValue();
        }
        
        /// <summary>
        /// Same as GetBestStatUnlock for AbilityItem, except that stats tagged "unique" can also be
        /// picked.
        /// </summary>
        private JsonStatValue GetBestStatUnlockWithUniques(int i, AbilityItem abilityItem, double startingGold, string statTag = "ignore")
        {
            var validStatValues = _jsonStatUnlocks
                .Where(x => x.Json.spawnWeights
                    .Any(y => abilityItem.spawnWeights
                        .Contains(y))).ToList();
            
            
            if (validStatValues.Count == 0)
            {
                return new JsonStatValue();
            }

            var validNonImplicitStatValues = validStatValues
                .Where(x => abilityItem.implicitMods
                    .All(y => y.jsonStatReferenceId != x.Json.statDefId)).ToList();
            
            if (validNonImplicitStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            var validNonDuplicateStatValues = validNonImplicitStatValues
                .Where(x => abilityItem.allStats
                    .All(y => y.jsonStatReferenceId != x.Json.statDefId)).ToList();

            if (validNonDuplicateStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            var validToShowStatValues = validNonDuplicateStatValues
                .Where(x => x.CanShow(abilityItem.rarity)).ToList();

            if (validToShowStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            var validAndAboveGoldCostStatValues = validToShowStatValues
                .Where(x => !(x.CostToBuy > startingGold)).ToList();
            
            if (validAndAboveGoldCostStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            if (statTag != "ignore")
            {
                var validStatTagValues = validAndAboveGoldCostStatValues
                    .Where(x => x.Json.Json.tags.Contains(statTag)).ToList();

                if (validStatTagValues.Count > 0)
                {
                    var selectedStatValue = validStatTagValues[UnityEngine.Random.Range(0, validStatTagValues.Count)];
                        
                    return new JsonStatValue
                    {
                        jsonStatReferenceId = selectedStatValue.Json.statDefId,
                        jsonRuntimeStatReference = selectedStatValue.Json,
                        rolledValue = selectedStatValue.GetRandomNonZeroValue(i, abilityItem.rarity),
                        modIndex = i
                    };
                }
            }
            else
            {
                var selectedStatValue = validAndAboveGoldCostStatValues[UnityEngine.Random.Range(0, validAndAboveGoldCostStatValues.Count)];
                    
                return new JsonStatValue
                {
                    jsonStatReferenceId = selectedStatValue.Json.statDefId,
                    jsonRuntimeStatReference = selectedStatValue.Json,
                    rolledValue = selectedStatValue.GetRandomNonZeroValue(i, abilityItem.rarity),
                    modIndex = i
                };
            }

            return new JsonStatValue();
        }
        
        /// <summary>
        /// EquipmentItem overload, with the same filter order and the same empty result as the
        /// AbilityItem version.
        /// </summary>
        private JsonStatValue GetBestStatUnlock(int i, EquipmentItem equipmentItem, double startingGold, string statTag = "ignore")
        {
            var validStatValues = _jsonStatUnlocks
                .Where(x => x.Json.spawnWeights
                    .Any(y => equipmentItem.spawnWeights
                        .Contains(y))).ToList();
            
            
            if (validStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            var validNonImplicitStatValues = validStatValues
                .Where(x => equipmentItem.implicitMods
                    .All(y => y.jsonStatReferenceId != x.Json.statDefId)).ToList();
            
            if (validNonImplicitStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            var validNonDuplicateStatValues = validNonImplicitStatValues
                .Where(x => equipmentItem.allStats
                    .All(y => y.jsonStatReferenceId != x.Json.statDefId)).ToList();

            if (validNonDuplicateStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            var validToShowStatValues = validNonDuplicateStatValues
                .Where(x => x.CanShow(equipmentItem.rarity)).ToList();

            if (validToShowStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            var validNonUniqueStatValues = validToShowStatValues
                .Where(x => !x.Json.Json.tags.Contains("unique")).ToList();
            
            if (validNonUniqueStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            var validAndAboveGoldCostStatValues = validNonUniqueStatValues
                .Where(x => !(x.CostToBuy > startingGold)).ToList();

            if (validAndAboveGoldCostStatValues.Count == 0)
            {
                return new JsonStatValue();
            }
            
            if (statTag != "ignore")
            {
                var validStatTagValues = validAndAboveGoldCostStatValues
                    .Where(x => x.Json.Json.tags.Contains(statTag)).ToList();

                if (validStatTagValues.Count > 0)
                {
                    var selectedStatValue = validStatTagValues[UnityEngine.Random.Range(0, validStatTagValues.Count)];
                        
                    return new JsonStatValue
                    {
                        jsonStatReferenceId = selectedStatValue.Json.statDefId,
                        jsonRuntimeStatReference = selectedStatValue.Json,
                        rolledValue = selectedStatValue.GetRandomNonZeroValue(i, equipmentItem.rarity),
                        modIndex = i
                    };
                }
            }
            else
            {
                var selectedStatValue = validAndAboveGoldCostStatValues[UnityEngine.Random.Range(0, validAndAboveGoldCostStatValues.Count)];
                    
                return new JsonStatValue
                {
                    jsonStatReferenceId = selectedStatValue.Json.statDefId,
                    jsonRuntimeStatReference = selectedStatValue.Json,
                    rolledValue = selectedStatValue.GetRandomNonZeroValue(i, equipmentItem.rarity),
                    modIndex = i
                };
            }

            return new JsonStatValue();
        }
        
        /// <summary>
        /// Resets GoldMax and Gold to 0 when they are infinite, NaN or negative, for example after
        /// a division by zero or an overflow. Always raises OnGoldChanged afterwards, even when
        /// nothing was reset.
        /// </summary>
        private void CheckGoldIssues()
        {
            var nGld = _gameStateSo.GoldMax;
            if (nGld == Mathf.NegativeInfinity || nGld == Mathf.Infinity || double.IsNaN(nGld) || nGld < 0)
            {
                _gameStateSo.GoldMax = 0;
            }

            nGld = _gameStateSo.Gold;
            if (nGld == Mathf.NegativeInfinity ||  nGld == Mathf.Infinity || double.IsNaN(nGld) || nGld < 0)
            {
                _gameStateSo.Gold = 0;
            }
            
            OnGoldChanged();
        }
        
        public List<Item> ForceItemDrop()
        {
            var dropReward = new List<Item>();

            // The upper bound of the int Range is exclusive, so this gives 0 for equipment or 1
            // for abilities.
            var itemType = UnityEngine.Random.Range(0, 2);

            // No drop at all until "shuriken" has been rewarded.
            if (!_unlockManager.AbilitiesRewarded.Contains("shuriken"))
            {
                return dropReward;
            }
            
            // Until "bubble" has been rewarded, drops are always abilities.
            if (!_unlockManager.AbilitiesRewarded.Contains("bubble"))
            {
                itemType = 1;
            }
            
            if (itemType == 0)
            {
                // equipment
                for (int i = 0; i < 3; i++)
                {
                    dropReward.Add(DropEquipment());
                }
            }
            else
            {
                // abilities
                for (int i = 0; i < 3; i++)
                {
                    dropReward.Add(DropAbility());
                }
            }
            
            return dropReward;
        }
        
        /// <summary>
        /// Weighted pick: each entry's chance is its dropChance divided by the total. For example,
        /// weights 1 and 3 give 25% and 75%. At most one consumable drops; with an empty table, or
        /// when every weight is 0, the loop still drops the first entry only if randomValue (0) is
        /// at most the running sum.
        /// </summary>
        public void ConsumableDrop(int worldId, UnitSo enemyUnitUnitSo)
        {
            var totalWeight = 0f;
            
            foreach (var item in enemyUnitUnitSo.LootTableSo.LootTable)
            {
                totalWeight += item.dropChance;
            }
            
            var randomValue = UnityEngine.Random.value * totalWeight;
            
            var weightSum = 0f;
            foreach (var item in enemyUnitUnitSo.LootTableSo.LootTable)
            {
                weightSum += item.dropChance;
                
                // Uses <= so that a randomValue equal to the total, which Random.value can give
                // since it reaches 1 inclusive, still selects the last entry.
                if (!(randomValue <= weightSum)) continue;
                
                _currencyController.DropConsumable(item, worldId);
                return;
            }
        }
        
        public void OnRunStart()
        {
            _oncePerRun = true;
        }
        
        public List<Item> ForceUniqueDrop()
        {
            var dropReward = new List<Item>();
            
            for (int i = 0; i < 3; i++)
            {
                dropReward.Add(DropUnique());
            }
            
            return dropReward;
        }
        
        public List<Item> ForceUniqueAbilityDrop()
        {
            var dropReward = new List<Item>();
            
            for (int i = 0; i < 3; i++)
            {
                dropReward.Add(DropUniqueAbility());
            }
            
            return dropReward;
        }
        
        private Item DropUnique()
        {
            var validJsonItems = _jsonItemUnlocks
                .Where(x => x.Json.itemType == "Equipment")
                .Where(x => x.Json.uniquestats.Length > 0)
                .Where(x => x.IsJsonStatRuntimeOneAndUp()).ToList();
            
            // Range throws on an empty list when there is no qualifying equipment, because
            // Random.Range(0, 0) returns 0 and index 0 is out of range.
            var randomJsonItem =  validJsonItems[UnityEngine.Random.Range(0, validJsonItems.Count)];
            
            // Unique items start at the base item's minimum level, with generated implicit and
            // unique stats.
            var uniqueEquipment = new EquipmentItem(randomJsonItem.Json, Rarity.Unique, randomJsonItem.Json.scaling.minimumLevel, randomJsonItem.GenerateImplicitJsonStatsAndUniques());
            AddModsToUnique(uniqueEquipment);
            return uniqueEquipment;
        }

        /// <summary>
        /// Rolls up to five extra implicit mods for free (index 999, budget 1e100), then buys
        /// locked slots in index order from the GoldMax budget and fills them with tagged stats,
        /// then makes a second pass that fills any still-empty locked slot with an untagged stat.
        /// </summary>
        private void AddModsToUnique(EquipmentItem item)
        {
            var startingGold = _gameStateSo.GoldMax;

            for (int i = 0; i < 5; i++)
            {
                var statValue = GetBestStatUnlock(999, item, 1e100);
                
                if (statValue.jsonRuntimeStatReference != null)
                {
                    item.AddImplicit(new List<JsonStatValue>{statValue});
                }
            }
            
            for (int i = 0; i < item.allSlotsLocked.Length; i++)
            {
                // Slots 6, 7 and 8 are never bought here, so the corrupted range starting at index
                // 9 and the essence range starting at index 12 only receive stats when
                // allSlotsLocked is longer than nine.
                if (i == 6 || i == 7 || i == 8)
                {
                    continue;
                }
                
                // First() throws when _itemStatTypeSlotBonus has no entry for this slot index, so
                // every slot index below allSlotsLocked.Length other than 6 to 8 needs a bonus
                // entry.
                var goldCost = _itemStatTypeSlotBonus.First(x => x.slotIndex == i).Cost;
                
                // Slots too costly for the remaining budget are skipped rather than ending the
                // loop, so a cheaper slot later in the array can still be bought.
                if (startingGold < goldCost)
                {
                    continue;
                }
                
                startingGold -= goldCost;
                item.AddToGoldCost(goldCost);
                item.allSlotsLocked[i] = true;

                // This runs once for each slot bought and fills only the locked slots still empty,
                // so a slot that already holds a stat is neither rolled nor charged again.
                for (int j = 0; j < item.prefixStats.Length; j++)
                {
                    if (item.allSlotsLocked[j] && item.allStats[j].rolledValue == 0)
                    {
                        var statValue = GetBestStatUnlock(j, item, startingGold, "damage");
                        
                        if (statValue.jsonRuntimeStatReference == null)
                        {
                            continue;
                        }
                        
                        item.prefixStats[j] = statValue;
                        item.allStats[j] = statValue;
                        
                        // The stat's cost scales with the slot: CostToOther times
                        // GetSlotBonusValue(j). The budget is only checked against CostToBuy
                        // inside GetBestStatUnlock, so startingGold can go negative here.
                        var goldCostStat = statValue.jsonRuntimeStatReference.CostToOther * statValue.jsonRuntimeStatReference.GetSlotBonusValue(j);
                        item.AddToGoldCost(goldCostStat);
                        startingGold -= goldCostStat;
                    }
                }
                
                // allStats is one flat array: prefixes start at 0, suffixes at 3, corrupted at 9
                // and essence at 12. These offsets must match the lengths of the typed arrays, or
                // the index j plus the offset will read into another group or run past the end.
                var suffixIndexModifier = 3;
                
                for (int j = 0; j < item.suffixStats.Length; j++)
                {
                    if (item.allSlotsLocked[j + suffixIndexModifier] && item.allStats[j + suffixIndexModifier].rolledValue == 0)
                    {
                        var statValue = GetBestStatUnlock(j + suffixIndexModifier , item, startingGold, "resource");
                        if (statValue.jsonRuntimeStatReference == null)
                        {
                            continue;
                        }
                        item.suffixStats[j] = statValue;
                        item.allStats[j + suffixIndexModifier] = statValue;
                        
                        var goldCostStat = statValue.jsonRuntimeStatReference.CostToOther * statValue.jsonRuntimeStatReference.GetSlotBonusValue(j + suffixIndexModifier);
                        item.AddToGoldCost(goldCostStat);
                        startingGold -= goldCostStat;
                    }
                }
                
                var corruptedModifier = 9;
                
                for (int j = 0; j < item.corruptedStats.Length; j++)
                {
                    if (item.allSlotsLocked[j + corruptedModifier] && item.allStats[j + corruptedModifier].rolledValue == 0)
                    {
                        var statValue = GetBestStatUnlock(j + corruptedModifier, item, startingGold, "defence");
                        if (statValue.jsonRuntimeStatReference == null)
                        {
                            continue;
                        }
                        item.corruptedStats[j] = statValue;
                        item.allStats[j + corruptedModifier] = statValue;
                        
                        var goldCostStat = statValue.jsonRuntimeStatReference.CostToOther * statValue.jsonRuntimeStatReference.GetSlotBonusValue(j + corruptedModifier);
                        item.AddToGoldCost(goldCostStat);
                        startingGold -= goldCostStat;
                    }
                }
                
                var essenceModifier = 12;
                
                for (int j = 0; j < item.essenceStats.Length; j++)
                {
                    if (item.allSlotsLocked[j + essenceModifier] && item.allStats[j + essenceModifier].rolledValue == 0)
                    {
                        var statValue = GetBestStatUnlock(j + essenceModifier, item, startingGold, "utility");
                        if (statValue.jsonRuntimeStatReference == null)
                        {
                            continue;
                        }
                        item.essenceStats[j] = statValue;
                        item.allStats[j + essenceModifier] = statValue;
                        
                        var goldCostStat = statValue.jsonRuntimeStatReference.CostToOther * statValue.jsonRuntimeStatReference.GetSlotBonusValue(j + essenceModifier);
                        item.AddToGoldCost(goldCostStat);
                        startingGold -= goldCostStat;
                    }
                }
            }
            
            // Fallback pass for locked slots still at rolledValue 0 because no stat with the
            // wanted tag fit. With no tag, any affordable non-unique stat can be picked. The outer
            // loop only repeats the same pass, and after the first pass no slot is still 0 unless
            // nothing fits.
            for (int i = 0; i < item.allSlotsLocked.Length; i++)
            {
                for (int j = 0; j < item.prefixStats.Length; j++)
                {
                    // A rolledValue of 0 marks an empty slot, because GetRandomNonZeroValue never
                    // gives 0 for a filled one.
                    if (item.allSlotsLocked[j] && item.allStats[j].rolledValue == 0)
                    {
                        var statValue = GetBestStatUnlock(j, item, startingGold);
                        
                        if (statValue.jsonRuntimeStatReference == null)
                        {
                            continue;
                        }
                        
                        item.prefixStats[j] = statValue;
                        item.allStats[j] = statValue;
                        
                        var goldCostStat = statValue.jsonRuntimeStatReference.CostToOther * statValue.jsonRuntimeStatReference.GetSlotBonusValue(j);
                        item.AddToGoldCost(goldCostStat);
                        startingGold -= goldCostStat;
                    }
                }
                
                var suffixIndexModifier = 3;
                
                for (int j = 0; j < item.suffixStats.Length; j++)
                {
                    if (item.allSlotsLocked[j + suffixIndexModifier] && item.allStats[j + suffixIndexModifier].rolledValue == 0)
                    {
                        var statValue = GetBestStatUnlock(j + suffixIndexModifier , item, startingGold);
                        
                        if (statValue.jsonRuntimeStatReference == null)
                        {
                            continue;
                        }
                        
                        item.suffixStats[j] = statValue;
                        item.allStats[j + suffixIndexModifier] = statValue;
                        
                        var goldCostStat = statValue.jsonRuntimeStatReference.CostToOther * statValue.jsonRuntimeStatReference.GetSlotBonusValue(j + suffixIndexModifier);
                        item.AddToGoldCost(goldCostStat);
                        startingGold -= goldCostStat;
                    }
                }
                
                var corruptedModifier = 9;
                
                for (int j = 0; j < item.corruptedStats.Length; j++)
                {
                    if (item.allSlotsLocked[j + corruptedModifier] && item.allStats[j + corruptedModifier].rolledValue == 0)
                    {
                        var statValue = GetBestStatUnlock(j + corruptedModifier, item, startingGold);
                        
                        if (statValue.jsonRuntimeStatReference == null)
                        {
                            continue;
                        }
                        
                        item.corruptedStats[j] = statValue;
                        item.allStats[j + corruptedModifier] = statValue;
                        
                        var goldCostStat = statValue.jsonRuntimeStatReference.CostToOther * statValue.jsonRuntimeStatReference.GetSlotBonusValue(j + corruptedModifier);
                        item.AddToGoldCost(goldCostStat);
                        startingGold -= goldCostStat;
                    }
                }
                
                var essenceModifier = 12;
                
                for (int j = 0; j < item.essenceStats.Length; j++)
                {
                    if (item.allSlotsLocked[j + essenceModifier] && item.allStats[j + essenceModifier].rolledValue == 0)
                    {
                        var statValue = GetBestStatUnlock(j + essenceModifier, item, startingGold);
                        
                        if (statValue.jsonRuntimeStatReference == null)
                        {
                            continue;
                        }
                        
                        item.essenceStats[j] = statValue;
                        item.allStats[j + essenceModifier] = statValue;
                        
                        var goldCostStat = statValue.jsonRuntimeStatReference.CostToOther * statValue.jsonRuntimeStatReference.GetSlotBonusValue(j + essenceModifier);
                        item.AddToGoldCost(goldCostStat);
                        startingGold -= goldCostStat;
                    }
                }
            }
        }
    }
}
