using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Components;
using UnityEngine;
using Random = System.Random;

namespace _ValsaDex.Scripts.Managers
{
    [Serializable]
    public class AbilityItem : Item
    {
        public bool isSupport = false;
        public AbilitySo jsonItem;

        public override string ID => jsonItem.AbilityID;

        public int itemLevel = 1;
        public List<JsonStatValue> implicitMods = new List<JsonStatValue>();
        public bool[] statLocked = new bool[15];
        public bool[] allSlotsLocked = new bool[15];
        public JsonStatValue[] allStats = new JsonStatValue[15];

        public JsonStatValue[] prefixStats = new JsonStatValue[3];
        public JsonStatValue[] suffixStats = new JsonStatValue[3];
        public JsonStatValue[] corruptedStats = new JsonStatValue[3];
        public JsonStatValue[] essenceStats = new JsonStatValue[3];
        
        /// <summary>
        /// Creates a new ability item with a fresh guid; the stat arrays keep their empty 15-slot
        /// or 3-slot defaults.
        /// </summary>
        public AbilityItem(AbilitySo unlockItemJson, Rarity rarity, int itemLevel, List<JsonStatValue> implicitMods, bool isSupport = false)
        {
            guid = Guid.NewGuid().ToString();
            jsonItem = unlockItemJson;
            this.itemLevel = itemLevel;
            this.rarity = rarity;
            this.implicitMods = implicitMods;
            
            // A Preview rarity is resolved from the number of implicit mods: 1 gives Common, up to
            // 6 giving Unique. Any other count, including zero, leaves the item as Preview.
            if (this.rarity == Rarity.Preview)
            {
                if (implicitMods.Count == 1)
                {
                    this.rarity = Rarity.Common;
                }
                if (implicitMods.Count == 2)
                {
                    this.rarity = Rarity.Magic;
                }
                if (implicitMods.Count == 3)
                {
                    this.rarity = Rarity.Rare;    
                }
                if (implicitMods.Count == 4)
                {
                    this.rarity = Rarity.Epic;
                }
                if (implicitMods.Count == 5)
                {
                    this.rarity = Rarity.Legendary;
                }
                if (implicitMods.Count == 6)
                {
                    this.rarity = Rarity.Unique;
                }
            }

            // Support status always comes from the ability's ID, whatever isSupport argument was
            // passed in.
            this.isSupport = jsonItem.AbilityID == "support";
            if (this.isSupport)
            {
                // A support item can go in both ability and support slots, so it gets both sets of
                // slot flags and spawn-weight tags.
                this.slot = ItemSlot.Ability1 | ItemSlot.Ability2 | ItemSlot.Ability3 | ItemSlot.Ability4 | ItemSlot.Ability5 | ItemSlot.Ability6 | ItemSlot.Support1 | ItemSlot.Support2 | ItemSlot.Support3 | ItemSlot.Support4 | ItemSlot.Support5 | ItemSlot.Support6;
                this.spawnWeights.Add("Ability");
                this.spawnWeights.Add("Ability1");
                this.spawnWeights.Add("Ability2");
                this.spawnWeights.Add("Ability3");
                this.spawnWeights.Add("Ability4");
                this.spawnWeights.Add("Ability5");
                this.spawnWeights.Add("Ability6");
                this.spawnWeights.Add("Support");
                this.spawnWeights.Add("Support1");
                this.spawnWeights.Add("Support2");
                this.spawnWeights.Add("Support3");
                this.spawnWeights.Add("Support4");
                this.spawnWeights.Add("Support5");
                this.spawnWeights.Add("Support6");
            }
            else
            {
                this.slot = ItemSlot.Ability1 | ItemSlot.Ability2 | ItemSlot.Ability3 | ItemSlot.Ability4 | ItemSlot.Ability5 | ItemSlot.Ability6;
                this.spawnWeights.Add("Ability");
                this.spawnWeights.Add("Ability1");
                this.spawnWeights.Add("Ability2");
                this.spawnWeights.Add("Ability3");
                this.spawnWeights.Add("Ability4");
                this.spawnWeights.Add("Ability5");
                this.spawnWeights.Add("Ability6");
            }
        }

        /// <summary>
        /// Rebuilds an item from saved state. A null or empty guid gets a fresh one, and null lock
        /// arrays are replaced with 15 unlocked slots.
        /// </summary>
        public AbilityItem(AbilitySo jsonItem, Rarity rarity, int itemLevel, List<JsonStatValue> implicitMods, JsonStatValue[] allStats, JsonStatValue[] prefixStats, JsonStatValue[] suffixStats, JsonStatValue[] corruptedStats, JsonStatValue[] essenceStats, string guid, bool locked, bool[] allSlotsLocked, bool[] statLocked, double accumulatedGoldCost, bool isSupport = false)
        {
            this.locked = locked;
            this.guid = guid;
            this.jsonItem = jsonItem;
            this.itemLevel = itemLevel;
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
            // Older saves may lack lock arrays; the tooltip indexes these arrays directly up to
            // 14.
            if (this.allSlotsLocked == null)
            {
                this.allSlotsLocked = new bool[15];
            }

            if (this.statLocked == null)
            {
                this.statLocked = new bool[15];
            }

            if (this.rarity == Rarity.Preview)
            {
                if (implicitMods.Count == 1)
                {
                    this.rarity = Rarity.Common;
                }
                if (implicitMods.Count == 2)
                {
                    this.rarity = Rarity.Magic;
                }
                if (implicitMods.Count == 3)
                {
                    this.rarity = Rarity.Rare;    
                }
                if (implicitMods.Count == 4)
                {
                    this.rarity = Rarity.Epic;
                }
                if (implicitMods.Count == 5)
                {
                    this.rarity = Rarity.Legendary;
                }
                if (implicitMods.Count == 6)
                {
                    this.rarity = Rarity.Unique;
                }
            }
            
            // Duplicate passes null here, so each copy receives its own guid.
            if (string.IsNullOrEmpty(this.guid))
            {
                this.guid = Guid.NewGuid().ToString(); 
            }
            
            this.isSupport = jsonItem.AbilityID == "support";
            if (this.isSupport)
            {
                this.slot = ItemSlot.Ability1 | ItemSlot.Ability2 | ItemSlot.Ability3 | ItemSlot.Ability4 | ItemSlot.Ability5 | ItemSlot.Ability6 | ItemSlot.Support1 | ItemSlot.Support2 | ItemSlot.Support3 | ItemSlot.Support4 | ItemSlot.Support5 | ItemSlot.Support6;
                this.spawnWeights.Add("Ability");
                this.spawnWeights.Add("Ability1");
                this.spawnWeights.Add("Ability2");
                this.spawnWeights.Add("Ability3");
                this.spawnWeights.Add("Ability4");
                this.spawnWeights.Add("Ability5");
                this.spawnWeights.Add("Ability6");
                this.spawnWeights.Add("Support");
                this.spawnWeights.Add("Support1");
                this.spawnWeights.Add("Support2");
                this.spawnWeights.Add("Support3");
                this.spawnWeights.Add("Support4");
                this.spawnWeights.Add("Support5");
                this.spawnWeights.Add("Support6");
            }
            else
            {
                this.slot = ItemSlot.Ability1 | ItemSlot.Ability2 | ItemSlot.Ability3 | ItemSlot.Ability4 | ItemSlot.Ability5 | ItemSlot.Ability6;
                this.spawnWeights.Add("Ability");
                this.spawnWeights.Add("Ability1");
                this.spawnWeights.Add("Ability2");
                this.spawnWeights.Add("Ability3");
                this.spawnWeights.Add("Ability4");
                this.spawnWeights.Add("Ability5");
                this.spawnWeights.Add("Ability6");
            }
        }

        /// <summary>
        /// The gold value is a running total of what has been spent on the item. It is never reset
        /// here.
        /// </summary>
        public void AddToGoldCost(double unlockCostToBuy)
        {
            this.accumulatedGoldCost += unlockCostToBuy;
        }

        public override Sprite GetIcon()
        {
            return jsonItem.Icon;
        }

        /// <summary>
        /// Builds the rich-text tooltip. The stat sections read from allSlotsLocked and statLocked
        /// at fixed index ranges: prefixes 0–2, suffixes 3–5, corrupted 9–11 and essence 12–14.
        /// </summary>
        public override string ToolTipInfo()
        {
            var sb = new StringBuilder();
            
            if (locked)
            {
                sb.Append("LOCKED").AppendLine();
            }
            else
            {
                sb.Append("UNLOCKED").AppendLine();
            }
            
            sb.Append(ColorString(rarity.ToString(), GetRarityColor(rarity)) + " " + jsonItem.AbilityName).AppendLine();
            sb.Append("Tags: " + jsonItem.AbilityInfo.elementType.ToString() + ", ");

            var totalRerollCost = 0.0d;

            // An empty Tags array leaves the line ending in ", " without a line break, so the
            // description follows on the same line.
            for (int j = 0; j < jsonItem.Tags.Length; j++)
            {
                sb.Append(jsonItem.Tags[j]);
                if (j == jsonItem.Tags.Length - 1)
                {
                    sb.AppendLine();
                }
                else
                {
                    sb.Append(", ");    
                }
            }
            sb.Append(ColorString(jsonItem.AbilityDescription, Color.grey)).AppendLine();
            
            // Higher rarity shortens the cooldown. For example, a base of 10 at Rare shows 10 /
            // 1.3 = 7.7. The line is hidden when the result is zero.
            if (jsonItem.AbilityInfo.base_cooldown / CooldownRarityModifier() != 0)
            {
                sb.Append("Base Cooldown: " + (jsonItem.AbilityInfo.base_cooldown / CooldownRarityModifier()).ToString("f1")).AppendLine();    
            }

            // Higher rarity multiplies the mana cost. For example, 20 at Epic shows 80.0.
            if (jsonItem.AbilityInfo.mana_cost * ManaCostRarityModifier() != 0)
            {
                sb.Append("Base Mana Cost: " + (jsonItem.AbilityInfo.mana_cost * ManaCostRarityModifier()).ToString("f1")).AppendLine();    
            }

            // Duration scales with the cooldown modifier rather than dividing by it, so a base of
            // 4 at Unique shows 8.0.
            if (jsonItem.AbilityInfo.duration * CooldownRarityModifier() != 0)
            {
                sb.Append("Base Duration: " + (jsonItem.AbilityInfo.duration * CooldownRarityModifier()).ToString("f1")).AppendLine();   
            }

            foreach (var jsonStatValue in implicitMods)
            {
                // Implicits tagged "unique" get their own colour so they stand out from ordinary
                // implicits.
                if (jsonStatValue.jsonRuntimeStatReference.Json.tags.Contains("unique"))
                {
                    sb.Append(ColorString(jsonStatValue.GetTooltipInfo(rarity), implicitUniqueColor)).AppendLine();
                }
                else
                {
                    sb.Append(ColorString(jsonStatValue.GetTooltipInfo(rarity), implicitColor)).AppendLine(); 
                }
            }

            for (var i = 0; i < 3; i++)
            {
                // A slot's flag in allSlotsLocked marks it as filled and shown. statLocked[i] adds
                // the "(L)" marker and excludes the stat from the reroll cost.
                if (allSlotsLocked[i])
                {
                    sb.Append(ColorString((statLocked[i] ? "(L) " : "") + prefixStats[i].GetTooltipInfo(rarity), damageColor)).AppendLine();
                    
                    if (prefixStats[i].jsonRuntimeStatReference != null)
                    {
                        if (!statLocked[i])
                        {
                            // Only stats that can still roll higher add to the reroll cost. Each
                            // one adds CostToOther multiplied by its slot bonus value.
                            if (prefixStats[i].jsonRuntimeStatReference.MaxValue(prefixStats[i].modIndex, rarity) > prefixStats[i].rolledValue)
                            {
                                totalRerollCost += prefixStats[i].jsonRuntimeStatReference.CostToOther * prefixStats[i].jsonRuntimeStatReference.GetSlotBonusValue(prefixStats[i].modIndex);
                            }
                        }
                    }
                }
            }
            
            for (var i = 0; i < 3; i++)
            {
                // Suffix slots use flags 3–5 in the shared lock arrays.
                if (allSlotsLocked[3+i])
                {
                    sb.Append(ColorString((statLocked[3+i] ? "(L) " : "") + suffixStats[i].GetTooltipInfo(rarity), resourceColor)).AppendLine();
                    if (suffixStats[i].jsonRuntimeStatReference != null)
                    {
                        if (!statLocked[3+i])
                        {
                            if (suffixStats[i].jsonRuntimeStatReference.MaxValue(suffixStats[i].modIndex, rarity) > suffixStats[i].rolledValue)
                            {
                                totalRerollCost += suffixStats[i].jsonRuntimeStatReference.CostToOther * suffixStats[i].jsonRuntimeStatReference.GetSlotBonusValue(suffixStats[i].modIndex);
                            }
                        }
                    }
                }
            }
            
            for (var i = 0; i < 3; i++)
            {
                // Corrupted slots use flags 9–11 in the shared lock arrays.
                if (allSlotsLocked[9+i])
                {
                    sb.Append(ColorString((statLocked[9+i] ? "(L) " : "") + corruptedStats[i].GetTooltipInfo(rarity), defenceColor)).AppendLine();
                    if (corruptedStats[i].jsonRuntimeStatReference != null)
                    {
                        if (!statLocked[9+i])
                        {
                            if (corruptedStats[i].jsonRuntimeStatReference.MaxValue(corruptedStats[i].modIndex, rarity) > corruptedStats[i].rolledValue)
                            {
                                totalRerollCost += corruptedStats[i].jsonRuntimeStatReference.CostToOther * corruptedStats[i].jsonRuntimeStatReference.GetSlotBonusValue(corruptedStats[i].modIndex);
                            }
                        }
                    }
                    
                }
            }
            
            for (var i = 0; i < 3; i++)
            {
                // Essence slots use flags 12–14, the last entries of the 15-length arrays.
                if (allSlotsLocked[12+i])
                {
                    sb.Append(ColorString((statLocked[12+i] ? "(L) " : "") + essenceStats[i].GetTooltipInfo(rarity), utilityColor)).AppendLine();
                    if (essenceStats[i].jsonRuntimeStatReference != null)
                    {
                        if (!statLocked[12+i])
                        {
                            if (essenceStats[i].jsonRuntimeStatReference.MaxValue(essenceStats[i].modIndex, rarity) > essenceStats[i].rolledValue)
                            {
                                totalRerollCost += essenceStats[i].jsonRuntimeStatReference.CostToOther * essenceStats[i].jsonRuntimeStatReference.GetSlotBonusValue(essenceStats[i].modIndex);
                            }
                        }
                    }
                }
            }
            
            // "n0" formats with group separators and no decimals, so 12345.6 shows as 12,346.
            sb.Append("Gold Value: " + accumulatedGoldCost.ToString("n0")).AppendLine();
            sb.Append("Gold to ReRoll: " + totalRerollCost.ToString("n0")).AppendLine();
            
            return sb.ToString();
        }

        /// <summary>
        /// Mana cost multiplier by rarity. Common, Preview and any unlisted rarity keep 1.0.
        /// </summary>
        private float ManaCostRarityModifier()
        {
            var cost = 1.0f;
            switch (rarity)
            {
                case Rarity.Magic:
                    cost = 1.5f;
                    break;
                case Rarity.Rare:
                    cost = 2.0f;
                    break;
                case Rarity.Epic:
                    cost = 4.0f;
                    break;
                case Rarity.Legendary:
                    cost = 10.0f;
                    break;
                case Rarity.Unique:
                    cost = 25.0f;
                    break;
            }

            return cost;
        }
        
        /// <summary>
        /// This multiplier divides cooldown but multiplies duration. Unlisted rarities use 1.0, so
        /// those values stay unchanged.
        /// </summary>
        private float CooldownRarityModifier()
        {
            var cost = 1.0f;
            switch (rarity)
            {
                case Rarity.Magic:
                    cost = 1.1f;
                    break;
                case Rarity.Rare:
                    cost = 1.3f;
                    break;
                case Rarity.Epic:
                    cost = 1.5f;
                    break;
                case Rarity.Legendary:
                    cost = 1.7f;
                    break;
                case Rarity.Unique:
                    cost = 2.0f;
                    break;
            }

            return cost;
        }

        public string ColorString(string text, Color color)
        {
            // Uses Unity rich-text colour tags with an RGBA hex value. Text containing its own
            // tags will nest inside this tag.
            return "<color=#" + ColorUtility.ToHtmlStringRGBA(color) + ">" + text + "</color>";
        }

        public void AddImplicit(List<JsonStatValue> implicitJsonStats)
        {
            // Adding implicits does not re-evaluate rarity; the Preview mapping only runs in the
            // constructors.
            implicitMods.AddRange(implicitJsonStats);
        }

        public string SimpleRewardInfo()
        {
            var sb = new StringBuilder();
            
            sb.Append(ColorString(rarity.ToString(), GetRarityColor(rarity)) + " " + jsonItem.AbilityName).AppendLine();
            sb.Append("Gold value: " + accumulatedGoldCost.ToString("n0")).AppendLine();
            
            return sb.ToString();
        }

        /// <summary>
        /// Copies the item through the restoring constructor, with its own lists and arrays. Passing
        /// a null guid makes the copy get a new identity instead of the original's guid.
        /// </summary>
        public AbilityItem Duplicate()
        {
            return new AbilityItem(jsonItem, rarity, itemLevel, implicitMods.ToList(), allStats.ToArray(), prefixStats.ToArray(), suffixStats.ToArray(), corruptedStats.ToArray(), essenceStats.ToArray(), null, locked, allSlotsLocked.ToArray(), statLocked.ToArray(), accumulatedGoldCost, isSupport);
        }

        /// <summary>
        /// Raises rarity by one step, up to Legendary. Legendary, Unique and Preview items stay
        /// unchanged, since the switch has no case for them.
        /// </summary>
        public void RaiseRarity()
        {
            switch (rarity)
            {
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
            }
        }
        
        public Color GetColor()
        {
            // Falls back to white when no ability definition is assigned.
            if (this.jsonItem == null)
            {
                return Color.white;
            }

            return this.jsonItem.Color;
        }
    }
}
