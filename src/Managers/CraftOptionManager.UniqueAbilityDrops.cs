using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace _ValsaDex.Scripts.Managers
{
    public partial class CraftOptionManager : MonoBehaviour, ISaveable
    {
        /// <summary>
        /// Picks uniformly among the ability unlocks whose AbilityID is in the rewarded set. The
        /// item is always Unique rarity at level 1 and starts with the ability's generated
        /// implicits before any paid mods are added.
        /// </summary>
        private Item DropUniqueAbility()
        {
            var unlockAbilities = _jsonAbilityUnlocks.Where(x => _unlockManager.AbilitiesRewarded.Contains(x.Json.AbilityID))
                    .ToList();
            var ability = unlockAbilities[Random.Range(0, unlockAbilities.Count)];
            AbilityItem item = new AbilityItem(ability.Json, Rarity.Unique, 1, ability.GenerateImplicitJsonStatsAndUniques(), false);
            AddModsToUnique(item);
            return item;
        }

        private void AddModsToUnique(AbilityItem item)
        {
            // The whole gold budget comes from GoldMax. Every slot lock and every stat placed
            // below is subtracted from this one running total. For example, with 1000 gold, a slot
            // lock costing 300 leaves 700. A stat with CostToOther 50 and a slot bonus of 2 then
            // costs 100, leaving 600.
            var currency = _gameStateSo.GoldMax; // first the total number to spend, which starts from how much the user can use

            // Implicits are picked with a budget of 1e100, so gold does not limit them, and
            // nothing is subtracted from currency for them. An implicit is only added when a stat
            // reference came back. Fewer than five may therefore be added.
            for (int i = 0; i < 5; i++) // add 5 implicits, which include the ability quality attributes
            {
                var stat = GetBestStatUnlockWithUniques(999, item, 1e100, "ignore");
                if (stat.jsonRuntimeStatReference != null)
                    item.AddImplicit(new List<JsonStatValue>() { stat });
            }
                
            // Slots are locked in index order while gold lasts. A slot whose lock costs more than
            // the remaining currency is skipped, but later, cheaper slots can still be locked.
            // _itemStatTypeSlotBonus must hold an entry for every index reached here, or First
            // throws.
            for (int i = 0; i < item.allSlotsLocked.Length; i++) // first the slot locks must be added as they have the biggest multiplier
            {
                // Indices 6, 7 and 8 are never bought in this loop.
                if (i == 6 || i == 7 || i == 8)
                    continue;
                var cost = _itemStatTypeSlotBonus.First(x => x.slotIndex == i).Cost;
                if (currency < cost)
                    continue;
                currency -= cost;
                item.AddToGoldCost(cost);
                item.allSlotsLocked[i] = true;

                // After each new lock, every locked slot still empty is picked; a slot filled
                // after an earlier lock keeps its stat and is not paid for again.
                for (int j = 0; j < item.prefixStats.Length; j++) // add to damage slots
                {
                    if (item.allSlotsLocked[j] && item.allStats[j].rolledValue == 0)
                    {
                        // Each pick is limited by the currency left at that moment. Slots handled
                        // later in the same pass therefore see a smaller budget than earlier ones.
                        var stat = GetBestStatUnlockWithUniques(j, item, currency, "damage");
                        if (stat.jsonRuntimeStatReference != null)
                        {
                            item.prefixStats[j] = stat;
                            item.allStats[j] = stat;
                            // A stat's gold cost is its CostToOther scaled by the bonus for the
                            // slot it lands in. The same stat costs differently depending on the
                            // slot index.
                            var otherCost = stat.jsonRuntimeStatReference.CostToOther *
                                            stat.jsonRuntimeStatReference.GetSlotBonusValue(j);
                            item.AddToGoldCost(otherCost);
                            currency -= otherCost;
                        }
                        
                    }
                }
                // Suffix entry j maps to allStats and allSlotsLocked at index j + 3. The index
                // ranges used here are: prefix from 0, suffix from 3, corrupted from 9, essence
                // from 12.
                for (int j = 0; j < item.suffixStats.Length; j++) // add to resources slots
                {
                    // This offset must match the length of the prefix block, or suffix stats land
                    // in the wrong allStats entry.
                    const int plusDamage = 3;
                    if (item.allSlotsLocked[j + plusDamage] && item.allStats[j + plusDamage].rolledValue == 0)
                    {
                        var stat = GetBestStatUnlockWithUniques(j + plusDamage, item, currency, "resource");
                        if (stat.jsonRuntimeStatReference != null)
                        {
                            item.suffixStats[j] = stat;
                            item.allStats[j + plusDamage] = stat;
                            var otherCost = stat.jsonRuntimeStatReference.CostToOther *
                                            stat.jsonRuntimeStatReference.GetSlotBonusValue(j + plusDamage);
                            item.AddToGoldCost(otherCost);
                            currency -= otherCost;
                        }
                    }
                }
                for (int j = 0; j < item.corruptedStats.Length; j++) // add to defense slots
                {
                    // Corrupted stats start at index 9. The typed array and allStats must be
                    // written together so the two stay in step.
                    const int plusDamageResources = 9;
                    if (item.allSlotsLocked[j + plusDamageResources] && item.allStats[j + plusDamageResources].rolledValue == 0)
                    {
                        var stat = GetBestStatUnlockWithUniques(j + plusDamageResources, item, currency, "defence");
                        if (stat.jsonRuntimeStatReference != null)
                        {
                            item.corruptedStats[j] = stat;
                            item.allStats[j + plusDamageResources] = stat;
                            var otherCost = stat.jsonRuntimeStatReference.CostToOther *
                                            stat.jsonRuntimeStatReference.GetSlotBonusValue(j + plusDamageResources);
                            item.AddToGoldCost(otherCost);
                            currency -= otherCost;
                        }
                    }
                }
                for (int j = 0; j < item.essenceStats.Length; j++) // add to utility slots
                {
                    // Essence stats start at index 12. allSlotsLocked must be at least 12 +
                    // essenceStats.Length long.
                    const int plusDamageResourcesDefense = 12;
                    if (item.allSlotsLocked[j + plusDamageResourcesDefense] && item.allStats[j + plusDamageResourcesDefense].rolledValue == 0)
                    {
                        var stat = GetBestStatUnlockWithUniques(j + plusDamageResourcesDefense, item, currency, "utility");
                        if (stat.jsonRuntimeStatReference != null)
                        {
                            item.essenceStats[j] = stat;
                            item.allStats[j + plusDamageResourcesDefense] = stat;
                            var otherCost = stat.jsonRuntimeStatReference.CostToOther *
                                            stat.jsonRuntimeStatReference.GetSlotBonusValue(j + plusDamageResourcesDefense);
                            item.AddToGoldCost(otherCost);
                            currency -= otherCost;
                        }
                    }
                }
            }

            // now, add to all empty slots
            for (int i = 0; i < item.allSlotsLocked.Length; i++)
            {
                // Only locked slots still showing a rolledValue of 0 are filled in this pass.
                // Slots filled above keep their stat.
                for (int j = 0; j < item.prefixStats.Length; j++) // add to damage slots
                {
                    if (item.allSlotsLocked[j] && item.allStats[j].rolledValue == 0)
                    {
                        // The "ignore" category lets an empty slot take a stat from any category,
                        // still limited by the gold left.
                        var stat = GetBestStatUnlockWithUniques(j, item, currency, "ignore");
                        if (stat.jsonRuntimeStatReference != null)
                        {
                            item.prefixStats[j] = stat;
                            item.allStats[j] = stat;
                            var otherCost = stat.jsonRuntimeStatReference.CostToOther *
                                            stat.jsonRuntimeStatReference.GetSlotBonusValue(j);
                            item.AddToGoldCost(otherCost);
                            currency -= otherCost;
                        }

                    }
                }
                for (int j = 0; j < item.suffixStats.Length; j++) // add to resources slots
                {
                    const int plusDamage = 3;
                    // Same test as for the prefix block, using the suffix offset of 3 for both the
                    // lock flag and the allStats entry.
                    if (item.allSlotsLocked[j + plusDamage] && item.allStats[j + plusDamage].rolledValue == 0)
                    {
                        var stat = GetBestStatUnlockWithUniques(j + plusDamage, item, currency, "ignore");
                        if (stat.jsonRuntimeStatReference != null)
                        {
                            item.suffixStats[j] = stat;
                            item.allStats[j + plusDamage] = stat;
                            var otherCost = stat.jsonRuntimeStatReference.CostToOther *
                                            stat.jsonRuntimeStatReference.GetSlotBonusValue(j + plusDamage);
                            item.AddToGoldCost(otherCost);
                            currency -= otherCost;
                        }
                    }
                }
                for (int j = 0; j < item.corruptedStats.Length; j++) // add to defense slots
                {
                    const int plusDamageResources = 9;
                    if (item.allSlotsLocked[j + plusDamageResources] && item.allStats[j + plusDamageResources].rolledValue == 0)
                    {
                        var stat = GetBestStatUnlockWithUniques(j + plusDamageResources, item, currency, "ignore");
                        if (stat.jsonRuntimeStatReference != null)
                        {
                            item.corruptedStats[j] = stat;
                            item.allStats[j + plusDamageResources] = stat;
                            var otherCost = stat.jsonRuntimeStatReference.CostToOther *
                                            stat.jsonRuntimeStatReference.GetSlotBonusValue(j + plusDamageResources);
                            item.AddToGoldCost(otherCost);
                            currency -= otherCost;
                        }
                    }
                }
                for (int j = 0; j < item.essenceStats.Length; j++) // add to utility slots
                {
                    const int plusDamageResourcesDefense = 12;
                    if (item.allSlotsLocked[j + plusDamageResourcesDefense] && item.allStats[j + plusDamageResourcesDefense].rolledValue == 0)
                    {
                        var stat = GetBestStatUnlockWithUniques(j + plusDamageResourcesDefense, item, currency, "ignore");
                        if (stat.jsonRuntimeStatReference != null)
                        {
                            item.essenceStats[j] = stat;
                            item.allStats[j + plusDamageResourcesDefense] = stat;
                            var otherCost = stat.jsonRuntimeStatReference.CostToOther *
                                            stat.jsonRuntimeStatReference.GetSlotBonusValue(j + plusDamageResourcesDefense);
                            item.AddToGoldCost(otherCost);
                            currency -= otherCost;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Runtime stat data keyed by a string ID.
        /// </summary>
        private Dictionary<string, JsonStatRuntime> _jsonStatsRuntime =
            new Dictionary<string, JsonStatRuntime>();
        private List<JsonStatUnlock> _jsonStatUnlocks = new List<JsonStatUnlock>();
        private List<JsonStatUnlock> _jsonStatApplicable = new List<JsonStatUnlock>();
        private List<JsonItemUnlock> _jsonItemUnlocks = new List<JsonItemUnlock>();
        private List<JsonItemUnlock> _jsonItemApplicable = new List<JsonItemUnlock>();
        private List<JsonAbilityUnlock> _jsonAbilityUnlocks = new List<JsonAbilityUnlock>();
        private List<JsonAbilityUnlock> _jsonAbilityApplicable = new List<JsonAbilityUnlock>();
        /// <summary>
        /// Lock cost per slot, looked up by slotIndex when slots are bought.
        /// </summary>
        private List<ItemStatTypeSlotBonus> _itemStatTypeSlotBonus =
            new List<ItemStatTypeSlotBonus>();
        private Dictionary<string, JsonStatRuntime> _matchingStats =
            new Dictionary<string, JsonStatRuntime>();
        private List<JsonStatUnlock> _matchingStatsInStats =
            new List<JsonStatUnlock>();
        private string _search = "";
        private string _searchInStats = "";
        private List<JsonStatUnlock> _matchingStatsInStatsAbility =
            new List<JsonStatUnlock>();
    }
}
