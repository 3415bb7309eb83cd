using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Components;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Equipment item built from a JSON definition. The four 3-element stat groups map onto the
    /// 15-slot lock arrays: prefixes use indexes 0-2, suffixes 3-5, corrupted 9-11 and essence
    /// 12-14.
    /// </summary>
    [Serializable]
    public class EquipmentItem : Item
    {
        public JsonItemDefinition jsonItem;
        public int itemLevel = 1;
        public List<JsonStatValue> implicitMods = new List<JsonStatValue>();
        /// <summary>
        /// Per-stat lock flag; a locked stat is shown with "(L)" and never adds to the reroll cost.
        /// </summary>
        public bool[] statLocked = new bool[15];
        /// <summary>
        /// A stat group entry is only shown in the tooltip when its slot flag here is true, so
        /// these flags act as "slot unlocked/in use".
        /// </summary>
        public bool[] allSlotsLocked = new bool[15];
        public JsonStatValue[] allStats = new JsonStatValue[15];
        public JsonStatValue[] prefixStats = new JsonStatValue[3];
        public JsonStatValue[] suffixStats = new JsonStatValue[3];
        public JsonStatValue[] corruptedStats = new JsonStatValue[3];
        public JsonStatValue[] essenceStats = new JsonStatValue[3];

        /// <summary>
        /// Reads jsonItem with no null guard, so jsonItem must be set before any of these
        /// properties are read.
        /// </summary>
        public override string ID => jsonItem.itemDefinitionName;

        public override int ItemLevel => itemLevel;

        public override int DiscardLevel => itemLevel;
        
        public override bool NoRequirements => jsonItem.requirements == null;
        
        public override int RequiredLevel => RequiredLevelCalc();

        /// <summary>
        /// Only valid when NoRequirements is false; with null requirements these three throw.
        /// </summary>
        public override int RequiredStrength => jsonItem.requirements.strength;

        public override int RequiredDex => jsonItem.requirements.dexterity;

        public override int RequiredInt => jsonItem.requirements.intelligence;

        /// <summary>
        /// Fresh item: gets a new guid and has its stats rolled. The implicit list is kept by
        /// reference, not copied.
        /// </summary>
        public EquipmentItem(JsonItemDefinition jsonItem, Rarity rarity, int itemLevel, List<JsonStatValue> implicitMods)
        {
            guid = Guid.NewGuid().ToString();
            this.jsonItem = jsonItem;
            this.rarity = rarity;
            this.implicitMods = implicitMods;
            this.itemLevel = itemLevel;
            AssignItemSlot();
            FinalizeStatRoll();
        }
        
        /// <summary>
        /// Restore/copy constructor. Arrays and lists are stored by reference; null lock arrays and
        /// an empty guid are replaced so the tooltip can index 0-14 without null checks.
        /// </summary>
        public EquipmentItem(JsonItemDefinition jsonItem, Rarity rarity, int itemLevel, List<JsonStatValue> implicitMods, JsonStatValue[] allStats, JsonStatValue[] prefixStats, JsonStatValue[] suffixStats, JsonStatValue[] corruptedStats, JsonStatValue[] essenceStats, string guid, bool locked, bool[]  allSlotsLocked, bool[] statLocked, double accumulatedGoldCost, bool randomizeStats = true)
        {
            this.locked = locked;
            this.guid = guid;
            this.itemLevel = itemLevel;
            this.jsonItem = jsonItem;
            this.rarity = rarity;
            this.implicitMods = implicitMods;
            this.allStats = allStats;
            this.prefixStats = prefixStats;
            this.suffixStats = suffixStats;
            this.corruptedStats = corruptedStats;
            this.essenceStats = essenceStats;
            this.allSlotsLocked = allSlotsLocked;
            this.statLocked = statLocked;
            this.accumulatedGoldCost = accumulatedGoldCost;

            if (this.allSlotsLocked == null)
            {
                this.allSlotsLocked = new bool[15];
            }

            if (this.statLocked == null)
            {
                this.statLocked = new bool[15];
            }
            
            if (string.IsNullOrEmpty(this.guid))
            {
                this.guid = System.Guid.NewGuid().ToString();
            }
            
            
            // Runs even when restoring, so slot and spawnWeights always come from the definition
            // rather than from saved data.
            AssignItemSlot();

            // Pass false to keep the supplied stats as they are, as Duplicate does.
            if (randomizeStats)
            {
                FinalizeStatRoll();
            }
        }

        /// <summary>
        /// Maps the definition's slot name to ItemSlot flags and adds the matching spawn weight
        /// keys. Called once per constructor; spawnWeights is only appended to, so a second call
        /// would add duplicate entries.
        /// </summary>
        protected void AssignItemSlot()
        {
            //Equipment
            if (jsonItem.itemSlot == "BodyArmour")
            {
                slot = ItemSlot.BodyArmour;
                spawnWeights.Add("BodyArmour");
            }
            else if (jsonItem.itemSlot == "Amulet")
            {
                slot = ItemSlot.Amulet;
                spawnWeights.Add("Amulet");
            }
            else if (jsonItem.itemSlot == "Boots")
            {
                slot = ItemSlot.Boots;
                spawnWeights.Add("Boots");
            }
            else if (jsonItem.itemSlot == "Gloves")
            {
                // Gloves, Shield and Quiver all go to the Offhand slot.
                slot = ItemSlot.Offhand;
                spawnWeights.Add("Offhand");
            }
            else if (jsonItem.itemSlot == "Helmet")
            {
                slot = ItemSlot.Helmet;
                spawnWeights.Add("Helmet");
            }
            else if (jsonItem.itemSlot == "Belt")
            {
                slot = ItemSlot.Belt;
                spawnWeights.Add("Belt");
            }
            else if (jsonItem.itemSlot == "Shield")
            {
                slot = ItemSlot.Offhand;
                spawnWeights.Add("Offhand");
            }
            else if (jsonItem.itemSlot == "Quiver")
            {
                slot = ItemSlot.Offhand;
                spawnWeights.Add("Offhand");
            }
            else if (jsonItem.itemSlot == "Ring")
            {
                // Rings fit either ring slot, so both flags and both weight keys are set.
                slot = ItemSlot.Ring1 | ItemSlot.Ring2;
                spawnWeights.Add("Ring1");
                spawnWeights.Add("Ring2");
            }
            else if (jsonItem.itemSlot == "Claw")
            {
                // One-handed weapons may go in either hand; the two-handed kinds below are
                // MainHand only.
                slot = ItemSlot.MainHand | ItemSlot.Offhand;
                spawnWeights.Add("MainHand");
                spawnWeights.Add("Offhand");
            }
            else if (jsonItem.itemSlot == "Rune Dagger")
            {
                slot = ItemSlot.MainHand | ItemSlot.Offhand;
                spawnWeights.Add("MainHand");
                spawnWeights.Add("Offhand");
            }
            else if (jsonItem.itemSlot == "Dagger")
            {
                slot = ItemSlot.MainHand | ItemSlot.Offhand;
                spawnWeights.Add("MainHand");
                spawnWeights.Add("Offhand");
            }
            else if (jsonItem.itemSlot == "Sceptre")
            {
                slot = ItemSlot.MainHand | ItemSlot.Offhand;
                spawnWeights.Add("MainHand");
                spawnWeights.Add("Offhand");
            }
            else if (jsonItem.itemSlot == "One Hand Axe")
            {
                slot = ItemSlot.MainHand | ItemSlot.Offhand;
                spawnWeights.Add("MainHand");
                spawnWeights.Add("Offhand");
            }
            else if (jsonItem.itemSlot == "One Hand Mace")
            {
                slot = ItemSlot.MainHand | ItemSlot.Offhand;
                spawnWeights.Add("MainHand");
                spawnWeights.Add("Offhand");
            }
            else if (jsonItem.itemSlot == "One Hand Sword")
            {
                slot = ItemSlot.MainHand | ItemSlot.Offhand;
                spawnWeights.Add("MainHand");
                spawnWeights.Add("Offhand");
            }
            else if (jsonItem.itemSlot == "Thrusting One Hand Sword")
            {
                slot = ItemSlot.MainHand | ItemSlot.Offhand;
                spawnWeights.Add("MainHand");
                spawnWeights.Add("Offhand");
            }
            else if (jsonItem.itemSlot == "Wand")
            {
                slot = ItemSlot.MainHand | ItemSlot.Offhand;
                spawnWeights.Add("MainHand");
                spawnWeights.Add("Offhand");
            }
            else if (jsonItem.itemSlot == "FishingRod")
            {
                slot = ItemSlot.MainHand | ItemSlot.Offhand;
                spawnWeights.Add("MainHand");
                spawnWeights.Add("Offhand");
            }
            else if (jsonItem.itemSlot == "Bow")
            {
                slot = ItemSlot.MainHand;
                spawnWeights.Add("MainHand");
            }
            else if (jsonItem.itemSlot == "Staff")
            {
                slot = ItemSlot.MainHand;
                spawnWeights.Add("MainHand");
            }
            else if (jsonItem.itemSlot == "Warstaff")
            {
                slot = ItemSlot.MainHand;
                spawnWeights.Add("MainHand");
            }
            else if (jsonItem.itemSlot == "Two Hand Axe")
            {
                slot = ItemSlot.MainHand;
                spawnWeights.Add("MainHand");
            }
            else if (jsonItem.itemSlot == "Two Hand Mace")
            {
                slot = ItemSlot.MainHand;
                spawnWeights.Add("MainHand");
            }
            else if (jsonItem.itemSlot == "Two Hand Sword")
            {
                slot = ItemSlot.MainHand;
                spawnWeights.Add("MainHand");
            }
            else if (jsonItem.itemSlot == "MainHand")
            {
                slot = ItemSlot.MainHand;
                spawnWeights.Add("MainHand");
            }
            else if (jsonItem.itemSlot == "Offhand")
            {
                slot = ItemSlot.Offhand;
                spawnWeights.Add("Offhand");
            }
            else
            {
                // Unknown names leave the item unequipable with no spawn weight and log an error
                // rather than throwing.
                slot = ItemSlot.Unequipable;
                Debug.LogError($"Undefined slot: {jsonItem.itemSlot}");
            }
        }
        
        public override Sprite GetIcon()
        {
            return jsonItem.spriteIcon;
        }

        /// <summary>
        /// Order is implicits, then prefix/suffix, then properties.
        /// </summary>
        private void FinalizeStatRoll()
        {
            RandomizeImplicitMods();
            RandomizeAllPrefixAndSuffix();
            RandomizeProperties();
        }

        public bool RandomizePropertiesOnArmour()
        {
            RandomizeProperties();
            return true;
        }

        private void RandomizeProperties()
        {
        }
        
        public bool RemoveRandomPrefixOrSuffixMod()
        {
            return false;
        }
        
        public bool RandomizeAllPrefixAndSuffix()
        {
            return true;
        }

        public bool RandomizeImplicitMods()
        {
            // An empty implicit list returns false; any other count returns true.
            if (implicitMods.Count <= 0) return false;
            return true;
        }

        /// <summary>
        /// Only resets rarity to Common; the stat arrays are left as they are.
        /// </summary>
        public bool ClearAllMods()
        {
            rarity = Rarity.Common;
            return true;
        }
        
        public override bool IsStackable()
        {
            return jsonItem.itemType == "Currency" ? true : false;
        }

        /// <summary>
        /// Tooltip text with TextMeshPro colour tags. Gold to ReRoll sums CostToOther ×
        /// GetSlotBonusValue over every shown stat that is unlocked, has a stat reference and whose
        /// rolled value is below its max for the current rarity. Example: one such stat with
        /// CostToOther 50 and slot bonus 2 gives 100.
        /// </summary>
        public override string ToolTipInfo()
        {
            StringBuilder sb = new StringBuilder();
            
            if (locked)
            {
                sb.Append("LOCKED").AppendLine();
            }
            else
            {
                sb.Append("UNLOCKED").AppendLine();
            }
            
            //Rarity and Name
            sb.Append($"{ColorString(rarity.ToString(), GetRarityColor(rarity))} {jsonItem.displayName}").AppendLine();
            double costRemaining = 0;
            foreach (var implicitMod in implicitMods)
            {
                if (implicitMod.jsonRuntimeStatReference.Json.tags.Contains("unique"))
                {
                    sb.Append($"{ColorString(implicitMod.GetTooltipInfo(rarity), implicitUniqueColor)}").AppendLine();
                    
                }
                else
                {
                    sb.Append($"{ColorString(implicitMod.GetTooltipInfo(rarity), implicitColor)}").AppendLine();
                    
                }
            }

            // Prefixes: lock indexes 0-2. Every stat in a shown slot must be non-null, since
            // GetTooltipInfo is called before the null reference check.
            for (int i = 0; i < 3; i++)
            {
                if (allSlotsLocked[i])
                {
                    sb.Append($"{ColorString((statLocked[i] ? "(L) " : "") + prefixStats[i].GetTooltipInfo(rarity), damageColor)}")
                        .AppendLine();
                    if (prefixStats[i].jsonRuntimeStatReference != null &&
                        !statLocked[i] &&
                        prefixStats[i].jsonRuntimeStatReference.MaxValue(prefixStats[i].modIndex, rarity) > prefixStats[i].rolledValue)
                    {
                        costRemaining +=
                            prefixStats[i].jsonRuntimeStatReference.CostToOther *
                            prefixStats[i].jsonRuntimeStatReference.GetSlotBonusValue(prefixStats[i].modIndex);
                    }

                }
            }
            
            // Suffixes: lock indexes 3-5.
            for (int i = 0; i < 3; i++)
            {
                if (allSlotsLocked[i + 3])
                {
                    sb.Append($"{ColorString((statLocked[i+3] ? "(L) " : "") + suffixStats[i].GetTooltipInfo(rarity), resourceColor)}")
                        .AppendLine();
                    if (suffixStats[i].jsonRuntimeStatReference != null &&
                        !statLocked[i + 3] &&
                        suffixStats[i].jsonRuntimeStatReference.MaxValue(suffixStats[i].modIndex, rarity) > suffixStats[i].rolledValue)
                    {
                        costRemaining +=
                            suffixStats[i].jsonRuntimeStatReference.CostToOther *
                            suffixStats[i].jsonRuntimeStatReference.GetSlotBonusValue(suffixStats[i].modIndex);
                    }
                }
            }
            
            // Corrupted stats: lock indexes 9-11 (i + 3 + 6); indexes 6-8 are not read here.
            for (int i = 0; i < 3; i++)
            {
                if (allSlotsLocked[i + 3 + 6])
                {
                    sb.Append($"{ColorString((statLocked[i + 3 + 6] ? "(L) " : "") + corruptedStats[i].GetTooltipInfo(rarity), defenceColor)}")
                        .AppendLine();
                    if (corruptedStats[i].jsonRuntimeStatReference != null &&
                        !statLocked[i + 3 + 6] &&
                        corruptedStats[i].jsonRuntimeStatReference.MaxValue(corruptedStats[i].modIndex, rarity) >
                        corruptedStats[i].rolledValue)
                    {
                        costRemaining +=
                            corruptedStats[i].jsonRuntimeStatReference.CostToOther *
                            corruptedStats[i].jsonRuntimeStatReference.GetSlotBonusValue(corruptedStats[i].modIndex);
                    }
                }
            }

            // Essence stats: lock indexes 12-14.
            for (int i = 0; i < 3; i++)
            {
                if (allSlotsLocked[i + 3 + 6 + 3])
                {
                    sb.Append($"{ColorString((statLocked[i + 3 + 6 + 3 ] ? "(L) " : "") + essenceStats[i].GetTooltipInfo(rarity), utilityColor)}")
                        .AppendLine();
                    if (essenceStats[i].jsonRuntimeStatReference != null && !statLocked[i + 3 + 6 + 3] &&
                        essenceStats[i].jsonRuntimeStatReference.MaxValue(essenceStats[i].modIndex, rarity) >
                        essenceStats[i].rolledValue)
                    {
                        costRemaining +=
                            essenceStats[i].jsonRuntimeStatReference.CostToOther *
                            essenceStats[i].jsonRuntimeStatReference.GetSlotBonusValue(essenceStats[i].modIndex);
                    }
                }
            }
            // "n0" formats with thousands separators and no decimals, e.g. 12345.6 becomes
            // "12,346" in an invariant-style culture.
            sb.Append($"Gold Value: {accumulatedGoldCost.ToString("n0")}").AppendLine();
            sb.Append($"Gold to ReRoll: {costRemaining.ToString("n0")}").AppendLine();
            return sb.ToString();
        }

        
        /// <summary>
        /// Short two-line text with the coloured rarity and name, then the gold value.
        /// </summary>
        public string SimpleRewardInfo()
        {
            StringBuilder sb = new StringBuilder();
            
            //Rarity and Name
            sb.Append($"{ColorString(rarity.ToString(), GetRarityColor(rarity))} {jsonItem.displayName}").AppendLine();
            sb.Append($"Gold value: {accumulatedGoldCost.ToString("n0")}");
            return sb.ToString();
        }

        /// <summary>
        /// Wraps text in a TextMeshPro rich-text colour tag using RGBA hex, e.g. opaque white gives
        /// "&lt;color=#FFFFFFFF&gt;".
        /// </summary>
        public string ColorString(string text, Color color)
        {
            return "<color=#"+ColorUtility.ToHtmlStringRGBA(color)+">" + text + "</color>";
        }

        /// <summary>
        /// With givenLevel fixed at 1, jewelMod is (int)0.8 = 0, so for any minimumLevel of 1 or
        /// more the result is the definition's minimumLevel. Items without requirements always
        /// return 1.
        /// </summary>
        private int RequiredLevelCalc()
        {
            var givenLevel = 1;
            
            if (jsonItem.requirements == null) return 1;

            var itemLevel = jsonItem.scaling.minimumLevel;
            var jewelMod = (int)(givenLevel * 0.8f); // temporary variable for jewel modifier
            if (itemLevel <= jewelMod)
            {
                return jewelMod;
            }
            return itemLevel;
        }

        public void AddToGoldCost(double unlockCostToBuy)
        {
            accumulatedGoldCost += unlockCostToBuy;
        }

        public void AddImplicit(List<JsonStatValue> implicitJsonStats)
        {
            implicitMods.AddRange(implicitJsonStats);
        }

        /// <summary>
        /// Copy with a new guid (null guid makes the constructor create one) and stats kept
        /// unrolled. The copy gets its own lists and arrays, so crafting one leaves the other as it is.
        /// </summary>
        public EquipmentItem Duplicate()
        {
            return new EquipmentItem(jsonItem, 
                rarity, 
                itemLevel, 
                implicitMods.ToList(), 
                allStats.ToArray(), 
                prefixStats.ToArray(), 
                suffixStats.ToArray(), 
                corruptedStats.ToArray(), 
                essenceStats.ToArray(), 
                null,
                locked, 
                allSlotsLocked.ToArray(), 
                statLocked.ToArray(), 
                accumulatedGoldCost, 
                false);
        }

        /// <summary>
        /// Steps Common → Magic → Rare → Epic → Legendary. Legendary, Unique and Unknown stay as
        /// they are.
        /// </summary>
        public void RaiseRarity()
        {
            switch (rarity)
            {
                case Rarity.Unknown:
                    break;
                case Rarity.Common:
                    rarity = Rarity.Magic;
                    break;
                case Rarity.Magic:
                    rarity = Rarity.Rare;
                    break;
                case Rarity.Rare:
                    rarity = Rarity.Epic;
                    break;
                case Rarity.Epic:
                    rarity = Rarity.Legendary;
                    break;
                case Rarity.Legendary:
                    break;
                case Rarity.Unique:
                    break;
                default:
                    break;
            }
        }
    }
}
