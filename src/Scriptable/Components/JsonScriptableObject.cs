using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Stats;
using _ValsaDex.Scripts.Unlocks;

namespace _ValsaDex.Scripts.Scriptable.Components
{
    /// <summary>
    /// Editor asset that turns game-data JSON into serializable key and value lists, so the data
    /// survives in the asset and can be looked up at runtime.
    /// </summary>
    [CreateAssetMenu(fileName = "JsonScriptableObject", menuName = "SOComponents/JsonScriptableObject", order = 0)]
    public class JsonScriptableObject : ScriptableObject
    {
        public bool forceSave;
        [SerializeField] public bool forceSaveTwo;
        
        [HideInInspector] public List<string>               statDefinitionsKey;
        [HideInInspector] public List<StatDefinition>       statDefinitionsValue;
        
        [HideInInspector] public List<string>               itemDefinitionsKey;
        [HideInInspector] public List<JsonItemDefinition>    itemDefinitionsValue;
        
        [HideInInspector] public List<PassiveNode>  nodes;
        
        [HideInInspector] public List<AbilityStatDefinition>  abilityStatDefinitions;
        [HideInInspector] public List<AbilityStatPerLevel>    abilityStatPerLevel;
        
        [HideInInspector] public List<string>        _unlocksKey;
        [HideInInspector] public List<UnlockJson>    _unlocksValue;
        
        [HideInInspector] public List<string>        _jsonStatKey;
        [HideInInspector] public List<JsonStat>      _jsonStatValue;
        
        [HideInInspector] public List<string>        _jsonStatDefKey;
        [HideInInspector] public List<JsonStatDefinition> _jsonStatDefValue;

        [SerializeField] private TextAsset nodesJson;
        [SerializeField] private TextAsset statDefDictJson;
        [SerializeField] private TextAsset modsJSON;
        [SerializeField] private TextAsset unlocksJSON;
        [SerializeField] private TextAsset itemDefDictJson;
        [SerializeField] private TextAsset jsonStatDefDictJson;

        [HideInInspector]
        public Dictionary<string, StatDefinition> StatDefinitions
        {
            // Rebuilt on every get, so callers should cache the result. Key and value lists are
            // parallel: entry i of the key list pairs with entry i of the value list. Keys must be
            // unique, because Dictionary.Add throws on a duplicate.
            get
            {
                Dictionary<string, StatDefinition> dict = new Dictionary<string, StatDefinition>();
                for (int i = 0; i < statDefinitionsKey.Count; i++)
                {
                    dict.Add(statDefinitionsKey[i], statDefinitionsValue[i]);
                }
                return dict;
            }
        }
        [HideInInspector]
        public Dictionary<string, JsonItemDefinition> ItemDefinitions
        {
            get
            {
                Dictionary<string, JsonItemDefinition> dict = new Dictionary<string, JsonItemDefinition>();
                for (int i = 0; i < itemDefinitionsKey.Count; i++)
                {
                    dict.Add(itemDefinitionsKey[i], itemDefinitionsValue[i]);
                }
                return dict;
            }
        }
        [HideInInspector] public List<PassiveNode> Nodes => nodes;

        
        
        [HideInInspector] public List<AbilityStatPerLevel> AbilityStatPerLevel => abilityStatPerLevel;
        
        [HideInInspector]
        public Dictionary<string, UnlockJson> Unlocks
        {
            get
            {
                Dictionary<string, UnlockJson> dict = new Dictionary<string, UnlockJson>();
                for (int i = 0; i < _unlocksKey.Count; i++)
                {
                    dict.Add(_unlocksKey[i], _unlocksValue[i]);
                }
                return dict;
            }
        }
        [HideInInspector]
        public Dictionary<string, JsonStat> JsonStats
        {
            get
            {
                Dictionary<string, JsonStat> dict = new Dictionary<string, JsonStat>();
                for (int i = 0; i < _jsonStatKey.Count; i++)
                {
                    dict.Add(_jsonStatKey[i], _jsonStatValue[i]);
                }
                return dict;
            }
        }
        
        [HideInInspector]
        public Dictionary<string, JsonStatDefinition> JsonStatsDef
        {
            get
            {
                Dictionary<string, JsonStatDefinition> dict = new Dictionary<string, JsonStatDefinition>();
                for (int i = 0; i < _jsonStatDefKey.Count; i++)
                {
                    dict.Add(_jsonStatDefKey[i], _jsonStatDefValue[i]);
                }
                return dict;
            }
        }
        
        
        
        /// <summary>
        /// Nodes whose Id is in this list are reported as skipped. The list is rebuilt on each
        /// call, and the Id is cast to int before the lookup.
        /// </summary>
        private bool SkipThisNode(PassiveNode node)
        {
            List<int> nodeToSkip = new List<int>();
            nodeToSkip.Add(529);
            nodeToSkip.Add(3009);
            nodeToSkip.Add(4565);
            nodeToSkip.Add(7187);
            nodeToSkip.Add(7263);
            nodeToSkip.Add(9995);
            nodeToSkip.Add(11016);
            nodeToSkip.Add(11568);
            nodeToSkip.Add(13168);
            nodeToSkip.Add(16754);
            nodeToSkip.Add(17833);
            nodeToSkip.Add(19140);
            nodeToSkip.Add(20127);
            nodeToSkip.Add(27323);
            nodeToSkip.Add(31359);
            nodeToSkip.Add(34327);
            nodeToSkip.Add(35260);
            nodeToSkip.Add(36736);
            nodeToSkip.Add(37785);
            nodeToSkip.Add(39761);
            nodeToSkip.Add(40705);
            nodeToSkip.Add(41082);
            nodeToSkip.Add(41989);
            nodeToSkip.Add(43061);
            nodeToSkip.Add(45810);
            nodeToSkip.Add(46291);
            nodeToSkip.Add(48282);
            nodeToSkip.Add(53558);
            nodeToSkip.Add(53732);
            nodeToSkip.Add(53945);
            nodeToSkip.Add(54574);
            nodeToSkip.Add(54974);
            nodeToSkip.Add(57900);
            nodeToSkip.Add(58833);
            nodeToSkip.Add(59605);
            nodeToSkip.Add(63933);

            
            return nodeToSkip.Contains((int) node.Id);
        }
        [ContextMenu("RefreshAll")]
        void RefreshAll()
        {
            StatsRefresh();
            NodesRefresh();
            ModsRefresh();
            ItemsRefresh();
            UnlocksRefresh();
        }
        [ContextMenu("StatsRefresh")]
        void StatsRefresh()
        {
            // Keys and Values enumerate the same dictionary in the same order, so the two lists
            // stay index-aligned.
            Dictionary<string, StatDefinition> dict = JsonConvert.DeserializeObject<Dictionary<string, StatDefinition>>(statDefDictJson.text);
            
            statDefinitionsKey = new List<string>();
            statDefinitionsKey = dict.Keys.ToList();

            statDefinitionsValue = new List<StatDefinition>();
            statDefinitionsValue = dict.Values.ToList();
            
            Debug.Log("Stats refreshed: " + statDefinitionsKey.Count);
        }
        [ContextMenu("NodesRefresh")]
        void NodesRefresh()
        {
            // Each filter below drops a node before it is wrapped, so only the remaining nodes are
            // checked against stat definitions.
            List<JsonPassiveNode> allJsonNodes = JsonConvert.DeserializeObject<JsonPassiveNode[]>(nodesJson.text).ToList();
            List<PassiveNode>     allNodes     = new List<PassiveNode>();

            //going to filter out nodes that are mastery or have no stats
            foreach (var jsonNode in allJsonNodes)
            {
                if (jsonNode.IsMastery)
                {
                    continue;
                }
                if (jsonNode.IsJewelSocket)
                {
                    continue;
                }
                if (jsonNode.IsAscendancyNode)
                {
                    continue;
                }
                if (jsonNode.IsAscendancyStart)
                {
                    continue;
                }
                if (jsonNode.IsBlighted)
                {
                    continue;
                }
                if (jsonNode.StatDescriptions.Length == 0 && !jsonNode.IsRootNode && !jsonNode.IsJewelSocket)
                {
                    continue;
                }
                // A node at the exact origin has no usable position and is dropped.
                if (jsonNode.posX == 0 && jsonNode.posY == 0)
                {
                    continue;
                }
                // A node with no incoming and no outgoing links cannot be reached, so it is
                // dropped.
                if (jsonNode.InPassiveNodeIds.Length == 0 && jsonNode.OutPassiveNodeIds.Length == 0)
                {
                    continue;
                }
                allNodes.Add(new PassiveNode(jsonNode));
            }

            Dictionary<string, StatDefinition> defDict = StatDefinitions;

            int cleanC = 0;
            Dictionary<string, int> dirtyC = new Dictionary<string, int>();
            //let's verify if the statDefinition exists in the dict if not mark it as dirty
            foreach (var node in allNodes)
            {
                // A node starts clean and turns dirty if any one of its attributes matches no base
                // or additive modifier name. The match ignores case.
                node.IsClean = true;
                foreach (string attr in node.AttributeName)
                {
                    // This local flag works the opposite way to its name: it turns false once the
                    // attribute matches a modifier, and a matched attribute is then skipped.
                    bool isClean = true;
                    
                    foreach (var def in defDict.Values)
                    {
                        foreach (var BaseMod in def.baseModifiers)
                        {
                            if (attr.ToLowerInvariant() == BaseMod.statModifierName.ToLowerInvariant())
                            {
                                isClean = false;
                            }
                        }
                        foreach (var addMod in def.additiveModifiers)
                        {
                            if (attr.ToLowerInvariant() == addMod.statModifierName.ToLowerInvariant())
                            {
                                isClean = false;
                            }
                        }

                        
                    }
                    
                    if (!isClean)
                    {
                        continue;
                    }
                    // Example: a node with attributes A (matched) and B (unmatched) is marked
                    // dirty, dirtyC["B"] goes up by 1, and the node is removed below.
                    node.IsClean = false;
                    if (dirtyC.ContainsKey(attr))
                    {
                        dirtyC[attr]++;
                    }
                    else
                    {
                        dirtyC.Add(attr, 1);
                    }
                }
                if (node.IsClean)
                {
                    cleanC++;
                }
            }
            
            //sort the dirty stats by freq
            Dictionary<string, int> sortedDirtyStats = dirtyC.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
            
            

            //removed the dirty nodes from the list
            for (int i = (allNodes.Count - 1); i >= 0; i--)
            {
                if (!allNodes[i].IsClean)
                {
                    allNodes.RemoveAt(i);
                }
            }
            // The root node is added after filtering, so the filters and the dirty check never
            // remove it; having no stats, it is clean. It has Id 1, no incoming links and six fixed
            // outgoing links.
            JsonPassiveNode startingNode = new JsonPassiveNode();
            startingNode.IsMasterRootNode = true;
            startingNode.Id = 1;
            startingNode.Skill = 1;
            startingNode.IsKeystone = true;
            startingNode.OutPassiveNodeIds = new ushort[6] {47062, 15144, 62103, 48828, 55373, 2151};
            startingNode.InPassiveNodeIds = new ushort[0];
            allNodes.Add(new PassiveNode(startingNode) { IsClean = true });
            nodes     = allNodes;
            
            
            
            // The path is relative to the process working directory, which in the editor is the
            // project folder. Any existing file is overwritten.
            System.IO.File.WriteAllText("Assets/_ValsaDex/Resources/Tree/dirtyStatsTreeSortedFreq.json", 
                JsonConvert.SerializeObject(sortedDirtyStats, Formatting.Indented));
            
            Debug.Log("Nodes refreshed: " + nodes.Count);
        }
        [ContextMenu("ReWriteSkillDefStat")]
        void ReWriteSkillDefStat()
        {
        }
        [ContextMenu("ReadTranslations")]
        void ReadTranslations()
        {
        }

        /// <summary>
        /// Any id not in the table falls back to "fullyIgnore", and GenerateAbilityStatPerLevel
        /// skips stats with that format.
        /// </summary>
        private string GetCustomFormat(string statID)
        {
            Dictionary<string, string> statFormat = new Dictionary<string, string>();
            statFormat.Add("minimum_added_chaos_damage", "{0}");
            statFormat.Add("maximum_added_chaos_damage", "{0}");
            statFormat.Add("minimum_added_physical_damage", "{0}");
            statFormat.Add("maximum_added_physical_damage", "{0}");
            statFormat.Add("minimum_added_cold_damage", "{0}");
            statFormat.Add("maximum_added_cold_damage", "{0}");
            statFormat.Add("minimum_added_lightning_damage", "{0}");
            statFormat.Add("maximum_added_lightning_damage", "{0}");
            statFormat.Add("minimum_added_fire_damage", "{0}");
            statFormat.Add("maximum_added_fire_damage", "{0}");
            statFormat.Add("base_skill_number_of_additional_hits", "+#");
            statFormat.Add("base_skill_effect_duration", "fullyIgnore");
            statFormat.Add("viper_strike_dual_wield_damage_+%_final", "fullyIgnore");
            statFormat.Add("viper_strike_dual_wield_attack_speed_+%_final", "fullyIgnore");
            statFormat.Add("base_additional_burning_debuff_%_of_ignite_damage", "fullyIgnore");
            statFormat.Add("projectiles_barrage", "fullyIgnore");
            statFormat.Add("lightning_arrow_maximum_number_of_extra_targets", "fullyIgnore");
            statFormat.Add("fireball_base_radius_up_to_+_at_longer_ranges", "fullyIgnore");
            statFormat.Add("base_number_of_additional_arrows", "+#");
            
            if (!statFormat.ContainsKey(statID))
            {
                Debug.Log(statID + " not found in GetCustomFormat");
                return "fullyIgnore";
            }
            return statFormat[statID];
        }
        private string GetCustomConversion(string statID)
        {
            Dictionary<string, string> statConversion = new Dictionary<string, string>();
            statConversion.Add("minimum_added_chaos_damage", "Adds {0} to {1} Chaos Damage");
            statConversion.Add("maximum_added_chaos_damage", "Adds {0} to {1} Chaos Damage");
            statConversion.Add("minimum_added_physical_damage", "Adds {0} to {1} Physical Damage");
            statConversion.Add("maximum_added_physical_damage", "Adds {0} to {1} Physical Damage");
            statConversion.Add("minimum_added_cold_damage", "Adds {0} to {1} Cold Damage");
            statConversion.Add("maximum_added_cold_damage", "Adds {0} to {1} Cold Damage");
            statConversion.Add("minimum_added_lightning_damage", "Adds {0} to {1} Lightning Damage");
            statConversion.Add("maximum_added_lightning_damage", "Adds {0} to {1} Lightning Damage");
            statConversion.Add("minimum_added_fire_damage", "Adds {0} to {1} Fire Damage");
            statConversion.Add("maximum_added_fire_damage", "Adds {0} to {1} Fire Damage");
            statConversion.Add("base_skill_number_of_additional_hits", "Deals +# more hits per activation");
            statConversion.Add("base_number_of_additional_arrows", "Trigger ability +# times per cast");
            // An unknown id returns "NA" and writes a log line; no exception is thrown.
            if (!statConversion.ContainsKey(statID))
            {
                Debug.Log(statID + " not found in GetCustomConversion");
                return "NA";
            }
            return statConversion[statID];
        }
        private bool CustomConversion(string statID)
        {
            List<string> statIDS = new List<string>();
            statIDS.Add("minimum_added_chaos_damage");
            statIDS.Add("maximum_added_chaos_damage");
            statIDS.Add("minimum_added_physical_damage");
            statIDS.Add("maximum_added_physical_damage");
            statIDS.Add("minimum_added_cold_damage");
            statIDS.Add("maximum_added_cold_damage");
            statIDS.Add("minimum_added_lightning_damage");
            statIDS.Add("maximum_added_lightning_damage");
            statIDS.Add("minimum_added_fire_damage");
            statIDS.Add("maximum_added_fire_damage");
            statIDS.Add("base_skill_number_of_additional_hits");
            statIDS.Add("base_skill_effect_duration");
            statIDS.Add("viper_strike_dual_wield_damage_+%_final");
            statIDS.Add("viper_strike_dual_wield_attack_speed_+%_final");
            statIDS.Add("base_additional_burning_debuff_%_of_ignite_damage");
            statIDS.Add("projectiles_barrage");
            statIDS.Add("lightning_arrow_maximum_number_of_extra_targets");
            statIDS.Add("base_number_of_additional_arrows");
            statIDS.Add("fireball_base_radius_up_to_+_at_longer_ranges");
            return statIDS.Contains(statID);
        }
        
        private bool CopyStatID(string statID)
        {
            List<string> statIDS = new List<string>();
            statIDS.Add("Iron Will");
            statIDS.Add("Iron Grip");
            statIDS.Add("Cannot Inflict Elemental Ailments");
            statIDS.Add("Culling Strike");
            statIDS.Add("No Critical Strikes");
            statIDS.Add("No Elemental Damage");
            statIDS.Add("No Chaos Damage");
            statIDS.Add("Blood Magic");
            
            return statIDS.Contains(statID);
        }

        [ContextMenu("TreeUniqueStatCount")]
        void TreeUniqueStatCount()
        {
            // Refreshes everything first so the counts reflect the current JSON.
            RefreshAll();
            SortedDictionary<string, int> stats = new SortedDictionary<string, int>();
            int                     attrC = 0;
            
            foreach (var node in nodes)
            {
                foreach (var attr in node.AttributeName)
                {
                    if (stats.ContainsKey(attr))
                    {
                        stats[attr]++;
                        attrC++;
                        continue;
                    }
                
                    stats.Add(attr, 1);
                    attrC++;
                }
            }
            
            Debug.Log("Node count: " + nodes.Count);
            Debug.Log("Unique stats: " + stats.Count);
            Debug.Log("Stat count: " + attrC);
            
            
            var sorted   = (from entry in stats orderby entry.Value ascending select entry).ToDictionary(x => x.Key, x => x.Value);
            var sorted2  = (from entry in stats orderby entry.Key ascending select entry).ToDictionary(x => x.Key, x => x.Value);
        }
        [ContextMenu("TreeStatDefinitionCheck")]
        void TreeStatDefinitionCheck()
        {
            RefreshAll();
            SortedDictionary<string, int> stats = new SortedDictionary<string, int>();
            
            foreach (var node in nodes)
            {
                foreach (string attr in node.AttributeName)
                {
                    if (stats.ContainsKey(attr))
                    {
                        stats[attr]++;
                        continue;
                    }
                
                    stats.Add(attr, 1);
                }
            }
            
            
            //get the stats that their statmods exist in the StatDefinition
            
            List<string> treeStatInStatDefinition    = new List<string>();
            List<string> treeStatNotInStatDefinition    = new List<string>();
            List<string> treeStatParents = new List<string>();


            // Matching here is case-sensitive, unlike NodesRefresh. Each attribute is recorded at
            // most once, and every stat definition that supplies it is collected as a parent.
            foreach (string attr in stats.Keys)
            {
                foreach (var statDef in statDefinitionsValue)
                {
                    foreach (var mod in statDef.additiveModifiers)
                    {
                        if (!treeStatInStatDefinition.Contains(mod.statModifierName))
                        {
                            if (mod.statModifierName == attr)
                            {
                                treeStatInStatDefinition.Add(attr);
                                if (!treeStatParents.Contains(statDef.statDefinitionName))
                                {
                                    treeStatParents.Add(statDef.statDefinitionName);
                                }
                            }
                        }
                    }

                    foreach (var mod in statDef.baseModifiers)
                    {
                        if (!treeStatInStatDefinition.Contains(mod.statModifierName))
                        {
                            if (mod.statModifierName == attr)
                            {
                                treeStatInStatDefinition.Add(attr);
                                if (!treeStatParents.Contains(statDef.statDefinitionName))
                                {
                                    treeStatParents.Add(statDef.statDefinitionName);
                                }
                            }
                        }
                    }
                }
            }



            foreach (var attr in stats.Keys)
            {
                if (treeStatInStatDefinition.Contains(attr))
                {
                    continue;
                }
                if (treeStatNotInStatDefinition.Contains(attr))
                {
                    continue;
                }
                treeStatNotInStatDefinition.Add(attr);
            }
            
            
            Debug.Log("uniqueStats " + stats.Count);
            Debug.Log("treeStatInStatDefinition " + treeStatInStatDefinition.Count);
            Debug.Log("treeStatNotInStatDefinition " + treeStatNotInStatDefinition.Count);
            Debug.Log("treeStatParents " + treeStatParents.Count);
            
            
            
            List<string>  sorted        = (from stat in treeStatInStatDefinition orderby stat ascending select stat).ToList();
            List<string>  sorted2       = (from stat in treeStatNotInStatDefinition orderby stat ascending select stat).ToList();
        }
        [ContextMenu("GetAllAbilityStatPerLeveInfo")]
        void GetAllAbilityStatPerLeveInfo()
        {
            //let's populate a Dictionary of possible stats in the ability stat per level

            Dictionary<string, int> statInfo = new Dictionary<string, int>();

            foreach (var statPer in abilityStatDefinitions)
            {
                // Only the first level of each ability is sampled, so each ability needs at least
                // one per-level entry.
                foreach (var stat in statPer.per_levelValue[0].stats)
                {
                    if (statInfo.ContainsKey(stat.id))
                    {
                        statInfo[stat.id]++;
                        continue;
                    }
                    statInfo.Add(stat.id, 1);
                }
            }
            
            Debug.Log("statCount: " + statInfo.Count);
            
            var sorted2    = (from entry in statInfo orderby entry.Value ascending select entry).ToDictionary(x => x.Key, x => x.Value);
        }
        
        [ContextMenu("GenerateAbilityStatPerLevel")]
        void GenerateAbilityStatPerLevel()
        {
            // Entries are keyed by stat id plus ability id. For example, "base_chance_to_ignite_%"
            // on "Fireball" becomes "base_chance_to_ignite_%_Fireball". The same stat on two
            // abilities therefore gives two separate entries.
            Dictionary<string, AbilityStatPerLevel> allStats = new Dictionary<string, AbilityStatPerLevel>();
            //generate a list with all unique stats shared by the abilities
            foreach (var statPer in abilityStatDefinitions)
            {
                foreach (var perLevel in statPer.per_levelValue)
                {
                    // A "{0}" stat is the minimum of a ranged pair. The following stat provides
                    // valueMax and is skipped on the next pass, so the pair must be adjacent, with
                    // the minimum first.
                    bool doubleSkip = false;
                    for (int i = 0; i < perLevel.stats.Length; i++)
                    {
                        if (doubleSkip)
                        {
                            doubleSkip = false;
                            continue;
                        }
                        AbilityStat stat = perLevel.stats[i];
                        if(stat.format == "fullyIgnore") continue;    
                        
                        
                        
                        string statId = stat.id + "_" + statPer.id;
                        // Composite ids in SkipAbilityDefinition are dropped before any entry is
                        // created or extended.
                        if (SkipAbilityDefinition(statId)) continue;

                        if (allStats.ContainsKey(statId))
                        {
                            // Each later level of an existing entry adds one requirement, in the
                            // order the levels appear. The mana multiplier is raised to at least
                            // 110: 90 becomes 110, and 130 stays 130.
                            AbilityStatRequirements req =
                                new AbilityStatRequirements()
                                {
                                    value = stat.value
                                    ,requiredLevel = perLevel.required_level
                                    ,manaMultiplier = Mathf.Max(110f, perLevel.mana_multiplier),
                                    statRequirements = new StatRequirements()
                                    {
                                        str = perLevel.stat_requirements.str
                                        ,dex = perLevel.stat_requirements.dex
                                        ,ints = perLevel.stat_requirements.ints
                                    }
                                };

                            //a ranged stat takes its max value from the next stat, which is then skipped
                            if (allStats[statId].format == "{0}")
                            {
                                doubleSkip = true;
                                req.valueMax = perLevel.stats[i + 1].value;
                            }
                    
                            allStats[statId].abilityStatRequirements.Add(req);
                            
                            continue;
                        }
                        
                        // A new entry copies its tags and type lists from the ability where the
                        // stat first appears.
                        AbilityStatPerLevel              statSummary    = new AbilityStatPerLevel()
                        {
                            displayId = stat.displayId
                            ,format = stat.format
                            ,id = stat.id
                            ,tags              = statPer.tags
                            ,addedTypes        = statPer.added_types
                            ,excludedTypes     = statPer.excluded_types
                            ,allowedTypes      = statPer.allowed_types
                        };

                        
                        AbilityStatRequirements statRequirements = new AbilityStatRequirements()
                            {
                                value = stat.value,
                                requiredLevel = perLevel.required_level,
                                manaMultiplier = Mathf.Max(110f, perLevel.mana_multiplier),
                                statRequirements = new StatRequirements()
                                {
                                    str = perLevel.stat_requirements.str
                                    ,dex = perLevel.stat_requirements.dex
                                    ,ints = perLevel.stat_requirements.ints
                                }
                            };
                        if (statSummary.format == "{0}")
                        {
                            doubleSkip = true;
                            statRequirements.valueMax = perLevel.stats[i+1].value;
                        }
                        statSummary.abilityStatRequirements.Add(statRequirements);
                        allStats.Add(statId, statSummary);
                    }
                }
            }
            

            //now let's transfer it over into the real class
            abilityStatPerLevel = allStats.Values.ToList();
            
            // This must run before sorting, because the sort key is the first requirement's level,
            // which is rewritten here.
            ModifyStartingLevelForAbilityStat(abilityStatPerLevel);
            

            // Every entry was created with one requirement, so index 0 always exists. OrderBy is
            // stable, so entries with equal levels keep their generation order.
            abilityStatPerLevel = abilityStatPerLevel.OrderBy(x => x.abilityStatRequirements[0].requiredLevel).ToList();

            Debug.Log("abilityStatPerLevel refreshed: " + abilityStatPerLevel.Count);
        }

        /// <summary>
        /// Overrides only the first requirement's level for exact id matches. Ids that do not match
        /// are left unchanged.
        /// </summary>
        void ModifyStartingLevelForAbilityStat(List<AbilityStatPerLevel> abilityStatPerLevels)
        {
            foreach (var stat in abilityStatPerLevels)
            {
                if (stat.id == "global_bleed_on_hit")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 2;
                }
                if (stat.id == "puncture_bleeding_damage_+%_final")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 3;
                }
                if (stat.id == "number_of_additional_projectiles")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 4;
                }
                if (stat.id == "+# Life gained for each Enemy hit by your Attacks")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 5;
                }
                if (stat.id == "base_stun_threshold_reduction_+%")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 6;
                }
                if (stat.id == "Blood Magic")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 7;
                }
                if (stat.id == "knockback_distance_+%")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 8;
                }
                if (stat.id == "#% increased Critical Strike Chance")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 9;
                }
                if (stat.id == "+#% to Critical Strike Chance")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 10;
                }
                if (stat.id == "#% more Fire Damage")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 11;
                }
                if (stat.id == "non_damaging_ailment_effect_+%")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 12;
                }
                if (stat.id == "+# to Accuracy Rating")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 13;
                }
                if (stat.id == "#% increased Skill Effect Duration")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 14;
                }
                if (stat.id == "physical_damage_%_to_add_as_fire")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 15;
                }
                if (stat.id == "base_chance_to_poison_on_hit_%")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 16;
                }
                if (stat.id == "shock_effect_+%")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 17;
                }
                if (stat.id == "active_skill_shock_as_though_damage_+%_final")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 18;
                }
                if (stat.id == "skill_physical_damage_%_to_convert_to_lightning")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 19;
                }
                if (stat.id == "physical_damage_%_to_add_as_lightning")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 20;
                }
                if (stat.id == "#% more Melee Damage")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 21;
                }
                if (stat.id == "support_melee_physical_damage_poison_and_bleeding_damage_+%_final_from_melee_hits")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 22;
                }
                if (stat.id == "#% more Attack Damage While on Full Life")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 23;
                }
                if (stat.id == "Iron Will Stat")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 25;
                }
                if (stat.id == "Iron Grip Stat")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 26;
                }
                if (stat.id == "+#% to Critical Strike Multiplier")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 27;
                }
                if (stat.id == "#% increased Attack Speed")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 29;
                }
                if (stat.id == "#% more Elemental Damage")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 30;
                }
                if (stat.id == "#% more Ailment Damage")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 32;
                }
                if (stat.id == "Culling Strike Stat")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 33;
                }
                if (stat.id == "#% increased Hit Damage")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 34;
                }
                if (stat.id == "#% more Spell Damage")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 35;
                }
                if (stat.id == "#% more Area of Effect")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 37;
                }
                if (stat.id == "#% more Area Damage")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 38;
                }
                if (stat.id == "cold_damage_%_to_add_as_fire")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 40;
                }
                if (stat.id == "support_poison_poison_damage_+%_final")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 42;
                }
                if (stat.id == "#% of Attack Damage Leeched as Mana")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 43;
                }
                if (stat.id == "#% of Attack Damage Leeched as Life")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 44;
                }
                if (stat.id == "#% increased Projectile Speed")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 46;
                }
                if (stat.id == "#% increased Projectile Damage")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 47;
                }
                if (stat.id == "#% of Damage Leeched as Energy Shield")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 48;
                }
                if (stat.id == "#% more Damage while on Full Energy Shield")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 49;
                }
                if (stat.id == "#% more Damage over Time")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 50;
                }
                if (stat.id == "#% increased Area of Effect")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 53;
                }
                if (stat.id == "#% more Physical Damage")
                {
                    stat.abilityStatRequirements[0].requiredLevel = 54;
                }
            }
        }
        
        /// <summary>
        /// Ids here are the composite form stat id + "_" + ability id, compared exactly.
        /// </summary>
        private bool SkipAbilityDefinition(string id)
        {
            List<string> statIDS = new List<string>();
            
            statIDS.Add("#% increased Projectile Damage_SupportIronGrip");
            statIDS.Add("#% increased Skill Effect Duration_SupportAilments");
            statIDS.Add("#% increased Skill Effect Duration_SupportEfficacy");
            statIDS.Add("#% more Ailment Damage_SupportAilments");
            statIDS.Add("#% more Damage while on Leeching Energy Shield_SupportEnergyShieldLeech");
            statIDS.Add("#% more Projectile Damage_SupportGreaterMultipleProjectiles");
            statIDS.Add("#% more Projectile Damage_SupportLesserMultipleProjectiles");
            statIDS.Add("#% more Spell Damage_SupportEfficacy");
            statIDS.Add("+# to Melee Strike Range_DoubleStrike");
            statIDS.Add("+# to Melee Strike Range_Puncture");
            statIDS.Add("+# to Melee Strike Range_ViperStrike");
            statIDS.Add("skill_can_fire_arrows_Barrage");
            statIDS.Add("skill_can_fire_arrows_BurningArrow");
            statIDS.Add("skill_can_fire_arrows_IceShot");
            statIDS.Add("skill_can_fire_arrows_LightningArrow");
            statIDS.Add("skill_can_fire_arrows_Puncture");
            statIDS.Add("skill_can_fire_arrows_SplitArrow");
            statIDS.Add("skill_can_fire_wand_projectiles_Barrage");
            statIDS.Add("skill_double_hits_when_dual_wielding_Cleave");
            statIDS.Add("skill_double_hits_when_dual_wielding_ViperStrike");
            statIDS.Add("skill_physical_damage_%_to_convert_to_lightning_LightningArrow");
            statIDS.Add("viper_strike_dual_wield_attack_speed_+%_final_ViperStrike");
            statIDS.Add("viper_strike_dual_wield_damage_+%_final_ViperStrike");
            
            
            statIDS.Add("#% less Damage with Hits_SupportDeadlyAilments");
            statIDS.Add("active_skill_base_radius_+_Cleave");
            statIDS.Add("active_skill_base_radius_+_Sweep");
            statIDS.Add("active_skill_ignite_damage_+%_final_BurningArrow");
            statIDS.Add("active_skill_projectile_speed_+%_variation_final_SplitArrow");
            statIDS.Add("base_chance_to_ignite_%_Fireball");
            statIDS.Add("base_chance_to_ignite_%_SupportChanceToIgnite");
            statIDS.Add("base_chance_to_poison_on_hit_%_SupportLesserPoison");
            statIDS.Add("base_chance_to_poison_on_hit_%_ViperStrike");
            statIDS.Add("base_number_of_additional_arrows_SplitArrow");
            statIDS.Add("base_stun_threshold_reduction_+%_HeavyStrike");
            statIDS.Add("bleed_on_hit_with_attacks_%_DoubleStrike");
            statIDS.Add("cleave_damage_+%_final_while_dual_wielding_Cleave");
            statIDS.Add("global_knockback_Sweep");
            statIDS.Add("global_maximum_added_fire_damage_vs_burning_enemies_SupportImmolation");
            statIDS.Add("global_minimum_added_fire_damage_vs_burning_enemies_SupportImmolation");
            statIDS.Add("number_of_additional_projectiles_Barrage");
            statIDS.Add("number_of_additional_projectiles_SupportGreaterMultipleProjectiles");
            statIDS.Add("maximum_added_chaos_damage_SupportLesserPoison");
            statIDS.Add("maximum_added_chaos_damage_ViperStrike");
            statIDS.Add("minimum_added_chaos_damage_SupportLesserPoison");
            statIDS.Add("minimum_added_chaos_damage_ViperStrike");
            statIDS.Add("maximum_added_cold_damage_IceShot");
            statIDS.Add("minimum_added_cold_damage_IceShot");
            statIDS.Add("maximum_added_lightning_damage_LightningArrow");
            statIDS.Add("minimum_added_lightning_damage_LightningArrow");
            statIDS.Add("maximum_added_physical_damage_Sweep");
            statIDS.Add("minimum_added_physical_damage_Sweep");
            statIDS.Add("maximum_added_physical_damage_SupportChanceToBleed");
            statIDS.Add("minimum_added_physical_damage_SupportChanceToBleed");
            statIDS.Add("maximum_added_physical_damage_SplitArrow");
            statIDS.Add("minimum_added_physical_damage_SplitArrow");
            statIDS.Add("maximum_added_physical_damage_Puncture");
            statIDS.Add("minimum_added_physical_damage_Puncture");
            statIDS.Add("maximum_added_physical_damage_Cleave");
            statIDS.Add("minimum_added_physical_damage_Cleave");
            statIDS.Add("maximum_added_physical_damage_DoubleStrike");
            statIDS.Add("maximum_added_fire_damage_Fireball");
            statIDS.Add("maximum_added_lightning_damage_SupportAddedLightningDamage");
            statIDS.Add("maximum_added_cold_damage_SupportAddedColdDamage");
            statIDS.Add("maximum_added_chaos_damage_SupportAddedChaosDamage");
            statIDS.Add("ignites_apply_fire_resistance_+_SupportChanceToIgnite");

            
            return statIDS.Contains(id);
        }
        
        
        [ContextMenu("ItemsRefresh")]
        void ItemsRefresh()
        {
            Dictionary<string, JsonItemDefinition>  dict    = JsonConvert.DeserializeObject<Dictionary<string, JsonItemDefinition>>(itemDefDictJson.text);
            
            itemDefinitionsKey = new List<string>();
            itemDefinitionsKey = dict.Keys.ToList();

            itemDefinitionsValue = new List<JsonItemDefinition>();
            itemDefinitionsValue = dict.Values.ToList();
            
            Debug.Log("Item Def refreshed: " + itemDefinitionsValue.Count);
        }
        
        [ContextMenu("ModsRefresh")]
        public void ModsRefresh()
        {
            // Each mod stores its own dictionary key as modId, so it stays identifiable once
            // separated from the dictionary.
            Dictionary<string, JsonMod> dict = JsonConvert.DeserializeObject<Dictionary<string, JsonMod>>(modsJSON.text);

            //let's add the key to the value object
            foreach (var kp in dict)
            {
                kp.Value.modId = kp.Key;
            }
            
            //make a list of stats we have definitions
            List<string> statMods = new List<string>();
            // Lowercased and deduplicated, so mod stat ids can be matched without regard to case.
            foreach (var sd in statDefinitionsValue)
            {
                foreach (var addMod in sd.additiveModifiers)
                {
                    if (!statMods.Contains(addMod.statModifierName.ToLowerInvariant()))
                    {
                        statMods.Add(addMod.statModifierName.ToLowerInvariant());
                    }
                }
                foreach (var baseMod in sd.baseModifiers)
                {
                    if (!statMods.Contains(baseMod.statModifierName.ToLowerInvariant()))
                    {
                        statMods.Add(baseMod.statModifierName.ToLowerInvariant());
                    }
                }
            }
            
            Dictionary<string, JsonMod> modsToUse = new Dictionary<string, JsonMod>();
            Dictionary<string, JsonMod> modsDirty = new Dictionary<string, JsonMod>();
            
            List<string> jewelDirtyDomain = new List<string>();
            
            /***
             * 1. remove mods with domain of flask and area
             * 2. remove mods that don't have stats
             * 3. remove gem mods
             * 4. what is left are either equipment mods or veiled mods or synthesis mods
             */
            foreach (var mod in dict.Where(mod => mod.Value.domain != "flask" && mod.Value.domain != "area" && mod.Value.stats.Length != 0))
            {
                //remove gem mods
                if (mod.Value.stats.Any(x => x.id == "+# to Strength"))
                {
                    continue;
                }
                if (mod.Value.stats.Any(x => x.id == "+# to Dexterity"))
                {
                    continue;
                }
                if (mod.Value.stats.Any(x => x.id == "+# to Intelligence"))
                {
                    continue;
                }
                //we got a mod we don't process for now
                if (mod.Value.stats.Any(x => !statMods.Contains(x.id.ToLowerInvariant())))
                {
                    modsDirty.Add(mod.Key, mod.Value);
                    continue;
                }

                // Records the domains of mods that pass every check. The list is only used inside
                // this method.
                if (!jewelDirtyDomain.Contains(mod.Value.domain))
                {
                    jewelDirtyDomain.Add(mod.Value.domain);
                }
                
                // Only these generation types are kept; any other type is dropped without a log
                // line.
                switch (mod.Value.generation_type)
                {
                    case "prefix"         : 
                    case "suffix"         : 
                    case "unique"         : 
                    case "corrupted"      : 
                    case "scourge_benefit": modsToUse.Add(mod.Key, mod.Value); break;
                    default               : break;
                }
            }
            
            
            Dictionary<string, int>  jewelDirtyCount = new Dictionary<string, int>();
            foreach (var mod in modsDirty.Values)
            {
                foreach (var stat in mod.stats)
                {
                    if (jewelDirtyCount.ContainsKey(stat.id))
                    {
                        jewelDirtyCount[stat.id]++;
                        continue;
                    }
                
                    jewelDirtyCount.Add(stat.id, 1);
                }
            }
            //sort the dirty stats by freq
            Dictionary<string, int> sortedJewelDirtyStats0 = jewelDirtyCount.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
            
            
            
            
            //let's build our mod structure
            Dictionary<string, JsonStat> modStats = new Dictionary<string, JsonStat>();
            foreach (var m in modsToUse.Values)
            {
                foreach (var modStat in m.stats)
                {
                    // One JsonStat per stat id, collecting every kept mod that carries that stat.
                    if (modStats.ContainsKey(modStat.id))
                    {
                        modStats[modStat.id].AddMod(m, modStat.id);
                    }
                    else
                    {
                        modStats.Add(modStat.id, new JsonStat(modStat.id));
                        modStats[modStat.id].AddMod(m, modStat.id);
                    }
                }
            }
            
            // A definition is attached once for each matching modifier, so a definition that lists
            // the stat in both base and additive modifiers is added twice.
            foreach (var modStat in modStats)
            {
                foreach (var stat in statDefinitionsValue)
                {
                    foreach (var baseMod in stat.baseModifiers)
                    {
                        if (baseMod.statModifierName.ToLowerInvariant() == modStat.Key.ToLowerInvariant())
                        {
                            modStat.Value.AddStatDefinition(stat);
                        }
                    }
                    foreach (var addMod in stat.additiveModifiers)
                    {
                        if (addMod.statModifierName.ToLowerInvariant() == modStat.Key.ToLowerInvariant()) 
                        {
                            modStat.Value.AddStatDefinition(stat);
                        }
                    }
                }
            }

            //now we run the finalize calcs which will base off of the stat def values
            foreach (var jsonStat in modStats.Values)
            {
                // Runs only after all definitions are attached, because the calculations depend on
                // them.
                jsonStat.FinalizeCalculations();
            }
            
            Debug.Log("Total unique mod stats: " + modStats.Count);
            
            
            
            
            
            // Ordered by statDefId, descending. Keys and values are then split into parallel lists
            // in that order.
            Dictionary<string, JsonStat>  modStatsSorted = modStats.OrderByDescending(x => x.Value.statDefId)
                                                                .ToDictionary(x => x.Key, x => x.Value);

            _jsonStatKey = modStatsSorted.Keys.ToList();
            _jsonStatValue = modStatsSorted.Values.ToList();
            
            
            
            System.IO.File.WriteAllText("Assets/_ValsaDex/Resources/Tree/cleanJsonStats.json", 
                JsonConvert.SerializeObject(modStatsSorted, Formatting.Indented));
            System.IO.File.WriteAllText("Assets/_ValsaDex/Resources/Tree/statMods.json", 
                JsonConvert.SerializeObject(statMods, Formatting.Indented));

            // Loaded from its own asset, independently of the mods above.
            Dictionary<string, JsonStatDefinition>      jsonStatDefDict = JsonConvert.DeserializeObject<Dictionary<string, JsonStatDefinition>>(jsonStatDefDictJson.text);

            _jsonStatDefKey = jsonStatDefDict.Keys.ToList();
            _jsonStatDefValue = jsonStatDefDict.Values.ToList();
            
            
            //let's test if the json mods have definitions
            foreach (string stat in statMods)
            {
                bool         hasDef  = false;
                foreach (string localStatDef in _jsonStatDefKey)
                {
                    if (string.Equals(localStatDef, stat, StringComparison.OrdinalIgnoreCase))
                    {
                        hasDef = true;
                    }
                }

                if (!hasDef)
                {
                    Debug.Log(stat);
                }
            }
            Debug.Log("Total json Stat Defs: " + _jsonStatDefValue.Count);
        }

        [ContextMenu("UnlocksRefresh")]
        void UnlocksRefresh()
        {
            Dictionary<string, UnlockJson> dict = JsonConvert.DeserializeObject<Dictionary<string, UnlockJson>>(unlocksJSON.text);

            _unlocksKey = new List<string>();
            _unlocksValue = new List<UnlockJson>();
            
            _unlocksKey = dict.Keys.ToList();
            _unlocksValue = dict.Values.ToList();
            
            
            //Now we manually fix some stats

            foreach (var ab in abilityStatPerLevel)
            {
                foreach (var unlock in _unlocksValue)
                {
                    if (ab.id == unlock.id)
                    {
                        ab.name = unlock.name;
                        ab.description = unlock.description;
                    }
                }
                
                
                //custom adds
                if (ab.id == "global_knockback")
                {
                    ab.name = "Enemy Knockback On Hit";
                    ab.description = "Pushes enemies back when hit with an ability";
                }
                if (ab.id == "+# to Melee Strike Range")
                {
                    ab.name = "Melee Strike Range";
                    ab.description = "Increases melee abilities strike range";
                    // Replaces the allowed types copied from the ability with melee only.
                    ab.allowedTypes = new[] {"melee"};
                }
                if (ab.id == "chance_to_deal_double_damage_%")
                {
                    ab.name = "Double Damage Chance";
                    ab.description = "Chance to deal double damage on hit";
                }
                if (ab.id == "base_skill_number_of_additional_hits")
                {
                    ab.name = "Additional Hits";
                    ab.description = "Ability deals X number of each hit on each strike";
                }
                if (ab.id == "base_chance_to_ignite_%")
                {
                    ab.name = "Ignite Chance";
                    ab.description = "Chance to apply Ignite ailment on enemy on hit";
                }
                if (ab.id == "active_skill_ignite_damage_+%_final")
                {
                    ab.name = "Ignite Damage Plus";
                    ab.description = "Increase Ignite Damage by X%";
                }
                if (ab.id == "support_chance_to_bleed_bleeding_damage_+%_final")
                {
                    ab.name = "Bleeding Damage Plus";
                    ab.description = "Increase Bleeding Damage by X%";
                }
            }

            

            
            Debug.Log("Unlocks refreshed: " + _unlocksValue.Count);
        }
    }
}
