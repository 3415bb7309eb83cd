using System;
using System.Collections.Generic;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Scriptable.Components;
using Newtonsoft.Json;

namespace _ValsaDex.Scripts.Save
{
    /// <summary>
    /// Everything one save slot holds, written and read with Newtonsoft. A new state comes with
    /// every part and collection created and the current header, so each ISaveable handler only
    /// fills in its own part.
    /// </summary>
    [Serializable]
    public class SaveGameState
    {
        /// <summary>
        /// Required, so text without a header fails to deserialize instead of passing as a save of
        /// this game with the default identity.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public SaveHeader header;
        public DateTime lastSaveDateUTC;

        public GameManagerState gameManagerState;
        public SettingsState settingsState;
        public PassiveTreeState passiveTreeState;
        public Dictionary<int, PassiveTreeState> passiveTreeStatePerClass;
        public UnlocksState unlocksState;
        public LoadOuts loadOuts;
        public PlayerAssignedAbilities playerAssignedAbilities;

        public InventoryControllerState inventoryControllerState;
        public InventoryControllerState currencyControllerState;
        public InventoryControllerState abilityControllerState;
        public Dictionary<int, InventoryControllerState> AbilityControllerState;
        public Dictionary<int, InventoryControllerState> EquipmentControllerState;

        public Dictionary<string, BestiaryStats> BestiaryStatsMap;
        public Dictionary<ChallengeType, bool> ChallengeStatus;
        public Dictionary<int, WorldStats> WorldStatMap;
        public Dictionary<string, int> jsonStatRuntimeLevel;
        public Dictionary<string, bool> jsonStatRuntimeShowInReward;
        public List<int> ReadTutorials;

        /// <summary>
        /// No handler stamps the save time, so a state is dated when it is created: the state that
        /// RequestSave builds carries the time of that save. Loading replaces it with the saved one.
        /// </summary>
        public SaveGameState()
        {
            header = new SaveHeader();
            lastSaveDateUTC = DateTime.UtcNow;

            gameManagerState = new GameManagerState();
            settingsState = new SettingsState();
            passiveTreeState = new PassiveTreeState();
            passiveTreeStatePerClass = new Dictionary<int, PassiveTreeState>();
            unlocksState = new UnlocksState();
            loadOuts = new LoadOuts();
            playerAssignedAbilities = new PlayerAssignedAbilities();

            inventoryControllerState = new InventoryControllerState();
            currencyControllerState = new InventoryControllerState();
            abilityControllerState = new InventoryControllerState();
            AbilityControllerState = new Dictionary<int, InventoryControllerState>();
            EquipmentControllerState = new Dictionary<int, InventoryControllerState>();

            BestiaryStatsMap = new Dictionary<string, BestiaryStats>();
            ChallengeStatus = new Dictionary<ChallengeType, bool>();
            WorldStatMap = new Dictionary<int, WorldStats>();
            jsonStatRuntimeLevel = new Dictionary<string, int>();
            jsonStatRuntimeShowInReward = new Dictionary<string, bool>();
            ReadTutorials = new List<int>();
        }

        /// <summary>
        /// Identifies the game and the build that wrote the save. The import accepts only text
        /// whose title, alias and creator name match these, and loaders migrate saves whose
        /// BuildNumber is below the build that changed their data (the newest check is 15).
        /// </summary>
        [Serializable]
        public class SaveHeader
        {
            public int BuildNumber;
            public string Version;
            public string GameTitle;
            public string GameCreatorAlias;
            public string GameCreatorName;

            public SaveHeader()
            {
                BuildNumber = 15;
                Version = "0.15";
                GameTitle = "Path Of Survivors";
                GameCreatorAlias = "ValsaDex";
                GameCreatorName = "AlreLor";
            }
        }

        [Serializable]
        public class GameManagerState
        {
            public int totalSecondsPlayed;
            public int currentLevel;
            public float currentExp;
            public double gold;
            public double goldMax;
            public int worldIndex;
            public int manualControl;
            public DateTime saveSlotInitDate;
            public DateTime lastMaxDate;
            public Dictionary<RunMode, float> bestRunTime;
            public Dictionary<RunMode, string> bestRunStats;
            public bool musicEnabled;
            public bool sfxEnabled;

            public GameManagerState()
            {
                bestRunTime = new Dictionary<RunMode, float>();
                bestRunStats = new Dictionary<RunMode, string>();
            }
        }

        /// <summary>
        /// The settings window's control values: dropdown indexes and slider values.
        /// </summary>
        [Serializable]
        public class SettingsState
        {
            public int musicEnabled;
            public int sfxEnabled;
            public int fpsValue;
            public int confirmValue;
            public int damageValue;
            public int damageFlashValue;
            public int abilityVisualValue;
            public int globalMessageValue;
            public int resolutionValue;
            public int commonValue;
            public int magicValue;
            public int rareValue;
            public int epicValue;
            public int legendaryValue;
            public int fullScreenMode;
            public float masterVol;
            public float musicVol;
            public float sfxVol;
            public float damageScale;
            public float healthScale;
            public float speedScale;
            public float visualAlpha;
        }

        /// <summary>
        /// Node ids of a passive tree. The per-class trees use only nodesAllocated.
        /// </summary>
        [Serializable]
        public class PassiveTreeState
        {
            public List<int> currentClassList;
            public int currentMode;
            public int levelPoints;
            public int lifeTimePoints;
            public List<int> nodesAllocated;
            public List<int> nodesVisible;
            public List<int> nodesUnlockedForever;

            public PassiveTreeState()
            {
                currentClassList = new List<int>();
                nodesAllocated = new List<int>();
                nodesVisible = new List<int>();
                nodesUnlockedForever = new List<int>();
            }
        }

        [Serializable]
        public class UnlocksState
        {
            public List<string> unlocksCleared;
            public List<string> unlocksRewarded;
            public List<string> abilitiesRewarded;
            public List<int> worldRewarded;
            public List<int> worldCleared;

            public UnlocksState()
            {
                unlocksCleared = new List<string>();
                unlocksRewarded = new List<string>();
                abilitiesRewarded = new List<string>();
                worldRewarded = new List<int>();
                worldCleared = new List<int>();
            }
        }

        /// <summary>
        /// Named loadouts: skills, tree allocations and whole runs, each keyed by its name.
        /// </summary>
        [Serializable]
        public class LoadOuts
        {
            public Dictionary<string, PlayerAssignedAbilities> skillLoadOuts;
            public Dictionary<string, List<int>> treeLoadOuts;
            public Dictionary<string, RunLoadOut> runLoadOuts;

            public LoadOuts()
            {
                skillLoadOuts = new Dictionary<string, PlayerAssignedAbilities>();
                treeLoadOuts = new Dictionary<string, List<int>>();
                runLoadOuts = new Dictionary<string, RunLoadOut>();
            }

            /// <summary>
            /// A whole run: world, tree mode, class list, every allocated node and every assigned
            /// ability.
            /// </summary>
            [Serializable]
            public class RunLoadOut
            {
                public int worldIndex;
                public int currentMode;
                public List<int> currentClassList;
                public List<int> nodesAllocated;
                public PlayerAssignedAbilities playerAssignedAbilities;

                public RunLoadOut()
                {
                    currentClassList = new List<int>();
                    nodesAllocated = new List<int>();
                    playerAssignedAbilities = new PlayerAssignedAbilities();
                }
            }
        }

        /// <summary>
        /// Abilities and ability stats assigned to characters, each entry naming its character by
        /// the root node id of the character's class.
        /// </summary>
        [Serializable]
        public class PlayerAssignedAbilities
        {
            public List<AssignedAbilities> AssignedAbilitiesList;
            public List<AssignedAbilityStats> AssignedAbilityStatsList;

            public PlayerAssignedAbilities()
            {
                AssignedAbilitiesList = new List<AssignedAbilities>();
                AssignedAbilityStatsList = new List<AssignedAbilityStats>();
            }

            [Serializable]
            public class AssignedAbilities
            {
                public ushort PlayerID;
                public int AbilityIndex;
                public string AbilityID;
            }

            [Serializable]
            public class AssignedAbilityStats
            {
                public ushort PlayerID;
                public int AbilityIndex;
                public string AbilityID;
                public string AbilityStatID;
                public float AbilityReqLevel;
                public float AbilityReqValue;
            }
        }

        /// <summary>
        /// The items of one inventory or of one character's equipment. The main inventory's state
        /// also carries the level controller's attributes per character and its multiplier.
        /// </summary>
        [Serializable]
        public class InventoryControllerState
        {
            public List<InventoryItem> InventoryItems;
            public Dictionary<int, LevelController.AssignedAttributes> AttributesToUnitMap;
            public int Multiplier;

            public InventoryControllerState()
            {
                InventoryItems = new List<InventoryItem>();
                AttributesToUnitMap = new Dictionary<int, LevelController.AssignedAttributes>();
            }

            /// <summary>
            /// One item in its slot. type is "Equipment", "Currency", "Ability" or "Unidentified";
            /// the lock arrays hold one flag per mod slot, 15 as on the items.
            /// </summary>
            [Serializable]
            public class InventoryItem
            {
                public bool locked;
                public string guid;
                public int currentSlot;
                public int quantity;
                public string id;
                public string type;
                public int level;
                public int itemLevel;
                public Rarity rarity;
                public List<InventoryItemMods> mods;
                public double accumulatedGoldCost;
                public bool[] allSlotsLocked;
                public bool[] statLocked;

                public InventoryItem()
                {
                    mods = new List<InventoryItemMods>();
                    allSlotsLocked = new bool[15];
                    statLocked = new bool[15];
                }
            }

            /// <summary>
            /// One rolled mod: modType is "Implicit", "Prefix", "Suffix", "Corrupted" or "Essence",
            /// modIndex its place in that group and allModIndex its place among all the item's mods.
            /// </summary>
            [Serializable]
            public class InventoryItemMods
            {
                public string modType;
                public string modID;
                public string modStat;
                public int modStatValue;
                public int modIndex;
                public int allModIndex;
            }
        }
    }
}
