/*
 * Data classes loaded from JSON and XML describe mods, item bases, skills, crafting options,
 * uniques and essences, and a few of them turn stored stat ids and numbers into display text.
 * ModStatsRange and ItemPropertyStatsRange fill an id that holds a '#' template with a number, or
 * match the id against fixed cases, and otherwise print a raw 'id: value (min - max)' line. Their
 * RollValue picks value within min and max, and value stays 0 until that call or deserialization
 * sets it. AbilityStatDefinition and JsonSkill rebuild their per-level dictionaries from parallel
 * key and value lists on first access. JsonStatValue builds tooltip lines from a runtime stat
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Stats;

namespace _ValsaDex.Scripts.Scriptable.Components{

    /// <summary>
    /// Mod definition whose field names follow the JSON keys. The only field read by the methods
    /// below is stats, which GetStatFromItemParentMod scans for the minimum half of an added-damage
    /// pair.
    /// </summary>
    [Serializable]
    public class JsonMod {
        public string modId;
        public bool implemented;
        public string[] adds_tags;
        public string domain;
        public string generation_type;
        public ModSpawnWeight[] generation_weights;
        public ModGrantEffect[] grants_effects;
        public string group;
        public string[] implicit_tags;
        public bool is_essence_only;
        public string name;
        public int required_level;
        public ModSpawnWeight[] spawn_weights;
        /// <summary>
        /// Both halves of an added-damage range must sit in this same array, because the partner
        /// lookup searches nowhere else.
        /// </summary>
        public ModStatsRange[] stats;
        public string type;
    }

    /// <summary>
    /// One stat line of a mod: min and max bound the roll, and value holds the rolled or fixed
    /// number. An id containing '#' is a template and is filled in directly; any other id goes
    /// through one of the translation methods, each of which falls back to a raw 'id: value (min -
    /// max)' line.
    /// </summary>
    [System.Serializable]
    public class ModStatsRange {
        public bool isRange;
        public string id;
        public int max;
        public int min;
        public int value;
        /// <summary>
        /// Template ids take priority: id '+# to maximum Life' with value 1234 gives '+1,234 to
        /// maximum Life' under a culture that groups digits with commas. Without a template, a null
        /// item gives the raw line and a non-null item goes to StatTranslation.
        /// </summary>
        public string info(Item item) {
            string result;
            if (id.Contains("#")) {
                result = id.Replace("#", value.ToString("n0"));
                return result;
            }
            if (item == null) {
                result = id + ": " + value.ToString() + " (" + min.ToString() + " - " + max.ToString() + ")";
            } else {
                result = StatTranslation(item);
            }
            return result;
        }

        /// <summary>
        /// Same template rule as info, but non-template ids are translated against the given mod,
        /// whose stats array supplies the lower number of an added-damage pair.
        /// </summary>
        public string infoMod(JsonMod rewardResultsMod) {
            string result;
            if (id.Contains("#")) {
                result = id.Replace("#", value.ToString("n0"));
                return result;
            }
            result = StatTranslationMod(rewardResultsMod);
            return result;
        }
        /// <summary>
        /// Shows the roll range rather than the rolled value. Template id '+# to maximum Life' with
        /// min 10 and max 20 gives '+10 to 20 to maximum Life'; when min is not below max, the
        /// single value is shown instead.
        /// </summary>
        public string infoModRange(JsonMod rewardResultsMod) {
            string result;
            if (id.Contains("#")) {
                if (min < max) {
                   result = id.Replace("#", min.ToString("n0") + " to " + max.ToString("n0"));
                } else {
                   result = id.Replace("#", value.ToString("n0"));
                }
                return result;
            }
            result = StatTranslationModRange(rewardResultsMod);
            return result;
        }
        /// <summary>
        /// Each added-damage maximum id is paired with its minimum id in the mod, and the text runs
        /// from the partner's min to this stat's max. Example: minimum_added_fire_damage with min 3
        /// and maximum_added_fire_damage with max 12 give '3 to 12 Added Fire Damage'. Ids with no
        /// case, including every minimum id, fall through to the raw line.
        /// </summary>
        private string StatTranslationModRange(JsonMod rewardResultsMod) {
            if (id == "base_life_regeneration_rate_per_minute") {
                // The stat is per minute, and dividing by 60 gives a per-second value with one
                // decimal: min 120 and max 300 read 'Regenerate 2.0 to 5.0 Life per second'.
                return "Regenerate " + (min / 60f).ToString("f1") + " to "+ (max / 60f).ToString("f1") + " Life per second";
            }

            if (id == "attack_maximum_added_fire_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).min.ToString() + " to " + max.ToString() + " Added Fire Damage";
            }
            if (id == "maximum_added_fire_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).min.ToString() + " to " + max.ToString() + " Added Fire Damage";
            }
            if (id == "spell_maximum_base_fire_damage") {
                return GetStatFromItemParentMod(rewardResultsMod,id).min.ToString() + " to " + max.ToString() + " Added Fire Damage";
            }
            if (id == "attack_maximum_added_lightning_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).min.ToString() + " to " + max.ToString() + " Added Lightning Damage";
            }
            if (id == "maximum_added_lightning_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).min.ToString() + " to " + max.ToString() + " Added Lightning Damage";
            }
            if (id == "spell_maximum_base_lightning_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).min.ToString() + " to " + max.ToString() + " Added Lightning Damage";
            }
            if (id == "attack_maximum_added_cold_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).min.ToString() + " to " + max.ToString() + " Added Cold Damage";
            }
            if (id == "maximum_added_cold_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).min.ToString() + " to " + max.ToString() + " Added Cold Damage";
            }
            if (id == "spell_maximum_base_cold_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).min.ToString() + " to " + max.ToString() + " Added Cold Damage";
            }
            if (id == "attack_maximum_added_physical_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).min.ToString() + " to " + max.ToString() + " Added Physical Damage";
            }
            if (id == "maximum_added_physical_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).min.ToString() + " to " + max.ToString() + " Added Physical Damage";
            }
            if (id == "maximum_added_chaos_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).min.ToString() + " to " + max.ToString() + " Added Chaos Damage";
            }
            if (id == "spell_maximum_base_physical_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).min.ToString() + " to " + max.ToString() + " Added Physical Damage";
            }

            return id + ": " + value.ToString() + " (" + min.ToString() + " - " + max.ToString() + ")";
        }

        /// <summary>
        /// Rolled version of the range text: the partner minimum's value and this stat's value form
        /// the pair, so partner value 4 and own value 9 give '4 to 9 Added Cold Damage'. If the mod
        /// has no partner stat, a default ModStatsRange is used and the lower number prints as 0.
        /// </summary>
        private string StatTranslationMod(JsonMod rewardResultsMod) {
            if (id == "base_life_regeneration_rate_per_minute") {
                // A value of 300 per minute prints 'Regenerate 5.0 Life per second'.
                return "Regenerate " + (value / 60f).ToString("f1") + " Life per second";
            }

            if (id == "attack_maximum_added_fire_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).value.ToString() + " to " + value.ToString() + " Added Fire Damage";
            }
            if (id == "maximum_added_fire_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).value.ToString() + " to " + value.ToString() + " Added Fire Damage";
            }
            if (id == "spell_maximum_base_fire_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).value.ToString() + " to " + value.ToString() + " Added Fire Damage";
            }
            if (id == "attack_maximum_added_lightning_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).value.ToString() + " to " + value.ToString() + " Added Lightning Damage";
            }
            if (id == "maximum_added_lightning_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).value.ToString() + " to " + value.ToString() + " Added Lightning Damage";
            }
            if (id == "spell_maximum_base_lightning_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).value.ToString() + " to " + value.ToString() + " Added Lightning Damage";
            }
            if (id == "attack_maximum_added_cold_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).value.ToString() + " to " + value.ToString() + " Added Cold Damage";
            }
            if (id == "maximum_added_cold_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).value.ToString() + " to " + value.ToString() + " Added Cold Damage";
            }
            if (id == "spell_maximum_base_cold_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).value.ToString() + " to " + value.ToString() + " Added Cold Damage";
            }
            if (id == "attack_maximum_added_physical_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).value.ToString() + " to " + value.ToString() + " Added Physical Damage";
            }
            if (id == "maximum_added_physical_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).value.ToString() + " to " + value.ToString() + " Added Physical Damage";
            }
            if (id == "maximum_added_chaos_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).value.ToString() + " to " + value.ToString() + " Added Chaos Damage";
            }
            if (id == "spell_maximum_base_physical_damage") {
                return GetStatFromItemParentMod(rewardResultsMod, id).value.ToString() + " to " + value.ToString() + " Added Physical Damage";
            }

            return id + ": " + value.ToString() + " (" + min.ToString() + " - " + max.ToString() + ")";
        }
        /// <summary>
        /// Swaps 'maximum' for 'minimum', so 'attack_maximum_added_fire_damage' becomes
        /// 'attack_minimum_added_fire_damage', then returns the first stat in the mod with exactly
        /// that id. With no match it returns a fresh instance whose numbers are all 0. A null mod
        /// or a null stats array throws NullReferenceException in the loop.
        /// </summary>
        private ModStatsRange GetStatFromItemParentMod(JsonMod rewardResultsMod, string maxID) {
            string minID = maxID.Replace("maximum", "minimum");
            foreach (ModStatsRange statsRange in rewardResultsMod.stats) {
                if (statsRange.id == minID) {
                    return statsRange;
                }
            }
            return new ModStatsRange();
        }
        /// <summary>
        /// Item-based variant with the same cases as StatTranslationMod apart from chaos damage,
        /// which takes the raw fallback. The lower number comes from GetStatFromItemParent instead
        /// of from a mod's stats.
        /// </summary>
        private string StatTranslation(Item item) {
            if (id == "base_life_regeneration_rate_per_minute") {
                return "Regenerate " + (value / 60f).ToString("f1") + " Life per second";
            }

            if (id == "attack_maximum_added_fire_damage") {
                return GetStatFromItemParent(item, id).value.ToString() + " to " + value.ToString() + " Added Fire Damage";
            }
            if (id == "maximum_added_fire_damage") {
                return GetStatFromItemParent(item, id).value.ToString() + " to " + value.ToString() + " Added Fire Damage";
            }
            if (id == "spell_maximum_base_fire_damage") {
                return GetStatFromItemParent(item, id).value.ToString() + " to " + value.ToString() + " Added Fire Damage";
            }
            if (id == "attack_maximum_added_lightning_damage") {
                return GetStatFromItemParent(item, id).value.ToString() + " to " + value.ToString() + " Added Lightning Damage";
            }
            if (id == "maximum_added_lightning_damage") {
                return GetStatFromItemParent(item, id).value.ToString() + " to " + value.ToString() + " Added Lightning Damage";
            }
            if (id == "spell_maximum_base_lightning_damage") {
                return GetStatFromItemParent(item, id).value.ToString() + " to " + value.ToString() + " Added Lightning Damage";
            }
            if (id == "attack_maximum_added_cold_damage") {
                return GetStatFromItemParent(item, id).value.ToString() + " to " + value.ToString() + " Added Cold Damage";
            }
            if (id == "maximum_added_cold_damage") {
                return GetStatFromItemParent(item, id).value.ToString() + " to " + value.ToString() + " Added Cold Damage";
            }
            if (id == "spell_maximum_base_cold_damage") {
                return GetStatFromItemParent(item, id).value.ToString() + " to " + value.ToString() + " Added Cold Damage";
            }
            if (id == "attack_maximum_added_physical_damage") {
                return GetStatFromItemParent(item, id).value.ToString() + " to " + value.ToString() + " Added Physical Damage";
            }
            if (id == "maximum_added_physical_damage") {
                return GetStatFromItemParent(item, id).value.ToString() + " to " + value.ToString() + " Added Physical Damage";
            }
            if (id == "spell_maximum_base_physical_damage") {
                return GetStatFromItemParent(item, id).value.ToString() + " to " + value.ToString() + " Added Physical Damage";
            }

            return id + ": " + value.ToString() + " (" + min.ToString() + " - " + max.ToString() + ")";
        }

        private ModStatsRange GetStatFromItemParent(Item item, string maxID) {
            ModStatsRange statsRange = new ModStatsRange();
            return statsRange;
        }

        /// <summary>
        /// UnityEngine.Random.Range with int arguments excludes its upper bound, so max + 1 makes
        /// max reachable: min 5 and max 10 yield 5 through 10, and min equal to max always yields
        /// that number.
        /// </summary>
        public void RollValue() {
            value = UnityEngine.Random.Range(min, max + 1);
        }
    }

    /// <summary>
    /// Item base read from JSON. properties is kept as a raw Newtonsoft JObject, so its keys are
    /// read dynamically, while itemProperties holds typed ItemPropertyStatsRange entries next to
    /// it.
    /// </summary>
    [Serializable]
    public class JsonItem {
        //needed for single deserialisation of item bases
        public string id;
        public string domain;
        public int drop_level;
        public string[] implicits;
        public string item_class;
        public string name;
        public Newtonsoft.Json.Linq.JObject properties;
        public List<ItemPropertyStatsRange> itemProperties;
        public ItemStatRequirements requirements;
        public string[] tags;
    }

    /// <summary>
    /// Pairs a tag with an integer weight. A mod carries lists of these in spawn_weights and
    /// generation_weights.
    /// </summary>
    [Serializable]
    public class ModSpawnWeight {
        public string tag;
        public int weight;
    }

    /// <summary>
    /// Effect that a mod grants, named by id and given at the stated level.
    /// </summary>
    [Serializable]
    public class ModGrantEffect {
        public string granted_effect_id;
        public int level;
    }

    /// <summary>
    /// Attribute and level thresholds attached to an item base through JsonItem.requirements.
    /// </summary>
    [Serializable]
    public class ItemStatRequirements {
        public int dexterity;
        public int intelligence;
        public int level;
        public int strength;
    }

    /// <summary>
    /// Base property of an item that uses the same template-or-cases scheme as ModStatsRange. The
    /// methods here never read description or directions.
    /// </summary>
    [System.Serializable]
    public class ItemPropertyStatsRange { //Item properties, by id
        public bool isRange;
        public string id;
        public int max;
        public int min;
        public int value;
        public string description;
        public string directions;
        /// <summary>
        /// Unlike ModStatsRange.info, there is no null-item branch: every non-template id goes
        /// straight to StatTranslation with the given item.
        /// </summary>
        public string info(Item item) {
            string result;
            if (id.Contains("#")) {
                result = id.Replace("#", value.ToString("n0"));
                return result;
            }
            result = StatTranslation(item);
            return result;
        }
        /// <summary>
        /// Shows the property's range and needs no item. Critical strike chance is stored in
        /// hundredths, so min 500 and max 650 read 'Critical Strike Chance: 5.0 to 6.5'. Template
        /// ids get 'min to max' when min &lt; max and the single value otherwise; other ids end in
        /// the raw line in both branches.
        /// </summary>
        public string InfoRange() {
            string result;
            if (min < max) {
                if (id == "critical_strike_chance") {
                    result = "Critical Strike Chance: " + (min / 100f).ToString("f1") + " to " + (max / 100f).ToString("f1");
                    return result;
                }
                if (id.Contains("#")) {
                    result = id.Replace("#", min.ToString("n0") + " to " + max.ToString("n0"));
                    return result;
                }
            } else {
                if (id == "critical_strike_chance") {
                    result = "Critical Strike Chance: " + (value / 100f).ToString("f1");
                    return result;
                }
                if (id.Contains("#")) {
                    result = id.Replace("#", value.ToString("n0"));
                    return result;
                }
            }
            result = id + ": " + value.ToString() + " (" + min.ToString() + " - " + max.ToString() + ")";
            return result;
        }
        /// <summary>
        /// Only three ids get a readable line. physical_damage_max looks up a partner through
        /// GetStatFromItemParent, which casts the item to EquipmentItem, so that case needs an
        /// equipment item with jsonItem set. Range is divided by 5 and rounded by f0: value 13
        /// gives 2.6, shown as 'Weapon Range: 3'.
        /// </summary>
        private string StatTranslation(Item item) {
            if (id == "physical_damage_max") {
                return "Physical Damage: " + GetStatFromItemParent(item, id).value.ToString() + " to " + value.ToString();
            }
            if(id == "critical_strike_chance") {
                return "Critical Strike Chance: " + (value/100f).ToString("f1");
            }
            if (id == "range") {
                return "Weapon Range: " + (value/5f).ToString("f0");
            }

            return id + ": " + value.ToString() + " (" + min.ToString() + " - " + max.ToString() + ")";
        }

        /// <summary>
        /// The partner id swaps 'max' for 'min', turning 'physical_damage_max' into
        /// 'physical_damage_min'. For an item that is not an EquipmentItem, the 'as' cast yields
        /// null and the loop throws NullReferenceException.
        /// </summary>
        private ItemPropertyStatsRange GetStatFromItemParent(Item item, string maxID) { //getting the min of the maximum range
            string minID = maxID.Replace("max", "min");
            foreach (string statsRange in (item as EquipmentItem).jsonItem.stats) {
                if (statsRange == minID) {
                    return new ItemPropertyStatsRange();
                }
            }
            return new ItemPropertyStatsRange();
        }
        /// <summary>
        /// Inclusive roll, the same as ModStatsRange.RollValue: max + 1 offsets Unity's exclusive
        /// int upper bound.
        /// </summary>
        public void RollValue() {
            value = UnityEngine.Random.Range(min, max + 1);
        }
    }

    /// <summary>
    /// Translation entry: ids lists the stat ids it covers, and English holds TranslationString
    /// items, each with format tokens and the text.
    /// </summary>
    [Serializable]
    public class StatTranslation {
        public string[] ids;
        public TranslationString[] English;

        public class TranslationString {
            public string[] format;
            public string stringTranslation;
        }

    }

    /// <summary>
    /// Ability stat metadata plus per-level data. The per-level entries arrive as two parallel
    /// lists, per_levelKey and per_levelValue, and PerLevel joins them by index into a dictionary.
    /// </summary>
    [Serializable]
    public class AbilityStatDefinition {
        public string id;
        public string display_name;
        public string[] tags;
        public string[] added_types;
        public string[] allowed_types;
        public string[] excluded_types;
        public string letter;

        public List<int> per_levelKey;
        public List<AbilityStatPerLeveInfo> per_levelValue;
        public Dictionary<int, AbilityStatPerLeveInfo> per_level;
        /// <summary>
        /// Built on first read and cached in per_level, so later edits to either list are not
        /// reflected. Key i maps to value i, so the value list must be at least as long as the key
        /// list and per_levelKey must not be null. Keys must be unique, because Dictionary.Add
        /// throws ArgumentException on a duplicate. If per_level already holds a dictionary, the
        /// lists are never consulted.
        /// </summary>
        public Dictionary<int, AbilityStatPerLeveInfo> PerLevel { //https://forum.unity.com/threads/how-to-serializedictionary-in-json.1145865/
            get {
                if (per_level == null) {
                    per_level = new Dictionary<int, AbilityStatPerLeveInfo>();
                    for (int i = 0; i < per_levelKey.Count; i++)
                        per_level.Add(per_levelKey[i], per_levelValue[i]);
                }
                return per_level;
            }
        }

    }

    /// <summary>
    /// Data for one ability level: requirements, mana cost and multiplier, and the stat values at
    /// that level.
    /// </summary>
    [Serializable]
    public class AbilityStatPerLeveInfo {
        public float required_level;
        public float mana_cost;
        public float mana_multiplier;
        public StatRequirements stat_requirements;
        public AbilityStat[] stats;
    }

    /// <summary>
    /// abilityStatRequirements starts as an empty list, so entries can be appended without a null
    /// check.
    /// </summary>
    [Serializable]
    public class AbilityStatPerLevel {
        public List<AbilityStatRequirements> abilityStatRequirements = new List<AbilityStatRequirements>();
        public string name;
        public string description;
        public string displayId;
        public string format;
        public string id;
        public string[] tags;
        public string[] addedTypes;
        public string[] allowedTypes;
        public string[] excludedTypes;
        Stat _stat;
    }

    [System.Serializable]
    public class AbilityStatRequirements {
        public float value;
        public float valueMax;
        public float requiredLevel;
        public float manaMultiplier;
        public StatRequirements statRequirements;
    }

    /// <summary>
    /// Skill definition from JSON. statics holds one StaticSkillInfo, and the per-level entries use
    /// the same parallel-list scheme as AbilityStatDefinition.
    /// </summary>
    [Serializable]
    public class JsonSkill {
        public string id;
        public bool is_support;
        public string[] tags;
        public ActiveSkill active_skill;
        public BaseSkill base_item;
        public SupportSkill support_gem;
        public StaticSkillInfo statics;

        public Dictionary<int, StaticSkillInfo> per_level;
        public List<int> per_levelKey;
        public List<StaticSkillInfo> per_levelValue;
        /// <summary>
        /// Same lazy join as AbilityStatDefinition.PerLevel, with the same length, uniqueness and
        /// caching rules.
        /// </summary>
        public Dictionary<int, StaticSkillInfo> PerLevel { //https://forum.unity.com/threads/how-to-serializedictionary-in-json.1145865/
            get {
                if (per_level == null) {
                    per_level = new Dictionary<int, StaticSkillInfo>();
                    for (int i = 0; i < per_levelKey.Count; i++)
                        per_level.Add(per_levelKey[i], per_levelValue[i]);
                }
                return per_level;
            }
        }
    }

    [Serializable]
    public class ActiveSkill {
        public string description;
        public string display_name;
        public string id;
        public bool is_manually_casted;
        public string[] types;
    }

    [Serializable]
    public class BaseSkill {
        public string display_name;
        public string id;
    }

    [Serializable]
    public class SupportSkill {
        public string[] added_types;
        public string[] allowed_types;
        public string[] excluded_types;
        public string letter;
        public bool supports_gems_only;
    }

    /// <summary>
    /// Numbers for a skill, used both for statics and for each per-level entry; every numeric field
    /// is a float, including required_level.
    /// </summary>
    [Serializable]
    public class StaticSkillInfo {
        public StatRequirements stat_requirements;
        public float required_level;
        public float mana_cost;
        public float mana_multiplier;
        public float crit_chance;
        public float damage_effectiveness;
        public float damage_multiplier;
        public float attack_speed_multiplier;
        public float base_radius;
        public string animation_name;
        public SkillStats[] stats;
    }

    [Serializable]
    public class StatRequirements {
        public float str;
        public float dex;
        public float ints;
    }

    [Serializable]
    public class SkillStats {
        public string id;
        public float value;
    }

	/// <summary>
	/// Crafting option from JSON: cost maps a string key to an int and actions maps string keys to
	/// strings. costJson, costValue and modJson start empty, so entries can be appended without
	/// null checks.
	/// </summary>
	[Serializable]
	public class CraftOption {
        public bool cleanMods;
        public bool cleanCosts;
        public string master;
        public string firstAction;
        public int bench_tier;
        public string[] item_classes;
        public Dictionary<string, int> cost;
        public Dictionary<string, string> actions;

		public List<JsonItem> costJson = new List<JsonItem>();
        public List<int> costValue = new List<int>();
        public List<JsonMod> modJson = new List<JsonMod>();
    }

    /// <summary>
    /// Root for XmlSerializer: the document element must be &lt;UniqueList&gt; with no namespace,
    /// and each &lt;Unique&gt; child becomes one element of Uniques.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "UniqueList")]
    public class XmlUniqueList {
        [XmlElement("Unique")]
        public XmlUnique[] Uniques { get; set; }

    }

    /// <summary>
    /// Unique item built from an XmlUnique record, with room for its base item and resolved mods.
    /// </summary>
    [Serializable]
    public class JsonUnique {
        public string Name;
        public int Level;
        public bool DropDisabled;
        public string BaseMetadataId;
        public bool cleanMods;
        public bool cleanItemBase;
        public JsonItem baseJsonItem;
        public string[] Explicit;
        public string[] Properties;

        public List<JsonMod> modJson = new List<JsonMod>();

        /// <summary>
        /// Copies six fields from the XML record. baseJsonItem and both clean flags keep their
        /// defaults, and modJson starts as an empty list.
        /// </summary>
        public JsonUnique(XmlUnique xmlUnique) {
            Name = xmlUnique.Name;
            Level = xmlUnique.Level;
            DropDisabled = xmlUnique.DropDisabled;
            BaseMetadataId = xmlUnique.BaseMetadataId;
            Explicit = xmlUnique.Explicit;
            Properties = xmlUnique.Properties;
        }
    }

    /// <summary>
    /// Essence definition whose mods field is a string-to-string map. itemSlot and modJson start
    /// empty so they can be appended to directly.
    /// </summary>
    [Serializable]
    public class JsonEssence {
        public int item_level_restriction;
        public int level;
        public string name;
        public int spawn_level_max;
        public int spawn_level_min;
        public EssenceType type;
        public Dictionary<string, string> mods;
        public bool cleanMods;

        public List<string> itemSlot = new List<string>();
        public List<JsonMod> modJson = new List<JsonMod>();

        public class EssenceType {
            public bool is_corruption_only;
            public int tier;
        }
    }

    /// <summary>
    /// One stat on an item instance. As a struct, each copy has its own rolledValue but refers to
    /// the same jsonRuntimeStatReference object. Every tooltip method has the same two early exits:
    /// a null or empty id reads 'Craftable Stat Slot', and a null runtime reference returns a fixed
    /// marker string.
    /// </summary>
    [Serializable]
    public struct JsonStatValue {
        public string jsonStatReferenceId;
        public JsonStatRuntime jsonRuntimeStatReference;
        public int modIndex;
        public int rolledValue;
        /// <summary>
        /// Scales only the displayed bounds in GetTooltipInfo, floored at 1, so 0 or any value
        /// below 1 leaves them unscaled; rolledValue is shown as stored.
        /// </summary>
        public float worldMultiplier;
        public string GetTooltipInfo(Rarity rarity) {
            if (jsonStatReferenceId == null || jsonStatReferenceId == "") {
                return "Craftable Stat Slot";
            }
            if (jsonRuntimeStatReference == null) {
                return "jsonRuntimeStatReference";
            }
            string tooltipInfo = "";
            string plusString = "";
            string percentString = "";
            // '+#%' must be tested first: it also contains '+#' and '#%', and checking those
            // earlier would drop one of the two marks. If no pattern matches, both strings stay
            // empty and the number prints bare.
            if (jsonRuntimeStatReference.Json.statDefId.Contains("+#%")) {
                plusString = "+";
                percentString = "%";
            } else if (jsonRuntimeStatReference.Json.statDefId.Contains("+#")) {
                plusString = "+";
                percentString = "";
            } else if (jsonRuntimeStatReference.Json.statDefId.Contains("#%")) {
                plusString = "";
                percentString = "%";
            }
            // Stats tagged nonnumeric show only their display name, with no value or range.
            if (jsonRuntimeStatReference.Json.tags.Contains("nonnumeric")) {
                tooltipInfo += jsonRuntimeStatReference.Json.displayName;
            } else {
                // Example: statDefId '+#% increased Attack Speed', rolledValue 12, bounds 5 and 15
                // from the runtime reference for this modIndex and rarity, and worldMultiplier 2
                // give '+12% ' plus the display name plus ' (10 - 30)'; with worldMultiplier 0.5
                // the bounds stay '5 - 15'.
                tooltipInfo += plusString + rolledValue.ToString("n0") + percentString + " " + jsonRuntimeStatReference.Json.displayName + " ("
                    + ( jsonRuntimeStatReference.MinValue(modIndex, rarity) * Math.Max(worldMultiplier,1)).ToString("n0") + " - " + (jsonRuntimeStatReference.MaxValue(modIndex, rarity) * Math.Max(worldMultiplier,1)).ToString("n0") + ")";
            }
            return tooltipInfo;
        }

        /// <summary>
        /// Signed value and name only, without the range; the text is the same as the parameterless
        /// overload's.
        /// </summary>
        public string GetTooltipInfoSimple(Rarity rarity) {
            if (jsonStatReferenceId == null || jsonStatReferenceId == "") {
                return "Craftable Stat Slot";
            }
            if (jsonRuntimeStatReference == null) {
                return "jsonRuntimeStatReference";
            }
            string tooltipInfo = "";
            string plusString = "";
            string percentString = "";
            if (jsonRuntimeStatReference.Json.statDefId.Contains("+#%")) {
                plusString = "+";
                percentString = "%";
            } else if (jsonRuntimeStatReference.Json.statDefId.Contains("+#")) {
                plusString = "+";
                percentString = "";
            } else if (jsonRuntimeStatReference.Json.statDefId.Contains("#%")) {
                plusString = "";
                percentString = "%";
            }
            tooltipInfo += plusString + rolledValue.ToString("n0") + percentString + " " + jsonRuntimeStatReference.Json.displayName;
            return tooltipInfo;
        }
        /// <summary>
        /// Same line as GetTooltipInfoSimple, but prints totalRolled in place of rolledValue, so a
        /// caller can show a combined figure with this stat's sign and percent marks.
        /// </summary>
        public string GetTooltipInfoSimpleUpdate(Rarity rarity, int totalRolled) {
            if (jsonStatReferenceId == null || jsonStatReferenceId == "") {
                return "Craftable Stat Slot";
            }
            if (jsonRuntimeStatReference == null) {
                return "jsonRuntimeStatReference";
            }
            string tooltipInfo = "";
            string plusString = "";
            string percentString = "";
            if (jsonRuntimeStatReference.Json.statDefId.Contains("+#%")) {
                plusString = "+";
                percentString = "%";
            } else if (jsonRuntimeStatReference.Json.statDefId.Contains("+#")) {
                plusString = "+";
                percentString = "";
            } else if (jsonRuntimeStatReference.Json.statDefId.Contains("#%")) {
                plusString = "";
                percentString = "%";
            }
            tooltipInfo += plusString + totalRolled.ToString("n0") + percentString + " " + jsonRuntimeStatReference.Json.displayName;
            return tooltipInfo;
        }

        /// <summary>
        /// Needs no rarity because nothing in the line depends on the stat's bounds.
        /// </summary>
        public string GetTooltipInfoSimple() {
            if (jsonStatReferenceId == null || jsonStatReferenceId == "") {
                return "Craftable Stat Slot";
            }
            if (jsonRuntimeStatReference == null) {
                return "jsonRuntimeStatReference";
            }
            string tooltipInfo = "";
            string plusString = "";
            string percentString = "";
            if (jsonRuntimeStatReference.Json.statDefId.Contains("+#%")) {
                plusString = "+";
                percentString = "%";
            } else if (jsonRuntimeStatReference.Json.statDefId.Contains("+#")) {
                plusString = "+";
                percentString = "";
            } else if (jsonRuntimeStatReference.Json.statDefId.Contains("#%")) {
                plusString = "";
                percentString = "%";
            }
            tooltipInfo += plusString + rolledValue.ToString("n0") + percentString + " " + jsonRuntimeStatReference.Json.displayName;
            return tooltipInfo;
        }
    }
}
