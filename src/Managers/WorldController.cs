using System;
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
    /// Per-world counters kept as double so they serialize into the saved WorldStatMap as-is;
    /// maxWave holds the highest wave cleared, 0 before any clear.
    /// </summary>
    public class WorldStats
    {
        public double regularKills;
        public double phenomenonKills;
        public double maxWave;

        public double TotalKills => regularKills + phenomenonKills;
    }

    /// <summary>
    /// Pairs a World asset with its live stats; the WorldStats reference is replaced wholesale when
    /// saved stats are loaded.
    /// </summary>
    public class WorldStatRuntime
    {
        public World World;
        public WorldStats WorldStats = new WorldStats();

        public WorldStatRuntime(World world)
        {
            World = world;
        }

        public void OnRegularKill()
        {
            WorldStats.regularKills++;
        }

        public void OnPhenomenonKill()
        {
            WorldStats.phenomenonKills++;
        }

        /// <summary>
        /// Records a new best only when waveCount is strictly greater, so clearing the same wave
        /// again shows no message and returns false.
        /// </summary>
        public bool WaveCleared(int waveCount)
        {
            if (waveCount > WorldStats.maxWave)
            {
                WorldStats.maxWave = waveCount;
                GlobalMessageManager.Instance.Show($"New Top Wave Cleared Record!\nWorld {World.worldId}: Wave {waveCount}", 0);
                return true;
            }
            return false;
        }
    }
    
    public class WorldController : MonoBehaviour, ISaveable
    {
        [SerializeField] private Button[] worldButtons;
        [SerializeField] private TextMeshProUGUI[] buttonTexts;
        [SerializeField] private TextMeshProUGUI winConditionPercentText;
        [SerializeField] private GameStateSo gameStateSo;
        public int WorldIndex { get; private set; }
        private World[] _worlds;
        /// <summary>
        /// Keyed by worldId, not by array position; WaveCleared(worldId, ...) throws if the id has
        /// no entry.
        /// </summary>
        public Dictionary<int, WorldStatRuntime> Worlds => _jsonStatsRuntime;

        private Dictionary<int, WorldStatRuntime>
            _jsonStatsRuntime = new Dictionary<int, WorldStatRuntime>();

        private SetupRunController _setupController;
        private UnitComponentManager[] _players;
        public event Action<int> OnWorldChanged;
        
        public World CurrentWorld => _worlds[WorldIndex];
        private void Awake()
        {
            _setupController = GetComponent<SetupRunController>();
        }

        /// <summary>
        /// Rebuilds the stats map from scratch, so any stats gathered before a second call are
        /// dropped unless they were saved first.
        /// </summary>
        public void Init(int worldIndex, World[] worlds, SaveLoadManager saveLoadManager, ref UnitComponentManager[] unitComponentManagers)
        {
            WorldIndex = worldIndex;
            _worlds = worlds;
            _players = unitComponentManagers;
            _jsonStatsRuntime = new Dictionary<int, WorldStatRuntime>();

            var rewarded = saveLoadManager.SavedState.unlocksState.worldRewarded;
            // An empty reward list still unlocks world 1, so the first world button is always
            // shown.
            if (rewarded.Count == 0)
            {
                rewarded.Add(1);
            }
            
            var verifiedOptions = new List<TMP_Dropdown.OptionData>();
            foreach (var world in worlds)
            {
                if (rewarded.Contains(world.worldId))
                {
                    verifiedOptions.Add(new TMP_Dropdown.OptionData(world.worldName));
                }
            }

            foreach (var button in worldButtons)
            {
                button.gameObject.SetActive(false);
                // Child 3 of each button acts as the highlight overlay; it is turned on for every
                // button and turned off only for the selected one.
                button.transform.GetChild(3).gameObject.SetActive(true);
            }

            // Buttons are revealed by count, not by id: with 3 rewarded worlds, the first 3
            // buttons show whatever ids those are. The count must not exceed worldButtons.Length.
            for (var i = 0; i < rewarded.Count; i++)
            {
                worldButtons[i].gameObject.SetActive(true);
            }
            
            foreach (var world in worlds)
            {
                var run = new WorldStatRuntime(world);
                _jsonStatsRuntime.Add(world.worldId, run);
            }
            worldButtons[WorldIndex].transform.GetChild(3).gameObject.SetActive(false);
            // Load must run after the map is filled, since it only overwrites entries that already
            // exist; saved ids with no matching world are ignored.
            Load(saveLoadManager);
            UpdateWorldStats();
        }

        private void UpdateWorldStats()
        {
            foreach (var world in _jsonStatsRuntime)
            {
                // Assumes worldIds start at 1 and are contiguous; worldId 3 writes to
                // buttonTexts[2].
                buttonTexts[world.Key-1].text = $"{world.Key} - {world.Value.World.worldName}\nTop Wave: {world.Value.WorldStats.maxWave:n0}";
            }
        }

        public void WorldSelection(int index)
        {
            WorldIndex = index;
            OnWorldChanged?.Invoke(index);
            foreach (var button in worldButtons)
            {
                button.transform.GetChild(3).gameObject.SetActive(true);
            }
            worldButtons[WorldIndex].transform.GetChild(3).gameObject.SetActive(false);
            // Lazily resolves the setup controller in case this runs before Awake.
            if (_setupController is null)
            {
                _setupController = GetComponent<SetupRunController>();
            }
        }

        public void UpdateWorldOptions(List<int> worldRewarded)
        {
            // Called before Init has run, the method has nothing to build buttons from, so it
            // returns.
            if (_worlds == null)
            {
                return;
            }
            var verifiedOptions = new List<TMP_Dropdown.OptionData>();
            foreach (var world in _worlds)
            {
                if (worldRewarded.Contains(world.worldId))
                {
                    verifiedOptions.Add(new TMP_Dropdown.OptionData(world.worldName));
                }
            }

            foreach (var button in worldButtons)
            {
                button.gameObject.SetActive(false);
                button.transform.GetChild(3).gameObject.SetActive(true);
            }

            for (var i = 0; i < worldRewarded.Count; i++)
            {
                worldButtons[i].gameObject.SetActive(true);
            }

            worldButtons[WorldIndex].transform.GetChild(3).gameObject.SetActive(false);
        }

        public void ForceRunLoadOut(SaveGameState.LoadOuts.RunLoadOut runLoad)
        {
            WorldSelection(runLoad.worldIndex);
        }

        public string GetWorldName(int runLoadWorldIndex)
        {
            return _worlds.First(x => x.worldId == runLoadWorldIndex).worldName;
        }

        public void PrepareForSave(SaveGameState gameState)
        {
            // Copies references into a fresh dictionary, so the saved map shares the live
            // WorldStats objects.
            var newDic = new Dictionary<int, WorldStats>();
            foreach (var worldStatComp in _jsonStatsRuntime)
            {
                newDic.Add(worldStatComp.Key, worldStatComp.Value.WorldStats);
            }
            gameState.WorldStatMap = newDic;
        }

        private void Load(SaveLoadManager saveLoadManager)
        {
            saveLoadManager.RegisterHandler(this);
            if (saveLoadManager.IsNewGame)
            {
                return;
            }
            foreach (var savedWorldStat in saveLoadManager.SavedState.WorldStatMap)
            {
                foreach (var worldStatComponent in _jsonStatsRuntime)
                {
                    if (savedWorldStat.Key == worldStatComponent.Key)
                    {
                        worldStatComponent.Value.WorldStats = savedWorldStat.Value;
                    }
                }
            }
        }

        public bool WaveCleared(int worldId, int waveCount)
        {
            var result = Worlds[worldId].WaveCleared(waveCount);
            UpdateWorldStats();
            return result;
        }

        public void UpdateWinConditionPercent()
        {
            // Clamped to 100%; e.g. 900 s played of a 1200 s target shows "75%", and 1500 s shows
            // "100%".
            var percent = Math.Min(1d, gameStateSo.GameTime / WorldRunCompletedSeconds()) * 100;
            winConditionPercentText.text = percent.ToString("f0") + "%";
        }

        /// <summary>
        /// Each player's "Quicker Win Condition" stat subtracts whole seconds; e.g. 20 minutes with
        /// reductions of 30 and 15 gives 1200 - 45 = 1155. Every player must have that stat key.
        /// </summary>
        private int WorldRunCompletedSeconds()
        {
            var timeReduction = 0;
            foreach (var player in _players)
            {
                timeReduction +=
                    (int)player.StatController.StatsDict["Quicker Win Condition"].value;
            }
            var worldRunCompletedSeconds = CurrentWorld.runCompletedMinutes * 60 - timeReduction;
            return worldRunCompletedSeconds;
        }
    }
}
