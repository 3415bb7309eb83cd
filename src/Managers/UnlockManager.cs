using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.Steam;
using _ValsaDex.Scripts.UI;
using _ValsaDex.Scripts.Unlocks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Keeps the unlock list in step with the menu: checks requirements, pays out rewards, gates
    /// buttons on what is unlocked and persists progress through ISaveable.
    /// </summary>
    public class UnlockManager : MonoBehaviour, ISaveable
    {
        [SerializeField] private UnlockableInfo unlockableInfo;
        [SerializeField] private List<UnlockableButton> unlockableButtonsLocked;
        [SerializeField] private List<Sprite> unlockableSprites;
        [SerializeField] private Button sharedTree;
        [SerializeField] private Button statPowerUpShop;
        [SerializeField] private Button bestiary;
        [SerializeField] private Button abilities;
        [SerializeField] private Button consumables;
        [SerializeField] private Button equipment;
        [SerializeField] private Button attributes;
        [SerializeField] private Button[] worldOneChallenges;
        [SerializeField] private Button[] worldTwoChallenges;
        [SerializeField] private Button[] worldThreeChallenges;
        [SerializeField] private Button[] worldFourChallenges;
        [SerializeField] private Button[] worldFiveChallenges;
        [SerializeField] private Button[] worldSixChallenges;
        [SerializeField] private Image[] worldClearedStars;
       
        /// <summary>
        /// Skip marks an unlock as finished. Completed and Open are rebuilt on every access, so
        /// callers get fresh copies.
        /// </summary>
        private List<Unlock> _unlocks = new List<Unlock>();
        private List<PassiveNode> _passiveNodes = new List<PassiveNode>();
        private List<Unlock> Completed => _unlocks.Where(x => x.Skip).ToList();
        private List<Unlock> Open => _unlocks.Where(x => !x.Skip).ToList();
        public List<string> AbilitiesRewarded { get; private set; } = new List<string>();
        public List<int> WorldRewarded { get; private set; } = new List<int>();
        public List<int> WorldCleared { get; private set; } = new List<int>();
        public List<string> AbilitiesStatRewarded { get; private set; } = new List<string>();

        public List<Unlock> Unlocks => _unlocks;

        private Dictionary<string, UnlockJson> _unlocksJson;
        private AbilitySo[] _abilitySos;
        private UnitComponentManager[] _playerUnits;
        private GameStateSo _gameStateSo;
        private PassiveTreeUI _passiveTreeUI;
        private int _currentPageCompleted;
        private int _currentPageOpen;
        private List<AbilityStatPerLevel> _abilityStats;
        private WorldController _worldController;
        private Unlock _lastSelectedUnlock;
        private HudManager _hudManager;
        private SetupRunController _setupController;
        private bool _isDemo;
        private AnalyticsManager _analyticsManager;
        private CraftOptionManager _craftOptionManager;
        private SteamHelper _steamHelper;
        private GameManager _gameManager;
           
           /// <summary>
           /// Must run before any event handler below. Every other method reads the lists and
           /// references set here.
           /// </summary>
           public void Init(GameManager gameManager,PassiveTreeUI passiveTreeUI, SaveLoadManager saveLoadManager, AbilitySo[] abilitySos,
        UnitComponentManager[] playerUnits, GameStateSo gameStateSo, WorldController worldController, HudManager hudManager, bool isDemo, AnalyticsManager analyticsManager, CraftOptionManager craftOptionManager, SteamHelper steamHelper)
        {
            _gameManager = gameManager;
            _isDemo = isDemo;
            _passiveTreeUI = passiveTreeUI;
            _unlocksJson = _passiveTreeUI.UnlockDefinitions;
            _passiveNodes = _passiveTreeUI.PassiveNodes;
            _abilityStats = _passiveTreeUI.AbilityStats;
            _abilitySos = abilitySos;
            _playerUnits = playerUnits;
            _gameStateSo = gameStateSo;
            _worldController = worldController;
            _hudManager = hudManager;
            _setupController = GetComponent<SetupRunController>();
            _analyticsManager = analyticsManager;
            _craftOptionManager = craftOptionManager;
            _steamHelper = steamHelper;
            
            // The reward lists are replaced rather than cleared. References handed out by an
            // earlier Init keep their old contents.
            _unlocks = new List<Unlock>();
            WorldRewarded = new List<int>();
            WorldCleared = new List<int>();
            AbilitiesStatRewarded = new List<string>();
            AbilitiesRewarded = new List<string>();
            // The definitions come from PassiveTreeUI and are shared, so their requirements are
            // reset first. Otherwise progress cleared in an earlier session would leak into the
            // new Unlock objects.
            foreach (var unlockJson in _unlocksJson.Values)
            {
                foreach (var requirement in unlockJson.requirements)
                {
                    requirement.Reset();
                }
                
                _unlocks.Add(new Unlock(unlockJson));
            }

            // Unlocks are initialised only after the whole list is built, so each one sees every
            // other unlock.
            foreach (var unlock in _unlocks)
            {
                unlock.Init(this, _passiveNodes, unlockableSprites, _abilitySos);
            }

            // Sorting by Cost sets the order of the menu buttons. Load looks unlocks up by ID, so
            // it can run after the sort.
            _unlocks = _unlocks.OrderBy(x => x.Cost).ToList();
            // Load must come before the UI refresh so that buttons and stars show the restored
            // state rather than a fresh one.
            Load(saveLoadManager);


            UpdateUISlots();
            Unfold();
            CheckForWorldCleared();
        }
           
           
           
           /// <summary>
           /// Overload without a SteamHelper. _steamHelper stays null, which is why every
           /// achievement check below is null-guarded.
           /// </summary>
           public void Init(GameManager gameManager,PassiveTreeUI passiveTreeUI, SaveLoadManager saveLoadManager, AbilitySo[] abilitySos,
               UnitComponentManager[] playerUnits, GameStateSo gameStateSo, WorldController worldController, HudManager hudManager, bool isDemo, AnalyticsManager analyticsManager, CraftOptionManager craftOptionManager)
        {
            _gameManager = gameManager;
            _isDemo = isDemo;
            _passiveTreeUI = passiveTreeUI;
            _unlocksJson = _passiveTreeUI.UnlockDefinitions;
            _passiveNodes = _passiveTreeUI.PassiveNodes;
            _abilityStats = _passiveTreeUI.AbilityStats;
            _abilitySos = abilitySos;
            _playerUnits = playerUnits;
            _gameStateSo = gameStateSo;
            _worldController = worldController;
            _hudManager = hudManager;
            _setupController = GetComponent<SetupRunController>();
            _analyticsManager = analyticsManager;
            _craftOptionManager = craftOptionManager;
            
            _unlocks = new List<Unlock>();
            foreach (var unlockJson in _unlocksJson.Values)
            {
                foreach (var requirement in unlockJson.requirements)
                {
                    requirement.Reset();
                }
                
                _unlocks.Add(new Unlock(unlockJson));
            }

            foreach (var unlock in _unlocks)
            {
                unlock.Init(this, _passiveNodes, unlockableSprites, _abilitySos);
            }
            
            _unlocks = _unlocks.OrderBy(x => x.Cost).ToList();
            Load(saveLoadManager);


            UpdateUISlots();
            Unfold();
            CheckForWorldCleared();
        }

        /// <summary>
        /// World ids are 1-based and star indexes 0-based. Star 0 lights up when world 1 is in
        /// WorldCleared, and uncleared worlds are tinted dark grey.
        /// </summary>
        private void CheckForWorldCleared()
        {
            for (int i = 0; i < worldClearedStars.Length; i++)
            {
                worldClearedStars[i].color = WorldCleared.Contains(i+1) ? Color.white : new Color32(60,60,60,255);
            }
        }

        /// <summary>
        /// The order of these guards matters. The demo check comes before the requirement check, so
        /// demo players get the demo message instead of requirement tooltips.
        /// </summary>
        public void OnPurchaseUnlockable()
        {
            if (_lastSelectedUnlock == null) return;
            if(_lastSelectedUnlock.Skip) return;
            if (IsDemo(_lastSelectedUnlock))
            {
                TooltipUI.Instance.Show("Not available in the demo version\n" +
                                        "Please get the full version of the game to unlock this\n" +
                                        "The save file will carry over", 5);
                InformationWindowUI.Instance.Show("Not available in the demo version\n" +
                                        "Please get the full version of the game to unlock this\n" +
                                        "The save file will carry over");
                
                return;
            }
            if (!IsAllCleared(_lastSelectedUnlock)) return;
            // Gold is checked against the total Cost here. Gold is then taken per requirement
            // below. With a cost of 500 and one requirement of gold 500, the player needs at least
            // 500 and ends with 500 less.
            if(_gameStateSo.Gold < _lastSelectedUnlock.Cost) return;
            // The reward is granted and the unlock is marked cleared and rewarded before gold is
            // deducted. From here on Skip is true, so a repeated click returns early.
            _lastSelectedUnlock.GiveReward();
            _lastSelectedUnlock.SetCleared();
            _lastSelectedUnlock.SetAllRewarded();
            _hudManager.OnUpdateHud();
            _analyticsManager.UnlockablePurchasedCustomEvent(_lastSelectedUnlock.ID);
            // Flushed at once so the purchase event is sent even if the run ends right after.
            _analyticsManager.ForceFlush();

            foreach (var requirement in _lastSelectedUnlock.Requirements)
            {
                if(requirement.gold != 0) _gameStateSo.ModifyGold((float)-requirement.gold);
            }
            
            // Refreshes the slots, gold-dependent craft options and menu buttons with the reduced
            // gold.
            UpdateUISlots();
            _craftOptionManager.OnGoldChanged();
            Unfold();

            // Buying one of these class unlocks ends the current run straight away, as a won run.
            switch (_lastSelectedUnlock.ID)
            {
                case "centaurUnlock":
                case "knightUnlock":
                case "assassinUnlock":
                case "mageUnlock":
                case "sorcererUnlock":
                    _gameManager.ForceEndRun(true);
                    break;
            }

            _gameManager.RunWinCelebration();

        }

        /// <summary>
        /// Returns true when the unlock is blocked. In the demo only the IDs listed here can be
        /// bought, and outside the demo nothing is blocked.
        /// </summary>
        private bool IsDemo(Unlock lastSelectedUnlock)
        {
            if (!_isDemo) return false;
            var demoStuffList = new List<string>();
            demoStuffList.Add("shockwave");
            demoStuffList.Add("shuriken");
            demoStuffList.Add("crossbone");
            demoStuffList.Add("bubble");
            demoStuffList.Add("nether");
            demoStuffList.Add("bladestorm");
            demoStuffList.Add("centaurUnlock");
            demoStuffList.Add("worldTwoUnlock");
            demoStuffList.Add("lightningground");
            demoStuffList.Add("beamfire");
            demoStuffList.Add("voidpulse");
            demoStuffList.Add("bullet");
            demoStuffList.Add("shadownova");
            demoStuffList.Add("knightUnlock");
            demoStuffList.Add("worldThreeUnlock");
            
            if (!demoStuffList.Contains(lastSelectedUnlock.ID)) return true;

             
            return false;
        }

        /// <summary>
        /// Updates the cleared flag of each requirement and shows a tooltip for each one that
        /// fails. Only a purchase calls it; refreshes use the silent IsAllClearedCheck.
        /// </summary>
        private bool IsAllCleared(Unlock lastSelectedUnlock)
        {
            if (lastSelectedUnlock.Skip) return true;

            foreach (var requirement in lastSelectedUnlock.Requirements)
            {
                if (requirement.minClassesUnlocked != 0)
                {
                    // A class counts as unlocked when its passive tree root node is unlocked for
                    // good. With a requirement of 2, at least two such root nodes are needed.
                    if (_passiveNodes.Count(x => x.IsRootNode && x.IsUnlockedForever ) >= requirement.minClassesUnlocked)
                    {
                        requirement.ClearMinClassesReached();
                    }
                    else
                    {
                        TooltipUI.Instance.Show("Need " + requirement.minClassesUnlocked + " or more " + "Classes Unlocked!",
                            5);
                    }
                }
                if (requirement.worldId != 0)
                {
                    if (WorldRewarded.Contains(requirement.worldId))
                    {
                        requirement.ClearWorldId();
                    }
                    else
                    {
                        TooltipUI.Instance.Show("Need World " + requirement.worldId + " Unlocked!",
                            5);
                    }
                }
                if (requirement.worldCleared != 0)
                {
                    if (WorldCleared.Contains(requirement.worldId))
                    {
                        requirement.ClearWorldIdOnce();
                    }
                    else
                    {
                        TooltipUI.Instance.Show("World " + requirement.worldId + " Must be cleared!",
                            5);
                    }
                }
                // Gold is the only requirement that can be un-cleared. It is reset whenever the
                // player's gold falls below the amount, so spending gold can hide an unlock that
                // was affordable before.
                if (requirement.gold != 0)
                {
                    if (_gameStateSo.Gold >= requirement.gold)
                    {
                        requirement.ClearGold();
                    }
                    else
                    {
                        requirement.ResetGold();
                        TooltipUI.Instance.Show("Not enough Gold!",
                            5);
                    }
                }
            }

            return lastSelectedUnlock.IsAllCleared();
        }

        /// <summary>
        /// Same evaluation as IsAllCleared but with no tooltips, for callers that only need the
        /// answer.
        /// </summary>
        public bool IsAllClearedCheck(Unlock lastSelectedUnlock)
        {
            if (lastSelectedUnlock.Skip) return true;
            foreach (var requirement in lastSelectedUnlock.Requirements)
            {
                if (requirement.minClassesUnlocked != 0)
                {
                    if (_passiveNodes.Count(x => x.IsRootNode && x.IsUnlockedForever ) >= requirement.minClassesUnlocked)
                    {
                        requirement.ClearMinClassesReached();
                    }
                }
                if (requirement.worldId != 0)
                {
                    if (WorldRewarded.Contains(requirement.worldId))
                    {
                        requirement.ClearWorldId();
                    }
                }
                if (requirement.worldCleared != 0)
                {
                    if (WorldCleared.Contains(requirement.worldId))
                    {
                        requirement.ClearWorldIdOnce();
                    }
                }
                if (requirement.gold != 0)
                {
                    if (_gameStateSo.Gold >= requirement.gold)
                    {
                        requirement.ClearGold();
                    }
                    else
                    {
                        requirement.ResetGold();
                    }
                }
            }

            return lastSelectedUnlock.IsAllCleared();
        }


        /// <summary>
        /// Hides every slot, then gives each unlock, in cost order, the first slot still hidden. If
        /// there are more unlocks than slots, the extra unlocks get no button.
        /// </summary>
        public void UpdateUISlots()
        {
            foreach (var unlockableButton in unlockableButtonsLocked)
            {
                unlockableButton.gameObject.SetActive(false);
            }

            for (int i = 0; i < _unlocks.Count; i++)
            {
                // The return value is ignored. The silent check only refreshes the requirement
                // flags before the button reads them.
                IsAllClearedCheck(_unlocks[i]);
                foreach (var unlockableButton in unlockableButtonsLocked)
                {
                    if (!unlockableButton.gameObject.activeSelf)
                    {
                        unlockableButton.Init(this, _unlocks[i]);
                        unlockableButton.gameObject.SetActive(true);
                        break;
                    }
                }    
            }
            
        }

        /// <summary>
        /// Called when a passive tree node is cleared. Unlocks that are finished or already
        /// unlocked are left alone. Class-count requirements are checked again because the cleared
        /// node may be a class root.
        /// </summary>
        public void OnNodeCleared(PassiveNode nodeToAward)
        {
            foreach (var unlock in _unlocks)
            {
                if (unlock.Skip || unlock.IsUnlocked) continue;
                foreach (var requirement in unlock.Requirements)
                {
                    
                    // Matches the requirement's node id against the cleared node's id.
                    if (requirement.specificTreeNode == nodeToAward.Id)
                    {
                        requirement.ClearSpecificNode();
                    }

                    if (requirement.minClassesUnlocked != 0 )
                    {
                        if (_passiveNodes.Count(x => x.IsRootNode && x.IsUnlockedForever ) >= requirement.minClassesUnlocked)
                        {
                            requirement.ClearMinClassesReached();
                        }
                    }

                }
            }

            CheckRewards();
        }

        

        /// <summary>
        /// Called once per second during a run. Only unlocks that still have an uncleared
        /// time-alive requirement are examined.
        /// </summary>
        public void OnOneSecondPassed()
        {
            
            foreach (var unlock in _unlocks)
            {
                if (unlock.Skip) continue;
                if (unlock.Requirements.Any(x => x.timeAlive != 0 && !x.timeAliveCleared))
                {
                    foreach (var requirement in unlock.Requirements)
                    {
                        // There are four cases: any class with no world, any class with a world, a
                        // given starting class with no world, and a given starting class in the
                        // current world. A world-bound requirement clears its world part together
                        // with its time part.
                        if (requirement.timeAliveWithUnit == 0 && requirement.timeAlive <= _gameStateSo.GameTime && requirement.worldId == 0)
                        {
                            requirement.ClearTimeAlive();
                            // Rewards are checked after each cleared requirement, so an unlock
                            // pays out within the same second its last requirement clears.
                            CheckRewards();
                        }else if (requirement.timeAliveWithUnit == 0 && requirement.timeAlive <= _gameStateSo.GameTime && requirement.worldId != 0 &&
                                  requirement.worldId == _worldController.CurrentWorld.worldId)
                        {
                            requirement.ClearWorldId();
                            requirement.ClearTimeAlive();
                            CheckRewards();
                        }else if (_passiveTreeUI.IsStartingClass(requirement.timeAliveWithUnit) &&
                                  requirement.timeAlive <= _gameStateSo.GameTime && requirement.worldId == 0)
                        {
                            requirement.ClearTimeAlive();
                            CheckRewards();
                        }else if (_passiveTreeUI.IsStartingClass(requirement.timeAliveWithUnit) &&
                                  requirement.timeAlive <= _gameStateSo.GameTime &&
                                  requirement.worldId == _worldController.CurrentWorld.worldId)
                        {
                            requirement.ClearWorldId();
                            requirement.ClearTimeAlive();
                            CheckRewards();
                        }

                        if (requirement.minClassesUnlocked != 0)
                        {
                            if (_passiveNodes.Count(x => x.IsRootNode && x.IsUnlockedForever ) >= requirement.minClassesUnlocked)
                            {
                                requirement.ClearMinClassesReached();
                                CheckRewards();
                            }
                        }
                        
                    }
                }

            }
        }

        /// <summary>
        /// Any requirement whose level is at or below the current level clears. A requirement with
        /// levelReached 0 also passes this comparison.
        /// </summary>
        public void OnLevelUp()
        {
            foreach (var unlock in _unlocks)
            {
                if (unlock.Skip) continue;
                if (unlock.Requirements.Any(x => x.levelReached != 0 && !x.levelCleared))
                {
                    foreach (var requirement in unlock.Requirements)
                    {
                        if (requirement.levelReached <= _gameStateSo.LevelCurrent)
                        {
                            requirement.ClearLevelReached();
                            CheckRewards();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Grants the reward of every unlock whose requirements are all cleared but that has not
        /// been bought. Only a purchase sets Skip, so this can run again for the same unlock.
        /// </summary>
        private void CheckRewards()
        {
            foreach (var unlock in _unlocks)
            {
                if (unlock.Skip) continue;
                if (!unlock.IsAllCleared()) continue;
                
                unlock.GiveReward();
            }
            
            UpdateUISlots();
            
        }
        
        

        /// <summary>
        /// Progress made during a run is dropped at its end, unless the unlock is fully cleared or
        /// already rewarded.
        /// </summary>
        public void EndRun()
        {
            foreach (var unlock in _unlocks)
            {
                if(unlock.Skip) continue;
                if(unlock.IsAllCleared() || unlock.IsRewarded) continue;
                unlock.Reset();
            }
        }

        /// <summary>
        /// The reward lists are stored by reference, not copied, so the save state and this manager
        /// share the same lists.
        /// </summary>
        public void PrepareForSave(SaveGameState gameState)
        {
            gameState.unlocksState.unlocksCleared = _unlocks.Where(x => x.IsUnlocked).Select(unlock => unlock.ID).ToList();
            gameState.unlocksState.unlocksRewarded = _unlocks.Where(x => x.IsRewarded).Select(unlock => unlock.ID).ToList();
            gameState.unlocksState.abilitiesRewarded = AbilitiesRewarded;
            gameState.unlocksState.worldRewarded = WorldRewarded;
            gameState.unlocksState.worldCleared = WorldCleared;
        }

        /// <summary>
        /// Registers for saving first, so even a new game gets persisted. A new game starts with
        /// world 1 and the sweep and support abilities.
        /// </summary>
        private void Load(SaveLoadManager saveLoadManager)
        {
            saveLoadManager.RegisterHandler(this);
            if (saveLoadManager.IsNewGame)
            {
                foreach (var unlock in _unlocks) unlock.Reset();
                RewardThisWorld(1);
                RewardThisAbility("sweep");
                RewardThisAbility("support");
                return;
            }
            
            // Saved IDs that no longer match an unlock are skipped through the null-conditional.
            foreach (var unlockCleared in saveLoadManager.SavedState.unlocksState.unlocksCleared)
            {
                _unlocks.FirstOrDefault(x => x.ID == unlockCleared)?.SetCleared();
            }
            
            foreach (var unlockRewarded in saveLoadManager.SavedState.unlocksState.unlocksRewarded)
            {
                _unlocks.FirstOrDefault(x => x.ID == unlockRewarded)?.SetAllRewarded();
            }
            AbilitiesRewarded = saveLoadManager.SavedState.unlocksState.abilitiesRewarded ;
            WorldRewarded = saveLoadManager.SavedState.unlocksState.worldRewarded;
            WorldCleared = saveLoadManager.SavedState.unlocksState.worldCleared;
            // Saves from builds before 7 lose these ability unlocks and their rewards, so the
            // player has to earn them again.
            if (saveLoadManager.SavedState.header.BuildNumber < 7)
            {
                foreach (var unlock in _unlocks)
                {
                    switch (unlock.ID)
                    {
                        case "bullet":
                        case "orb":
                        case "ricochet":
                        case "shuriken":
                        case "crossbone":
                        case "bubble":
                        case "swordthrow":
                        case "flare":
                        case "icespike":
                        case "saw":
                        case "flamethrower":
                        case "bolt":
                        case "snakeattack":
                        case "scorcharrow":
                        case "tornado":
                        case "boneswarm":
                        case "beamfire":
                        case "lightningground":
                        case "soulshatter":
                        case "nether":
                        case "agony":
                        case "shadownova":
                        case "obliterate":
                        case "voidpulse":
                            unlock.Reset();
                            break;
                    }
                }
                AbilitiesRewarded.Remove("bullet");
                AbilitiesRewarded.Remove("orb");
                AbilitiesRewarded.Remove("ricochet");
                AbilitiesRewarded.Remove("shuriken");
                AbilitiesRewarded.Remove("crossbone");
                AbilitiesRewarded.Remove("bubble");
                AbilitiesRewarded.Remove("swordthrow");
                AbilitiesRewarded.Remove("flare");
                AbilitiesRewarded.Remove("icespike");
                AbilitiesRewarded.Remove("saw");
                AbilitiesRewarded.Remove("flamethrower");
                AbilitiesRewarded.Remove("bolt");
                AbilitiesRewarded.Remove("snakeattack");
                AbilitiesRewarded.Remove("scorcharrow");
                AbilitiesRewarded.Remove("tornado");
                AbilitiesRewarded.Remove("boneswarm");
                AbilitiesRewarded.Remove("beamfire");
                AbilitiesRewarded.Remove("lightningground");
                AbilitiesRewarded.Remove("soulshatter");
                AbilitiesRewarded.Remove("nether");
                AbilitiesRewarded.Remove("agony");
                AbilitiesRewarded.Remove("shadownova");
                AbilitiesRewarded.Remove("obliterate");
                AbilitiesRewarded.Remove("voidpulse");
            }

            // An empty save list would leave nothing playable, so world 1 and sweep are granted
            // again.
            if (WorldRewarded.Count == 0)
            {
                RewardThisWorld(1);
            }

            if (AbilitiesRewarded.Count == 0)
            {
                RewardThisAbility("sweep");
            }

            // Saves before build 14 get support, and saves before build 15 treat every unlocked
            // world as cleared.
            if (saveLoadManager.SavedState.header.BuildNumber < 14)
            {
                RewardThisAbility("support");
            }
            
            if (saveLoadManager.SavedState.header.BuildNumber < 15)
            {
               // WorldCleared starts as a copy of WorldRewarded, so worlds unlocked later are not
               // marked cleared.
               WorldCleared = new List<int>(WorldRewarded);
            }
        }

        /// <summary>
        /// The page index never goes below 0.
        /// </summary>
        public void OnLeft(bool open)
        {
            if (open)
            {
                _currentPageOpen--;
                _currentPageOpen = Mathf.Max(0,_currentPageOpen);
            }
            else
            {
                _currentPageCompleted--;
                _currentPageCompleted = Mathf.Max(0,_currentPageCompleted);
            }
            UpdateUISlots();
        }

        public void OnRight(bool open)
        {
            if (open)
            {
                // Integer division: 25 open unlocks give a last page of 2, so pages 0 to 2.
                var lastPage = Open.Count / (10);
                _currentPageOpen++;
                _currentPageOpen = Mathf.Min(lastPage,_currentPageOpen);
            }
            else
            {
                var lastPage = Completed.Count / (10);
                _currentPageCompleted++;
                _currentPageCompleted = Mathf.Min(lastPage,_currentPageCompleted);
            }
            UpdateUISlots();
        }
        
        /// <summary>
        /// Refreshes every unlock's flags before the info panel shows the selection. The selection
        /// is also stored as the purchase target.
        /// </summary>
        public void UpdateInfo(Unlock unlock)
        {
            for (int i = 0; i < _unlocks.Count; i++)
            {
                IsAllClearedCheck(_unlocks[i]);
            }

            _lastSelectedUnlock = unlock;
            unlockableInfo.UpdateInfo(unlock);
        }

        /// <summary>
        /// First throws when the id has no match, so callers must pass a known id.
        /// </summary>
        public string GetAbilityName(string abilitySo)
        {
            return _abilitySos.First(x => x.AbilityID == abilitySo).AbilityName;
        }
        
        public string GetClassName(int timeAliveWithUnit)
        {
            return _playerUnits.First(x => x.UnitSo.RootNodeID == timeAliveWithUnit).UnitSo.UnitName;
        }

        private string GetAbilityStatName(string abilityStat)
        {
            return _unlocks.First(x => x.ID == abilityStat).Name;
        }

        /// <summary>
        /// Adds the stat without checking for duplicates. The achievement check runs before the
        /// optional message.
        /// </summary>
        public void RewardThisAbilityStat(string abilityStat, bool message = false)
        {
            AbilitiesStatRewarded.Add(abilityStat);
            if (_steamHelper != null) _steamHelper.CheckAchievements();
            if (message)
            {
                var title = "";
                title += "New Ability Stat Unlocked!\n";
                title += GetAbilityStatName(abilityStat);
                title += "\n" + _unlocks.First(x => x.ID == abilityStat).Description;
                InformationWindowUI.Instance.Show(title);
            }
        }
        
        /// <summary>
        /// The craft manager is told only when a message is shown, and the menu buttons are
        /// refreshed after every call.
        /// </summary>
        public void RewardThisAbility(string abilityId, bool message = false)
        {
            AbilitiesRewarded.Add(abilityId);
            if (_steamHelper != null) _steamHelper.CheckAchievements();
            if (message)
            {
                _craftOptionManager.RewardThisAbility(abilityId);
                var title = "";
                title += "New Ability Unlocked!\n";
                title += GetAbilityName(abilityId);
                title += "\nGo to the Ability Menu in the class Menu to craft it and equip it";
                InformationWindowUI.Instance.Show(title);
            }
            
            Unfold();
        }

        /// <summary>
        /// Matches player units by display name, not by id. Each starting class maps to a fixed
        /// slot index from 0 to 5 in the run setup.
        /// </summary>
        public void RewardThisClass(string passiveNodeNodeName, bool message )
        {
            if (_steamHelper != null) _steamHelper.CheckAchievements();
            if (message)
            {
                var title = "";
                title += "New Class Unlocked!\n";
                title += passiveNodeNodeName;
                InformationWindowUI.Instance.Show(title);
            }
            foreach (var unit in _playerUnits)
            {
                if(unit.UnitSo.UnitName != passiveNodeNodeName) continue;
                unit.isUnlockedForever = true;
                    
                switch (unit.UnitSo.StartingClasses)
                {
                    case StartingClasses.Assassin:
                        _setupController.SetClassAsPlayable(0);
                        break;
                    case StartingClasses.Knight:
                        _setupController.SetClassAsPlayable(1);
                        break;
                    case StartingClasses.Centaur:
                        _setupController.SetClassAsPlayable(2);
                        break;
                    case StartingClasses.Warrior:
                        _setupController.SetClassAsPlayable(3);
                        break;
                    case StartingClasses.Sorcerer:
                        _setupController.SetClassAsPlayable(4);
                        break;
                    case StartingClasses.Mage:
                        _setupController.SetClassAsPlayable(5);
                        break;
                }
            }
            
            Unfold();
        }

        /// <summary>
        /// Enables each menu button only once the unlock that gates it has been bought. Locked
        /// buttons show what has to be bought instead of their own label.
        /// </summary>
        private void Unfold()
        {
            foreach (var unlock in _unlocks)
            {
                
                if (unlock.ID == "centaurUnlock")
                {
                    statPowerUpShop.interactable = unlock.Skip;
                }
                
                if (unlock.ID == "knightUnlock")
                {
                    bestiary.interactable = unlock.Skip;
                    
                }
                
                if (unlock.ID == "assassinUnlock")
                {
                    sharedTree.interactable = unlock.Skip;
                }
                
                if (unlock.ID == "shuriken")
                {
                    abilities.interactable = unlock.Skip;
                    if (!unlock.Skip)
                    {
                        abilities.transform.GetComponentInChildren<TextMeshProUGUI>().text = "Unlock Ping Pong Shuriken Ability";
                    }
                    else
                    {
                        abilities.transform.GetComponentInChildren<TextMeshProUGUI>().text = "Ability";
                    }
                    
                }
                
                if (unlock.ID == "bubble")
                {
                    equipment.interactable = unlock.Skip;
                    if (!unlock.Skip)
                    {
                        equipment.transform.GetComponentInChildren<TextMeshProUGUI>().text = "Unlock Bubble Ability";
                    }
                    else
                    {
                        equipment.transform.GetComponentInChildren<TextMeshProUGUI>().text = "Equipment";
                    }
                }
                
                if (unlock.ID == "nether")
                {
                    consumables.interactable = unlock.Skip;
                    if (!unlock.Skip)
                    {
                        consumables.transform.GetComponentInChildren<TextMeshProUGUI>().text = "Unlock Nether Ground Ability";
                    }
                    else
                    {
                        consumables.transform.GetComponentInChildren<TextMeshProUGUI>().text = "Consumables";
                    }
                }
                
                if (unlock.ID == "worldTwoUnlock")
                {
                    attributes.interactable = unlock.Skip;
                    if (!unlock.Skip)
                    {
                        attributes.transform.GetComponentInChildren<TextMeshProUGUI>().text = "Unlock World 2";
                    }
                    else
                    {
                        attributes.transform.GetComponentInChildren<TextMeshProUGUI>().text = "Attributes";
                    }
                }
                
            }
            
            // World 1 challenges are gated by the crossbone ability. The other worlds' challenges
            // are gated by the world being unlocked.
            foreach (var challenge in worldOneChallenges)
            {
                challenge.interactable = AbilitiesRewarded.Contains("crossbone");
            }
            
            foreach (var challenge in worldTwoChallenges)
            {
                challenge.interactable = WorldRewarded.Contains(2);
            }
            
            foreach (var challenge in worldThreeChallenges)
            {
                challenge.interactable = WorldRewarded.Contains(3);
            }
            
            foreach (var challenge in worldFourChallenges)
            {
                challenge.interactable = WorldRewarded.Contains(4);
            }
            
            foreach (var challenge in worldFiveChallenges)
            {
                challenge.interactable = WorldRewarded.Contains(5);
            }
            
            foreach (var challenge in worldSixChallenges)
            {
                challenge.interactable = WorldRewarded.Contains(6);
            }
        }

        /// <summary>
        /// Updates the world picker before the achievement check and message. Adding the same id
        /// twice leaves a duplicate in the list.
        /// </summary>
        public void RewardThisWorld(int worldId, bool message = false)
        {
            WorldRewarded.Add(worldId);
            _worldController.UpdateWorldOptions(WorldRewarded);
            if (_steamHelper != null) _steamHelper.CheckAchievements();
            if (message)
            {
                var title = "";
                title += "New World Unlocked!\n";
                title += "World " + worldId;
                InformationWindowUI.Instance.Show(title);
            }
            Unfold();
        }

        /// <summary>
        /// First throws when no passive node has this id.
        /// </summary>
        public bool IsClassUnlocked(ushort rootNodeID)
        {
            return _passiveNodes.First(x => x.Id == rootNodeID).IsUnlockedForever;
        }

        public bool CanBePurchased(Unlock unlock)
        {
            if (unlock.Skip) return false;
            return IsAllClearedCheck(unlock);
        }

        /// <summary>
        /// Ignores worlds that are already recorded, so the list holds no duplicates from this
        /// path.
        /// </summary>
        public void OnWorldCleared(int worldId)
        {
            if(WorldCleared.Contains(worldId)) return;
            WorldCleared.Add(worldId);
            CheckForWorldCleared();
        }
    }
}
