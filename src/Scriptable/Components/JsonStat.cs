using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using _ValsaDex.Scripts.Stats;
using StatDefinition = _ValsaDex.Scripts.Stats.StatDefinition;

namespace _ValsaDex.Scripts.Scriptable.Components
{
    /// <summary>
    /// Aggregates the modifier statistics for one stat id, split into six buckets by generation
    /// type.
    /// </summary>
    [Serializable]
    public class JsonStat
    {
        /// <summary>
        /// Every bucket is created here, so ContainsMod and FinalizeCalculations can reach each one
        /// without a null check.
        /// </summary>
        public JsonStat(string statDefId)
        {
            this.statDefId = statDefId;

            prefix = new()
            {
                generationType = "prefix"
            };

            suffix = new()
            {
                generationType = "suffix"
            };

            unique = new()
            {
                generationType = "unique"
            };

            corrupted = new()
            {
                generationType = "corrupted"
            };
            
            scourge = new()
            {
                generationType = "scourge_benefit"
            };
            
            essence = new()
            {
                generationType = "essence"
            };
        }
        
        public void AddMod(JsonMod mod, string statID)
        {
            // Essence-only mods go to the essence bucket whatever their generation_type says, so
            // this check must come before the switch.
            if (mod.is_essence_only)
            {
                essence.AddMod(mod, statID);
                return;
            }
            
            switch (mod.generation_type)
            {
                case "prefix":
                    prefix.AddMod(mod, statID);
                    return;
                case "suffix":
                    suffix.AddMod(mod, statID);
                    return;
                case "unique":
                    unique.AddMod(mod, statID);
                    return;
                case "corrupted":
                    corrupted.AddMod(mod, statID);
                    return;
                case "scourge_benefit":
                    scourge.AddMod(mod, statID);
                    return;
                // Any other generation type is logged and dropped; the mod is counted in no
                // bucket.
                default:
                    Debug.Log(mod.generation_type + " gen type not found");
                    break;
            }
        }

        /// <summary>
        /// Each bucket must be finalized before the totals below, because the averages and medians
        /// read the bucket results.
        /// </summary>
        public void FinalizeCalculations()
        {
            prefix.FinalizeCalculations();
            suffix.FinalizeCalculations();
            unique.FinalizeCalculations();
            corrupted.FinalizeCalculations();
            scourge.FinalizeCalculations();
            essence.FinalizeCalculations();
            
            modCount = prefix.modCount + suffix.modCount + unique.modCount + corrupted.modCount + scourge.modCount + essence.modCount;
            statCount = prefix.statCount + suffix.statCount + unique.statCount + corrupted.statCount + scourge.statCount + essence.statCount;

            // Every bucket counts in this average, empty or not, and an empty bucket adds 0. With
            // prefix 10, suffix 20 and four empty buckets, minAvg is 30 / 6 = 5.
            minAvg = (prefix.minAvg + suffix.minAvg + unique.minAvg + corrupted.minAvg + scourge.minAvg + essence.minAvg) / 6;
            maxAvg = (prefix.maxAvg + suffix.maxAvg + unique.maxAvg + corrupted.maxAvg + scourge.maxAvg + essence.maxAvg) / 6;
            
            minMedian = (prefix.minMedian + suffix.minMedian + unique.minMedian + corrupted.minMedian + scourge.minMedian + essence.minMedian) / 6;
            maxMedian = (prefix.maxMedian + suffix.maxMedian + unique.maxMedian + corrupted.maxMedian + scourge.maxMedian + essence.maxMedian) / 6;
        }

        /// <summary>
        /// Appends each tag from tags that uniqueTags lacks, keeping first-seen order; a null tags
        /// list adds nothing.
        /// </summary>
        private void AddUniqueTags(List<string> tags, List<string> uniqueTags){
            if (tags == null) return;
            
            foreach (var tag in tags)
            {
                if (!uniqueTags.Contains(tag))
                    uniqueTags.Add(tag);
            }
        }
        
        /// <summary>
        /// Holds the statistics of one generation type for the owning stat; only generationType,
        /// the medians and the counts are written to JSON.
        /// </summary>
        [Serializable]
        public class StatGenerationType{

            public string generationType;
            
            [JsonIgnore]
            public int minAvg;
            
            [JsonIgnore]
            public int maxAvg;
            
            public int minMedian;
            
            public int maxMedian;
            
            public int modCount;
            
            public int statCount;
            
            [JsonIgnore]
            public List<int> minVal = new();
            
            [JsonIgnore]
            public List<int> maxVal = new();
            
            [JsonIgnore]
            public int minMin;
            
            [JsonIgnore]
            public int maxMin;
            
            [JsonIgnore]
            public int minMax;
            
            [JsonIgnore]
            public int maxMax;
            
            [JsonIgnore]
            public int minSum;
            
            [JsonIgnore]
            public int maxSum;
            
            [JsonIgnore]
            public List<string> modId = new();
            
            [JsonIgnore]
            public List<JsonMod> modJson = new();
            
            [JsonIgnore]
            public List<string> implicitTags = new();
            
            [JsonIgnore]
            public List<string> spawnWeights = new();

            /// <summary>
            /// The tags, spawn weights and mod id are recorded for every mod, but only stat entries
            /// whose id equals statID feed the value statistics.
            /// </summary>
            public void AddMod(JsonMod mod, string statID)
            {
                foreach (var tag in mod.implicit_tags)
                {
                    if (!implicitTags.Contains(tag)) 
                        implicitTags.Add(tag);
                }
                
                foreach (ModSpawnWeight weight in mod.spawn_weights)
                {
                    // Tags whose weight is zero are left out of spawnWeights.
                    if (weight.weight != 0)
                        spawnWeights.Add(weight.tag);
                }
                
                modId.Add(mod.modId);
                modJson.Add(mod);
                modCount += 1;
                
                foreach (var statMinMax in mod.stats)
                {
                    if (statMinMax.id != statID) continue;
                    
                    statCount += 1;
                    
                    minVal.Add(statMinMax.min);
                    maxVal.Add(statMinMax.max);
                    minSum += statMinMax.min;
                    maxSum += statMinMax.max;
                    
                    // minMin and minMax start at 0, so they only move below 0. With all positive
                    // rolls they stay 0.
                    if (minMin > statMinMax.min)
                        minMin = statMinMax.min;
                    
                    if (maxMin < statMinMax.min)
                        maxMin = statMinMax.min;
                    
                    if (minMax > statMinMax.max)
                        minMax = statMinMax.max;
                    
                    if (maxMax < statMinMax.max)
                        maxMax = statMinMax.max;
                }
            }

            /// <summary>
            /// Without a matching stat entry minVal is empty, so this return also keeps the
            /// indexing and division below from failing on a zero count.
            /// </summary>
            public void FinalizeCalculations()
            {
                if (modCount == 0) return;
                
                if (statCount == 0) return;
                
                var sortedList = minVal.OrderBy(x => x).ToList();
                int count = sortedList.Count;
                // For an even count the median is the mean of the two middle values, using integer
                // division: sorted 3, 4, 8, 10 gives (8 + 4) / 2 = 6.
                int middle = count / 2;

                if (count % 2 != 0)
                {
                    minMedian = sortedList[middle];
                }
                else
                {
                    int x = sortedList[middle];
                    int y = sortedList[middle - 1];
                    minMedian = (x + y) / 2;
                }

                var sortedList2 = maxVal.OrderBy(x => x).ToList();
                int count2 = sortedList2.Count;
                int middle2 = count2 / 2;
                
                if (count2 % 2 != 0)
                {
                    maxMedian = sortedList2[middle2];
                }
                else
                {
                    int x = sortedList2[middle2];
                    int y = sortedList2[middle2 - 1];
                    maxMedian = (x + y) / 2;
                }
                
                // Integer division truncates toward zero: a sum of 7 over 2 values gives 3.
                minAvg = minSum / minVal.Count;
                maxAvg = maxSum / maxVal.Count;
            }
            
            public int RollRandomMedianValue(int minMultiplier, int maxMultiplier)
            {
                // The int overload of Random.Range excludes its upper bound, so the +1 makes
                // maxMedian * maxMultiplier reachable. With medians 2 and 5 and multipliers 1 and
                // 2 the roll is in 2..10.
                return UnityEngine.Random.Range(minMedian * minMultiplier, maxMedian * maxMultiplier + 1);
            }
        }

        public string statDefId;
        
        [JsonIgnore]
        public int minAvg;
        
        [JsonIgnore]
        public int maxAvg;
        
        public int minMedian;
        
        public int maxMedian;
        
        [JsonIgnore]
        public int modCount;
        
        [JsonIgnore]
        public int statCount;

        public int minimumLevel = -1;
        
        public int intervalLevel = 1;
        
        public float minMulti = 1f;
        
        public float maxMulti = 2f;
        
        public double goldCost = 10000;
        
        public int multiplierType;
        
        public List<string> tags = new();

        public List<string> spawnWeights = new();
        
        [JsonIgnore]
        public StatGenerationType prefix;
        
        [JsonIgnore]
        public StatGenerationType suffix;
        
        [JsonIgnore]
        public StatGenerationType unique;
        
        [JsonIgnore]
        public StatGenerationType corrupted;
        
        [JsonIgnore]
        public StatGenerationType scourge;
        
        [JsonIgnore]
        public StatGenerationType essence;
        
        
        [JsonIgnore] public List<StatDefinition> statDefinitions = new();
        /// <summary>
        /// A definition already in the list is logged as an error and not added again.
        /// </summary>
        public void AddStatDefinition(StatDefinition statDefinition)
        {
            if (statDefinitions.Contains(statDefinition)) // Prevent duplicates
            {
                Debug.LogError("Trying to add duplicate " + statDefinition.statDefinitionName + " to JsonStat " + statDefId);
                return;
            }
            statDefinitions.Add(statDefinition);
        }
        
        public int RollRandomMedianValue(int minMultiplier, int maxMultiplier)
        {
            return UnityEngine.Random.Range(minMedian * minMultiplier, maxMedian * maxMultiplier + 1);
        }
        
        public string GetToolTipInfo()
        {
            return statDefId;
        }
        
        public bool ContainsMod(string modIdValue)
        {
            if (prefix.modId.Contains(modIdValue)) return true;
            if (suffix.modId.Contains(modIdValue)) return true;
            if (unique.modId.Contains(modIdValue)) return true;
            if (corrupted.modId.Contains(modIdValue)) return true;
            if (essence.modId.Contains(modIdValue)) return true;
            if (scourge.modId.Contains(modIdValue)) return true;
            return false;
        }
    }
}
