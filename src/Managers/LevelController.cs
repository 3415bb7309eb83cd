using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.Stats;
using _ValsaDex.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.Managers
{
    public class LevelController : MonoBehaviour, ISaveable
    {
        public AssignedAttributes CurrentCharacterAttributes => _currentCharacterAttributes;
        public Dictionary<int, AssignedAttributes> AttributesToUnitMap => _attributesToUnitMap;
        
        [SerializeField] private TextMeshProUGUI multiplierText;
        [SerializeField] private Image iconImage;
        [SerializeField] private TextMeshProUGUI playerStatsUI;
        [SerializeField] private GameObject onLevelUpNotice;
        [SerializeField] private GameObject[] onNoticePerCharacter;
        [SerializeField] private Slider aiTypeSlider;

        [SerializeField] private Button sharedTreeButton;
        [SerializeField] private Button charTreeButton;
        [SerializeField] private Button charWindowButton44683;
        [SerializeField] private Button charWindowButton47175;
        [SerializeField] private Button charWindowButton50459;
        [SerializeField] private Button charWindowButton50986;
        [SerializeField] private Button charWindowButton54447;
        [SerializeField] private Button charWindowButton61525;

        [SerializeField] private GameObject onAttributeNotice;
        [SerializeField] private GameObject onAttributeEquipButtonNotice;
        [SerializeField] private List<UnlockableButton> unlockableButtonsLocked;
#region Unit Stats
        [SerializeField] private List<UnlockableButton> resourceStats;
        [SerializeField] private List<UnlockableButton> damageStats;
        [SerializeField] private List<UnlockableButton> defenceStats;
        [SerializeField] private List<UnlockableButton> utilityStats;
        [SerializeField] private List<UnlockableButton> uniqueStats;
#endregion
#region Stat Power Ups
        [SerializeField] private UnlockableInfo unlockableInfStat;
        [SerializeField] private List<UnlockableButton> unlockableButtonsLockedStat;
#endregion
        [SerializeField] private List<ClassPickUI> classPickUi;
        private string _search = "";

        private List<Stat> _jsonStatApplicable = new List<Stat>();
        
        private int _currentPageOpen;

        private UnitComponentManager[] _playerUnits;
        private Dictionary<int, AssignedAttributes> _attributesToUnitMap = new Dictionary<int, AssignedAttributes>();
        private int _multiplier = 1;

        private PassiveTreeUI _passiveTreeUI;
        private ItemController _itemController;
        private UnitComponentManager _currentCharacter;
        private AssignedAttributes _currentCharacterAttributes;
        private ConfigureClassUI _configureClassUI;
        private AbilityController _abilityController;
        private CurrencyController _currencyController;
        private CraftOptionManager _craftOptionManager;
        private JsonStatRuntime _lastSelectedStatRuntimeUnlock;
        private UnlockManager _unlockManager;

        private Dictionary<string, JsonStatRuntime> _matchingStats = new Dictionary<string, JsonStatRuntime>();


        private int _maxBaseStatCount = 62;


        /// <summary>
        /// Per-character progress that is written to the save. JsonRunTime and unit are not
        /// serialized, so after a load Init has to attach them again before any cost or stat method
        /// is used.
        /// </summary>
        public class AssignedAttributes
        {
            public int AvailableAttributes;
            public int LevelMax;
            public int LevelTreeAvailable;
            public float Experience;
            public float ExperienceMax;

            public Dictionary<string, int> AttributeLevel = new Dictionary<string, int>();
            public Dictionary<string, int> AttributeAllocated = new Dictionary<string, int>();
            public int AiType = 1;
            public string classId = "one";

            [Newtonsoft.Json.JsonIgnore] public Dictionary<string, JsonStatRuntime> JsonRunTime;
            [Newtonsoft.Json.JsonIgnore] public UnitComponentManager unit;

            public int GetCost(string id)
            {
                // Cost to buy the next level is (level + 1) * intervalLevel + level. With
                // intervalLevel 2, going from level 0 to 1 costs 2, from 1 to 2 costs 5, and from
                // 2 to 3 costs 8. The id must be a key in both AttributeLevel and JsonRunTime, or
                // the lookup throws.
                return (AttributeLevel[id] + 1) * JsonRunTime[id].Json.intervalLevel + AttributeLevel[id];
            }


            public bool CanBuy(JsonStatRuntime lastSelectedStatRuntimeUnlock)
            {
                return AvailableAttributes >= GetCost(lastSelectedStatRuntimeUnlock.statDefId);
            }

            public bool CanRefund(JsonStatRuntime lastSelectedStatRuntimeUnlock)
            {
                return AttributeLevel[lastSelectedStatRuntimeUnlock.statDefId] > 0;
            }

            /// <summary>
            /// A stat's total bonus is linear in its level: level times the stat's value at the
            /// fixed arguments 999 and Rarity.Unknown. Level 0 always contributes 0.
            /// </summary>
            public int GetCurrentStatValue(JsonStatRuntime lastSelectedStatRuntimeUnlock)
            {
                return AttributeLevel[lastSelectedStatRuntimeUnlock.statDefId] *
                       lastSelectedStatRuntimeUnlock.MinValueNonLevel(999, Rarity.Unknown);
            }

            public void Buy(JsonStatRuntime lastSelectedStatRuntimeUnlock)
            {
                var cost = GetCost(lastSelectedStatRuntimeUnlock.statDefId);
                AvailableAttributes -= cost;
                AttributeLevel[lastSelectedStatRuntimeUnlock.statDefId] += 1;
                AttributeAllocated[lastSelectedStatRuntimeUnlock.statDefId] += cost;
            }

            public void Refund(JsonStatRuntime lastSelectedStatRuntimeUnlock)
            {
                // This is GetCost evaluated at level - 1, written out, so a refund returns exactly
                // what the last purchase cost. With intervalLevel 2 at level 2: 2 * 2 + 2 - 1 = 5,
                // which matches the 5 paid to go from level 1 to 2. AttributeAllocated therefore
                // stays equal to the sum of all costs paid.
                var cost = AttributeLevel[lastSelectedStatRuntimeUnlock.statDefId] *
                    lastSelectedStatRuntimeUnlock.Json.intervalLevel + AttributeLevel[lastSelectedStatRuntimeUnlock.statDefId] - 1;
                AvailableAttributes += cost;
                AttributeLevel[lastSelectedStatRuntimeUnlock.statDefId] -= 1;
                AttributeAllocated[lastSelectedStatRuntimeUnlock.statDefId] -= cost;
            }
        }


        public void Init(PassiveTreeUI passiveTreeUI, ItemController itemController, SaveLoadManager saveLoadManager, ref UnitComponentManager[] playerUnits,
            ConfigureClassUI configureClassUI, AbilityController abilityController, CraftOptionManager craftOptionManager, 
            CurrencyController currencyController, UnlockManager unlockManager)
        {
            _passiveTreeUI = passiveTreeUI;
            _itemController = itemController;
            _playerUnits = playerUnits;       
            _configureClassUI = configureClassUI;
            _abilityController = abilityController;
            _craftOptionManager = craftOptionManager;
            _currencyController = currencyController;
            _unlockManager = unlockManager;

            // The map has three phases that must stay in this order. First, default entries are
            // built with every known stat at level 0. Then Load may replace the whole map with
            // saved data. Finally, the loop below re-attaches the non-serialized fields and
            // backfills any stat ids the save lacks.
            _attributesToUnitMap = new Dictionary<int, AssignedAttributes>();
            
            for (var i = 0; i < _playerUnits.Length; i++)
            {
                var unit = _playerUnits[i];

                _attributesToUnitMap.Add(unit.UnitSo.RootNodeID, new AssignedAttributes());
                _attributesToUnitMap[unit.UnitSo.RootNodeID].unit = unit;
                // The experience needed for the next level is 100 + ((LevelMax + 1) * 2)^3.
                // LevelMax 0 gives 108, 1 gives 164, and 2 gives 316. The same formula is used in
                // OnExpAdd and in Load, so all three must change together.
                _attributesToUnitMap[unit.UnitSo.RootNodeID].ExperienceMax = 100 + Mathf.Pow(
                    (_attributesToUnitMap[unit.UnitSo.RootNodeID].LevelMax + 1) * 2, 3);
                unit.UnitSo.PlayerExp.RuntimeCurrentValue = 0;
                unit.UnitSo.PlayerExp.RuntimeMaxValue = 1;
                _attributesToUnitMap[unit.UnitSo.RootNodeID].JsonRunTime = _craftOptionManager.JsonStatsRuntime;

                foreach (var stat in _craftOptionManager.JsonStatsRuntime)
                {
                    _attributesToUnitMap[unit.UnitSo.RootNodeID].AttributeLevel.Add(stat.Value.statDefId, 0);
                    _attributesToUnitMap[unit.UnitSo.RootNodeID].AttributeAllocated.Add(stat.Value.statDefId, 0);
                }
            }


            itemController.OnEquipmentUpdated += UpdateUI;

            // Load needs the default map already built, because a new game, or a save with an
            // empty map, keeps these defaults.
            Load(saveLoadManager);

            // The check below reads six fixed root ids from the map, so every one of those units
            // must be in _playerUnits or this throws.
            CheckIfUnallocatedPoints();

            //this is for new levels if we add new stats to the game for example
            for (var i = 0; i < _playerUnits.Length; i++)
            {
                var unit = _playerUnits[i];
                // The loaded entries come back from JSON without JsonRunTime or unit, so both are
                // set again for every unit here.
                _attributesToUnitMap[unit.UnitSo.RootNodeID].JsonRunTime = _craftOptionManager.JsonStatsRuntime;
                _attributesToUnitMap[unit.UnitSo.RootNodeID].unit = unit;
                if (_attributesToUnitMap[unit.UnitSo.RootNodeID].AttributeLevel.Count == 0)
                {
                    foreach (var stat in _craftOptionManager.JsonStatsRuntime)
                    {
                        _attributesToUnitMap[unit.UnitSo.RootNodeID].AttributeLevel.Add(stat.Value.statDefId, 0);
                        _attributesToUnitMap[unit.UnitSo.RootNodeID].AttributeAllocated.Add(stat.Value.statDefId, 0);
                    }
                }

                // Stat ids added after the save was written get level 0 and allocation 0. Existing
                // ids keep their saved values.
                foreach (var stat in _craftOptionManager.JsonStatsRuntime)
                {
                    if (!_attributesToUnitMap[unit.UnitSo.RootNodeID].AttributeLevel.ContainsKey(stat.Value.statDefId))
                    {
                        _attributesToUnitMap[unit.UnitSo.RootNodeID].AttributeLevel.Add(stat.Value.statDefId, 0);
                        _attributesToUnitMap[unit.UnitSo.RootNodeID].AttributeAllocated.Add(stat.Value.statDefId, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Cycles through 1, 5, 10, 25, 50, 100 and back to 1. A value outside this set, for
        /// example one restored from a save, is left unchanged, although the label is still
        /// refreshed.
        /// </summary>
        public void Multiplier()
        {
            if (_multiplier == 1)
            {
                _multiplier = 5;
            }
            else if (_multiplier == 5)
            {
                _multiplier = 10;
            }
            else if (_multiplier == 10)
            {
                _multiplier = 25;
            }
            else if (_multiplier == 25)
            {
                _multiplier = 50;
            }
            else if (_multiplier == 50)
            {
                _multiplier = 100;
            }
            else if (_multiplier == 100)
            {
                _multiplier = 1;
            }

            multiplierText.text = "x" + _multiplier.ToString("f0");
        }


        public void AddStr(int amount)
        {
            if (_lastSelectedStatRuntimeUnlock == null)
            {
                TooltipUI.Instance.Show("Please select a Stat Power Up", 0, null, false);
                return;
            }

            // Only the first step is checked here, and this check gives the feedback message. The
            // loops re-check before every step.
            if (!_currentCharacterAttributes.CanBuy(_lastSelectedStatRuntimeUnlock) && amount > 0)
            {
                TooltipUI.Instance.Show("Not Enough AP", 0, null, false);
                return;
            }

            if (!_currentCharacterAttributes.CanRefund(_lastSelectedStatRuntimeUnlock) && amount < 0)
            {
                TooltipUI.Instance.Show("No AP to Refund", 0, null, false);
                return;
            }

            if (amount > 0)
            {
                // A multiplier of N performs up to N single purchases, each priced at the current
                // level. The loop stops at the first one the character can't afford, so a partial
                // batch is kept rather than rolled back.
                for (var i = 0; i < _multiplier; i++)
                {
                    if (!_currentCharacterAttributes.CanBuy(_lastSelectedStatRuntimeUnlock))
                        break;

                    // The stat's base value is kept in step with the purchased level by removing
                    // the old contribution, changing the level, then adding the new one. Skipping
                    // the first step would count earlier levels twice. The same bracket is used
                    // for refunds below.
                    _currentCharacter.StatController.StatsDict[_lastSelectedStatRuntimeUnlock.statDefId]
                        .ModifyBaseValue(-_currentCharacterAttributes.GetCurrentStatValue(
                            _lastSelectedStatRuntimeUnlock));
                    _currentCharacterAttributes.Buy(_lastSelectedStatRuntimeUnlock);
                    _currentCharacter.StatController.StatsDict[_lastSelectedStatRuntimeUnlock.statDefId]
                        .ModifyBaseValue(
                            _currentCharacterAttributes.GetCurrentStatValue(_lastSelectedStatRuntimeUnlock));
                }
            }
            else
            {
                for (var i = 0; i < _multiplier; i++)
                {
                    if (!_currentCharacterAttributes.CanRefund(_lastSelectedStatRuntimeUnlock))
                        break;

                    _currentCharacter.StatController.StatsDict[_lastSelectedStatRuntimeUnlock.statDefId].ModifyBaseValue(
                        -_currentCharacterAttributes.GetCurrentStatValue(_lastSelectedStatRuntimeUnlock));
                    _currentCharacterAttributes.Refund(_lastSelectedStatRuntimeUnlock);
                    _currentCharacter.StatController.StatsDict[_lastSelectedStatRuntimeUnlock.statDefId]
                        .ModifyBaseValue(
                            _currentCharacterAttributes.GetCurrentStatValue(_lastSelectedStatRuntimeUnlock));
                }
            }

            UpdateUI();
            UpdateInfo(_lastSelectedStatRuntimeUnlock);
            UpdateUIStatsUpgradeSlots();

            if (_search.Length > 0)
            {
                SearchItems(_search);
            }
        }

        public void AddDex(int amount)
        {
        }

        public void AddInt(int amount)
        {
        }

        public void UnitButtonClicked(int index)
        {
            _itemController.UpdateCurrentCharacter(index);
            _abilityController.UpdateCurrentCharacter(index);
            _currencyController.UpdateCurrentCharacter(index);

            _currentCharacter = _itemController.CurrentCharacter;

            foreach (var attribute in _attributesToUnitMap)
            {
                if (attribute.Key == _currentCharacter.UnitSo.RootNodeID)
                {
                    _currentCharacterAttributes = attribute.Value;
                }
            }

            iconImage.sprite = _currentCharacter.GetAnimationSoIdle().FrameArray[0];

            UpdateUI();

            _itemController.UpdateUISlots();
        }

        /// <summary>
        /// If no character is selected yet, the unit with root id 50986 is selected, which calls
        /// back into this method. The second null check covers the case where that unit is absent.
        /// </summary>
        public void UpdateUI()
        {
            if (_currentCharacter is null)
            {
                for (int i = 0; i < _playerUnits.Length; i++)
                {
                    if (_playerUnits[i].UnitSo.RootNodeID == 50986)
                    {
                        UnitButtonClicked(i);
                    }
                }
            }

            if (_currentCharacter is null)
                return;

            if (_currentCharacterAttributes == null)
            {
                foreach (var attribute in _attributesToUnitMap)
                {
                    if (attribute.Key == _currentCharacter.UnitSo.RootNodeID)
                    {
                        _currentCharacterAttributes = attribute.Value;
                    }
                }
            }

            if (_currentCharacterAttributes == null)
                return;

            aiTypeSlider.SetValueWithoutNotify(_currentCharacter.AiType);
            _currentCharacter.EquipmentManager.ConfirmAttributes();
            _itemController.UpdateUISlots();

            playerStatsUI.text =
                _currentCharacterAttributes.AvailableAttributes.ToString("n0");

            // These indicators reflect only the selected character. CheckIfUnallocatedPoints
            // reflects all characters.
            onAttributeNotice.gameObject.SetActive((_currentCharacterAttributes.AvailableAttributes > 0));
            onAttributeEquipButtonNotice.gameObject.SetActive((_currentCharacterAttributes.AvailableAttributes > 0));

            UpdateUISlots();
            UpdateClassPicks();
        }

        void UpdateClassPicks()
        {
            // classPickUi needs at least as many entries as the unit has class units, or the index
            // goes out of range.
            for (var i = 0; i < _currentCharacter.UnitSo.ClassUnits.Count; i++)
            {
                classPickUi[i].Init(this, _currentCharacter.UnitSo.ClassUnits[i], _currentCharacter, _unlockManager);
            }

            RefreshClassPicks();
        }

        private void RefreshClassPicks()
        {
            foreach (var classPick in classPickUi)
            {
                classPick.SetIconPicker();
                classPick.SetStar();
            }
        }

        public void OnExpAdd(int rootId, int exp)
        {
            _attributesToUnitMap[rootId].Experience += exp;

            // First throws if no player unit has this root id.
            var unitSo = _playerUnits.First(x => x.UnitSo.RootNodeID == rootId).UnitSo;

            unitSo.PlayerExp.RuntimeMaxValue = _attributesToUnitMap[rootId].ExperienceMax;
            unitSo.PlayerExp.RuntimeCurrentValue = _attributesToUnitMap[rootId].Experience;

            // A loop, not an if, so one large gain can grant several levels. Leftover experience
            // carries over each time. ExperienceMax is recomputed after OnLevelUp, because
            // OnLevelUp raises LevelMax.
            while (_attributesToUnitMap[rootId].Experience >= _attributesToUnitMap[rootId].ExperienceMax)
            {
                GlobalMessageManager.Instance.Show(unitSo.StartingClasses + " Level up!", 5);
                _attributesToUnitMap[rootId].Experience -= _attributesToUnitMap[rootId].ExperienceMax;
                AudioManager.Instance.PlaySound(SoundType.LevelUp, 0.4f);
                OnLevelUp(rootId);

                _attributesToUnitMap[rootId].ExperienceMax = 100 + Mathf.Pow(
                    (_attributesToUnitMap[rootId].LevelMax + 1) * 2, 3);

                unitSo.PlayerExp.RuntimeCurrentValue = _attributesToUnitMap[rootId].Experience;
                unitSo.PlayerExp.RuntimeMaxValue = _attributesToUnitMap[rootId].ExperienceMax;
            }
        }

        void OnLevelUp(int rootId)
        {
            // Each character level gives 3 attribute points and 1 tree point. Load's migration for
            // builds before 12 assumes this rate of 3 per level.
            _attributesToUnitMap[rootId].AvailableAttributes += 3;
            _attributesToUnitMap[rootId].LevelMax++;
            _attributesToUnitMap[rootId].LevelTreeAvailable++;

            foreach (var unit in _playerUnits)
            {
                if (unit.UnitSo.RootNodeID == rootId)
                {
                    unit.StatController.StatsDict["Level"].OverrideBaseValue(
                        _attributesToUnitMap[rootId].LevelMax);
                }
            }

            UpdateUI();

            CheckIfUnallocatedPoints();

            onLevelUpNotice.SetActive(true);
            onAttributeNotice.SetActive(true);
            onAttributeEquipButtonNotice.SetActive(true);

            _passiveTreeUI.OnCharacterLevelUp();

            // In DIY mode the character's tree window is opened automatically for the unit that
            // levelled. Root ids without a matching button only open the tree.
            if (_passiveTreeUI.CurrentRunMode == RunMode.DIY)
            {
                charTreeButton.onClick.Invoke();
                switch (rootId)
                {
                    case 44683: charWindowButton44683.onClick.Invoke();
                        break;
                    case 47175: charWindowButton47175.onClick.Invoke();
                        break;
                    case 50459: charWindowButton50459.onClick.Invoke();
                        break;
                    case 50986: charWindowButton50986.onClick.Invoke();
                        break;
                    case 54447: charWindowButton54447.onClick.Invoke();
                        break;
                    case 61525: charWindowButton61525.onClick.Invoke();
                        break;
                
                }
            }
        }

        public void OnConsumableAPUsed(int rootId)
        {
            _attributesToUnitMap[rootId].AvailableAttributes++;

            UpdateUI();

            CheckIfUnallocatedPoints();

            onLevelUpNotice.SetActive(true);
            onAttributeNotice.SetActive(true);
        }

        public void OnChallengeWaveCleared()
        {
            foreach (var attributes in _attributesToUnitMap.Values)
            {
                attributes.AvailableAttributes += 5;
            }

            UpdateUI();

            CheckIfUnallocatedPoints();

            onAttributeNotice.SetActive(true);
        }
        
        /// <summary>
        /// Every character gains as many points as the world id, so clearing world 3 gives each
        /// character 3.
        /// </summary>
        public void OnWorldCleared(int worldId)
        {
            foreach (var attributes in _attributesToUnitMap.Values)
            {
                attributes.AvailableAttributes += worldId;
            }

            UpdateUI();

            CheckIfUnallocatedPoints();

            onAttributeNotice.SetActive(true);
        }
        
        /// <summary>
        /// A global level gives every character 3 attribute points and 1 tree point but does not
        /// change LevelMax, so per-character experience thresholds are unaffected.
        /// </summary>
        public void OnGlobalLevelUp()
        {
            foreach (var attributes in _attributesToUnitMap.Values)
            {
                attributes.AvailableAttributes += 3;
                attributes.LevelTreeAvailable += 1;
            }
            CheckIfUnallocatedPoints();

            onLevelUpNotice.SetActive(true);
            onAttributeNotice.SetActive(true);
            onAttributeEquipButtonNotice.SetActive(true);

            UpdateUI();
            
            // The shared tree is opened only when its button is interactable, so clicking is never
            // forced on a disabled button.
            if (_passiveTreeUI.CurrentRunMode == RunMode.DIY && sharedTreeButton.IsInteractable())
            {
                sharedTreeButton.onClick.Invoke();
            }
        }

        /// <summary>
        /// This re-applies the purchased stat bonuses and the level onto the unit's stats. Entries
        /// at level 0, or ids missing from the unit's stats or from JsonRunTime, are skipped, so a
        /// stat id that is no longer known does not throw.
        /// </summary>
        public void Revive(UnitComponentManager unit)
        {
            foreach (KeyValuePair<int, AssignedAttributes> attribute in _attributesToUnitMap)
            {
                if (attribute.Key == unit.UnitSo.RootNodeID)
                {
                    unit.StatController.StatsDict["Level"].OverrideBaseValue(attribute.Value.LevelMax);
                    foreach (KeyValuePair<string, int> attributeLevel in attribute.Value.AttributeLevel)
                    {
                        if (attributeLevel.Value != 0 && unit.StatController.StatsDict.ContainsKey(attributeLevel.Key) && attribute.Value.JsonRunTime.ContainsKey(attributeLevel.Key))
                        {
                            unit.StatController.StatsDict[attributeLevel.Key].ModifyBaseValue(attribute.Value.GetCurrentStatValue(attribute.Value.JsonRunTime[attributeLevel.Key]));
                        }
                    }
                }
            }
        }

        public void PrepareForSave(SaveGameState gameState)
        {
            // The live map is handed over, not a copy, so the save reflects whatever state it
            // holds at serialization time.
            gameState.inventoryControllerState.AttributesToUnitMap = _attributesToUnitMap;
            gameState.inventoryControllerState.Multiplier = _multiplier;
        }

        private void Load(SaveLoadManager saveLoadManager)
        {
            saveLoadManager.RegisterHandler(this);

            if (saveLoadManager.IsNewGame)
            {
                _multiplier = 1;
                multiplierText.text = "x" + _multiplier.ToString("f0");
                foreach (var unit in _playerUnits)
                {
                    unit.UpdateAiType(1);
                    unit.LoadActiveClassUnit("one");
                    var iconIndex = 0;
                    
                    classPickUi[iconIndex].SetIconPicker(unit);
                }

                UpdateUI();
            }
            else
            {
                // An empty saved map keeps the defaults built in Init, and the backfill in Init
                // fills in every stat.
                if (saveLoadManager.SavedState.inventoryControllerState.AttributesToUnitMap.Count > 0)
                {
                    _attributesToUnitMap = saveLoadManager.SavedState.inventoryControllerState.AttributesToUnitMap;
                }

                // For saves from builds before 7, LevelMax is reset and the tree points are taken
                // from the game's current level.
                if (saveLoadManager.SavedState.header.BuildNumber < 7)
                {
                    foreach (var attributes in _attributesToUnitMap)
                    {
                        attributes.Value.LevelMax = 0;
                        attributes.Value.LevelTreeAvailable = saveLoadManager.SavedState.gameManagerState.currentLevel;
                    }

                }

                // For saves from builds before 12, unspent points are recomputed as 3 per global
                // level plus 3 per character level. Levels already bought in AttributeLevel are
                // not subtracted.
                if (saveLoadManager.SavedState.header.BuildNumber < 12)
                {
                    foreach (var attributes in _attributesToUnitMap)
                    {
                        attributes.Value.AvailableAttributes =
                            saveLoadManager.SavedState.gameManagerState.currentLevel * 3 +
                            attributes.Value.LevelMax * 3;
                    }
                }
                
                foreach (var attribute in _attributesToUnitMap)
                {
                    // ExperienceMax is always derived from LevelMax rather than trusted from the
                    // save.
                    attribute.Value.ExperienceMax = 100 + Mathf.Pow(
                        (attribute.Value.LevelMax + 1) * 2, 3);

                    // Each saved root id must match a player unit, otherwise First throws.
                    var unit = _playerUnits.First(x => x.UnitSo.RootNodeID == attribute.Key);
                    unit.UpdateAiType(attribute.Value.AiType);
                    unit.UnitSo.PlayerExp.RuntimeCurrentValue = attribute.Value.Experience;
                    unit.UnitSo.PlayerExp.RuntimeMaxValue = attribute.Value.ExperienceMax;
                    unit.LoadActiveClassUnit(attribute.Value.classId);
                    var iconIndex = 0;
                    classPickUi[iconIndex].SetIconPicker(unit);
                }

                _multiplier = saveLoadManager.SavedState.inventoryControllerState.Multiplier;
                multiplierText.text = "x" + _multiplier.ToString("f0");

                // Selecting the starting class's unit sets _currentCharacter, so the UpdateUI
                // below has a character to show.
                for (var index = 0; index < _playerUnits.Length; index++)
                {
                    var unit = _playerUnits[index];
                    if (unit.UnitSo.RootNodeID == _passiveTreeUI.StartingClassID)
                    {
                        UnitButtonClicked(index);
                    }
                }

                foreach (var unit in _playerUnits)
                {
                    unit.EquipmentManager.ConfirmAttributes();
                }

                UpdateUI();

                foreach (var unit in _playerUnits)
                {
                    unit.EquipmentManager.ConfirmAttributes();
                }
            }
        }

        public int LevelPointsMax()
        {
            var tmpLevelMax = 0;

            foreach (var attributes in _attributesToUnitMap.Values)
            {
                tmpLevelMax += attributes.LevelMax;
            }

            return tmpLevelMax;
        }

        /// <summary>
        /// The indicator order is fixed: slots 0 to 5 belong to root ids 44683, 47175, 50459,
        /// 50986, 54447 and 61525. The inspector array must follow this order.
        /// </summary>
        public void CheckIfUnallocatedPoints()
        {
            onNoticePerCharacter[0].gameObject.SetActive((_attributesToUnitMap[44683].LevelTreeAvailable > 0));
            onNoticePerCharacter[1].gameObject.SetActive((_attributesToUnitMap[47175].LevelTreeAvailable > 0));
            onNoticePerCharacter[2].gameObject.SetActive((_attributesToUnitMap[50459].LevelTreeAvailable > 0));
            onNoticePerCharacter[3].gameObject.SetActive((_attributesToUnitMap[50986].LevelTreeAvailable > 0));
            onNoticePerCharacter[4].gameObject.SetActive((_attributesToUnitMap[54447].LevelTreeAvailable > 0));
            onNoticePerCharacter[5].gameObject.SetActive((_attributesToUnitMap[61525].LevelTreeAvailable > 0));

            onLevelUpNotice.SetActive(_attributesToUnitMap.Any(x => x.Value.LevelTreeAvailable > 0));

            onAttributeNotice.SetActive(_attributesToUnitMap.Any(x => x.Value.AvailableAttributes > 0));
            onAttributeEquipButtonNotice.SetActive(_attributesToUnitMap.Any(x => x.Value.AvailableAttributes > 0));
        }

        /// <summary>
        /// This updates the shared indicators from one character only. It may switch them off while
        /// another character still has points left.
        /// </summary>
        public void CheckIfUnallocatedPoints(int id)
        {
            onLevelUpNotice.gameObject.SetActive((_attributesToUnitMap[id].LevelTreeAvailable > 0));

            onAttributeNotice.gameObject.SetActive((_attributesToUnitMap[id].AvailableAttributes > 0));
            onAttributeEquipButtonNotice.gameObject.SetActive((_attributesToUnitMap[id].AvailableAttributes > 0));
            
            switch (id)
            {
                case 44683: 
                    onNoticePerCharacter[0].gameObject.SetActive((_attributesToUnitMap[id].LevelTreeAvailable > 0));
                    break;
                case 47175: 
                    onNoticePerCharacter[1].gameObject.SetActive((_attributesToUnitMap[id].LevelTreeAvailable > 0));
                    break;
                case 50459: 
                    onNoticePerCharacter[2].gameObject.SetActive((_attributesToUnitMap[id].LevelTreeAvailable > 0));
                    break;
                case 50986: 
                    onNoticePerCharacter[3].gameObject.SetActive((_attributesToUnitMap[id].LevelTreeAvailable > 0));
                    break;
                case 54447: 
                    onNoticePerCharacter[4].gameObject.SetActive((_attributesToUnitMap[id].LevelTreeAvailable > 0));
                    break;
                case 61525: 
                    onNoticePerCharacter[5].gameObject.SetActive((_attributesToUnitMap[id].LevelTreeAvailable > 0));
                    break;
            }
        }

        /// <summary>
        /// Only the first _maxBaseStatCount - 1 stats, that is 61, are scanned, and the unit must
        /// have at least that many or indexing throws. Buttons are filled in list order, and
        /// matches beyond the number of buttons in a group are dropped.
        /// </summary>
        private void UpdateUISlots()
        {
            _jsonStatApplicable = _currentCharacter.StatController.StatsDict.Values.ToList();

            
            foreach (var unlockableButton in resourceStats)
            {
                unlockableButton.gameObject.SetActive(false);
            }
            // A stat tagged with several categories appears in each matching group.
            for (int i = 0; i < _maxBaseStatCount - 1; i++)
            {
                if (_jsonStatApplicable[i].statDefinition.tags.Contains("resource"))
                {
                    foreach (UnlockableButton unlockableButton in resourceStats)
                    {
                        if (!unlockableButton.gameObject.activeSelf)
                        {
                            unlockableButton.Init(this, (_jsonStatApplicable[i]));
                            unlockableButton.gameObject.SetActive(true);
                            break;
                        }                        
                    }
                }               
            }
            foreach (var unlockableButton in damageStats)
            {
                unlockableButton.gameObject.SetActive(false);
            }
            for (int i = 0; i < _maxBaseStatCount - 1; i++)
            {
                if (_jsonStatApplicable[i].statDefinition.tags.Contains("damage"))
                {
                    foreach (UnlockableButton unlockableButton in damageStats)
                    {
                        if (!unlockableButton.gameObject.activeSelf)
                        {
                            unlockableButton.Init(this, (_jsonStatApplicable[i]));
                            unlockableButton.gameObject.SetActive(true);
                            break;
                        }                        
                    }
                }               
            }
            foreach (var unlockableButton in defenceStats)
            {
                unlockableButton.gameObject.SetActive(false);
            }
            for (int i = 0; i < _maxBaseStatCount - 1; i++)
            {
                if (_jsonStatApplicable[i].statDefinition.tags.Contains("defence"))
                {
                    foreach (UnlockableButton unlockableButton in defenceStats)
                    {
                        if (!unlockableButton.gameObject.activeSelf)
                        {
                            unlockableButton.Init(this, (_jsonStatApplicable[i]));
                            unlockableButton.gameObject.SetActive(true);
                            break;
                        }                        
                    }
                }               
            }
            foreach (var unlockableButton in utilityStats)
            {
                unlockableButton.gameObject.SetActive(false);
            }
            for (int i = 0; i < _maxBaseStatCount - 1; i++)
            {
                if (_jsonStatApplicable[i].statDefinition.tags.Contains("utility"))
                {
                    foreach (UnlockableButton unlockableButton in utilityStats)
                    {
                        if (!unlockableButton.gameObject.activeSelf)
                        {
                            unlockableButton.Init(this, (_jsonStatApplicable[i]));
                            unlockableButton.gameObject.SetActive(true);
                            break;
                        }                        
                    }
                }               
            }
            foreach (var unlockableButton in uniqueStats)
            {
                unlockableButton.gameObject.SetActive(false);
            }
            for (int i = 0; i < _maxBaseStatCount - 1; i++)
            {
                if (_jsonStatApplicable[i].statDefinition.tags.Contains("unique"))
                {
                    foreach (UnlockableButton unlockableButton in uniqueStats)
                    {
                        if (!unlockableButton.gameObject.activeSelf)
                        {
                            unlockableButton.Init(this, (_jsonStatApplicable[i]));
                            unlockableButton.gameObject.SetActive(true);
                            break;
                        }                        
                    }
                }               
            }
        }

        public void UpdateInfo(Stat stat)
        {
        }
        
        /// <summary>
        /// This also records the stat as the current selection that AddStr acts on.
        /// </summary>
        public void UpdateInfo(JsonStatRuntime unlock)
        {
            unlockableInfStat.UpdateInfo(unlock, _currentCharacterAttributes.AttributeLevel[unlock.statDefId],
                _currentCharacterAttributes.AttributeAllocated[unlock.statDefId]);
            _lastSelectedStatRuntimeUnlock = unlock;
        }        
       
        /// <summary>
        /// Opening the upgrade view sorts by descending level, so the most-upgraded stats come
        /// first.
        /// </summary>
        public void GetApplicableStatsUpgrade()
        {
            SortItems(3);
            UpdateUIStatsUpgradeSlots();

            unlockableInfStat.UpdateInfo(_currentCharacterAttributes.JsonRunTime.ElementAt(0).Value,
                _currentCharacterAttributes.AttributeLevel[_currentCharacterAttributes.JsonRunTime.ElementAt(0).Value.statDefId],
                _currentCharacterAttributes.AttributeAllocated[_currentCharacterAttributes.JsonRunTime.ElementAt(0).Value.statDefId]);

            if (_search.Length > 0)
            {
                SearchItems(_search);
            }
        }

        /// <summary>
        /// A button used for a stat at level 0 is left inactive, so the next stat reuses the same
        /// button. Locked stats therefore never use up a slot. Stats tagged "unique" are never
        /// listed.
        /// </summary>
        private void UpdateUIStatsUpgradeSlots()
        {
            foreach (var unlockableButton in unlockableButtonsLockedStat)
            {
                unlockableButton.gameObject.SetActive(false);
            }
            for (int i = 0; i < _currentCharacterAttributes.JsonRunTime.Count; i++)
            {
                if (!_currentCharacterAttributes.JsonRunTime.ElementAt(i).Value.Json.tags.Contains("unique"))
                {
                    foreach (UnlockableButton unlockableButton in unlockableButtonsLockedStat)
                    {
                        if (!unlockableButton.gameObject.activeSelf)
                        {
                            unlockableButton.Init(this, _currentCharacterAttributes.JsonRunTime.ElementAt(i).Value);
                            unlockableButton.gameObject.SetActive(_currentCharacterAttributes.JsonRunTime.ElementAt(i).Value.Level > 0);
                            break;
                        }                        
                    }
                   
                }               
            }
        }

        /// <summary>
        /// Matching is case-insensitive because both sides are lowercased. Only stats with a
        /// nonzero Level can match.
        /// </summary>
        public void SearchItems(string search)
        {
            _search = search.ToLowerInvariant();
            this._matchingStats = new Dictionary<string, JsonStatRuntime>();

            // An empty search restores the full list and shows details for the first stat in
            // JsonRunTime's current order.
            if (_search.Length == 0)
            {
                UpdateUIStatsUpgradeSlots();
                unlockableInfStat.UpdateInfo(_currentCharacterAttributes.JsonRunTime.ElementAt(0).Value,
                _currentCharacterAttributes.AttributeLevel[_currentCharacterAttributes.JsonRunTime.ElementAt(0).Value.statDefId],
                _currentCharacterAttributes.AttributeAllocated[_currentCharacterAttributes.JsonRunTime.ElementAt(0).Value.statDefId]);
                return;
            }

            foreach (var y in _currentCharacterAttributes.JsonRunTime)
            {           
                if (y.Value.Level != 0 && y.Value.CurrentStatInfo().ToLowerInvariant().Contains(_search))
                {            
                    this._matchingStats.Add(y.Key, y.Value);      
                }                 
            }
            foreach (var unlockableButton in unlockableButtonsLockedStat)
            {
                unlockableButton.gameObject.SetActive(false);
            }
            for (int i = 0; i < this._matchingStats.Count; i++)
            {
                if (!this._matchingStats.ElementAt(i).Value.Json.tags.Contains("unique"))
                {
                    foreach (UnlockableButton unlockableButton in unlockableButtonsLockedStat)
                    {
                        if (!unlockableButton.gameObject.activeSelf)
                        {
                            unlockableButton.Init(this, this._matchingStats.ElementAt(i).Value);
                            unlockableButton.gameObject.SetActive(this._matchingStats.ElementAt(i).Value.Level > 0);
                            break;
                        }                        
                    }
                   
                }               
            }
        }

        /// <summary>
        /// slot selects the sort key: 1 by display name, 2 by ascending next-level cost, 3 by
        /// descending purchased level, 4 by first tag. Other values leave the order as is but still
        /// rebuild the buttons. The display order comes from the order in which the rebuilt
        /// dictionaries were filled.
        /// </summary>
        public void SortItems(int slot)
        {
            // With an active search result, only the matches are reordered. Otherwise the
            // character's JsonRunTime itself is reordered.
            if (_matchingStats.Count > 0)
            {
                if (slot == 1)
                {
                    _matchingStats = _matchingStats.OrderBy(x => x.Value.DisplayName).ToDictionary(x => x.Key, x => x.Value);
                }
                else if (slot == 2)
                {
                    Dictionary<string, int> tempDict = new Dictionary<string, int>();
                    foreach (var key in _currentCharacterAttributes.AttributeLevel.Keys)
                    {
                        tempDict.Add(key, _currentCharacterAttributes.GetCost(key));
                    }
                    tempDict = tempDict.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                    Dictionary<string, JsonStatRuntime> newStats = new Dictionary<string, JsonStatRuntime>();
                    foreach (var key in tempDict.Keys)
                    {
                        if (_matchingStats.ContainsKey(key) && _currentCharacterAttributes.JsonRunTime.ContainsKey(key))
                        {
                            newStats.Add(key, _currentCharacterAttributes.JsonRunTime[key]);
                        }
                    }
                    _matchingStats = newStats;
                }
                else if (slot == 3)
                {
                     // This reorders the character's own AttributeLevel, which is saved, and not
                     // only the view.
                     _currentCharacterAttributes.AttributeLevel = _currentCharacterAttributes.AttributeLevel.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                    Dictionary<string, JsonStatRuntime> newStats = new Dictionary<string, JsonStatRuntime>();
                    foreach (var key in _currentCharacterAttributes.AttributeLevel.Keys)
                    {
                        if (_matchingStats.ContainsKey(key) && _currentCharacterAttributes.JsonRunTime.ContainsKey(key))
                        {
                            newStats.Add(key, _currentCharacterAttributes.JsonRunTime[key]);
                        }
                    }
                    _matchingStats = newStats;
                }
                else if (slot == 4)
                {
                    // Every stat must have at least one tag, or tags[0] throws.
                    _matchingStats =_matchingStats.OrderBy(x => x.Value.Json.tags[0]).ToDictionary(x => x.Key, x => x.Value);
                }

                foreach (var unlockableButton in unlockableButtonsLockedStat)
                {
                    unlockableButton.gameObject.SetActive(false);
                }

                for (int i = 0; i < _matchingStats.Count; i++)
                {
                    if (!_matchingStats.ElementAt(i).Value.Json.tags.Contains("unique"))
                    {
                        foreach (UnlockableButton unlockableButton in unlockableButtonsLockedStat)
                        {
                            if (!unlockableButton.gameObject.activeSelf)
                            {
                                unlockableButton.Init(this, _matchingStats.ElementAt(i).Value);
                                unlockableButton.gameObject.SetActive(_matchingStats.ElementAt(i).Value.Level > 0);
                                break;
                            }                        
                        }
                   
                    }               
                }

                if (_matchingStats.Count > 0)
                {
                    unlockableInfStat.UpdateInfo(_matchingStats.ElementAt(0).Value,
                        _currentCharacterAttributes.AttributeLevel[_matchingStats.ElementAt(0).Value.statDefId],
                        _currentCharacterAttributes.AttributeAllocated[_matchingStats.ElementAt(0).Value.statDefId]);
                }
            }
            else
                {                       
                    if (slot == 1)
                    {   
                        // Assigning a new dictionary gives this character its own ordered
                        // JsonRunTime. Other characters keep the instance set in Init.
                        _currentCharacterAttributes.JsonRunTime = _currentCharacterAttributes.JsonRunTime.OrderBy(x => x.Value.DisplayName).ToDictionary(x => x.Key, x => x.Value);
                    }
                    else if (slot == 2)
                    {   
                        Dictionary<string, int> tempDict = new Dictionary<string, int>();
                        foreach (var key in _currentCharacterAttributes.AttributeLevel.Keys)
                        {
                            tempDict.Add(key, _currentCharacterAttributes.GetCost(key));
                        }
                        tempDict = tempDict.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                        Dictionary<string, JsonStatRuntime> newStats = new Dictionary<string, JsonStatRuntime>();
                        foreach (var key in tempDict.Keys)
                        {
                            if (_currentCharacterAttributes.JsonRunTime.ContainsKey(key))
                            {
                            newStats.Add(key, _currentCharacterAttributes.JsonRunTime[key]);
                            }
                        }
                        _currentCharacterAttributes.JsonRunTime = newStats;
                    }
                    else if (slot == 3)
                    {
                        _currentCharacterAttributes.AttributeLevel = _currentCharacterAttributes.AttributeLevel.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                        Dictionary<string, JsonStatRuntime> newStats = new Dictionary<string, JsonStatRuntime>();
                        foreach (var key in _currentCharacterAttributes.AttributeLevel.Keys)
                        {
                            if (_currentCharacterAttributes.JsonRunTime.ContainsKey(key))
                            {
                                newStats.Add(key, _currentCharacterAttributes.JsonRunTime[key]);
                            }
                        }
                        _currentCharacterAttributes.JsonRunTime = newStats;
                    }   
                    else if (slot == 4)
                    {
                        _currentCharacterAttributes.JsonRunTime = _currentCharacterAttributes.JsonRunTime.OrderBy(x => x.Value.Json.tags[0]).ToDictionary(x => x.Key, x => x.Value);
                    }
                    UpdateUIStatsUpgradeSlots();

                    // This throws if JsonRunTime is empty.
                    unlockableInfStat.UpdateInfo(_currentCharacterAttributes.JsonRunTime.ElementAt(0).Value,
                        _currentCharacterAttributes.AttributeLevel[_currentCharacterAttributes.JsonRunTime.ElementAt(0).Value.statDefId],
                        _currentCharacterAttributes.AttributeAllocated[_currentCharacterAttributes.JsonRunTime.ElementAt(0).Value.statDefId]);
                }
        }

        /// <summary>
        /// RemoveStats and AddStats take off and put back every character's bonus for one stat.
        /// They are meant to bracket a change to the stat's per-level value, so the total stays
        /// consistent.
        /// </summary>
        public void RemoveStats(JsonStatRuntime lastSelectedStatRuntimeUnlock)
        {
            foreach (var attribute in _attributesToUnitMap)
            {
                attribute.Value.unit.StatController.StatsDict[lastSelectedStatRuntimeUnlock.statDefId].ModifyBaseValue(
                    -attribute.Value.GetCurrentStatValue(lastSelectedStatRuntimeUnlock));
            }
        }

        public void AddStats(JsonStatRuntime lastSelectedStatRuntimeUnlock)
        {
            foreach (var attribute in _attributesToUnitMap)
            {
                attribute.Value.unit.StatController.StatsDict[lastSelectedStatRuntimeUnlock.statDefId].ModifyBaseValue(
                    attribute.Value.GetCurrentStatValue(lastSelectedStatRuntimeUnlock));
            }
        }

        /// <summary>
        /// The slider value is truncated to int. The zero move and the zero visual move are sent
        /// right after the AI type changes.
        /// </summary>
        public void AiType(float option)
        {     
            this._currentCharacterAttributes.AiType = (int)option;   
            this._currentCharacter.UpdateAiType((int)option);            
            this._currentCharacter.Movement.OnMoveEventEvent(Vector2.zero);
            this._currentCharacter.Visualisation.Move(Vector3.zero);           
        }

        /// <summary>
        /// The class id is stored on the attributes so it is saved and restored through
        /// LoadActiveClassUnit.
        /// </summary>
        public void SetActiveClass(ClassUnit classUnit)
        {
            _currentCharacterAttributes.classId = classUnit.classId;
            _currentCharacter.SetActiveClassUnit(classUnit);
        }
    }
}
