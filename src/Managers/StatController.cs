using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Components;
using _ValsaDex.Scripts.Interfaces;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.Stats;
using Newtonsoft.Json.Utilities;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Builds one unit's stats from the passive tree's definitions, then layers base values,
    /// passive nodes, abilities, gear, run events and world bonuses onto them as signed base-value
    /// changes, so every Remove call must mirror its Add with the same values.
    /// </summary>
    public class StatController : MonoBehaviour, ITick
    {
        /// <summary>
        /// Starts case-insensitive, but InitializeDefinitions replaces it with a default-comparer
        /// dictionary, so lookups after Init are case-sensitive.
        /// </summary>
        private Dictionary<string, Stat> _stats = new(StringComparer.OrdinalIgnoreCase);
        public List<Stat> statList = new();
        private List<StatDefinition> _statDefinitionList;
        private TagController _tagController;
        private PassiveTreeUI _passiveTreeUI;
        private float _currentTick;
        public bool ResetMode { get; set; }
        /// <summary>
        /// Keys listed here are skipped by ModifyStats and OverrideStats, so entries with these ids
        /// never touch a stat; null is included so a missing id is ignored instead of used as a
        /// key.
        /// </summary>
        private readonly List<string> _ignoreStats = new()
        {
            null,
            "",
            "attack_time",
            "range"
        };

        public ref Dictionary<string, Stat> StatsDict => ref _stats;
        
        public UnitComponentManager UnitSelf { get; private set; }

        private Stat _lifeStat;
        /// <summary>
        /// Cached in Init after the stats exist; Regenerations changes mana through this reference.
        /// </summary>
        private Stat _mamaStat;

        /// <summary>
        /// Percent of max life per second, e.g. 2 % on 500 life gives 2 * 500 * 0.01 = 10 life each
        /// second.
        /// </summary>
        public double LifePerSecond =>
            StatsDict["Life Per Second %"].value * StatsDict["Life"].value * 0.01f;
        
        /// <summary>
        /// A flat 2 plus a percent of max mana, scaled by the stat's value without base, minus the
        /// negative base modifiers taken as a percent of mana.
        /// </summary>
        public double ManaPerSecond =>
            (2f + StatsDict["Mana Per Second"].valueWithoutMultiPositive * StatsDict["Mana"].value * 0.01f)
            * StatsDict["Mana Per Second"].valueWithoutBase
            - (StatsDict["Mana Per Second"].baseNegativeModifiersValue * StatsDict["Mana"].value * 0.01f);

        /// <summary>
        /// Pre-registers these generic list types for Newtonsoft.Json so they can be built at
        /// runtime on ahead-of-time compiled platforms.
        /// </summary>
        private void Awake()
        {
            AotHelper.EnsureList<ushort>();
            AotHelper.EnsureList<int>();
            AotHelper.EnsureList<float>();
            AotHelper.EnsureList<bool>();
            AotHelper.EnsureList<string>();
            AotHelper.EnsureList<PassiveNode>();
            AotHelper.EnsureList<StatDefinition>();
            AotHelper.EnsureList<StatModifier>();
            AotHelper.EnsureList<Stat>();
            AotHelper.EnsureList<RunMode>();
        }

        /// <summary>
        /// Order matters: definitions must exist before modifiers link stats to each other, stats
        /// must be initialized before base values are added, and Life and Mana can only be cached
        /// once the dictionary is filled.
        /// </summary>
        public void Init(UnitComponentManager unitComponentManager, TagController tagController, PassiveTreeUI passiveTreeUI)
        {
            UnitSelf = unitComponentManager;
            _passiveTreeUI = passiveTreeUI;
            _tagController = tagController;
            InitializeDefinitions();
            InitializeStatModifiers();
            InitializeStats();
            AddBaseStats();
            _lifeStat = StatsDict["Life"];
            _mamaStat = StatsDict["Mana"];
        }

        private void InitializeDefinitions()
        {
            // This replacement drops the case-insensitive comparer set on the field.
            _stats = new Dictionary<string, Stat>();
            _statDefinitionList = new List<StatDefinition>();
            _statDefinitionList = PopulateStatDefinitions();
            foreach (var t in _statDefinitionList)
                _stats.Add(t.statDefinitionName, new Stat(this, t, _tagController));
            statList = _stats.Values.ToList();
        }

        /// <summary>
        /// Returns the tree's definitions plus a new definition for every modifier name that has
        /// none yet. New entries are added to the tree's own dictionary, so it is changed in place.
        /// </summary>
        private List<StatDefinition> PopulateStatDefinitions()
        {
            var dict = _passiveTreeUI.StatDefinitions;
            var newDict = new Dictionary<string, StatDefinition>();

            foreach (var keyValuePair in dict)
            {
                // A modifier name with no definition of its own copies the display name, sprite
                // and tags of the stat that references it, with empty modifier lists; the newDict
                // check keeps one entry when several stats share a name.
                foreach (var newStat in from t in keyValuePair.Value.baseModifiers where !dict.ContainsKey(t.statModifierName) && !newDict.ContainsKey(t.statModifierName) select new StatDefinition(t.statModifierName, keyValuePair.Value.statDefinition, keyValuePair.Value.displayName, keyValuePair.Value.spriteName, keyValuePair.Value.tags, new List<StatModifier>(), new List<StatModifier>()))
                    newDict.Add(newStat.statDefinitionName, newStat);

                foreach (var newStat in from t in keyValuePair.Value.additiveModifiers where !dict.ContainsKey(t.statModifierName) && !newDict.ContainsKey(t.statModifierName) select new StatDefinition(t.statModifierName, keyValuePair.Value.statDefinition, keyValuePair.Value.displayName, keyValuePair.Value.spriteName, keyValuePair.Value.tags, new List<StatModifier>(), new List<StatModifier>()))
                    newDict.Add(newStat.statDefinitionName, newStat);
            }
            
            foreach (var node in _passiveTreeUI.PassiveNodes)
            {
                // Only names absent from dict pass the filter, so the definition is built from the
                // name alone, with no tags and empty modifier lists.
                foreach (var newStat in from t in node.AttributeName where !dict.ContainsKey(t) && !newDict.ContainsKey(t) select new StatDefinition(t, t, t, t, new string[0], new List<StatModifier>(), new List<StatModifier>()))
                    newDict.Add(newStat.statDefinitionName, newStat);
            }
            
            // Added only after the loops, because changing dict while it is enumerated would
            // throw.
            foreach (var keyValuePair in newDict)
                dict.Add(keyValuePair.Key, keyValuePair.Value);

            return dict.Values.ToList();
        }

        /// <summary>
        /// Links each stat to the stats named by its modifiers and subscribes it to their
        /// valueChanged, so a change to a source stat recalculates every stat that depends on it.
        /// Names are trimmed, and names with no stat are skipped.
        /// </summary>
        private void InitializeStatModifiers()
        {
            foreach (var keyValuePair in _stats)
            {
                foreach (var t1 in keyValuePair.Value.statDefinition.baseModifiers)
                {
                    if (!_stats.TryGetValue(t1.statModifierName.Trim(), out var stat))
                        continue;
                    t1.AddRootStat(stat);
                    stat.valueChanged += keyValuePair.Value.CalculateValue;
                }

                foreach (var t1 in keyValuePair.Value.statDefinition.additiveModifiers)
                {
                    if (!_stats.TryGetValue(t1.statModifierName.Trim(), out var stat))
                        continue;
                    t1.AddRootStat(stat);
                    stat.valueChanged += keyValuePair.Value.CalculateValue;
                }
            }
        }

        private void InitializeStats()
        {
            foreach (var t in _stats.Values)
                t.Initialize();
        }

        /// <summary>
        /// Players get a full starting kit, and their pools are refilled after raising the maximum.
        /// Other units only get slower movement and a minimal damage base, then receive their real
        /// values from ReviveEnemy or ReviveEventEnemy.
        /// </summary>
        private void AddBaseStats()
        {
            if (gameObject.CompareTag("TeamA"))
            {
                _stats["Level"].ModifyBaseValue(1);
                _stats["Critical Strike Chance"].ModifyBaseValue(5);
                _stats["Critical Strike Multiplier"].ModifyBaseValue(150);
                _stats["Physical Damage"].ModifyBaseValue(20);
                _stats["Life"].ModifyBaseValue(500);
                _stats["Life"].ResetCurrentValue();
                _stats["Mana"].ModifyBaseValue(200);
                _stats["Mana"].ResetCurrentValue();
                _stats["Energy Shield"].ModifyBaseValue(100);
                _stats["Energy Shield"].ResetCurrentValue();
                _stats["Energy Shield Recharge Rate"].ModifyBaseValue(10);
            }
            else
            {
                _stats["#% increased Movement Speed"].ModifyBaseValue(-200);
                _stats["Critical Strike Chance"].ModifyBaseValue(5);
                _stats["Critical Strike Multiplier"].ModifyBaseValue(150);
                _stats["Physical Damage"].ModifyBaseValue(1);
                _stats["Energy Shield Recharge Rate"].ModifyBaseValue(1);
            }
        }

        /// <summary>
        /// Adds each attribute's full value; RemoveNodeFromStats subtracts the same values, so both
        /// must see the node at the same level to cancel out.
        /// </summary>
        public void AddNodeToStats(PassiveNode node)
        {
            for (var i = 0; i < node.AttributeName.Count; i++)
                ModifyStats(node.AttributeName[i], node.GetFullValue(i));
        }
        
        public void RemoveNodeFromStats(PassiveNode node)
        {
            for (var i = 0; i < node.AttributeName.Count; i++)
                ModifyStats(node.AttributeName[i], -node.GetFullValue(i));
        }

        /// <summary>
        /// Every stat is reset first and base values are added again, so equipment, nodes and other
        /// sources must be applied again afterwards.
        /// </summary>
        public void ResetStats()
        {
            foreach (var t in _stats.Values)
                t.ResetStat();
            AddBaseStats();
        }

        /// <summary>
        /// Unknown keys are ignored without any error, so a misspelled stat id has no effect.
        /// </summary>
        private void ModifyStats(string key, float value)
        {
            if (IgnoreStats(key))
                return;
            if (_stats.ContainsKey(key))
                _stats[key].ModifyBaseValue(value);
        }

        /// <summary>
        /// Runs regeneration once per second of game time, not once per frame.
        /// </summary>
        public void Tick()
        {
            _currentTick -= Time.deltaTime;
            if (!(_currentTick <= 0)) return;
            _currentTick = 1f;
            Regenerations();
        }

        /// <summary>
        /// Only living, non-skipped player units regenerate.
        /// </summary>
        private void Regenerations()
        {
            if (!UnitSelf.isPlayer)
                return;
            if (UnitSelf.dead)
                return;
            if (UnitSelf.skip)
                return;
            
            if (!LifePerSecond.Equals(0f))
                UnitSelf.Damageable.ModifyLifeSimple(LifePerSecond);
            
            if(!ManaPerSecond.Equals(0f))
                _mamaStat.ModifyCurrentValue(ManaPerSecond);
        }

        /// <summary>
        /// Scales a revived wave enemy. Life grows as (1.2 + worldId/50)^wave, with the wave capped
        /// at 2500 to bound the power, times boss ×15, a world multiplier, ×10 under
        /// ENEMIESMOVEFAST and the spawn count under ABSOLUTEUNIT. Example: world 1, wave 10, no
        /// boss or challenges gives 1.22^10 ≈ 7.3. Returns the resulting max life.
        /// </summary>
        public double ReviveEnemy(bool boss, int worldId = 1, int waveCount = 1, int maxWaveSpawnCount = 1)
        {
            var boostMonsters = UnitSelf.ChallengeController.IsChallengeActive(ChallengeType.ABSOLUTEUNIT) ? maxWaveSpawnCount : 1;
            var speedToKill = UnitSelf.ChallengeController.IsChallengeActive(ChallengeType.ENEMIESMOVEFAST) ? 10 : 1;
            var monsterBoost = boss ? 15 : 1;
            var worldMultiplier = GetWorldMulti(worldId);
            var waveCounterScale = waveCount * worldId;
            var waveBoostNoChallenges = waveCount * boostMonsters;
            
            // ScaleValue is applied to stats already scaled by earlier revives, so any effect of
            // repeat calls depends on Stat.ScaleValue.
            _stats["Avoid Ailments %"].ScaleValue(waveBoostNoChallenges + monsterBoost);
            _stats["#% increased Movement Speed"].ScaleValue(waveCount + monsterBoost);
            
            _stats["Regenerate #% of Life per second"].ScaleValue(GetWorldRegen(worldId));
            _stats["Regenerate #% of Mana per second"].ScaleValue(GetWorldRegen(worldId));
            
            var baseValue = Math.Pow(1.15f + (worldId / 50f), Math.Min(waveCount, 2500)) * monsterBoost * worldMultiplier * speedToKill * boostMonsters;
            var baseLife = Math.Pow(1.2f + (worldId / 50f), Math.Min(waveCount, 2500)) * monsterBoost * worldMultiplier * speedToKill * boostMonsters;
            
            // Each pool's current value is reset right after its maximum is scaled, so the unit
            // spawns at full.
            _stats["Life"].ScaleValue(baseLife * UnitSelf.LifeScale());
            _stats["Life"].ResetCurrentValue();
            
            _stats["Energy Shield"].ScaleValue(baseValue * UnitSelf.LifeScale());
            _stats["Energy Shield"].ResetCurrentValue();
            
            // Adding 100000 keeps enemy mana large at every wave.
            _stats["Mana"].ScaleValue(baseLife + 100000f);
            _stats["Mana"].ResetCurrentValue();

            if (UnitSelf.isBoss)
            {
                _stats["#% increased Movement Speed"].ScaleValue(50 + waveCount + worldId + monsterBoost);
                _stats["Blind Chance %"].ScaleValue(waveBoostNoChallenges + monsterBoost);
                _stats["Maim Chance %"].ScaleValue(waveBoostNoChallenges + monsterBoost);
                _stats["Block Chance %"].ScaleValue(waveBoostNoChallenges + monsterBoost);
            }
            
            // EnemyType is a flag set, so a unit with several elements gets each matching block.
            // Suppress Damage is scaled once per matching flag.
            if (UnitSelf.UnitSo.EnemyType.HasFlag(EnemyType.Physical))
            {
                _stats["Physical Damage"].ScaleValue(waveCounterScale * speedToKill + monsterBoost);
                _stats["Physical Resistance"].ScaleValue(waveBoostNoChallenges + monsterBoost);
                _stats["Suppress Damage %"].ScaleValue(waveBoostNoChallenges + monsterBoost);
                _stats["Bleed Chance %"].ScaleValue(waveBoostNoChallenges + monsterBoost);
            }
            
            if (UnitSelf.UnitSo.EnemyType.HasFlag(EnemyType.Fire))
            {
                _stats["Fire Damage"].ScaleValue(waveCounterScale * speedToKill + monsterBoost);
                _stats["Fire Resistance"].ScaleValue(waveBoostNoChallenges + monsterBoost);
                _stats["Suppress Damage %"].ScaleValue(waveBoostNoChallenges + monsterBoost);
                _stats["Ignite Chance %"].ScaleValue(waveBoostNoChallenges + monsterBoost);
            }
            
            if (UnitSelf.UnitSo.EnemyType.HasFlag(EnemyType.Cold))
            {
                _stats["Cold Damage"].ScaleValue(waveCounterScale * speedToKill + monsterBoost);
                _stats["Cold Resistance"].ScaleValue(waveBoostNoChallenges + monsterBoost);
                _stats["Suppress Damage %"].ScaleValue(waveBoostNoChallenges + monsterBoost);
                _stats["Freeze Chance %"].ScaleValue(waveBoostNoChallenges + monsterBoost);
            }
            
            if (UnitSelf.UnitSo.EnemyType.HasFlag(EnemyType.Lightning))
            {
                _stats["Lightning Damage"].ScaleValue(waveCounterScale * speedToKill + monsterBoost);
                _stats["Lightning Resistance"].ScaleValue(waveBoostNoChallenges + monsterBoost);
                _stats["Suppress Damage %"].ScaleValue(waveBoostNoChallenges + monsterBoost);
                _stats["Shock Chance %"].ScaleValue(waveBoostNoChallenges + monsterBoost);
            }
            
            if (UnitSelf.UnitSo.EnemyType.HasFlag(EnemyType.Chaos))
            {
                _stats["Chaos Damage"].ScaleValue(waveCounterScale * speedToKill + monsterBoost);
                _stats["Chaos Resistance"].ScaleValue(waveBoostNoChallenges + monsterBoost);
                _stats["Suppress Damage %"].ScaleValue(waveBoostNoChallenges + monsterBoost);
                _stats["Poison Chance %"].ScaleValue(waveBoostNoChallenges + monsterBoost);
            }
            
            return _stats["Life"].value;
        }
        
        /// <summary>
        /// Event version: no boss multiplier, the spawn count is always used as the multiplier, and
        /// damage and ailment values grow faster with world (×10 and 20 per world).
        /// </summary>
        public double ReviveEventEnemy(int worldId = 1, int waveCount = 1, int maxWaveSpawnCount = 1)
        {
            var speedToKill = UnitSelf.ChallengeController.IsChallengeActive(ChallengeType.ENEMIESMOVEFAST) ? 10 : 1;
            var worldMultiplier = GetWorldMulti(worldId);
            var waveCounterScale = waveCount * worldId * 10;
            var waveBoostNoChallenges = 20 * worldId + waveCount;
            var boostMonsters = maxWaveSpawnCount;

            _stats["Avoid Ailments %"].ScaleValue(waveBoostNoChallenges);
            _stats["#% increased Movement Speed"].ScaleValue(50 + waveCount + worldId);
            
            _stats["Regenerate #% of Life per second"].ScaleValue(GetWorldRegen(worldId));
            _stats["Regenerate #% of Mana per second"].ScaleValue(GetWorldRegen(worldId));
            
            var baseValue = Math.Pow(1.15f + (worldId / 50f), Math.Min(waveCount, 2500)) *  worldMultiplier * speedToKill * boostMonsters;
            var baseLife = Math.Pow(1.2f + (worldId / 50f), Math.Min(waveCount, 2500)) *  worldMultiplier * speedToKill * boostMonsters;
            
            _stats["Life"].ScaleValue(baseLife * UnitSelf.LifeScale());
            _stats["Life"].ResetCurrentValue();
            
            _stats["Energy Shield"].ScaleValue(baseValue * UnitSelf.LifeScale());
            _stats["Energy Shield"].ResetCurrentValue();
            
            _stats["Mana"].ScaleValue(baseLife + 100000f);
            _stats["Mana"].ResetCurrentValue();
            
            if (UnitSelf.isEventBoss)
            {
                _stats["Blind Chance %"].ScaleValue(waveBoostNoChallenges);
                _stats["Maim Chance %"].ScaleValue(waveBoostNoChallenges);
                _stats["Block Chance %"].ScaleValue(waveBoostNoChallenges);
            }
            
            if (UnitSelf.UnitSo.EnemyType.HasFlag(EnemyType.Physical))
            {
                _stats["Physical Damage"].ScaleValue(waveCounterScale * speedToKill);
                _stats["Physical Resistance"].ScaleValue(waveBoostNoChallenges);
                _stats["Suppress Damage %"].ScaleValue(waveBoostNoChallenges);
                _stats["Bleed Chance %"].ScaleValue(waveBoostNoChallenges);
            }
            
            if (UnitSelf.UnitSo.EnemyType.HasFlag(EnemyType.Fire))
            {
                _stats["Fire Damage"].ScaleValue(waveCounterScale * speedToKill);
                _stats["Fire Resistance"].ScaleValue(waveBoostNoChallenges);
                _stats["Suppress Damage %"].ScaleValue(waveBoostNoChallenges);
                _stats["Ignite Chance %"].ScaleValue(waveBoostNoChallenges);
            }
            
            if (UnitSelf.UnitSo.EnemyType.HasFlag(EnemyType.Cold))
            {
                _stats["Cold Damage"].ScaleValue(waveCounterScale * speedToKill);
                _stats["Cold Resistance"].ScaleValue(waveBoostNoChallenges);
                _stats["Suppress Damage %"].ScaleValue(waveBoostNoChallenges);
                _stats["Freeze Chance %"].ScaleValue(waveBoostNoChallenges);
            }
            
            if (UnitSelf.UnitSo.EnemyType.HasFlag(EnemyType.Lightning))
            {
                _stats["Lightning Damage"].ScaleValue(waveCounterScale * speedToKill);
                _stats["Lightning Resistance"].ScaleValue(waveBoostNoChallenges);
                _stats["Suppress Damage %"].ScaleValue(waveBoostNoChallenges);
                _stats["Shock Chance %"].ScaleValue(waveBoostNoChallenges);
            }
            
            if (UnitSelf.UnitSo.EnemyType.HasFlag(EnemyType.Chaos))
            {
                _stats["Chaos Damage"].ScaleValue(waveCounterScale * speedToKill);
                _stats["Chaos Resistance"].ScaleValue(waveBoostNoChallenges);
                _stats["Suppress Damage %"].ScaleValue(waveBoostNoChallenges);
                _stats["Poison Chance %"].ScaleValue(waveBoostNoChallenges);
            }

            return _stats["Life"].value;
        }

        /// <summary>
        /// Unknown worlds fall back to world 1 values.
        /// </summary>
        private double GetWorldRegen(int worldId)
        {
            return worldId switch
            {
                1 => 0.10f,
                2 => 0.7f,
                3 => 1.3f,
                4 => 5.4f,
                5 => 10.5f,
                6 => 21f,
                _ => 0.10f
            };
        }
        
        /// <summary>
        /// Triples with each world, 3^(worldId-1): world 4 gives 27. Unknown worlds give 1.
        /// </summary>
        private int GetWorldMulti(int worldId)
        {
            return worldId switch
            {
                1 => 1,
                2 => 3,
                3 => 9,
                4 => 27,
                5 => 81,
                6 => 243,
                _ => 1
            };
        }

        private bool IgnoreStats(string key)
        {
            return _ignoreStats.Contains(key);
        }
        
        /// <summary>
        /// Unlike ModifyStats, an unknown key throws KeyNotFoundException.
        /// </summary>
        public void OverrideStats(string key, float value)
        {
            if (IgnoreStats(key))
                return;
            _stats[key].OverrideBaseValue(value);
        }

        public void AddAbilityStats(Ability.Ability ability)
        {
            foreach (var item in ability.AbilityStats)
            {
                ModifyStats(item.id, item.value);
            }
        }

        public void RemoveAbilityStats(Ability.Ability ability)
        {
            foreach (var item in ability.AbilityStats)
            {
                ModifyStats(item.id, -item.value);
            }
        }
        
        public void AddEquipmentItemStats(EquipmentItem item)
        {
            foreach (var mod in item.implicitMods)
            {
                ModifyStats(mod.jsonStatReferenceId, mod.rolledValue);
            }

            foreach (var mod in item.prefixStats)
            {
                ModifyStats(mod.jsonStatReferenceId, mod.rolledValue);
            }

            foreach (var mod in item.suffixStats)
            {
                ModifyStats(mod.jsonStatReferenceId, mod.rolledValue);
            }
            
            foreach (var mod in item.corruptedStats)
            {
                ModifyStats(mod.jsonStatReferenceId, mod.rolledValue);
            }
            
            foreach (var mod in item.essenceStats)
            {
                ModifyStats(mod.jsonStatReferenceId, mod.rolledValue);
            }
        }
        
        public void RemoveEquipmentItemStats(EquipmentItem item)
        {
            foreach (var mod in item.implicitMods)
            {
                ModifyStats(mod.jsonStatReferenceId, -mod.rolledValue);
            }

            foreach (var mod in item.prefixStats)
            {
                ModifyStats(mod.jsonStatReferenceId, -mod.rolledValue);
            }

            foreach (var mod in item.suffixStats)
            {
                ModifyStats(mod.jsonStatReferenceId, -mod.rolledValue);
            }
            
            foreach (var mod in item.corruptedStats)
            {
                ModifyStats(mod.jsonStatReferenceId, -mod.rolledValue);
            }
            
            foreach (var mod in item.essenceStats)
            {
                ModifyStats(mod.jsonStatReferenceId, -mod.rolledValue);
            }
        }

        public void AddRunRewardModStats(JsonStatValue pickedRewardMod)
        {
            ModifyStats(pickedRewardMod.jsonStatReferenceId, pickedRewardMod.rolledValue);
        }

        public void AddWorldStats(StatSo[] stats)
        {
            foreach (var stat in stats)
                ModifyStats(stat.StatId, stat.StatValue);
        }

        /// <summary>
        /// Stats whose sprite name has no match get a null icon. Level always uses the character
        /// icon.
        /// </summary>
        public void SetStatIcon(Sprite[] abilityStatSprites, Sprite charIcon)
        {
            foreach (var stat in _stats)
                stat.Value.icon = abilityStatSprites.FirstOrDefault(x => x.name == stat.Value.statDefinition.spriteName);

            _stats["Level"].icon = charIcon;
        }

        public void SetStatDisplayNames(Dictionary<string, JsonStatRuntime> jsonStatsRuntime)
        {
            foreach (var stat in _stats.Where(stat => jsonStatsRuntime.ContainsKey(stat.Key)))
                stat.Value.displayName = jsonStatsRuntime[stat.Key].DisplayName;
        }

        public void AddRunEvent(List<RunEvent> runEvents)
        {
            foreach (var t in runEvents)
                ModifyStats(t.StatID, t.EventRoll);
        }

        public void RemoveRunEvent(List<RunEvent> runEvents)
        {
            foreach (var t in runEvents)
                ModifyStats(t.StatID, -t.EventRoll);
        }

        /// <summary>
        /// Called for challenge runs to scale movement speed up.
        /// </summary>
        public void InChallenge()
        {
            _stats["#% increased Movement Speed"].ScaleValue(300);
        }

        /// <summary>
        /// Subtracts class stats, which must match values added earlier through the same ids.
        /// </summary>
        public void RemoveClassStats(StatSo[] stats)
        {
            foreach (var stat in stats)
                ModifyStats(stat.StatId, -stat.StatValue);
        }
    }
}
