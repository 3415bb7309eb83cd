using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.World;
using _ValsaDex.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Lifetime record for one enemy type. Stored as doubles so the counts don't overflow and they
    /// format with "n0".
    /// </summary>
    public class BestiaryStats
    {
        public double regularKills;
        public double phenomenonKills;
        public double maxWave;
        public double clearedCount;

        public double TotalKills => regularKills + phenomenonKills;
        public bool Cleared => clearedCount > 0;
    }

    /// <summary>
    /// Runtime bestiary entry: one enemy unit, the world it was first found in, and its saved
    /// stats.
    /// </summary>
    public class BeastStatRuntime
    {
        public UnitSo Json;
        public int Level { get; }
        /// <summary>
        /// Order index given out in Init; it counts only the units that were accepted.
        /// </summary>
        public int Scalar { get; private set; }
        private readonly World _world;
        public int WorldId => _world.worldId;
        
        private  Color32 damageColor = new(85,255,89,255);
        private  Color32 defenceColor = new(255,81,69,255);
        private  Color32 resourceColor = new(255,255,85,255);
        private  Color32 utilityColor = new(144,144,144,255);
        private  Color32 uniqueColor = new(54,87,255,255);
        private  Color32 rareColor = new(240,112,255,255);

        public BestiaryStats BestiaryStats = new();

        public BeastStatRuntime(World world, UnitSo unit, int scalar)
        {
            Json = unit;
            _world = world;
            Scalar = scalar;
        }

        public void OnRegularKill()
        {
            BestiaryStats.regularKills++;
        }

        public void OnPhenomenonKill()
        {
            BestiaryStats.phenomenonKills++;
        }

        public string CurrentStatInfo()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();;
            stringBuilder.Append(ColorString(Json.UnitName, Color.white)).AppendLine();
            stringBuilder.Append("Element: ");
            var flag = false;
            if(Json.EnemyType.HasFlag(EnemyType.Physical))
            {
                stringBuilder.Append(ColorString(EnemyType.Physical.ToString(), GetTypeColor(EnemyType.Physical)));
                flag = true;
            }

            if(Json.EnemyType.HasFlag(EnemyType.Fire))
            {
                if(flag)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(ColorString(EnemyType.Fire.ToString(), GetTypeColor(EnemyType.Fire)));
                flag = true;
            }
            if(Json.EnemyType.HasFlag(EnemyType.Cold))
            {
                if(flag)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(ColorString(EnemyType.Cold.ToString(), GetTypeColor(EnemyType.Cold)));
                flag = true;
            }
            if(Json.EnemyType.HasFlag(EnemyType.Lightning))
            {
                if(flag)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(ColorString(EnemyType.Lightning.ToString(), GetTypeColor(EnemyType.Lightning)));
                flag = true;
            }
            if(Json.EnemyType.HasFlag(EnemyType.Chaos))
            {
                if(flag)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(ColorString(EnemyType.Chaos.ToString(), GetTypeColor(EnemyType.Chaos)));
            }
            
            // The second native world is always printed as 6, whichever world this is.
            stringBuilder.AppendLine().Append($"Native Worlds: {_world.worldId} & 6");
            stringBuilder.AppendLine().Append("Ability: ");
            for(var i = 0; i < Json.AbilitySo.Count; i++)
            {
                stringBuilder.Append(Json.AbilitySo[i].AbilityName);
                if(i < Json.AbilitySo.Count - 1)
                {
                    stringBuilder.Append(", ");
                }
            }

            stringBuilder.AppendLine().AppendLine();
            stringBuilder.Append($"Run Cleared Count: {BestiaryStats.clearedCount.ToString("n0")}").AppendLine();
            stringBuilder.Append($"Lifetime Total Kills: {BestiaryStats.TotalKills.ToString("n0")}").AppendLine();
            stringBuilder.Append($"Lifetime Phenomenon Kills: {BestiaryStats.phenomenonKills.ToString("n0")}").AppendLine();
            stringBuilder.Append($"Top Wave Cleared: {BestiaryStats.maxWave.ToString("n0")}").AppendLine();
            // Gold bonus shown equals maxWave percent, the same factor as 1 + maxWave/100 in the
            // multipliers. Wave 25 shows +25%.
            stringBuilder.Append($"Gold Multiplier: +{BestiaryStats.maxWave.ToString("n0")}%").AppendLine();
            // AP shown is five per top wave, so wave 25 gives +125.
            stringBuilder.Append($"AP Earned: +{(BestiaryStats.maxWave * 5).ToString("n0")}");

            return stringBuilder.ToString();
        }

        private string ColorString(string text, Color color)
        {
            return "<color=#"+ColorUtility.ToHtmlStringRGBA(color)+">"+text+"</color>";
        }
        
        private Color GetTypeColor(EnemyType jsonEnemyType)
        {
            switch(jsonEnemyType)
            {
                case EnemyType.None:
                    return Color.white;
                case EnemyType.Physical:
                    return utilityColor;
                case EnemyType.Fire:
                    return defenceColor;
                case EnemyType.Cold:
                    return uniqueColor;
                case EnemyType.Lightning:
                    return resourceColor;
                case EnemyType.Chaos:
                    return rareColor;
                default:
                    return Color.white;
            }
        }
        
        /// <summary>
        /// Each element flag gives immunity to that damage type and to its ailment. The two lists
        /// use the same flag order.
        /// </summary>
        public string Challenge()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append($"World {_world.worldId} Harsh Modifier are active").AppendLine();
            stringBuilder.Append("Immune to Damage from: ").AppendLine();
            var flag = false;
            if(Json.EnemyType.HasFlag(EnemyType.Physical))
            {
                stringBuilder.Append(ColorString(EnemyType.Physical.ToString(), GetTypeColor(EnemyType.Physical)));
                flag = true;
            }

            if(Json.EnemyType.HasFlag(EnemyType.Fire))
            {
                if(flag)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(ColorString(EnemyType.Fire.ToString(), GetTypeColor(EnemyType.Fire)));
                flag = true;
            }
            if(Json.EnemyType.HasFlag(EnemyType.Cold))
            {
                if(flag)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(ColorString(EnemyType.Cold.ToString(), GetTypeColor(EnemyType.Cold)));
                flag = true;
            }
            if(Json.EnemyType.HasFlag(EnemyType.Lightning))
            {
                if(flag)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(ColorString(EnemyType.Lightning.ToString(), GetTypeColor(EnemyType.Lightning)));
                flag = true;
            }
            if(Json.EnemyType.HasFlag(EnemyType.Chaos))
            {
                if(flag)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(ColorString(EnemyType.Chaos.ToString(), GetTypeColor(EnemyType.Chaos)));
            }
            stringBuilder.AppendLine().Append("Immune to Ailments: ").AppendLine();
            var flag2 = false;
            if(Json.EnemyType.HasFlag(EnemyType.Physical))
            {
                stringBuilder.Append(ColorString("Bleed", GetTypeColor(EnemyType.Physical)));
                flag2 = true;
            }

            if(Json.EnemyType.HasFlag(EnemyType.Fire))
            {
                if(flag2)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(ColorString("Ignite", GetTypeColor(EnemyType.Fire)));
                flag2 = true;
            }
            if(Json.EnemyType.HasFlag(EnemyType.Cold))
            {
                if(flag2)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(ColorString("Chill/Freeze", GetTypeColor(EnemyType.Cold)));
                flag2 = true;
            }
            if(Json.EnemyType.HasFlag(EnemyType.Lightning))
            {
                if(flag2)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(ColorString("Shock", GetTypeColor(EnemyType.Lightning)));
                flag2 = true;
            }
            if(Json.EnemyType.HasFlag(EnemyType.Chaos))
            {
                if(flag2)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(ColorString("Poison", GetTypeColor(EnemyType.Chaos)));
            }
            
            return stringBuilder.ToString();
        }

        public bool WaveCleared(int waveCount)
        {
            // Only a strictly higher wave counts as a record, so equal waves show no message and
            // return false.
            if (!(waveCount > BestiaryStats.maxWave)) return false;
            BestiaryStats.maxWave = waveCount;
            GlobalMessageManager.Instance.Show($"New Top Wave Cleared Record!\n{Json.UnitName}: Wave {waveCount}", 0f);
            return true;
        }
        
        public void OnWorldCleared()
        {
            BestiaryStats.clearedCount++;
        }
    }

    

    
    /// <summary>
    /// Builds the bestiary from rewarded worlds, tracks kills, and saves stats keyed by unit name.
    /// </summary>
    public class BestiaryManager : MonoBehaviour, ISaveable
    {
        [SerializeField] private TextMeshProUGUI goldMultiplier;
        [SerializeField] private Button challengeButton;
        [SerializeField] private UnlockableInfo unlockableInfStat;
        [SerializeField] private List<UnlockableButton> unlockableButtonsLockedStat;
        
        private Dictionary<string, BeastStatRuntime> _jsonStatsRuntime = new ();
        public Dictionary<string, BeastStatRuntime> Beasts => _jsonStatsRuntime;
        private GameStateSo _gameStateSo;
        private World[] _worlds;
        
        private UnlockManager _unlockManager;
        private BeastStatRuntime _lastSelectedStatRuntimeUnlock;
        private EnemyManager _enemyManager;
        private WorldController _worldController;
        
        public void Init(SaveLoadManager saveLoadManager, GameStateSo gameStateSo, UnlockManager unlockManager, World[] worlds, EnemyManager enemyManager)
        {
            _gameStateSo = gameStateSo;
            _unlockManager = unlockManager;
            _worlds = worlds;
            _enemyManager = enemyManager;
            _worldController = GetComponent<WorldController>();
            
            _jsonStatsRuntime = new Dictionary<string, BeastStatRuntime>();
            // Counts only accepted units, so with skipped units the indices stay contiguous (0, 1,
            // 2...).
            var scalar = 0;
            foreach (World world in _worlds)
            {
                if (!_unlockManager.WorldRewarded.Contains(world.worldId)) continue;
                foreach (var unit in world.enemyUnitSo)
                {
                    // A unit found in several worlds is kept once, tied to the first rewarded
                    // world in array order.
                    if (_jsonStatsRuntime.ContainsKey(unit.UnitName)) continue;
                    
                    // Units with no element aren't part of the bestiary.
                    if(unit.EnemyType == EnemyType.None) continue;

                    var beastRuntime = new BeastStatRuntime(world, unit,scalar);
                    scalar++;
                    _jsonStatsRuntime.Add(unit.UnitName, beastRuntime);

                }
            }
            
            // Must run after the dictionary is built; saved stats attach only to units that
            // already exist.
            Load(saveLoadManager);
            UpdateUIStatsUpgradeSlots();
        }

        public void UpdateUIStatsUpgradeSlots()
        {
            foreach (var unlockableButton in unlockableButtonsLockedStat)
            {
                unlockableButton.gameObject.SetActive(false);
            }

            // Each entry goes into the next free slot. Entries beyond the slot count get no
            // button.
            for (int listIndex = 0; listIndex < _jsonStatsRuntime.Count; listIndex++)
            {
                foreach (UnlockableButton slot in unlockableButtonsLockedStat)
                {
                    if (!slot.gameObject.activeSelf)
                    {
                        // ElementAt on a Dictionary rescans it each time, and slot order follows
                        // the dictionary's insertion order.
                        slot.Init(this,_jsonStatsRuntime.ElementAt(listIndex).Value);
                        slot.gameObject.SetActive(true);
                        break;
                    }
                }
            }

            UpdateGoldMultiplier();
        }

        private void UpdateGoldMultiplier()
        {
            goldMultiplier.text = "Gold Multiplier: x" + GetGoldMultiplier().ToString("f2");
        }

        private float GetGoldMultiplier()
        {
            var gold = 1f;
            foreach (var beasts in Beasts)
            {
                // Product of (1 + maxWave/100) over all beasts. Two beasts at waves 10 and 20 give
                // 1.1 × 1.2 = 1.32.
                gold *= (float) (1.0 + beasts.Value.BestiaryStats.maxWave / 100.0);
            }

            return gold;
        }
        
        public void UnitKill(UnitComponentManager enemyUnit)
        {
            // Kills of units not in the bestiary (no element, or from unrewarded worlds) are
            // ignored.
            if (!_jsonStatsRuntime.ContainsKey(enemyUnit.UnitSo.UnitName))
            {
                return;
            }
            
            if(enemyUnit.isEventBoss)
                _jsonStatsRuntime[enemyUnit.UnitSo.UnitName].OnPhenomenonKill();
            else
                _jsonStatsRuntime[enemyUnit.UnitSo.UnitName].OnRegularKill();

            // Refreshes the info panel live only when the killed unit is the one shown.
            if (_jsonStatsRuntime[enemyUnit.UnitSo.UnitName] == _lastSelectedStatRuntimeUnlock)
            {
                UpdateInfo(_lastSelectedStatRuntimeUnlock);
            }
        }

        public void UpdateInfo(BeastStatRuntime beastRuntime)
        {
            unlockableInfStat.UpdateInfo(beastRuntime);

            _lastSelectedStatRuntimeUnlock = beastRuntime;
            challengeButton.interactable = true;
        }

        public void Challenge()
        {
            if (_lastSelectedStatRuntimeUnlock == null)
            {
                TooltipUI.Instance.Show("Please select a unit!", 2f, null, false);
                return;
            }

            // worldId is 1-based, while WorldSelection takes a 0-based index.
            _worldController.WorldSelection(_lastSelectedStatRuntimeUnlock.WorldId - 1);
            _enemyManager.Challenge(_lastSelectedStatRuntimeUnlock);
        }
        
        #region Saving

        public void PrepareForSave(SaveGameState gameState)
        {
            var dict = new Dictionary<string, BestiaryStats>();
            foreach (var runtime in _jsonStatsRuntime)
            {
                dict.Add(runtime.Key,runtime.Value.BestiaryStats);
            }

            gameState.BestiaryStatsMap = dict;
        }
        
        private void Load(SaveLoadManager saveLoadManager)
        {
            saveLoadManager.RegisterHandler(this);
            if (saveLoadManager.IsNewGame)
            {
                return;
            }
            
            // Saved entries whose unit is no longer in the bestiary are skipped. Their stats are
            // lost at the next save.
            foreach (var stat in  saveLoadManager.SavedState.BestiaryStatsMap)
            {
                foreach (var world in _jsonStatsRuntime)
                {
                    if(stat.Key != world.Key) continue;
                    // The saved object is assigned by reference, replacing the fresh one.
                    world.Value.BestiaryStats = stat.Value;
                }
            }
        }
        
        #endregion
    }
}
