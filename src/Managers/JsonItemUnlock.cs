namespace _ValsaDex.Scripts.Managers
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using _ValsaDex.Scripts.Scriptable.Components;
    using UnityEngine;

    /// <summary>
    /// Tooltip text, price and starting stats for one equipment item in the shop, built from its
    /// JsonItemDefinition and the shared stat table.
    /// </summary>
    public class JsonItemUnlock
    {
        /// <summary>
        /// The price is the sum of CostToOther for the item's stats found in the table; stats not
        /// in the table are skipped.
        /// </summary>
        public double CostToBuy
        {
            get
            {
                var cost = 0.0;
                foreach (var stat in Json.stats)
                {
                    if (_jsonStatsValues.ContainsKey(stat))
                    {
                        cost += _jsonStatsValues[stat].CostToOther;
                    }
                }

                // When no stat adds to the price, int.MaxValue is used as the cost.
                if (cost == 0)
                {
                    return int.MaxValue;
                }

                return cost;
            }
        }
        
        public JsonItemDefinition Json { get; private set; }

        private Dictionary<string, JsonStatRuntime> _jsonStatsValues;
        private EquipmentItem _lastSelectedParentItem;
        private ValsaDexStats.EquipmentSlotUI _lastSelectedEquipSlotUI;
        private UI.InventoryItemStatSlotUI _lastSelectedItemSlotUI;
        
        public JsonItemUnlock(JsonItemDefinition json, Dictionary<string, JsonStatRuntime> jsonStatsValues, Sprite[] itemSprites)
        {
            Json = json;
            _jsonStatsValues = jsonStatsValues;
            // The matching sprite is written onto the shared definition, so every holder of that
            // definition sees it. The sprite is null if no name matches.
            Json.spriteIcon = itemSprites.FirstOrDefault(x => x.name == Json.spriteName);
        }

        public void Setup(UI.InventoryItemStatSlotUI lastSelectedItemSlotUI, ValsaDexStats.EquipmentSlotUI lastSelectedEquipSlotUI, EquipmentItem lastSelectedParentItem)
        {
            _lastSelectedItemSlotUI = lastSelectedItemSlotUI;
            _lastSelectedEquipSlotUI = lastSelectedEquipSlotUI;
            _lastSelectedParentItem = lastSelectedParentItem;
        }

        public string Header()
        {
            const string mHeaderInfoText = "";
            // The level shown in the header comes from scaling.minimumLevel, not from the
            // requirements block.
            return mHeaderInfoText + $"{Json.displayName} | Lvl: {Json.scaling.minimumLevel}";
        }

        public string CurrentStatInfo()
        {
            if (_lastSelectedParentItem == null)
            {
                return "Empty";
            }

            var stringBuilder = new StringBuilder();

            stringBuilder.Append($"{_lastSelectedParentItem.jsonItem.displayName}").AppendLine();

            // The requirements line is written only when requirements exist, and each attribute
            // appears only when it is above zero.
            if (_lastSelectedParentItem.jsonItem.requirements != null)
            {
                stringBuilder.Append($"Required: LVL {_lastSelectedParentItem.jsonItem.scaling.minimumLevel}");
                if (_lastSelectedParentItem.jsonItem.requirements.strength > 0)
                {
                    stringBuilder.Append($" STR {_lastSelectedParentItem.jsonItem.requirements.strength}");
                }
                if (_lastSelectedParentItem.jsonItem.requirements.dexterity > 0)
                {
                    stringBuilder.Append($" DEX {_lastSelectedParentItem.jsonItem.requirements.dexterity}");
                }
                if (_lastSelectedParentItem.jsonItem.requirements.intelligence > 0)
                {
                    stringBuilder.Append($" INT {_lastSelectedParentItem.jsonItem.requirements.intelligence}");
                }

                stringBuilder.AppendLine();
            }

            foreach (var implicitMod in _lastSelectedParentItem.implicitMods)
            {
                stringBuilder.Append(ColorString(implicitMod.GetTooltipInfo(_lastSelectedParentItem.rarity), Color.cyan)).AppendLine();
            }

            stringBuilder.Append($"Gold spent: {_lastSelectedParentItem.accumulatedGoldCost:n0}").AppendLine();

            return stringBuilder.ToString();
        }

        public string Cost()
        {
            const string mStatInfoText = "";
            return mStatInfoText + $"Gold: {CostToBuy:n0}";
        }

        public string SelectedStatInfo()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append($"{Json.displayName}").AppendLine();

            if (Json.requirements != null)
            {
                stringBuilder.Append($"Required: LVL {Json.scaling.minimumLevel}");
                if (Json.requirements.strength > 0)
                {
                    stringBuilder.Append($" STR {Json.requirements.strength}");
                }
                if (Json.requirements.dexterity > 0)
                {
                    stringBuilder.Append($" DEX {Json.requirements.dexterity}");
                }
                if (Json.requirements.intelligence > 0)
                {
                    stringBuilder.Append($" INT {Json.requirements.intelligence}");
                }

                stringBuilder.AppendLine();
            }

            // Unlike CostToBuy, this indexer throws when a stat id is missing from the table.
            foreach (var implicitMod in Json.stats)
            {
                var i = _jsonStatsValues[implicitMod];

                var prefix = "";
                var postfix = "";
                // "+#%" is tested first because it also contains "+#" and "#%"; changing the order
                // would drop part of the sign or unit.
                if (i.statDefId.Contains("+#%"))
                {
                    prefix = "+";
                    postfix = "%";
                }
                else if (i.statDefId.Contains("+#"))
                {
                    prefix = "+";
                    postfix = "";
                }
                else if (i.statDefId.Contains("#%"))
                {
                    prefix = "";
                    postfix = "%";
                }
                // 999 is passed as the mod index with Rarity.Unknown to show the full range.
                var statText = $"\n{i.DisplayName}: {prefix}{i.MinValue(999, Rarity.Unknown):n0}{postfix} to {prefix}{i.MaxValue(999, Rarity.Unknown):n0}{postfix}";
                stringBuilder.Append(ColorString(statText, Color.cyan)).AppendLine();
            }

            return stringBuilder.ToString();
        }

        private string ColorString(string text, Color color)
        {
            return $"<color=#{ColorUtility.ToHtmlStringRGBA(color)}>{text}</color>";
        }

        /// <summary>
        /// Each stat is rolled with Rarity.Unknown; GenerateImplicitJsonStatsAndUniques rolls with
        /// Rarity.Unique.
        /// </summary>
        public List<JsonStatValue> GenerateImplicitJsonStats()
        {
            var list = new List<JsonStatValue>();
            foreach (var stat in Json.stats)
            {
                var statValue = new JsonStatValue()
                {
                    jsonStatReferenceId = stat,
                    jsonRuntimeStatReference = _jsonStatsValues[stat],
                    rolledValue = _jsonStatsValues[stat].RollRandomMedianValue(999, Rarity.Unknown),
                    modIndex = 999,
                };

                list.Add(statValue);
            }

            return list;
        }
        
        /// <summary>
        /// Every listed unique stat comes first, then the normal stats, all rolled at Unique
        /// rarity.
        /// </summary>
        public List<JsonStatValue> GenerateImplicitJsonStatsAndUniques()
        {
            var list = new List<JsonStatValue>();
            var uniqueStats = Json.uniquestats;
            foreach (var stat in uniqueStats)
            {
                var statValue = new JsonStatValue()
                {
                    jsonStatReferenceId = stat,
                    jsonRuntimeStatReference = _jsonStatsValues[stat],
                    rolledValue = _jsonStatsValues[stat].RollRandomMedianValue(999, Rarity.Unique),
                    modIndex = 999,
                };

                list.Add(statValue);
            }
            
            foreach (var stat in Json.stats)
            {
                var statValue = new JsonStatValue()
                {
                    jsonStatReferenceId = stat,
                    jsonRuntimeStatReference = _jsonStatsValues[stat],
                    rolledValue = _jsonStatsValues[stat].RollRandomMedianValue(999, Rarity.Unique),
                    modIndex = 999,
                };

                list.Add(statValue);
            }

            return list;
        }

        /// <summary>
        /// Returns true when each stat found in the table is at level 1 or higher. Missing stats
        /// are skipped, so an item with no known stats returns true.
        /// </summary>
        public bool IsJsonStatRuntimeOneAndUp()
        {
            foreach (var jsonStatRuntime in Json.stats)
            {
                if (!_jsonStatsValues.ContainsKey(jsonStatRuntime))
                {
                    continue;
                }

                if (_jsonStatsValues[jsonStatRuntime].Level < 1)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
