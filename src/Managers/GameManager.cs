using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Input;
using _ValsaDex.Scripts.Interfaces;
using _ValsaDex.Scripts.LoadOut;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.World;
using _ValsaDex.Scripts.Steam;
using _ValsaDex.Scripts.UI;
using Cinemachine;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

namespace _ValsaDex.Scripts.Managers
{
    public class GameManager : MonoBehaviour, ISaveable
    {
        [SerializeField] private float timeScale = 1;
        [SerializeField] private bool isDemo;
        [SerializeField] private GameStateSo gameStateSo;
        [SerializeField] private UnitComponentManager unitPrefab;
        [SerializeField] private GameObject miscPrefab;
        [SerializeField] private PassiveTreeUI passiveTreeUIPrefab;
        [SerializeField] private AudioManager audioManager;
        [SerializeField] private TooltipUI tooltipUIPrefab;
        [SerializeField] private GameObject globalMessageWindowUIPrefab;
        [SerializeField] private GameObject confirmationMessageWindowUIPrefab;
        [SerializeField] private GameObject informationMessageWindowUIPrefab;
        [SerializeField] private InputReaderSo inputReaderSo;
        [SerializeField] private World[] worlds;
        [SerializeField] private UnitSo[] playerUnitSo;
        [SerializeField] private GameObject steamHelper;
        [SerializeField] private int maxPlayerSpawn = 1;
        [SerializeField] private DamagePopupManager damagePopupManager;
        [SerializeField] private GameObject menuBackgroundPrefab;
        private SaveLoadManager _saveLoadManager;
        private HudManager _hud;
        private GameObject _menuBackground;

        private GameObject[] _world;
        private GameObject _misc;
        private PassiveTreeUI _passiveTreeUI;
        private CharacterPassiveTree _characterPassiveTree;
        private ItemController _itemController;
        private AbilityController _abilityController;
        private CurrencyController _currencyController;
        private LevelController _levelController;
        private WorldController _worldController;
        private AbilityStatManager _abilityStatManager;
        private DamagePopupManager _damagePopupManager;
        private UnlockManager _unlockManager;
        private LoadOutManager _loadOutManager;
        private CraftOptionManager _craftOptionManager;
        private LeaderboardUIManager _leaderboardUIManager;
        private ChallengeController _challengeController;
        private GameObject _globalMessage;
        private GameObject _confirmationMessage;
        private GameObject _informationMessage;
        private TooltipUI _tooltipUI;
        private PlayerInput _playerInput;
        private InputHandler _inputHandler;
        private SettingsManager _settingsManager;
        private RunEventManager _runEventManager;
        private AudioManager _audioManager;
        private ConfigureClassUI _configureClassUI;

        private UnitComponentManager[] _playerUnits;

        public bool InMenu { get; private set; }
        private DateTime _saveSlotInitDate = DateTime.UtcNow;
        private DateTime _lastMaxDate = DateTime.UtcNow;
        private Dictionary<RunMode, string> _bestRunStats = new();
        private Dictionary<RunMode, float> _bestRunTime = new();
        private CinemachineVirtualCamera _vCam;
        private ITick[] _ticks;

        private bool _runInProgress;

        private PassiveNode _nodeToAward;
        private List<PassiveNode> _nodesToAward;
        private Dictionary<int, List<PassiveNode>> _characterNodesToAllocate;
        public EnemyManager EnemyManager { get; private set; }

        private float _oneSecondTimeFloat = 1;
        private float _thirtySecondTimeFloat;
        private bool _pause;
        private int _worldIndex;
        private bool _gameLoaded;
        private bool _winCondition;
        public event Action OnUpdateHud;
        public int _manualControlUnit = 50986;
        private GameObject celebrationInstance;
        private SteamHelper _steamHelper;
        private int _nullNodeClearedCount;
        private AnalyticsManager _analyticsManager;
        private TutorialManager _tutorialManager;
        private RunStatController _runStatController;
        private bool _escapePause;
        private BestiaryManager _bestiaryManager;
        private Camera _camera;

        private void OnValidate()
        {
        }

        private void Awake()
        {
            OnGameAwake();
        }

        private void Start()
        {
            OnGameStart();
        }

        public void Reload(ESaveSlot slot)
        {
            // Time is frozen for the whole reload and set back to 1 afterwards, even if the reload
            // throws.
            Time.timeScale = (timeScale = 0);
            try
            {
                if (_runInProgress)
                {
                    // An active run is ended first so that run state is torn down before the save
                    // is reloaded.
                    ForceEndRun();
                }

                gameStateSo.OnGameColdStartReset();
                _audioManager.Init(_saveLoadManager);
                Load(_saveLoadManager);
                Application.targetFrameRate = 180;
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                _nodesToAward = new List<PassiveNode>();
                foreach (var characterNodes in _characterNodesToAllocate.Values)
                {
                    characterNodes.Clear();
                }
                
                // The loop runs over worlds.Length, which assumes _world was built in OnGameStart
                // with that same length.
                for(var i = 0; i < worlds.Length; i++)
                {
                    _world[i].SetActive(false);
                }

                _passiveTreeUI.Init(_playerUnits, _saveLoadManager, inputReaderSo);
                for (var i = 0; i < _playerUnits.Length; i++)
                {
                    var unit = _playerUnits[i];
                    // Only the unit whose root node matches gets its forever-unlock flag and
                    // reloads its abilities and equipment. Units with no matching node keep their
                    // previous state.
                    foreach (var passiveNode in _passiveTreeUI.PassiveNodes)
                    {
                        if (passiveNode.Id != unit.UnitSo.RootNodeID)
                        {
                            continue;
                        }

                        unit.isUnlockedForever = passiveNode.IsUnlockedForever;
                        unit.AbilityManager.Reload();
                        unit.EquipmentManager.Reload();
                    }
                }

                _characterPassiveTree.Init(_playerUnits, _saveLoadManager, inputReaderSo, _levelController, _passiveTreeUI);
                _unlockManager.Init(this, _passiveTreeUI, _saveLoadManager, gameStateSo.AbilitySos.ToArray(), _playerUnits, gameStateSo, _worldController, _hud, isDemo, _analyticsManager, _craftOptionManager, _steamHelper);
                _craftOptionManager.Init(_passiveTreeUI, _saveLoadManager, gameStateSo, _itemController, _abilityController, gameStateSo.AbilitySos.ToArray(), _unlockManager, AddAllNodesStatsFromAllTree, RemoveAllNodesStatsFromAllTree, _abilityStatManager.OnStartRun, ref _playerUnits, _levelController, _currencyController);
                _worldController.Init(_worldIndex, worlds, _saveLoadManager, ref _playerUnits);
                _challengeController.Init(_saveLoadManager, EnemyManager);
                _configureClassUI.Init(ref _playerUnits, gameStateSo.AbilitySos.ToArray(), _passiveTreeUI.AbilityStats);
                _itemController.Init(_passiveTreeUI, _saveLoadManager, ref _playerUnits, _craftOptionManager, gameStateSo);
                _abilityController.Init(_passiveTreeUI, _saveLoadManager, ref _playerUnits, gameStateSo.AbilitySos.ToArray(), _unlockManager, _craftOptionManager, gameStateSo);
                _currencyController.Init(_passiveTreeUI, _saveLoadManager, _abilityController, _itemController, _craftOptionManager, ref _playerUnits, _levelController, gameStateSo);
                _levelController.Init(_passiveTreeUI, _itemController, _saveLoadManager, ref _playerUnits, _configureClassUI, _abilityController, _craftOptionManager, _currencyController, _unlockManager);
                _settingsManager.Init(_saveLoadManager, _damagePopupManager, ref _playerUnits, EnemyManager, _misc.GetComponentInChildren<ChromaticVolumeController>(), _abilityStatManager);
                _bestiaryManager.Init(_saveLoadManager, gameStateSo, _unlockManager, worlds, EnemyManager);
                _passiveTreeUI.GoToMenu(_saveLoadManager.IsNewGame);
                _loadOutManager.Init(_saveLoadManager, gameStateSo.AbilitySos.ToArray(), _unlockManager, _playerUnits);
                _tutorialManager.Init(_saveLoadManager);
                WebGLCallouts();
                SteamCallouts();

                // Saves written before build 7 get their tree cleaned after all systems are
                // initialised.
                if (_saveLoadManager.SavedState.header.BuildNumber < 7)
                {
                    _passiveTreeUI.CleanTree();
                }

                // The loaded flag is set only after every Init has succeeded. If any step throws,
                // _gameLoaded stays false and Update does nothing.
                _saveLoadManager.GameLoaded();
                _gameLoaded = true;
                _passiveTreeUI.UiController.OnGameFullyLoaded(_saveLoadManager);
                _saveLoadManager.Reloaded(slot);
            }
            catch (Exception e)
            {
                string str = "A Game Breaking Error Has Occured!\nPlease screenshot this and send it to the developer please!\n\n";
                Debug.LogError(str + e);
                InformationWindowUI.Instance.ShowError(str + e);
            }

            Time.timeScale = (timeScale = 1);
        }

        private void OnGameAwake()
        {
            try
            {
                Time.timeScale = (timeScale = 1);
                gameStateSo.OnGameColdStartReset();

                _audioManager = Instantiate(audioManager);
                _globalMessage = Instantiate(globalMessageWindowUIPrefab);
                _confirmationMessage = Instantiate(confirmationMessageWindowUIPrefab);
                _informationMessage = Instantiate(informationMessageWindowUIPrefab);

                // SaveLoadManager is created and initialised in Awake, before Load, so that the
                // save data is available to the systems that Start initialises.
                _saveLoadManager = transform.AddComponent<SaveLoadManager>();
                _steamHelper = Instantiate(steamHelper).GetComponent<SteamHelper>();
                _saveLoadManager.Init(this, _steamHelper);

                _audioManager.Init(_saveLoadManager);
                Load(_saveLoadManager);
            }
            catch (Exception e)
            {
                string str = "A Game Breaking Error Has Occured!\nPlease screenshot this and send it to the developer please!\n\n";
                Debug.LogError(str + e);
                // A failure this early quits the application rather than showing the error window.
                // The window prefabs may not have been instantiated yet.
                Application.Quit();
            }
        }

        private void OnGameStart()
        {
            try
            {
                Application.targetFrameRate = 180;
                Screen.sleepTimeout = SleepTimeout.NeverSleep;

                _nodesToAward = new List<PassiveNode>();
                _characterNodesToAllocate = new Dictionary<int, List<PassiveNode>>();
                // The array is sized with three extra slots for the fixed tickers set below.
                // Player units take indexes 3 and up, so maxPlayerSpawn = 2 gives a length of 5.
                _ticks = new ITick[maxPlayerSpawn + 3];
                _playerInput = GetComponent<PlayerInput>();
                inputReaderSo.playerInput = _playerInput;
                _inputHandler = GetComponent<InputHandler>();
                _misc = Instantiate(miscPrefab);
                _camera = Camera.main;
                _world = new GameObject[worlds.Length];
                _vCam = _misc.GetComponentInChildren<CinemachineVirtualCamera>(true);
                
                for(var i = 0; i < worlds.Length; i++)
                {
                    _world[i] = Instantiate(worlds[i].worldPrefab);
                    _world[i].SetActive(false);
                }

                _menuBackground = Instantiate(menuBackgroundPrefab);
                _damagePopupManager = Instantiate(damagePopupManager);
                _passiveTreeUI = Instantiate(passiveTreeUIPrefab);
                _analyticsManager = GetComponent<AnalyticsManager>();
                _itemController = _passiveTreeUI.GetComponent<ItemController>();
                _abilityController = _passiveTreeUI.GetComponent<AbilityController>();
                _currencyController = _passiveTreeUI.GetComponent<CurrencyController>();
                _levelController = _passiveTreeUI.GetComponent<LevelController>();
                _settingsManager = _passiveTreeUI.GetComponent<SettingsManager>();
                _worldController = _passiveTreeUI.GetComponent<WorldController>();
                _unlockManager = _passiveTreeUI.GetComponent<UnlockManager>();
                _configureClassUI = _passiveTreeUI.GetComponent<ConfigureClassUI>();
                _loadOutManager = _passiveTreeUI.GetComponent<LoadOutManager>();
                _leaderboardUIManager = _passiveTreeUI.GetComponent<LeaderboardUIManager>();
                _craftOptionManager = _passiveTreeUI.GetComponent<CraftOptionManager>();
                _tutorialManager = _passiveTreeUI.GetComponent<TutorialManager>();
                _challengeController = _passiveTreeUI.GetComponent<ChallengeController>();
                _bestiaryManager = _passiveTreeUI.GetComponent<BestiaryManager>();
                _hud = _passiveTreeUI.GetComponent<HudManager>();
                _characterPassiveTree = _passiveTreeUI.GetComponent<CharacterPassiveTree>();
                _runStatController = _passiveTreeUI.GetComponent<RunStatController>();
                _abilityStatManager = _passiveTreeUI.GetComponentInChildren<AbilityStatManager>(true);
                _tooltipUI = Instantiate(tooltipUIPrefab);
                
                EnemyManager = transform.AddComponent<EnemyManager>();
                _runEventManager = transform.AddComponent<RunEventManager>();

                _playerUnits = new UnitComponentManager[maxPlayerSpawn];
                // Player units go at index 3 onward in _ticks because 0 to 2 are taken by the
                // shared tickers.
                _playerInput.SwitchCurrentActionMap("Player");

                _ticks[0] = EnemyManager;
                _ticks[1] = _damagePopupManager;
                _ticks[2] = _runEventManager;

                _passiveTreeUI.OnNodeAllocated += OnNodeAllocated;
                _passiveTreeUI.OnStartRun += PrepareRun;
                _passiveTreeUI.OnStartChallengeRun += PrepareChallengeRun;
                _passiveTreeUI.OnGoToMenu += PrepareMenu;
                _passiveTreeUI.OnClearTree += ClearTree;
                _passiveTreeUI.OnRefund += RefundNode;
                _passiveTreeUI.OnRunModeChanged += RunModeChanged;
                _characterPassiveTree.OnNodeAllocated += OnSpecificUnitNodeAllocated;
                _characterPassiveTree.OnClearTree += ClearSpecificUnitTree;
                _characterPassiveTree.OnRefund += RefundSpecificUnitNode;
                _hud.OnPause += OnPauseTriggered;
                _hud.OnPauseRunWindow += OnPauseRunWindow;
                _hud.OnUnPauseWindow += OnUnPauseRunWindow;
                _hud.OnEndRun += _passiveTreeUI.GoToMenu;
                _hud.OnCameraSwitch += OnCameraSwitch;
                EnemyManager.OnLevelUp += OnLevelUp;
                _runStatController.OnLevelUp += OnLevelUp;
                EnemyManager.OnLevelUpPerRun += OnLevelUpPerRun;
                EnemyManager.OnBossDefeated += OnBossDefeated;
                EnemyManager.OnWaveCompleted += OnWaveCompleted;
                EnemyManager.OnKillCount += OnKillCount;
                EnemyManager.OnBossSpawned += OnBossSpawned;
                _worldController.OnWorldChanged += OnWorldChanged;

                for (var i = 0; i < maxPlayerSpawn; i++)
                {
                    var playerUnit = Instantiate(unitPrefab);
                    // The starting positions fan out diagonally by 0.2 per index, beginning at
                    // (-0.5, -0.5). StartRun moves the units again through GetSpawnPosition.
                    playerUnit.transform.position = new Vector3(i * 0.2f - 0.5f, i * 0.2f - 0.5f, 0);
                    var playerGameObject = playerUnit.gameObject;
                    playerGameObject.name = "Player_" + i;
                    playerGameObject.tag = "TeamA";
                    _playerUnits[i] = playerUnit;

                    _ticks[i + 3] = playerUnit;
                }

                for (var i = 0; i < _playerUnits.Length; i++)
                {
                    // Units are initialised only after every unit has been instantiated, because
                    // each one receives the shared array by reference. playerUnitSo needs at least
                    // maxPlayerSpawn entries.
                    _playerUnits[i].Init(i, this, playerUnitSo[i], ref EnemyManager.EnemyUnits, _passiveTreeUI, _challengeController, _abilityController, gameStateSo, _itemController, isPlayer: true);
                    _playerUnits[i].Damageable.OnDisplayUnitMessage += _damagePopupManager.OnDisplayUnitMessage;
                    _playerUnits[i].Damageable.OnLifeModified += _damagePopupManager.OnLifeModified;
                    // Each unit's root node id keys its per-character node list. Two unit
                    // definitions that share a root id would throw here.
                    _characterNodesToAllocate.Add((int)playerUnitSo[i].RootNodeID, new List<PassiveNode>());
                }

                _damagePopupManager.Init();
                _passiveTreeUI.Init(_playerUnits, _saveLoadManager, inputReaderSo);

                // Units get their second start after the tree UI has been initialised with them,
                // and then stay hidden until a run spawns them.
                foreach (var unit in _playerUnits)
                {
                    unit.SecondStart();
                    unit.gameObject.SetActive(false);
                }

                _runStatController.Init(ref _playerUnits, gameStateSo, _challengeController, _levelController);
                _characterPassiveTree.Init(_playerUnits, _saveLoadManager, inputReaderSo, _levelController, _passiveTreeUI);
                _unlockManager.Init(this, _passiveTreeUI, _saveLoadManager, gameStateSo.AbilitySos.ToArray(), _playerUnits, gameStateSo, _worldController, _hud, isDemo, _analyticsManager, _craftOptionManager, _steamHelper);
                _craftOptionManager.Init(_passiveTreeUI, _saveLoadManager, gameStateSo, _itemController, _abilityController, gameStateSo.AbilitySos.ToArray(), _unlockManager, AddAllNodesStatsFromAllTree, RemoveAllNodesStatsFromAllTree, _abilityStatManager.OnStartRun, ref _playerUnits, _levelController, _currencyController);
                _worldController.Init(_worldIndex, worlds, _saveLoadManager, ref _playerUnits);
                _challengeController.Init(_saveLoadManager, EnemyManager);
                _inputHandler.Init(inputReaderSo);
                _configureClassUI.Init(ref _playerUnits, gameStateSo.AbilitySos.ToArray(), _passiveTreeUI.AbilityStats);
                inputReaderSo.OnMoveEvent += OnMoveEventEvent;
                _itemController.Init(_passiveTreeUI, _saveLoadManager, ref _playerUnits, _craftOptionManager, gameStateSo);
                _abilityController.Init(_passiveTreeUI, _saveLoadManager, ref _playerUnits, gameStateSo.AbilitySos.ToArray(), _unlockManager, _craftOptionManager, gameStateSo);
                _currencyController.Init(_passiveTreeUI, _saveLoadManager, _abilityController, _itemController, _craftOptionManager, ref _playerUnits, _levelController, gameStateSo);
                _hud.Init(this, ref _playerUnits, inputReaderSo);
                _levelController.Init(_passiveTreeUI, _itemController, _saveLoadManager, ref _playerUnits, _configureClassUI, _abilityController, _craftOptionManager, _currencyController, _unlockManager);
                _settingsManager.Init(_saveLoadManager, _damagePopupManager, ref _playerUnits, EnemyManager, _misc.GetComponentInChildren<ChromaticVolumeController>(), _abilityStatManager);
                _abilityStatManager.Init(ref _playerUnits, gameStateSo.AbilitySos.ToArray(), _unlockManager, _itemController, _passiveTreeUI, _craftOptionManager, OnPauseRewards, _abilityController, _runStatController);
                // EnemyManager starts on the world at the saved index. That index comes from Load,
                // which ran in Awake.
                EnemyManager.Init(this, worlds[_worldIndex], unitPrefab, ref _playerUnits, gameStateSo, _passiveTreeUI, _damagePopupManager, _levelController, ForceEndRun, _challengeController, _abilityController, _runStatController, _abilityStatManager, _craftOptionManager, _bestiaryManager, _worldController);
                _runEventManager.Init(unitPrefab, ref _playerUnits, gameStateSo, EnemyManager, _challengeController, _misc.GetComponentInChildren<EventVolumeController>());
                _bestiaryManager.Init(_saveLoadManager, gameStateSo, _unlockManager, worlds, EnemyManager);
                _vCam = _misc.GetComponentInChildren<CinemachineVirtualCamera>(true);
                _passiveTreeUI.GoToMenu(_saveLoadManager.IsNewGame);
                _passiveTreeUI.LoadTreeAllocation();
                _configureClassUI.LoadAbilityStats();
                _loadOutManager.Init(_saveLoadManager, gameStateSo.AbilitySos.ToArray(), _unlockManager, _playerUnits);
                _tutorialManager.Init(_saveLoadManager);
                _leaderboardUIManager.Init(_steamHelper);
                WebGLCallouts();
                SteamCallouts();
                

                // Saves from before build 7 have their tree cleaned after it has been loaded and
                // allocated.
                if (_saveLoadManager.SavedState.header.BuildNumber < 7)
                {
                    _passiveTreeUI.CleanTree();
                }

                _saveLoadManager.GameLoaded();
                _gameLoaded = true;
                _passiveTreeUI.UiController.OnGameFullyLoaded(_saveLoadManager);
            }
            catch (Exception e)
            {
                string str = "A Game Breaking Error Has Occured!\nPlease screenshot this and send it to the developer please!\n\n";
                Debug.LogError(str + e);
                InformationWindowUI.Instance.ShowError(str + e);
            }
        }

        private void SteamCallouts()
        {
            _steamHelper.InitAchievements(_unlockManager);
        }

        private void WebGLCallouts()
        {
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                string str = "Steam Playtest & Demo is now available!\n";
                str += "Steam Full Game Release on January 8th, 2024!\n";
                InformationWindowUI.Instance.Show(str);
            }
        }

        private void OnWorldChanged(int index)
        {
            // Reselecting the current world changes nothing, so the enemy and ability refresh only
            // runs on a real change.
            if (_worldIndex == index)
            {
                return;
            }

            _worldIndex = index;
            EnemyManager.RefreshWorld(worlds[index]);
            _abilityStatManager.RefreshWorld(gameStateSo.AbilitySos.ToArray());
        }

        private void OnDestroy()
        {
            inputReaderSo.OnMoveEvent -= OnMoveEventEvent;
        }

        private void OnMoveEventEvent(Vector2 move)
        {
            if (_pause)
            {
                return;
            }

            // Direct movement input reaches units only in DIY mode, and only the currently
            // selected unit moves.
            if (_passiveTreeUI.CurrentRunMode != RunMode.DIY)
            {
                return;
            }

            foreach (var playerUnit in _playerUnits)
            {
                if (playerUnit.Movement.CurrentlySelected)
                {
                    playerUnit.Movement.OnMoveEventEvent(move);
                }
            }
        }

        private void OnPauseTriggered()
        {
            if (InMenu)
            {
                return;
            }

            // The escape pause toggles. While it is active, the window pause handlers below do
            // nothing, so closing a window cannot unpause the game.
            _pause = !_pause;
            Time.timeScale = _pause ? 0 : 1;
            _escapePause = _pause;
        }

        //Window pause, disallow some things...
        private void OnPauseRunWindow()
        {
            if (InMenu)
            {
                return;
            }

            if (_escapePause)
            {
                return;
            }

            // Window pauses only apply in DIY mode, so other modes keep running while a window is
            // open.
            if (_passiveTreeUI.CurrentRunMode != RunMode.DIY)
            {
                return;
            }

            _pause = true;
            Time.timeScale = _pause ? 0 : 1;
        }

        //unpause due to closing window
        private void OnUnPauseRunWindow()
        {
            if (InMenu)
            {
                return;
            }

            if (_escapePause)
            {
                return;
            }

            if (_passiveTreeUI.CurrentRunMode != RunMode.DIY)
            {
                return;
            }

            _pause = false;
            Time.timeScale = _pause ? 0 : 1;
        }

        private void OnPauseRewards(bool pause)
        {
            _pause = pause;
            Time.timeScale = _pause ? 0 : 1;
            foreach (var playerUnit in _playerUnits)
            {
                // Each unit's movement input is zeroed so that no unit keeps moving once the
                // reward pause ends.
                playerUnit.Movement.OnMoveEventEvent(Vector2.zero);
            }
        }

        private void PrepareRun()
        {
            // Only the normal run clears a challenge. The challenge path below keeps it active.
            EnemyManager.CancelChallenge();
            _world[_worldIndex].SetActive(true);
            _abilityStatManager.gameObject.SetActive(true);
            _runStatController.ToggleRunStatWindow(false);

            _menuBackground.SetActive(false);
            foreach (var playerUnit in _playerUnits)
            {
                playerUnit.RunSetup(false);
            }

            // Out of the menu before the run starts, so the HUD refreshes during StartRun show
            // only the units in the run.
            InMenu = false;
            StartRun();
        }

        private void PrepareChallengeRun()
        {
            _world[_worldIndex].SetActive(true);
            _abilityStatManager.gameObject.SetActive(true);
            _runStatController.ToggleRunStatWindow(false);
            _menuBackground.SetActive(false);
            foreach (var playerUnit in _playerUnits)
            {
                playerUnit.RunSetup(false);
            }

            // Out of the menu before the run starts, so the HUD refreshes during StartRun show
            // only the units in the run.
            InMenu = false;
            StartRun();
        }

        private void PrepareMenu()
        {
            _pause = false;
            Time.timeScale = _pause ? 0 : 1;
            ShowMainMenu();
            _runInProgress = false;
            _audioManager.PlayRunBackgroundMusic(false);
            EnemyManager.EndRun();
            _abilityController.EndRun();
            _abilityStatManager.EndRun();
            _damagePopupManager.EndRun();
            EnemyManager.CancelChallenge();
            _runEventManager.EndRun();
            _unlockManager.EndRun();

            // This is the same stat rebuild as StartRun: reset, then root node, class world stats,
            // global nodes and per-character nodes. It keeps the stats shown in the menu
            // consistent with a fresh run.
            for (var i = 0; i < _playerUnits.Length; i++)
            {
                _playerUnits[i].Damageable.SetDead();
                _playerUnits[i].AbilityManager.SetDead();
                _playerUnits[i].StatController.ResetStats();
                _playerUnits[i].EquipmentManager.ResetStats();
                _playerUnits[i].AbilityManager.Revive();
                _levelController.Revive(_playerUnits[i]);
                _playerUnits[i].EquipmentManager.Revive();
                _playerUnits[i].gameObject.SetActive(false);
                _playerUnits[i].RunTracker.EndRun();
            }

            // Root nodes add stats only to the unit whose root id matches. AddNodesToPlayer skips
            // root nodes, so they have to be applied here.
            foreach (var node in _passiveTreeUI.PassiveNodes)
            {
                if (node.IsRootNode)
                {
                    foreach (var unit in _playerUnits)
                    {
                        if (unit.UnitSo.RootNodeID == node.Id)
                        {
                            unit.StatController.AddNodeToStats(node);
                            unit.EquipmentManager.Revive();
                        }
                    }
                }
            }

            foreach (var unit in _playerUnits)
            {
                unit.StatController.AddWorldStats(unit.ActiveClassUnit.StatSos);
                unit.EquipmentManager.Revive();
            }

            // Tree nodes are reapplied after the reset because ResetStats clears them. The
            // allocation lists themselves are kept.
            foreach (var node in _nodesToAward)
            {
                AddNodesToPlayer(node);
            }

            foreach (var nodes in _characterNodesToAllocate)
            {
                foreach (var node in nodes.Value)
                {
                    AddNodesToSpecificPlayer(nodes.Key, node);
                }
            }

            foreach (var playerUnit in _playerUnits)
            {
                playerUnit.UnitSo.Reset();
                playerUnit.Damageable.Revive();
                playerUnit.Damageable.RefreshUI();
                playerUnit.AbilityManager.Revive();
                // Units stay skipped in the menu, so death and camera logic ignores them.
                playerUnit.skip = true;
            }

            _passiveTreeUI.UiController.OnGameFullyLoaded(_saveLoadManager);
            OnUpdateHud?.Invoke();
            _hud.UpdateActiveClassesInMenu();
            _saveLoadManager.Save();
        }

        private void ShowMainMenu()
        {
            _vCam.transform.position = Vector3.zero;
            InMenu = true;
            _world[_worldIndex].SetActive(false);
            _abilityStatManager.gameObject.SetActive(false);
            _runStatController.ToggleRunStatWindow(false);
            _menuBackground.SetActive(true);
            gameStateSo.UpdateExpUI();
            _vCam.Follow = (_vCam.LookAt = null);
            _challengeController.UpdateGoldMultiplier();
        }

        /// <summary>
        /// Each node's stats are removed before the list is cleared. Clearing first would leave the
        /// bonuses on the units.
        /// </summary>
        private void ClearTree()
        {
            foreach (var node in _nodesToAward)
            {
                RemoveNodesFromPlayer(node);
            }

            _nodesToAward.Clear();
        }
        
        /// <summary>
        /// The stats are removed, but both allocation lists are kept. AddAllNodesStatsFromAllTree
        /// is the counterpart that reapplies them.
        /// </summary>
        private void RemoveAllNodesStatsFromAllTree()
        {
            foreach (var node in _nodesToAward)
            {
                RemoveNodesFromPlayer(node);
            }

            foreach (var playerUnitSo in playerUnitSo)
            {
                foreach (var node in _characterNodesToAllocate[(int)playerUnitSo.RootNodeID])
                {
                    RemoveNodesFromSpecificPlayer(playerUnitSo.RootNodeID, node);
                }
            }
        }

        private void ClearSpecificUnitTree(int rootId)
        {
            foreach (var node in _characterNodesToAllocate[rootId])
            {
                RemoveNodesFromSpecificPlayer(rootId, node);
            }

            _characterNodesToAllocate[rootId].Clear();
        }

        private void RefundNode(PassiveNode node)
        {
            _nodesToAward.Remove(node);
            RemoveNodesFromPlayer(node);
        }

        private void RefundSpecificUnitNode(int rootId, PassiveNode node)
        {
            _characterNodesToAllocate[rootId].Remove(node);
            RemoveNodesFromSpecificPlayer(rootId, node);
        }

        private void StartRun()
        {
            // Calling StartRun again during a run does nothing. Update reaches it between runs
            // once GameOverTime runs out.
            if (_runInProgress)
            {
                return;
            }

            CheckGoldIssues();

            var worldRunCompletedSeconds = EnemyManager.WorldRunCompletedSeconds();
            GlobalMessageManager.Instance.Show("New run started!");
            GlobalMessageManager.Instance.Show($"Survive at least {worldRunCompletedSeconds} seconds to win!");
            _runInProgress = true;
            _pause = false;

            _nodeToAward = null;
            foreach (var node in _nodesToAward)
            {
                node.IsCleared = false;
            }

            // Every unit is reset and hidden first, and only units with an allocated, cleared root
            // node are shown again below.
            for (var i = 0; i < _playerUnits.Length; i++)
            {
                _playerUnits[i].skip = true;
                _playerUnits[i].Damageable.SetDead();
                _playerUnits[i].AbilityManager.SetDead();
                _playerUnits[i].StatController.ResetStats();
                _playerUnits[i].EquipmentManager.ResetStats();
                _playerUnits[i].AbilityManager.Revive();
                _levelController.Revive(_playerUnits[i]);
                _playerUnits[i].EquipmentManager.Revive();
                _playerUnits[i].gameObject.SetActive(false);
                _playerUnits[i].RunTracker.StartRun();
            }

            foreach (var node in _passiveTreeUI.PassiveNodes)
            {
                if (node.IsRootNode)
                {
                    foreach (var unit in _playerUnits)
                    {
                        if (unit.UnitSo.RootNodeID == node.Id)
                        {
                            unit.StatController.AddNodeToStats(node);
                            unit.EquipmentManager.Revive();
                        }
                    }
                }
            }

            foreach (var unit in _playerUnits)
            {
                unit.StatController.AddWorldStats(unit.ActiveClassUnit.StatSos);
                unit.EquipmentManager.Revive();
            }

            var rootNodeIds = _passiveTreeUI.AllocatedAndClearedRootNodes();

            for (var i = 0; i < rootNodeIds.Count; i++)
            {
                foreach (var playerUnit in _playerUnits)
                {
                    if (playerUnit.UnitSo.RootNodeID == rootNodeIds[i].Id)
                    {
                        playerUnit.gameObject.SetActive(true);
                        playerUnit.transform.position = GetSpawnPosition(i);
                        playerUnit.RunSetup(true);
                        playerUnit.UnitSo.Reset();
                        playerUnit.Damageable.Revive();
                        playerUnit.Visualisation.Revive();
                        playerUnit.AbilityManager.Revive();
                        playerUnit.Movement.SelectUnit(false);
                        playerUnit.Movement.ChallengeCheck();
                    }
                }
            }

            // The saved manually controlled unit gets the camera if its class is active. Otherwise
            // the first spawned unit does. This needs at least one allocated root node, because
            // rootNodeIds[0] is read directly.
            if (rootNodeIds.Any(n => n.Id == _manualControlUnit))
            {
                OnCameraSwitch(_manualControlUnit);
            }
            else
            {
                foreach (var playerUnit in _playerUnits)
                {
                    if (playerUnit.UnitSo.RootNodeID == rootNodeIds[0].Id)
                    {
                        _hud.CameraSwitch(playerUnit.UnitSo.RootNodeID);
                        break;
                    }
                }
            }

            // Tree bonuses are applied after the per-unit reset and root stats, so the reset does
            // not wipe them out.
            foreach (var node in _nodesToAward)
            {
                AddNodesToPlayer(node);
            }

            foreach (var nodes in _characterNodesToAllocate)
            {
                foreach (var node in nodes.Value)
                {
                    AddNodesToSpecificPlayer(nodes.Key, node);
                }
            }

            gameStateSo.Reset();
            gameStateSo.RunReset();
            _passiveTreeUI.StatRun();
            _audioManager.PlayRunBackgroundMusic(true);
            _abilityStatManager.OnStartRun();
            EnemyManager.StartRun(ref _nodesToAward);
            _runStatController.RunStart();
            _thirtySecondTimeFloat = 0;
            OnUpdateHud?.Invoke();
            _hud.UpdateActiveClasses();
            _runEventManager.RunStart();
            _runStatController.ToggleRunStatWindow(false);
            _winCondition = false;

            for (var i = 0; i < rootNodeIds.Count; i++)
            {
                foreach (var playerUnit in _playerUnits)
                {
                    if (playerUnit.UnitSo.RootNodeID == rootNodeIds[i].Id)
                    {
                        playerUnit.Damageable.Revive();
                        playerUnit.AbilityManager.Revive();
                    }
                }
            }

            foreach (var playerUnit in _playerUnits)
            {
                playerUnit.Damageable.RefreshUI();
                playerUnit.AbilityManager.RefreshUI();
            }

            // World stats for the selected world are added last, after the class world stats added
            // above.
            foreach (var playerUnit in _playerUnits)
            {
                playerUnit.StatController.AddWorldStats(worlds[_worldIndex].StatSos);
            }
            
            _craftOptionManager.OnRunStart();
        }

        /// <summary>
        /// Slots 0 and 1 sit left and right of the centre, and 2 to 5 form a hexagon of radius
        /// about 0.5 (0.25² + 0.435² ≈ 0.25). From the seventh unit on, everything spawns at the
        /// origin.
        /// </summary>
        private Vector3 GetSpawnPosition(int i)
        {
            switch (i)
            {
                case 0: return new Vector3(.5f, 0);
                case 1: return new Vector3(-.5f, 0);
                case 2: return new Vector3(.25f, .435f);
                case 3: return new Vector3(-.25f, -.435f);
                case 4: return new Vector3(.25f, -.435f);
                case 5: return new Vector3(-.25f, .435f);
            }

            return new Vector3(0, 0, 0);
        }

        private void GoBack()
        {
            if (!_runInProgress)
            {
                return;
            }
            
            CheckGoldIssues();

            _runStatController.AddToPartyWiped();
            // A party wipe costs 30 seconds of sanity while more than 30 remain. At 30 or less,
            // sanity is zeroed and the run ends outright instead of resuming.
            if (gameStateSo.SanityTime > 30)
            {
                gameStateSo.SanityTime -= 30;
                GlobalMessageManager.Instance.Show("Sanity Time -30 Seconds!");
            }
            else
            {
                gameStateSo.SanityTime = 0;
                ForceEndRun();
                return;
            }

            _runInProgress = false;
            EnemyManager.EndRun();
            _runEventManager.EndRun();
            _abilityController.EndRun();
            _damagePopupManager.EndRun();
            GlobalMessageManager.Instance.Show("You still have Sanity! Keep Going!");
            _levelController.UpdateUI();

            // The units are respawned in the order the allocated root nodes are listed. That order
            // decides which spawn slot each unit gets.
            var rootNodeIds = _passiveTreeUI.AllocatedAndClearedRootNodes();

            for (var i = 0; i < rootNodeIds.Count; i++)
            {
                foreach (var playerUnit in _playerUnits)
                {
                    if (playerUnit.UnitSo.RootNodeID == rootNodeIds[i].Id)
                    {
                        playerUnit.gameObject.SetActive(true);
                        playerUnit.transform.position = GetSpawnPosition(i);
                        playerUnit.RunSetup(true);
                        playerUnit.UnitSo.Reset();
                        playerUnit.Damageable.Revive();
                        playerUnit.Visualisation.Revive();
                        playerUnit.AbilityManager.GoBack();
                        playerUnit.Movement.SelectUnit(false);
                        playerUnit.Movement.ChallengeCheck();
                    }
                }
            }

            if (rootNodeIds.Any(n => n.Id == _manualControlUnit))
            {
                OnCameraSwitch(_manualControlUnit);
            }
            else
            {
                foreach (var playerUnit in _playerUnits)
                {
                    if (playerUnit.UnitSo.RootNodeID == rootNodeIds[0].Id)
                    {
                        _hud.CameraSwitch(playerUnit.UnitSo.RootNodeID);
                        break;
                    }
                }
            }

            foreach (var playerUnit in _playerUnits)
            {
                playerUnit.Damageable.RefreshUI();
                playerUnit.AbilityManager.RefreshUI();
            }

            OnUpdateHud?.Invoke();
            _hud.UpdateActiveClasses();

            _pause = false;
            _runInProgress = true;
            _runEventManager.RunStart();
            // EnemyManager resumes with the current award list rather than starting a fresh run,
            // so the world state carries over the wipe.
            EnemyManager.GoBack(ref _nodesToAward);
        }

        private void EndRun()
        {
            if (!_runInProgress)
            {
                return;
            }

            // Winning is judged by survival time alone. The run counts as won if GameTime reached
            // the world's completion seconds, however the run ended.
            var won = gameStateSo.GameTime >= EnemyManager.WorldRunCompletedSeconds();
            CheckGoldIssues();

            //for info
            var currentRunTime = gameStateSo.GameTime;
            // This is for the log only. For example, 754 seconds gives 12 minutes and 34 seconds,
            // printed as "12:34".
            var currentRunMinutes = Mathf.FloorToInt((float)currentRunTime / 60);
            var currentRunSeconds = Mathf.FloorToInt((float)currentRunTime - (currentRunMinutes * 60));
            var currentRunTimeString = string.Format("{0:00}:{1:00}", currentRunMinutes, currentRunSeconds);
            if (won)
            {
                RunWinCelebration();

                var id = worlds[_worldIndex].worldId;
                // Gold scales with the world id. For example, GoldPerRun 200 on world id 2 awards
                // 200 × 3 = 600, which is added to both Gold and GoldMax.
                var goldToAward = gameStateSo.GoldPerRun * (1+id);
                
                _levelController.OnWorldCleared(id);
                _unlockManager.OnWorldCleared(id);

                _currencyController.OnWorldCleared(id, "Currency4");
                _currencyController.OnWorldCleared(id, "Currency5");
                
                gameStateSo.Gold += goldToAward;
                gameStateSo.GoldMax += goldToAward;
                
                _runStatController.VictoryStats(id, goldToAward);
                EnemyManager.OnWorldCleared();
            }

            if (won)
            {
                Debug.Log("Victory! " + currentRunTimeString);
            }
            else
            {
                Debug.Log("Defeat! " + currentRunTimeString);
            }


            _runStatController.ToggleRunStatWindow(true);
            _runStatController.VictoryOrDefeat(won);
            gameStateSo.GameOverTime = 5;

            _runInProgress = false;
            _steamHelper.UpdateMostKillsScore(gameStateSo.EnemyKills, _passiveTreeUI.CurrentRunMode, _worldIndex);
            EnemyManager.EndRun();
            _abilityController.EndRun();
            _abilityStatManager.EndRun();
            _damagePopupManager.EndRun();
            _runEventManager.EndRun();
            _unlockManager.EndRun();

            for (var i = 0; i < _playerUnits.Length; i++)
            {
                _playerUnits[i].skip = true;
                _playerUnits[i].Damageable.SetDead();
                _playerUnits[i].AbilityManager.SetDead();
                _playerUnits[i].AbilityManager.RunEnded();
                _playerUnits[i].gameObject.SetActive(false);
                _playerUnits[i].RunTracker.EndRun();
            }

            GlobalMessageManager.Instance.Show("Run ended!");
            _levelController.UpdateUI();
            _saveLoadManager.Save();
        }

        private void Update()
        {
            if (!_gameLoaded)
            {
                return;
            }

            if (InMenu)
            {
                return;
            }

            // Between runs GameOverTime counts down, and EndRun sets it to 5. When it reaches
            // zero, DIY mode goes back to the menu and any other mode starts the next run
            // automatically.
            if (!_runInProgress)
            {
                gameStateSo.GameOverTime -= Time.deltaTime;
                if (gameStateSo.GameOverTime <= 0)
                {
                    if (_passiveTreeUI.CurrentRunMode == RunMode.DIY)
                    {
                        _passiveTreeUI.GoToMenu(false);
                    }

                    else
                        StartRun();
                }

                return;
            }

            if (_pause)
            {
                return;
            }

            // Every slot must be filled before a run ticks. Slots 0 to 2 hold EnemyManager, the
            // popup manager and the run event manager, and the rest hold one player unit each.
            // With maxPlayerSpawn = 4 the array has 7 entries.
            foreach (var tick in _ticks)
            {
                tick.Tick();
            }

            _thirtySecondTimeFloat += Time.deltaTime;

            // Although the field is named for thirty seconds, the threshold is 60, so time-based
            // rewards fire once per minute of unpaused run time. Under the NOREWARDS challenge the
            // counter still resets, but the early return also skips the rest of this frame's
            // Update work.
            if (_thirtySecondTimeFloat >= 60)
            {
                _thirtySecondTimeFloat = 0;

                if (_challengeController.IsChallengeActive(ChallengeType.NOREWARDS))
                {
                    // This return also skips the one-second work, the win-condition check and the
                    // celebration repositioning for the frame when the minute ticks over.
                    return;
                }

                _abilityStatManager.RewardTimeBased(_passiveTreeUI.CurrentRunMode, worlds[_worldIndex].worldId);
            }

            _oneSecondTimeFloat += Time.deltaTime;
            
            if (_oneSecondTimeFloat >= 1)
            {
                _oneSecondTimeFloat = 0;
                _worldController.UpdateWinConditionPercent();
                _abilityController.GetActiveAbilityActions();
                _craftOptionManager.OnGoldChanged();
            }

            if (!_winCondition)
            {
                // The win condition latches once per run. StartRun resets it, so the message and
                // the celebration play only once even though play continues past the threshold.
                _winCondition = gameStateSo.GameTime >= EnemyManager.WorldRunCompletedSeconds();
                if (_winCondition)
                {
                    GlobalMessageManager.Instance.Show("Win Condition Reached!");
                    GlobalMessageManager.Instance.Show("Survive the incoming onslaught for extra loot!");
                    RunWinCelebration();
                }
            }

            // The celebration is pinned to the screen centre, 5 units in front of the camera, for
            // as long as it stays active.
            if (celebrationInstance != null
                && celebrationInstance.gameObject.activeSelf)
            {
                var mid = _camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 5f));
                celebrationInstance.transform.position = mid;
            }
        }

        public void RunWinCelebration()
        {
            // A single celebration object is reused. Later wins reactivate and reposition it
            // instead of creating another.
            if (celebrationInstance != null)
            {
                var mid = _camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 5f));
                celebrationInstance.transform.position = mid;
                celebrationInstance.SetActive(true);
                return;
            }

            var mid2 = _camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 5f));
            celebrationInstance = Instantiate(gameStateSo.CelebrationAnimationPrefab);
            celebrationInstance.transform.position = mid2;
        }

        public void OnUnitDeath(UnitComponentManager playerUnit)
        {
            if (!_runInProgress)
            {
                return;
            }

            // Under TOGETHERASONE, one death takes down the whole party. Each unit that played
            // this run costs 10 sanity, and the run is force-ended as soon as sanity would drop to
            // zero or below.
            if (_challengeController.IsChallengeActive(ChallengeType.TOGETHERASONE))
            {
                AudioManager.Instance.PlaySound(SoundType.EnemyDeath);

                foreach (var unit in _playerUnits)
                {
                    unit.skip = true;
                    unit.Movement.SelectUnit(false);
                    unit.Damageable.SetDead();
                    unit.AbilityManager.SetDead();
                    unit.gameObject.SetActive(false);
                    
                    //mark for bestiary
                    EnemyManager.UpdatePlayerData(unit);

                    if (unit.PlayedThisRun)
                    {
                        if (gameStateSo.SanityTime > 10)
                        {
                            gameStateSo.SanityTime -= 10;
                        }
                        else
                        {
                            gameStateSo.SanityTime = 0;
                            ForceEndRun();
                            return;
                        }
                    }
                }

                AudioManager.Instance.PlaySound(SoundType.GameOver);
                GoBack();

                return;
            }
            
            // A single death costs 10 sanity. If 10 or less remain, the run ends here, before the
            // unit is marked dead.
            if (gameStateSo.SanityTime > 10)
            {
                gameStateSo.SanityTime -= 10;
            }
            else
            {
                gameStateSo.SanityTime = 0;
                ForceEndRun();
                return;
            }
            playerUnit.skip = true;
            playerUnit.Movement.SelectUnit(false);
            AudioManager.Instance.PlaySound(SoundType.EnemyDeath);
            playerUnit.Damageable.SetDead();
            playerUnit.AbilityManager.SetDead();
            playerUnit.gameObject.SetActive(false);
            
            //mark for bestiary
            EnemyManager.UpdatePlayerData(playerUnit);

            // The camera moves to the first unit still alive. Only when every unit is skipped does
            // the wipe path in GoBack run.
            foreach (UnitComponentManager unit in _playerUnits)
            {
                if (!unit.skip)
                {
                    _hud.CameraSwitch(unit.UnitSo.RootNodeID);
                    return;
                }
            }
            
            AudioManager.Instance.PlaySound(SoundType.GameOver);
            GoBack();
        }

        /// <summary>
        /// Every unit is marked dead and recorded for the bestiary before EndRun. EndRun returns
        /// early when no run is in progress, so calling this outside a run only affects the units
        /// and the sound.
        /// </summary>
        public void ForceEndRun(bool noSound = false)
        {
            foreach (var playerUnit in _playerUnits)
            {
                playerUnit.skip = true;
                playerUnit.Movement.SelectUnit(false);
                playerUnit.Damageable.SetDead();
                playerUnit.AbilityManager.SetDead();
                
                //mark for bestiary
                EnemyManager.UpdatePlayerData(playerUnit);
            }

            if (!noSound)
            {
                AudioManager.Instance.PlaySound(SoundType.GameOver);
            }

            EndRun();
        }

        private void RunModeChanged(RunMode runMode)
        {
            if (!_runInProgress)
            {
                return;
            }

            // Switching to DIY clears any leftover movement so that units do not drift until new
            // input arrives.
            if (runMode == RunMode.DIY)
            {
                foreach (var playerUnit in _playerUnits)
                {
                    playerUnit.Movement.AvoidMove(Vector3.zero);
                    playerUnit.Visualisation.Move(Vector3.zero);
                }
            }

            _abilityStatManager.RunModeChanged(runMode);
        }

        private void OnNodeAllocated(PassiveNode node)
        {
            // The node is recorded so that it can be reapplied after every stat reset and removed
            // on refund or clear.
            _nodesToAward.Add(node);
            AddNodesToPlayer(node);
        }

        private void AddAllNodesStatsFromAllTree()
        {
            foreach (var node in _nodesToAward)
            {
                AddNodesToPlayer(node);
            }

            foreach (var playerUnitSo in playerUnitSo)
            {
                foreach (var node in _characterNodesToAllocate[(int)playerUnitSo.RootNodeID])
                {
                    AddNodesToSpecificPlayer(playerUnitSo.RootNodeID, node);
                }
            }
        }

        private void OnSpecificUnitNodeAllocated(int rootId, PassiveNode node)
        {
            _characterNodesToAllocate[rootId].Add(node);
            AddNodesToSpecificPlayer(rootId, node);
        }

        private void AddNodesToPlayer(PassiveNode node)
        {
            // Root nodes are handled separately per unit. Invisible nodes give no stats, and the
            // null check on the first unit prevents calls before the units exist.
            if (node.IsRootNode || !node.IsVisible || _playerUnits[0] == null)
            {
                return;
            }

            foreach (var playerUnit in _playerUnits)
            {
                playerUnit.StatController.AddNodeToStats(node);
                playerUnit.EquipmentManager.ConfirmAttributes();
            }
        }

        private void AddNodesToSpecificPlayer(int rootId, PassiveNode node)
        {
            if (node.IsRootNode || !node.IsVisible || _playerUnits[0] == null)
            {
                return;
            }

            foreach (var playerUnit in _playerUnits)
            {
                if (playerUnit.UnitSo.RootNodeID == rootId)
                {
                    playerUnit.StatController.AddNodeToStats(node);
                    playerUnit.EquipmentManager.ConfirmAttributes();
                }
            }
        }

        private void RemoveNodesFromPlayer(PassiveNode node)
        {
            if (node.IsRootNode || !node.IsVisible || _playerUnits[0] == null)
            {
                return;
            }

            foreach (var playerUnit in _playerUnits)
            {
                playerUnit.StatController.RemoveNodeFromStats(node);
                playerUnit.EquipmentManager.ConfirmAttributes();
            }
        }

        private void RemoveNodesFromSpecificPlayer(int rootId, PassiveNode node)
        {
            if (node.IsRootNode || !node.IsVisible || _playerUnits[0] == null)
            {
                return;
            }

            foreach (var playerUnit in _playerUnits)
            {
                if (playerUnit.UnitSo.RootNodeID == rootId)
                {
                    playerUnit.StatController.RemoveNodeFromStats(node);
                    playerUnit.EquipmentManager.ConfirmAttributes();
                }
            }
        }

        private void OnBossSpawned(PassiveNode node)
        {
            _nodeToAward = node;
        }

        private void OnBossDefeated()
        {
            if (_challengeController.IsChallengeActive(ChallengeType.NOREWARDS))
            {
                return;
            }

            _abilityStatManager.RewardBossDefeat(_passiveTreeUI.CurrentRunMode, worlds[_worldIndex].worldId);
        }

        private void OnLevelUp()
        {
            _passiveTreeUI.OnLevelUp();

            if (_passiveTreeUI.CurrentRunMode == RunMode.Random)
            {
                _passiveTreeUI.RandomChallengeNodePick();
            }
            _analyticsManager.GlobalLevelUpCustomEvent(gameStateSo.LevelCurrent);
            _steamHelper.UpdateHighestLevelScore(gameStateSo.LevelCurrent);
            _saveLoadManager.Save();
        }

        private void OnLevelUpPerRun()
        {
            if (_challengeController.IsChallengeActive(ChallengeType.NOREWARDS))
            {
                return;
            }

            _abilityStatManager.RewardLevelUpPerRun(_passiveTreeUI.CurrentRunMode, worlds[_worldIndex].worldId);
        }

        private void OnWaveCompleted()
        {
            _abilityStatManager.RewardItems(_passiveTreeUI.CurrentRunMode, worlds[_worldIndex].worldId, false);
        }

        private void OnKillCount()
        {
            if (_challengeController.IsChallengeActive(ChallengeType.NOREWARDS))
            {
                return;
            }

            _abilityStatManager.RewardKillCount(_passiveTreeUI.CurrentRunMode, worlds[_worldIndex].worldId);
        }

        public void PrepareForSave(SaveGameState gameState)
        {
            gameState.gameManagerState.saveSlotInitDate = _saveSlotInitDate;
            gameState.gameManagerState.lastMaxDate = _lastMaxDate;

            // Play time is the wall-clock time since the save slot was created, not time actually
            // spent in game.
            gameState.gameManagerState.totalSecondsPlayed = (int)(DateTime.UtcNow - _saveSlotInitDate).TotalSeconds;
            gameState.gameManagerState.currentLevel = gameStateSo.LevelCurrent;
            gameState.gameManagerState.currentExp = gameStateSo.ExperienceCurrent;

            gameState.gameManagerState.gold = gameStateSo.Gold;
            gameState.gameManagerState.goldMax = gameStateSo.GoldMax;

            gameState.gameManagerState.bestRunTime = _bestRunTime;
            gameState.gameManagerState.bestRunStats = _bestRunStats;

            gameState.gameManagerState.worldIndex = _worldIndex;

            gameState.gameManagerState.manualControl = _manualControlUnit;
        }


        private void Load(SaveLoadManager saveLoadManager)
        {
            saveLoadManager.RegisterHandler(this);

            if (saveLoadManager.IsNewGame)
            {
                _worldIndex = 0;

                gameStateSo.Gold = 0;
                gameStateSo.GoldMax = 0;

                gameStateSo.LevelCurrent = 0;
                gameStateSo.ExperienceCurrent = 0;
                // The experience needed grows with the cube of the level. At level 0 it is 100 +
                // 2³ = 108, and at level 4 it is 100 + 10³ = 1100.
                gameStateSo.ExperienceMax = 100 + Mathf.Pow((gameStateSo.LevelCurrent + 1) * 2, 3);

                _saveSlotInitDate = DateTime.UtcNow;
                _lastMaxDate = DateTime.UtcNow;
            }
            else
            {
                _saveSlotInitDate = saveLoadManager.SavedState.gameManagerState.saveSlotInitDate;
                _lastMaxDate = saveLoadManager.SavedState.gameManagerState.lastMaxDate;
                _bestRunTime = saveLoadManager.SavedState.gameManagerState.bestRunTime;
                _bestRunStats = saveLoadManager.SavedState.gameManagerState.bestRunStats;
                _worldIndex = saveLoadManager.SavedState.gameManagerState.worldIndex;
                _manualControlUnit = saveLoadManager.SavedState.gameManagerState.manualControl;

                gameStateSo.Gold = saveLoadManager.SavedState.gameManagerState.gold;
                gameStateSo.GoldMax = saveLoadManager.SavedState.gameManagerState.goldMax;

                gameStateSo.LevelCurrent = saveLoadManager.SavedState.gameManagerState.currentLevel;
                gameStateSo.ExperienceCurrent = saveLoadManager.SavedState.gameManagerState.currentExp;
                gameStateSo.ExperienceMax = 100 + Mathf.Pow((gameStateSo.LevelCurrent + 1) * 2, 3);
                
                // Saves from before build 13 have GoldMax reset to the current gold.
                if (saveLoadManager.SavedState.header.BuildNumber < 13)
                {
                    gameStateSo.GoldMax = gameStateSo.Gold;
                }
                
                
                // Negative values are clamped after loading. The level clamp also recomputes
                // ExperienceMax for level 0.
                if (gameStateSo.GoldMax < 0)
                {
                    gameStateSo.GoldMax = 0;
                }
                
                if (gameStateSo.Gold < 0)
                {
                    gameStateSo.Gold = 0;
                }
                
                if (gameStateSo.ExperienceCurrent < 0)
                {
                    gameStateSo.ExperienceCurrent = 0;
                }
                
                if (gameStateSo.LevelCurrent < 0)
                {
                    gameStateSo.LevelCurrent = 0;
                    gameStateSo.ExperienceMax = 100 + Mathf.Pow((gameStateSo.LevelCurrent + 1) * 2, 3);
                }
                
                CheckGoldIssues();
            }
        }

        private void CheckGoldIssues()
        {
            var gold = gameStateSo.GoldMax;
            // NaN or infinite gold is reset to 0 before any run starts or ends, so the bad value
            // is not carried into rewards or the save.
            if (gold == double.NegativeInfinity || gold == double.PositiveInfinity || double.IsNaN(gold))
            {
                gameStateSo.GoldMax = 0;
            }
            
            gold = gameStateSo.Gold;
            if (gold == double.NegativeInfinity || gold == double.PositiveInfinity || double.IsNaN(gold))
            {
                gameStateSo.Gold = 0;
            }
        }

        private void OnCameraSwitch(int id)
        {
            // The requested id is stored even when no live unit matches, so it is saved and
            // retried at the next run start.
            _manualControlUnit = id;
            foreach (var playerUnit in _playerUnits)
            {
                // Every unit is deselected first, so at most one unit ends up selected. The chosen
                // unit is skipped if it is dead or not spawned, and the camera is left where it
                // was.
                playerUnit.Movement.SelectUnit(false);
                
                if (!playerUnit.skip && playerUnit.UnitSo.RootNodeID == id)
                {

                    _vCam.Follow = _vCam.LookAt = playerUnit.MyTransform;
                    playerUnit.Movement.SelectUnit(true);
                    playerUnit.Movement.AvoidMove(Vector3.zero);
                }
            }
        }
    }
}
