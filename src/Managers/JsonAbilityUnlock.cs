namespace _ValsaDex.Scripts.Managers
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using _ValsaDex.Scripts.Scriptable.Abilities;
    using _ValsaDex.Scripts.Scriptable.Components;
    using UnityEngine;

    /// <summary>
    /// Tooltip text, price and starting stats for one ability in the shop, built from its AbilitySo
    /// and the shared stat table passed in.
    /// </summary>
    public class JsonAbilityUnlock
    {
        /// <summary>
        /// Stays at 100 unless the unlock manager has an entry whose ID matches this ability.
        /// </summary>
        public double CostToBuy { get; private set;} = 100;
        public AbilitySo Json { get; private set; }

        private Dictionary<string, JsonStatRuntime> _jsonStatsValues;
        private AbilityItem _lastSelectedParentItem;
        private ValsaDexStats.AbilitySlotUINew _lastSelectedEquipSlotUI;
        private UI.InventoryItemStatSlotUI _lastSelectedItemSlotUI;
        
        public JsonAbilityUnlock(AbilitySo json, Dictionary<string, JsonStatRuntime> jsonStatsValues, UnlockManager unlockManager)
        {
            Json = json;
            _jsonStatsValues = jsonStatsValues;
            // FirstOrDefault gives null when no unlock matches, so the default price of 100 is
            // kept.
            var unlock = unlockManager.Unlocks.FirstOrDefault(x => x.ID == Json.AbilityID);
            if (unlock != null)
            {
                // The unlock cost is divided by 10 to get the gold price, so a cost of 2500 shows
                // as 250 gold.
                CostToBuy = unlock.Cost / 10d;
            }
        }

        /// <summary>
        /// Must be called before CurrentStatInfo; until the parent item is set, that method returns
        /// "Empty".
        /// </summary>
        public void Setup(UI.InventoryItemStatSlotUI lastSelectedItemSlotUI, ValsaDexStats.AbilitySlotUINew lastSelectedEquipSlotUI, AbilityItem lastSelectedParentItem)
        {
            _lastSelectedItemSlotUI = lastSelectedItemSlotUI;
            _lastSelectedEquipSlotUI = lastSelectedEquipSlotUI;
            _lastSelectedParentItem = lastSelectedParentItem;
        }

        public string Header()
        {
            const string mHeaderInfoText = "";
            return mHeaderInfoText + $"{Json.AbilityName}";
        }

        /// <summary>
        /// Describes the owned parent item, including its rarity-scaled implicit mods and the gold
        /// already spent on it.
        /// </summary>
        public string CurrentStatInfo()
        {
            if (_lastSelectedParentItem == null)
            {
                return "Empty";
            }

            var stringBuilder = new StringBuilder();

            stringBuilder.Append($"{_lastSelectedParentItem.jsonItem.AbilityName}").AppendLine();

            foreach (var implicitMod in _lastSelectedParentItem.implicitMods)
            {
                stringBuilder.Append(ColorString(implicitMod.GetTooltipInfo(_lastSelectedParentItem.rarity), Color.cyan)).AppendLine();
            }

            stringBuilder.Append($"Tags: ");
            // The newline is added only after the last tag, so an empty Tags array leaves "Tags: "
            // on the same line as the description.
            for (var i = 0; i < _lastSelectedParentItem.jsonItem.Tags.Length; i++)
            {
                stringBuilder.Append(_lastSelectedParentItem.jsonItem.Tags[i]);
                if (i == _lastSelectedParentItem.jsonItem.Tags.Length - 1)
                {
                    stringBuilder.AppendLine();
                }
                else
                {
                    stringBuilder.Append(", ");
                }
            }
            
            stringBuilder.Append(ColorString(_lastSelectedParentItem.jsonItem.AbilityDescription, Color.gray)).AppendLine();
            stringBuilder.Append($"Gold spent: {_lastSelectedParentItem.accumulatedGoldCost:n0}").AppendLine();

            return stringBuilder.ToString();
        }

        public string Cost()
        {
            const string mStatInfoText = "";
            return mStatInfoText + $"Gold: {CostToBuy:n0}";
        }

        /// <summary>
        /// Describes the unowned ability from its definition, using the base stat values without
        /// rarity.
        /// </summary>
        public string SelectedStatInfo()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append($"{Json.AbilityName}").AppendLine();

            foreach (var implicitMod in Json.AbilityInfo.StatSos)
            {
                stringBuilder.Append(ColorString(implicitMod.GetTooltipInfo(), Color.cyan)).AppendLine();
            }

            stringBuilder.Append($"Tags: ");
            for (var i = 0; i < Json.Tags.Length; i++)
            {
                stringBuilder.Append(Json.Tags[i]);
                if (i == Json.Tags.Length - 1)
                {
                    stringBuilder.AppendLine();
                }
                else
                {
                    stringBuilder.Append(", ");
                }
            }
            
            stringBuilder.Append(ColorString($"{Json.AbilityDescription}", Color.gray)).AppendLine();

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Wraps text in a TextMeshPro rich-text color tag using the RGBA hex of the color.
        /// </summary>
        private string ColorString(string text, Color color)
        {
            return $"<color=#{ColorUtility.ToHtmlStringRGBA(color)}>{text}</color>";
        }

        /// <summary>
        /// Uses each stat's fixed StatValue truncated to int, so no roll happens. The indexer
        /// throws if a StatId is missing from the stat table.
        /// </summary>
        public List<JsonStatValue> GenerateImplicitJsonStats()
        {
            var list = new List<JsonStatValue>();
            foreach (var item in Json.AbilityInfo.StatSos)
            {
                var statValue = new JsonStatValue()
                {
                    jsonStatReferenceId = item.StatId,
                    jsonRuntimeStatReference = _jsonStatsValues[item.StatId],
                    modIndex = 999,
                    rolledValue = (int)item.StatValue
                };
                
                list.Add(statValue);
            }

            return list;
        }

        /// <summary>
        /// The rolled unique stat goes first in the list, followed by the fixed implicit stats, the
        /// same ones GenerateImplicitJsonStats builds.
        /// </summary>
        public List<JsonStatValue> GenerateImplicitJsonStatsAndUniques()
        {
            var list = new List<JsonStatValue>();
            // Stats tagged both "unique" and "any" are always part of the pool
            var uniqueAnyStats = _jsonStatsValues
                .Values
                .Where(x => x.Json.tags.Contains("unique") && x.Json.tags.Contains("any"))
                .ToList();
            // All tag pools are built up front, but only the ones matching this ability's tags are
            // added to the pool below.
            var uniqueProjectileStats = _jsonStatsValues
                .Values
                .Where(x => x.Json.tags.Contains("unique") && x.Json.tags.Contains("projectile"))
                .ToList();
            var uniqueAreaStats = _jsonStatsValues
                .Values
                .Where(x => x.Json.tags.Contains("unique") && x.Json.tags.Contains("area"))
                .ToList();
            var uniqueDurationStats = _jsonStatsValues
                .Values
                .Where(x => x.Json.tags.Contains("unique") && x.Json.tags.Contains("duration"))
                .ToList();
            
            // A stat tagged "unique" plus more than one of "any", "projectile", "area" or
            // "duration" can be added more than once, which raises its chance of being drawn.
            var pool = new List<JsonStatRuntime>();
            pool.AddRange(uniqueAnyStats);
            if (Json.Tags.Contains("projectile"))
            {
                pool.AddRange(uniqueProjectileStats);
            }
            if (Json.Tags.Contains("area"))
            {
                pool.AddRange(uniqueAreaStats);
            }
            if (Json.Tags.Contains("duration"))
            {
                pool.AddRange(uniqueDurationStats);
            }
            
            // An empty pool makes Random.Range(0, 0) return 0, and indexing then throws.
            var randomUnique = pool[Random.Range(0, pool.Count)]; // Random.Range is exclusive on max
            var jsonStatValue = new JsonStatValue
            {
                jsonStatReferenceId = randomUnique.statDefId,
                jsonRuntimeStatReference = randomUnique,
                rolledValue = randomUnique.RollRandomMedianValue(999, Rarity.Unique),
                modIndex = 999
            };
            list.Add(jsonStatValue);

            foreach (var item in Json.AbilityInfo.StatSos)
            {
                var statValue = new JsonStatValue()
                {
                    jsonStatReferenceId = item.StatId,
                    jsonRuntimeStatReference = _jsonStatsValues[item.StatId],
                    modIndex = 999,
                    rolledValue = (int)item.StatValue
                };

                list.Add(statValue);
            }

            return list;
        }
    }
}
