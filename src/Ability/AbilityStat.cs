using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.Stats;
using System;
using System.Collections.Generic;

namespace _ValsaDex.Scripts.Ability
{
    /// <summary>
    /// Serialised stat entry for an ability, with formatting for tooltip text.
    /// </summary>
    [Serializable]
    public class AbilityStat
    {
        public string displayId;
        public string format;
        public string id;
        public float value;
        public AbilityStatPerLevel abilityStatPerLevelParent;
        private Stat _stat;
        public int requiredLevel;

        public Stat GetStat()
        {
            // Created lazily on first call and cached; later changes to value are not reflected.
            if (_stat is null)
                return _stat = new Stat(id, "abilityStat", "", "", new string[] { "" }, value);
            return _stat;
        }

        /// <summary>
        /// The format field chooses the substitution; "#" fills "{0}", and the other numeric
        /// formats replace "#" with the value rounded to no decimals.
        /// </summary>
        public string GetDisplayInfo()
        {
            if (format == "showAsIs")
                return displayId;
            if (format == "showModAsIs")
                return displayId;
            if (format == "ignore")
                return displayId;

            if (format == "#")
                return displayId.Replace("{0}", value.ToString("f0"));

            if (format == "+#%")
                return displayId.Replace("#", value.ToString("f0"));

            if (format == "#%")
                return displayId.Replace("#", value.ToString("f0"));

            if (format == "+#")
                return displayId.Replace("#", value.ToString("f0"));

            return id + " : " + value + " [Not formatted]";
        }


        public string InfoMod(JsonStatValue rewardResultsMod)
        {
            if (id.Contains("#"))
                return id.Replace("#", $"{value:n0}");

            // Check Ids against modifiers - could be stand alone effect
            return StatTranslationMod(rewardResultsMod);
        }

        private string StatTranslationMod(JsonStatValue rewardResultsMod)
        {
            if (id == "base_life_regeneration_rate_per_minute")
                return "Regenerate " + (value / 60).ToString("f1") + " Life per second";

            return id + ": " + value + " (" + value + " - " + value + ")";
        }

        public string infoAbilityStat(List<AbilityStat> abilityStats)
        {
            // An id containing "#" is itself the template.
            if (id.Contains("#"))
                return id.Replace("#", $"{value:n0}");

            // Check Ids against modifiers - could be stand alone effect
            return StatTranslationAbilityStat(abilityStats);
        }

        private string StatTranslationAbilityStat(List<AbilityStat> rewardResultsMod)
        {
            if (id == "base_life_regeneration_rate_per_minute")
                return "Regenerate " + (value / 60).ToString("f1") + " Life per second";

            // Maximum-damage ids show "min to max", pulling the minimum from the matching stat in
            // the list.
            if (id == "attack_maximum_added_fire_damage")
                return $"{GetStatFromItemParentAbilityStat(rewardResultsMod, id):n0}" + " to " + $"{value:n0}" + " Added Fire Damage";
            
            if (id == "maximum_added_fire_damage")
                return $"{GetStatFromItemParentAbilityStat(rewardResultsMod, id):n0}" + " to " + $"{value:n0}" + " Added Fire Damage";
            
            if (id == "spell_maximum_base_fire_damage")
                return $"{GetStatFromItemParentAbilityStat(rewardResultsMod, id):n0}" + " to " + $"{value:n0}" + " Added Fire Damage";

            if (id == "attack_maximum_added_lightning_damage")
                return $"{GetStatFromItemParentAbilityStat(rewardResultsMod, id):n0}" + " to " + $"{value:n0}" + " Added Lightning Damage";

            if (id == "maximum_added_lightning_damage")
                return $"{GetStatFromItemParentAbilityStat(rewardResultsMod, id):n0}" + " to " + $"{value:n0}" + " Added Lightning Damage";

            if (id == "spell_maximum_base_lightning_damage")
                return $"{GetStatFromItemParentAbilityStat(rewardResultsMod, id):n0}" + " to " + $"{value:n0}" + " Added Lightning Damage";

            if (id == "attack_maximum_added_cold_damage")
                return $"{GetStatFromItemParentAbilityStat(rewardResultsMod, id):n0}" + " to " + $"{value:n0}" + " Added Cold Damage";

            if (id == "maximum_added_cold_damage")
                return $"{GetStatFromItemParentAbilityStat(rewardResultsMod, id):n0}" + " to " + $"{value:n0}" + " Added Cold Damage";

            if (id == "spell_maximum_base_cold_damage")
                return $"{GetStatFromItemParentAbilityStat(rewardResultsMod, id):n0}" + " to " + $"{value:n0}" + " Added Cold Damage";

            if (id == "attack_maximum_added_physical_damage")
                return $"{GetStatFromItemParentAbilityStat(rewardResultsMod, id):n0}" + " to " + $"{value:n0}" + " Added Physical Damage";

            if (id == "maximum_added_physical_damage")
                return $"{GetStatFromItemParentAbilityStat(rewardResultsMod, id):n0}" + " to " + $"{value:n0}" + " Added Physical Damage";

            if (id == "maximum_added_chaos_damage")
                return $"{GetStatFromItemParentAbilityStat(rewardResultsMod, id):n0}" + " to " + $"{value:n0}" + " Added Chaos Damage";

            if (id == "spell_maximum_base_physical_damage")
                return $"{GetStatFromItemParentAbilityStat(rewardResultsMod, id):n0}" + " to " + $"{value:n0}" + " Added Physical Damage";

            return id + ": " + value + " (" + value + " - " + value + ")";
        }

        private float GetStatFromItemParentAbilityStat(List<AbilityStat> AbilityStats, string maxID)
        {
            // The minimum id is the maximum id with "maximum" replaced; a missing one reads as 0,
            // giving "0 to max".
            string minID = maxID.Replace("maximum", "minimum");

            foreach(AbilityStat s in AbilityStats)
            {
                if (s.id == minID)
                    return s.value;
            }

            return 0;
        }
    }
}
