namespace _ValsaDex.Scripts.Managers
{
    using System;
    using System.Linq;
    using _ValsaDex.Scripts.Scriptable.Abilities;
    using _ValsaDex.Scripts.Scriptable.Components;
    using _ValsaDex.Scripts.UI;
    using UnityEngine;

    /// <summary>
    /// Tooltip and price for one stat mod, shown for the selected equipment or ability item.
    /// </summary>
    public class JsonStatUnlock
    {
        private JsonStatValue _currentSelectedJsonStat;
        private EquipmentItem _currentEquipmentItem;
        private int _allModIndex;
        private StatType _currentStatType;
        private AbilityItem _currentAbilityItem;

        public JsonStatRuntime Json { get; private set; }
        /// <summary>
        /// The base cost is scaled by the slot bonus of the mod slot last set through
        /// SetCurrentStatType.
        /// </summary>
        public double CostToBuy => Json.CostToOther * Json.GetSlotBonusValue(_allModIndex);

        public JsonStatUnlock(JsonStatRuntime json)
        {
            Json = json;
        }

        /// <summary>
        /// Only one target is kept at a time; each overload clears the other item so
        /// CurrentStatInfo and SelectedStatInfo read only one.
        /// </summary>
        public void SetCurrentStatType(int allModIndex, StatType currentStatType, JsonStatValue lastSelectedJsonStat, EquipmentItem equipmentItem)
        {
            _allModIndex = allModIndex;
            _currentStatType = currentStatType;
            _currentSelectedJsonStat = lastSelectedJsonStat;
            _currentEquipmentItem = equipmentItem;
            _currentAbilityItem = null;
        }

        public void SetCurrentStatType(int allModIndex, StatType currentStatType, JsonStatValue lastSelectedJsonStat, AbilityItem equipmentItem)
        {
            _allModIndex = allModIndex;
            _currentStatType = currentStatType;
            _currentSelectedJsonStat = lastSelectedJsonStat;
            _currentAbilityItem = equipmentItem;
            _currentEquipmentItem = null;
        }

        public int GetRandomValue(Rarity rarity)
        {
            return Json.RollRandomMedianValue(_allModIndex, rarity);
        }
        
        public int GetRandomValue(int modIndex, Rarity rarity)
        {
            return Json.RollRandomMedianValue(modIndex, rarity);
        }

        /// <summary>
        /// Turns a roll of 0 into 1; other values, negative ones included, pass through unchanged.
        /// </summary>
        public int GetRandomNonZeroValue(int modIndex, Rarity rarity)
        {
            var value = Json.RollRandomMedianValue(modIndex, rarity);
            if (value == 0)
            {
                return 1;
            }
            
            return value;
        }
        
        /// <summary>
        /// A stat is shown only when its maximum for this slot and rarity is above zero.
        /// </summary>
        public bool CanShow(Rarity rarity)
        {
            return Json.MaxValue(_allModIndex, rarity) > 0;
        }

        /// <summary>
        /// Returns an empty string when neither item is set. The equipment and ability branches
        /// build the same text from their own stat lists.
        /// </summary>
        public string CurrentStatInfo()
        {
            var equippedMods = "";
            if (_currentEquipmentItem != null)
            {
                if (_currentSelectedJsonStat.jsonRuntimeStatReference == null)
                {
                    return "Empty";
                }

                // The placeholder stays in place only for None or unhandled types. For the four
                // real types, First throws when no mod matches.
                var selectedMod = new JsonStatValue
                {
                    jsonStatReferenceId = "Empty",
                };
                switch (_currentStatType)
                {
                    case StatType.None:
                        Debug.LogError("StatType no set!");
                        break;
                    case StatType.Prefix:
                        selectedMod = _currentEquipmentItem.prefixStats
                            .First(x => x.jsonStatReferenceId == _currentSelectedJsonStat.jsonRuntimeStatReference.statDefId);
                        break;
                    case StatType.Suffix:
                        selectedMod = _currentEquipmentItem.suffixStats
                            .First(x => x.jsonStatReferenceId == _currentSelectedJsonStat.jsonRuntimeStatReference.statDefId);
                        break;
                    case StatType.Corrupted:
                        selectedMod = _currentEquipmentItem.corruptedStats
                            .First(x => x.jsonStatReferenceId == _currentSelectedJsonStat.jsonRuntimeStatReference.statDefId);
                        break;
                    case StatType.Essence:
                        selectedMod = _currentEquipmentItem.essenceStats
                            .First(x => x.jsonStatReferenceId == _currentSelectedJsonStat.jsonRuntimeStatReference.statDefId);
                        break;
                    default:
                        break;
                }

                if (selectedMod.jsonStatReferenceId == "Empty")
                {
                    return "Empty";
                }

                // Keep for debug
                if (_currentEquipmentItem.statLocked[_allModIndex])
                {
                    equippedMods += "LOCKED\n";
                }
                else
                {
                    equippedMods += "UNLOCKED\n";
                }
                equippedMods += $"{selectedMod.GetTooltipInfo(_currentEquipmentItem.rarity)}";
                equippedMods += "\nTags: ";
                // Only the first tag is shown; an empty tag list throws here.
                equippedMods += $"{selectedMod.jsonRuntimeStatReference.Json.tags[0]}";
                equippedMods += "\nSpawns: ";
                for (var i = 0; i < selectedMod.jsonRuntimeStatReference.spawnWeights.Count; i++)
                {
                    equippedMods += $"{selectedMod.jsonRuntimeStatReference.spawnWeights[i]}";
                    if (i + 1 < selectedMod.jsonRuntimeStatReference.spawnWeights.Count)
                    {
                        equippedMods += ", ";
                    }
                }
            }
            if (_currentAbilityItem != null)
            {
                if (_currentSelectedJsonStat.jsonRuntimeStatReference == null)
                {
                    return "Empty";
                }

                var selectedMod = new JsonStatValue
                {
                    jsonStatReferenceId = "Empty",
                };
                switch (_currentStatType)
                {
                    case StatType.None:
                        Debug.LogError("StatType no set!");
                        break;
                    case StatType.Prefix:
                        selectedMod = _currentAbilityItem.prefixStats
                            .First(x => x.jsonStatReferenceId == _currentSelectedJsonStat.jsonRuntimeStatReference.statDefId);
                        break;
                    case StatType.Suffix:
                        selectedMod = _currentAbilityItem.suffixStats
                            .First(x => x.jsonStatReferenceId == _currentSelectedJsonStat.jsonRuntimeStatReference.statDefId);
                        break;
                    case StatType.Corrupted:
                        selectedMod = _currentAbilityItem.corruptedStats
                            .First(x => x.jsonStatReferenceId == _currentSelectedJsonStat.jsonRuntimeStatReference.statDefId);
                        break;
                    case StatType.Essence:
                        selectedMod = _currentAbilityItem.essenceStats
                            .First(x => x.jsonStatReferenceId == _currentSelectedJsonStat.jsonRuntimeStatReference.statDefId);
                        break;
                    default:
                        break;
                }

                if (selectedMod.jsonStatReferenceId == "Empty")
                {
                    return "Empty";
                }

                // Keep for debug
                if (_currentAbilityItem.statLocked[_allModIndex])
                {
                    equippedMods += "LOCKED\n";
                }
                else
                {
                    equippedMods += "UNLOCKED\n";
                }
                equippedMods += $"{selectedMod.GetTooltipInfo(_currentAbilityItem.rarity)}";
                equippedMods += "\nTags: ";
                equippedMods += $"{selectedMod.jsonRuntimeStatReference.Json.tags[0]}";
                equippedMods += "\nSpawns: ";
                for (var i = 0; i < selectedMod.jsonRuntimeStatReference.spawnWeights.Count; i++)
                {
                    equippedMods += $"{selectedMod.jsonRuntimeStatReference.spawnWeights[i]}";
                    if (i + 1 < selectedMod.jsonRuntimeStatReference.spawnWeights.Count)
                    {
                        equippedMods += ", ";
                    }
                }
            }
            return equippedMods;
        }

        public string Cost()
        {
            const string mStatInfoText = "";
            return mStatInfoText + $"Gold: {CostToBuy:n0}";
        }

        public string SelectedStatInfo()
        {
            var selectedText = "";

            var prefix = "";
            var postfix = "";
            if (Json.Json.statDefId.Contains("+#%"))
            {
                prefix = "+";
                postfix = "%";
            }
            else if (Json.Json.statDefId.Contains("+#"))
            {
                prefix = "+";
                postfix = "";
            }
            else if (Json.Json.statDefId.Contains("#%"))
            {
                prefix = "";
                postfix = "%";
            }

            var rarity = Rarity.Unknown;
            if (_currentAbilityItem != null)
            {
                rarity = _currentAbilityItem.rarity;
            }
            // The equipment item is checked last, so it decides the rarity if both items are set,
            // though SetCurrentStatType keeps only one.
            if (_currentEquipmentItem != null)
            {
                rarity = _currentEquipmentItem.rarity;
            }
            var info = $"\n{Json.DisplayName}: {prefix}{Json.MinValue(_allModIndex, rarity):n0}{postfix} to {prefix}{Json.MaxValue(_allModIndex, rarity):n0}{postfix}";
            selectedText += $"{info}";
            selectedText += "\nTags: ";
            selectedText += $"{Json.Json.tags[0]}";
            selectedText += "\nSpawns: ";
            for (var i = 0; i < Json.Json.spawnWeights.Count; i++)
            {
                selectedText += $"{Json.Json.spawnWeights[i]}";
                if (i + 1 < Json.Json.spawnWeights.Count)
                {
                    selectedText += ", ";
                }
            }

            return selectedText;
        }
    }
}
