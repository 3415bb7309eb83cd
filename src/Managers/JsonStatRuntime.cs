using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers {
    /// <summary>
    /// RUNTIME INSTANCE PER CHARACTER PER TYPE.
    /// </summary>
    public class JsonStatRuntime {
        private int _level;

        private Scriptable.Components.JsonStatDefinition _json;
        private List<UI.ItemStatTypeSlotBonus> _itemStatTypeSlotBonusList;
        private readonly Scriptable.GameStateSo _gameStateSo;

        public Scriptable.Components.JsonStatDefinition Json => _json;
        public string statDefId => _json.statDefId;
        public string DisplayName => _json.displayName;
        public int minimumLevel => _json.minimumLevel;
        public List<string> spawnWeights => _json.spawnWeights;
            
        public JsonStatRuntime(Scriptable.Components.JsonStatDefinition json, List<UI.ItemStatTypeSlotBonus> itemStatTypeSlotBonusList, Sprite[] abilityStatSprites, Scriptable.GameStateSo gameStateSo) {
            _json = json;
            _itemStatTypeSlotBonusList = itemStatTypeSlotBonusList;
            _json.spriteIcon = abilityStatSprites.FirstOrDefault(x => x.name == _json.statDefId);
            _gameStateSo = gameStateSo;
        }

        private bool _showInReward = true;

        public int Level => _level;

        public bool ShowInReward => _showInReward;

        public double CostToOther {
            get {
                // Price at one level below the current one, times 0.1, divided by (level + 1). At
                // level 0 the base term becomes 2/3 and the divisor becomes 1.
                return 0.1f * (_json.goldCost * _json.intervalLevel * Math.Pow((_level - 1) / 3f + 1, _json.intervalLevel) * Math.Pow(1.33f, _level - 1) / (_level + 1));
            }
        }
        public double CostToBuy {
            get {
                // Gold for the next level. Example: goldCost 10, intervalLevel 2, level 3 gives
                // 10*2*(3/3+1)^2*1.33^3, which is 80*2.35, about 188.
                return _json.goldCost * _json.intervalLevel * Math.Pow(_level / 3f + 1, _json.intervalLevel) * Math.Pow(1.33f, _level);
            }
        }
        /// <summary>
        /// Max level is reached when the next price goes above 1e20, or when the required global
        /// level goes above 100.
        /// </summary>
        public bool IsMaxLevel => CostToBuy > 1e20 || NextMinLevelToBuy() > 100;
        public double CostToBuyAtLevel(int level) {
            return _json.goldCost * _json.intervalLevel * Math.Pow(level / 3f + 1, _json.intervalLevel) * Math.Pow(1.33f, level);
        }
        /// <summary>
        /// Random.Range with ints excludes the upper bound, so the + 1 lets MaxValue itself be
        /// rolled. This assumes MinValue &lt;= MaxValue.
        /// </summary>
        public int RollRandomMedianValue(int modIndex, Scriptable.Components.Rarity rarity) {
            return UnityEngine.Random.Range(MinValue(modIndex, rarity), MaxValue(modIndex, rarity) + 1);
        }

        /// <summary>
        /// This returns 1 when no bonus entry matches the slot index. When a stat has several of
        /// the listed tags, their factors multiply together.
        /// </summary>
        public float GetSlotBonusValue(int modIndex) {
            float finalBonus = 1f;

            UI.ItemStatTypeSlotBonus itemStatTypeSlotBonus = _itemStatTypeSlotBonusList.FirstOrDefault(x => x.slotIndex == modIndex);
            if (itemStatTypeSlotBonus != null) {
                if (_json.tags.Contains("damage")) finalBonus *= itemStatTypeSlotBonus.DamageTag;
                if (_json.tags.Contains("resource")) finalBonus *= itemStatTypeSlotBonus.ResourceTag;
                if (_json.tags.Contains("utility")) finalBonus *= itemStatTypeSlotBonus.UtilityTag;
                if (_json.tags.Contains("defence")) finalBonus *= itemStatTypeSlotBonus.DefenceTag;
            }

            return finalBonus;
        }

        /// <summary>
        /// Rarity multiplier rb: Magic 1.1, Rare 1.3, Epic 1.5, Legendary 1.7, Unique 2. Any other
        /// rarity keeps 1. This value scales with the current level, so it is 0 at level 0.
        /// </summary>
        public int MinValue(int modIndex, Scriptable.Components.Rarity rarity) {
            float rb = 1;
            switch (rarity) {
                case Scriptable.Components.Rarity.Magic:
                    rb = 1.1f;
                    break;
                case Scriptable.Components.Rarity.Rare:
                    rb = 1.3f;
                    break;
                case Scriptable.Components.Rarity.Epic:
                    rb = 1.5f;
                    break;
                case Scriptable.Components.Rarity.Legendary:
                    rb = 1.7f;
                    break;
                case Scriptable.Components.Rarity.Unique:
                    rb = 2f;
                    break;
            }

            // The cast to int truncates. Example: minMedian 5, level 3, minMulti 1, Rare 1.3,
            // bonus 1 gives 19.5, which becomes 19.
            return (int)(_json.minMedian * _level * _json.minMulti * rb * GetSlotBonusValue(modIndex));
        }

        private int GetMaxLevelBasedOnMaxGold() {
            int i = 1;
            double maxGold = _gameStateSo.GoldMax;
            
            // The loop runs at most 1000 times. The result starts at 1 and counts how many levels
            // after the first could be paid for in turn from GoldMax. The loop stops at the cap
            // that IsMaxLevel uses.
            for (int j = 0; j < 1000; j++) {
                double cost = _json.goldCost * _json.intervalLevel * Math.Pow(i / 3f + 1, _json.intervalLevel) * Math.Pow(1.33f, i);
                // The level check adds minimumLevel + i * intervalLevel, so it is one interval
                // ahead of NextMinLevelToBuy at the same level.
                if (cost > 1e20 || minimumLevel + i * _json.intervalLevel > 100 || cost > maxGold) break;
                maxGold -= cost;
                i++;
            }

            return i;
        }

        /// <summary>
        /// Same as MinValue, but the level is clamped to at least 1, so a level-0 stat still
        /// reports the gain from one level.
        /// </summary>
        public int MinValueNonLevel(int modIndex, Scriptable.Components.Rarity rarity) {
            float rb = 1;
            switch (rarity) {
                case Scriptable.Components.Rarity.Magic:
                    rb = 1.1f;
                    break;
                case Scriptable.Components.Rarity.Rare:
                    rb = 1.3f;
                    break;
                case Scriptable.Components.Rarity.Epic:
                    rb = 1.5f;
                    break;
                case Scriptable.Components.Rarity.Legendary:
                    rb = 1.7f;
                    break;
                case Scriptable.Components.Rarity.Unique:
                    rb = 2f;
                    break;
            }

            return (int)(_json.minMedian * Math.Max(_level, 1) * _json.minMulti * rb * GetSlotBonusValue(modIndex));
        }
        public int MaxValue(int modIndex, Scriptable.Components.Rarity rarity) {
            float rb = 1;
            switch (rarity) {
                case Scriptable.Components.Rarity.Magic:
                    rb = 1.1f;
                    break;
                case Scriptable.Components.Rarity.Rare:
                    rb = 1.3f;
                    break;
                case Scriptable.Components.Rarity.Epic:
                    rb = 1.5f;
                    break;
                case Scriptable.Components.Rarity.Legendary:
                    rb = 1.7f;
                    break;
                case Scriptable.Components.Rarity.Unique:
                    rb = 2f;
                    break;
            }

            // This has the same truncation and the same zero-at-level-0 behaviour as MinValue,
            // using the max fields.
            return (int)(_json.maxMedian * _level * _json.maxMulti * rb * GetSlotBonusValue(modIndex));
        }

        public void ModifyLevel(int increment) => _level += increment;

        public string CurrentStatInfo() {
            StringBuilder sb = new();
            sb.Append($"Level: {_level}\n");
            sb.Append($"{ColorString(Json.displayName, Color.cyan)}\n");
            sb.Append($"{ColorString(Json.statDefinition, Color.grey)}\n");

            string start = "";
            string end = "";
            // The "+#%" check must come before "+#" and "#%", because an id containing "+#%" also
            // contains both of the shorter patterns.
            if (Json.statDefId.Contains("+#%")) {
                start = "+";
                end = "%";
            }  else if (Json.statDefId.Contains("+#")) {
                start = "+";
            }  else if (Json.statDefId.Contains("#%")) {
                end = "%";
            }

            // Rarity and slot bonus are left out here, unlike MinValue and MaxValue.
            int minV = (int)(_json.minMedian * _level * _json.minMulti);
            int maxV = (int)(_json.maxMedian * _level * _json.maxMulti);
            
            sb.Append($"range: {ColorString($"{start}{minV:n0}{end}", Color.green)} to {ColorString($"{start}{maxV:n0}{end}", Color.green)}\n");
            // This needs at least one tag, or the index is out of range.
            sb.Append($"{ColorString($"Tag: {Json.tags[0]}", Color.gray)}");

            sb.Append(ColorString("\nSpawns: ", Color.gray));

            for (int i = 0; i < Json.spawnWeights.Count; i++) {
                sb.Append(ColorString(Json.spawnWeights[i], Color.gray));
                if (i + 1 < Json.spawnWeights.Count) sb.Append(ColorString(", ", Color.gray));
            }
            
            sb.Append(ColorString("\nRewards Pool?: ", Color.gray));
            sb.Append(_showInReward ? ColorString("Yes", Color.white) : ColorString("No", Color.red));
            
            return sb.ToString();
        }
        
        public string CurrentAttributeInfo(int level, int allocated) {
            StringBuilder sb = new();
            sb.Append($"{ColorString(Json.displayName, Color.cyan)}\n");
            sb.Append($"{ColorString(Json.statDefinition, Color.grey)}\n");
            sb.Append($"{ColorString($"Tag: {Json.tags[0]}", Color.gray)}\n\n");
            
            string start = "";
            string end = "";
            if (Json.statDefId.Contains("+#%")) {
                start = "+";
                end = "%";
            }  else if (Json.statDefId.Contains("+#")) {
                start = "+";
            }  else if (Json.statDefId.Contains("#%")) {
                end = "%";
            }
            
            sb.Append($"Level: {level}\n");
            // Slot 999 and Rarity.Unknown give a multiplier of 1, unless a bonus entry has
            // slotIndex 999. The value is the per-level gain times the given level, not the
            // current _level.
            sb.Append($"Value: {ColorString($"{start}{(level * MinValueNonLevel(999, Scriptable.Components.Rarity.Unknown)):n0}{end}", Color.green)}\n");
            sb.Append($"AP Allocated: {allocated:n0}\n\n");
            sb.Append($"Gain Per Level: {ColorString($"{start}{MinValueNonLevel(999, Scriptable.Components.Rarity.Unknown):n0}{end}", Color.white)}\n");
            // Example: level 2 with intervalLevel 3 gives (3)*3 + 2 = 11.
            sb.Append($"AP Cost: {((level + 1) * _json.intervalLevel + level):n0}");
            
            return sb.ToString();
        }
        
        public string Cost() {
            string text = "";
            if (!IsMaxLevel) {
                text += $"Gold: {CostToBuy:n0}";
                text += $"\nRequired Global Level: {NextMinLevelToBuy()}";
            } else {
                text += "Max Level Reached!";
            }

            return text;
        }
        
        public string SelectedStatInfo() {
            string text = "";
            if (!IsMaxLevel) {
                text += $"Level: {_level + 1}\n";
                // This shows the unscaled range for the next level, with no rarity or slot
                // factors.
                text += $"Next range: {(int)(_json.minMedian * (_level + 1) * _json.minMulti)} to {(int)(_json.maxMedian * (_level + 1) * _json.maxMulti)}";
            } else {
                text += "Max Level Reached!";
            }

            return text;
        }

        public void Reset() {
            _level = 0;
        }
        public void LoadLevel(int level) => _level = level;
        public void LoadShowInReward(bool showInReward) => _showInReward = showInReward;
        /// <summary>
        /// Example: minimumLevel 5, intervalLevel 2, level 3 gives a required global level of 11.
        /// </summary>
        public int NextMinLevelToBuy() => minimumLevel + _level * _json.intervalLevel;
        public void ToggleShowInReward() => _showInReward = !_showInReward;
        /// <summary>
        /// Unity rich-text colour tag, using an RGBA hex string from ColorUtility.
        /// </summary>
        private string ColorString(string text, Color color) =>
            $"<color=#{ColorUtility.ToHtmlStringRGBA(color)}>" + text + "</color>";
    }
}
