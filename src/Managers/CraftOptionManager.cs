using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.Unlocks;
using _ValsaDex.Scripts.UI;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.Managers
{
    public partial class CraftOptionManager : MonoBehaviour, ISaveable
    {
        [SerializeField] private GameObject itemCraftWindow;
        [SerializeField] private GameObject abilityCraftWindow;
        
        [SerializeField] private Button statPowerUpShop;
        [SerializeField] private Button unlockableOpenButton;

        [SerializeField] private UnlockableInfo unlockableInfo;
        [SerializeField] private GameObject unlockableCrafts;
        [SerializeField] private List<UnlockableButton> unlockableButtonsLocked;
        
        [SerializeField] private UnlockableInfo unlockableInfoItem;
        [SerializeField] private GameObject unlockableCraftsItem;
        [SerializeField] private List<UnlockableButton> unlockableButtonsLockedItem;
        
        [SerializeField] private UnlockableInfo unlockableInfoAbility;
        [SerializeField] private GameObject unlockableCraftsAbility;
        [SerializeField] private List<UnlockableButton> unlockableButtonsLockedAbility;

        [SerializeField] private UnlockableInfo unlockableInfoAbilityStat;
        [SerializeField] private GameObject unlockableCraftsAbilityStat;
        [SerializeField] private List<UnlockableButton> unlockableButtonsLockedAbilityStat;
        
        [SerializeField] private UnlockableInfo unlockableInfStat;
        [SerializeField] private List<UnlockableButton> unlockableButtonsLockedStat;
        [SerializeField] private Sprite[] abilityStatSprites;
        [SerializeField] private Sprite[] itemSprites;
        
        [SerializeField] private GameObject onAvailableUnlockableNotice;
        [SerializeField] private GameObject onAvailableRuntimeStatNotice;
        [SerializeField] private TMPro.TextMeshProUGUI runTimeStatEnableText;
        [SerializeField] private Image runTimeStatEnableColor;

        public GameStateSo _gameStateSo;
        
        private PassiveTreeUI _passiveTreeUI;
        private ItemController _itemController;
        private AbilityController _abilityController;
        private JsonStatUnlock _lastSelectedStatUnlock;
        private JsonItemUnlock _lastSelectedItemUnlock;
        private JsonAbilityUnlock _lastSelectedAbilityUnlock;
        private InventoryItemStatSlotUI _lastSelectedStatSlotUI;
        private InventoryItemStatSlotUI _lastSelectedItemSlotUI;
        private InventoryItemStatSlotUI _lastSelectedAbilitySlotUI;
        private JsonStatRuntime _lastSelectedStatRuntimeUnlock;
        private EquipmentItem _lastSelectedParentItem;
        private AbilityItem _lastSelectedParentAbility;
        private ValsaDexStats.EquipmentSlotUI _lastSelectedEquipSlotUI;
        private ValsaDexStats.AbilitySlotUINew _lastSelectedEquipAbilitySlotUI;
        
        private Dictionary<string, JsonStatDefinition> _jsonStats;
        public Dictionary<string, JsonStatRuntime> JsonStatsRuntime => _jsonStatsRuntime;
        private Dictionary<string, JsonItemDefinition> _jsonItems;

        private bool _isStats;
        private InventorySlotUI _lastSelectedInvSlotUI;
        private InventorySlotUI _lastSelectedAbilityInvSlotUI;
        
        private AbilitySo[] _abilitySos;
        private UnlockManager _unlockManager;
        public Sprite[] AbilityStatSprites => abilityStatSprites;
        
        public void Init(PassiveTreeUI passiveTreeUI, SaveLoadManager saveLoadManager, GameStateSo gameStateSo,
            ItemController itemController, AbilityController abilityController, AbilitySo[] abilitySos,
            UnlockManager unlockManager, Action allNodesStatsFromAllTree, Action removeAllNodesStatsFromAllTree,
            Action onStartRun, ref UnitComponentManager[] playerUnits, LevelController levelController,
            CurrencyController currencyController)
        {
            _passiveTreeUI = passiveTreeUI;
            _jsonStats = passiveTreeUI.JsonStats;
            _jsonItems = passiveTreeUI.ItemDefinitions;
            _itemController = itemController;
            _abilityController = abilityController;
            _abilitySos = abilitySos;
            _unlockManager = unlockManager;
            _playerUnits = playerUnits;
            _removeAllNodesStatsFromAllTree = removeAllNodesStatsFromAllTree;
            _allNodesStatsFromAllTree = allNodesStatsFromAllTree;
            _onStartRun = onStartRun;
            _levelController = levelController;
            _currencyController = currencyController;
            
            GenerateItemStatTypeSlotBonus();

            //Convert to Lookup
            _jsonStatsRuntime = new Dictionary<string, JsonStatRuntime>();
            _jsonStatUnlocks = new List<JsonStatUnlock>();
            _jsonItemUnlocks = new List<JsonItemUnlock>();
            _jsonAbilityUnlocks = new List<JsonAbilityUnlock>();

            // Stat definitions whose spawn weights contain "None" get no runtime entry and no
            // unlock, so later lookups by their id in the runtime dictionary will not find them.
            foreach (var jsonStat in _jsonStats.Values)
            {
                if (jsonStat.spawnWeights.Contains("None") == true)
                {
                    continue;
                }

                var lookup = new JsonStatRuntime(jsonStat, _itemStatTypeSlotBonus, abilityStatSprites, _gameStateSo);
                // Dictionary.Add throws on a repeated key, so every statDefId in the stat
                // definitions must be unique or Init stops here.
                _jsonStatsRuntime.Add(jsonStat.statDefId, lookup);
                _jsonStatUnlocks.Add(new JsonStatUnlock(lookup));
            }

            foreach (var jsonItem in _jsonItems.Values)
            {
                // Item and ability unlocks are built after the stat loop because they are given
                // the finished runtime stat dictionary.
                _jsonItemUnlocks.Add(new JsonItemUnlock(jsonItem, _jsonStatsRuntime, itemSprites));
            }

            foreach (var abilitySo in _abilitySos)
            {
                _jsonAbilityUnlocks.Add(new JsonAbilityUnlock(abilitySo, _jsonStatsRuntime, unlockManager));
            }

            foreach (var unit in _playerUnits)
            {
                // Takes frame 0 of each unit's idle animation, so every player unit needs at least
                // one idle frame.
                unit.StatController.SetStatIcon(abilityStatSprites, unit.GetAnimationSoIdle().FrameArray[0]);
                unit.StatController.SetStatDisplayNames(_jsonStatsRuntime);
            }

            // Load runs before the two sorts below, so the Level used by the second sort is the
            // loaded level, not the initial one.
            Load(saveLoadManager);
            
            //Attached to passive tree manager anyways so that everytime new node is activated, automatically update
            _passiveTreeUI.IntegrateJsonRuntimeStatsToNodes(_jsonStatsRuntime);
            
            //Sort for logistics
            _jsonStatsRuntime = _jsonStatsRuntime.OrderBy(x=>x.Value.Json.tags[0])
                .ToDictionary(x=>x.Key, x=>x.Value);
            
            //Sort for logistics
            _jsonStatsRuntime = _jsonStatsRuntime.OrderByDescending(x=>x.Value.Level)
                .ToDictionary(x=>x.Key, x=>x.Value);

            // isInit is still false here, so any OnGoldChanged reached through UpdateUISlots
            // returns early; the notices are only evaluated by the explicit call below.
            UpdateUISlots();
            isInit = true;
            OnGoldChanged();
        }

        private void OnDestroy()
        {
            isInit = false;
        }

        //Since we don't have event listeners, it is checker if needs to be shown.
        public void OnGoldChanged()
        {
            // Guards against calls before Init has built the unlock and runtime lists, and after
            // OnDestroy has cleared the flag.
            if (!isInit == true)
            {
                return;
            }

            //Hides all
            onAvailableUnlockableNotice.gameObject.SetActive(false);
            onAvailableRuntimeStatNotice.gameObject.SetActive(false);
            
            //Check unlockable availability
            foreach (var unlock in _unlockManager.Unlocks)
            {
                // Only the first unlock that passes the check matters, because the loop breaks
                // after showing the notice.
                if (unlock.Skip == true)
                {
                    continue;
                }

                if (_unlockManager.IsAllClearedCheck(unlock) == true)
                {
                    onAvailableUnlockableNotice.gameObject.SetActive(true);
                    
                    //auto show locks if "diy mode"
                    if (_passiveTreeUI.CurrentRunMode == RunMode.DIY && _oncePerRun == true)
                    {
                        _oncePerRun = false;
                        unlockableOpenButton.onClick.Invoke();
                    }
                    
                    break;
                }
            }

            //Check Stats Power Up
            if (statPowerUpShop.interactable == true)
            {
                foreach (var jsonRuntime in _jsonStatsRuntime.Values)
                {
                    if (jsonRuntime.IsMaxLevel == true)
                    {
                        continue;
                    }

                    // A stat counts as affordable only when both the gold cost and the minimum
                    // player level for its next level are met.
                    if (jsonRuntime.CostToBuy <= _gameStateSo.Gold
                        && jsonRuntime.NextMinLevelToBuy() <= _gameStateSo.LevelCurrent)
                    {
                        onAvailableRuntimeStatNotice.gameObject.SetActive(true);
                        break;
                    }
                }
            }

            //Set max value
            var maxDouble = 1e+20;
            if (_gameStateSo.GoldMax > maxDouble)
            {
                _gameStateSo.GoldMax = maxDouble;
            }

            if (_gameStateSo.Gold > maxDouble)
            {
                _gameStateSo.Gold = maxDouble;
            }
        }
        /// <summary>
        /// Builds the fifteen stat slot bonuses, three per slot type. The slot index is the key
        /// PromptBuySlot and the type ordering look up with First, so every allModIndex an item can
        /// use must have an entry here.
        /// </summary>
        private void GenerateItemStatTypeSlotBonus()
        {
            _itemStatTypeSlotBonus = new List<ItemStatTypeSlotBonus>();
            // Each type has three tiers: the cost rises steeply and the multiplier for that type's
            // own column goes 1.5, 2, 2.5 while the other columns stay at 1. For example slot 0
            // costs 1,000 gold and slot 2 costs 100,000,000 gold.
            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(0, "damage", 1000, 1.5f, 1f, 1f, 1, 1f, 1));
            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(1, "damage", 250000, 2f, 1f, 1f, 1, 1f, 1));
            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(2, "damage", 100000000, 2.5f, 1f, 1f, 1, 1f, 1));
            
            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(3, "resource", 10000, 1, 1.5f, 1f, 1, 1f, 1));
            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(4, "resource", 350000, 1, 2f, 1f, 1, 1f, 1));
            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(5, "resource", 200000000, 1, 2.5f, 1f, 1, 1f, 1));
            
            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(6, "unique", 60000, 1, 1f, 1f, 1, 1.5f, 1));
            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(7, "unique", 2000000, 1, 1f, 1f, 1, 2f, 1));
            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(8, "unique", 1600000000, 1, 1f, 1f, 1, 2.5f, 1));

            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(9, "defence", 20000, 1, 1f, 1.5f, 1, 1f, 1));
            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(10, "defence", 500000, 1, 1f, 2f, 1, 1f, 1));
            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(11, "defence", 400000000, 1, 1f, 2.5f, 1, 1f, 1));
            
            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(12, "utility", 30000, 1, 1f, 1f, 1.5f, 1f, 1));
            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(13, "utility", 1000000, 1, 1f, 1f, 2f, 1f, 1));
            _itemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(14, "utility", 800000000, 1,1f, 1f, 2.5f, 1f, 1));
        }

        /// <summary>
        /// Fills the stat list for the selected item stat slot. A locked slot opens a purchase
        /// prompt instead of the list.
        /// </summary>
        public void GetApplicableCrafts()
        {
            // The list is cleared first, so an item-less call leaves it empty rather than showing
            // the previous item's stats.
            _jsonStatApplicable.Clear();

            var currentItem = _itemController.GetParentItem();
            if (currentItem == null)
            {
                return;
            }

            _lastSelectedStatSlotUI = _itemController.GetLastSelectedMod();

            //If last selected statuslock is true, then unlock
            if (currentItem.allSlotsLocked[_lastSelectedStatSlotUI.allModIndex] == false)
            {
                PromptBuySlot(currentItem,  _lastSelectedStatSlotUI.allModIndex);
                return;
            }

            // The current slot context has to be set on every unlock before filtering, because
            // CanShow and CurrentStatInfo below read it.
            foreach (var jsonStat in _jsonStatUnlocks)
            {
                jsonStat.SetCurrentStatType(_lastSelectedStatSlotUI.allModIndex, _lastSelectedStatSlotUI.StatType,
                    _lastSelectedStatSlotUI.SlotItemJsonStat, currentItem);
            }

            //This is is for combat equipment. Ability stats applicable for combat
            var filteredTags = _jsonStatUnlocks
                .Where(x =>
                {
                    return x.Json.spawnWeights.Any(y => currentItem.spawnWeights.Contains(y));
                })
                // Items cannot roll the same affix twice, nor two affixes of the same group.
                // For example, an item cannot have two item find affixes, though it could have both item find and gold find.
                // Similarly, a rare weapon can never have two physical damage affixes, and a rare helmet can never have two maximum life affixes.
                .Where(x=>x.Json.Json.tags.Contains("unique") == false)
                .Where(x=>currentItem.implicitMods.All(y=>y.jsonStatReferenceId != x.Json.statDefId) )
                .Where(x=>currentItem.allStats.All(y=>y.jsonStatReferenceId != x.Json.statDefId) )
                .Where(x=> x.CanShow(currentItem.rarity) )
                .ToList();


            //Order so that it will sort it so that same type of stat on top
            var type = _itemStatTypeSlotBonus.First(x => x.slotIndex == _lastSelectedStatSlotUI.allModIndex).SlotType;
            // OrderByDescending on a bool puts stats tagged with the slot's type first. LINQ
            // ordering is stable, so each group keeps its earlier order.
            _jsonStatApplicable = filteredTags.OrderByDescending(x => x.Json.Json.tags.Contains(type)).ToList();

            //If stat slot unlocked, the stat must be the top
            if (_lastSelectedStatSlotUI.SlotItemJsonStat.jsonRuntimeStatReference != null)
            {
                _jsonStatApplicable.Insert(0,
                    _jsonStatUnlocks.First(x =>
                        x.Json.statDefId == _lastSelectedStatSlotUI.SlotItemJsonStat.jsonRuntimeStatReference.statDefId));
            }

            UpdateUISlots();
            _itemController.UpdateCraftStatsSlots(true);
            
            if (_jsonStatApplicable.Count > 0)
            {
                // Index 0 is the default selection, so after the insert above an occupied slot
                // opens on its current stat.
                unlockableInfo.UpdateCurrentStatInfo(_jsonStatApplicable[0].CurrentStatInfo(), _jsonStatApplicable[0]);
            }
            else
            {
                unlockableInfo.UpdateCurrentStatInfo("No stats available.\nPurchase new stat power ups.", null);
            }

            unlockableCrafts.gameObject.SetActive(true);

            _isStats = true;

            //If search has something
            if (_searchInStats.Length > 0)
            {
                SearchItemsInStats(_searchInStats);
            }
            
            OnGoldChanged();
        }

        /// <summary>
        /// Ability counterpart of GetApplicableCrafts with the same filter and order rules. It does
        /// not re-apply the stat search.
        /// </summary>
        public void GetApplicableCraftsAbility()
        {
            _jsonStatApplicable.Clear();

            var currentItem = _abilityController.GetParentItem();
            if (currentItem == null)
            {
                return;
            }

            _lastSelectedStatSlotUI = _abilityController.GetLastSelectedMod();

            //If last selected statuslock is true, then unlock
            if (currentItem.allSlotsLocked[_lastSelectedStatSlotUI.allModIndex] == false)
            {
                PromptBuySlot(currentItem,  _lastSelectedStatSlotUI.allModIndex);
                return;
            }

            foreach (var jsonStat in _jsonStatUnlocks)
            {
                jsonStat.SetCurrentStatType(_lastSelectedStatSlotUI.allModIndex, _lastSelectedStatSlotUI.StatType,
                    _lastSelectedStatSlotUI.SlotItemJsonStat, currentItem);
            }

            var filteredTags = _jsonStatUnlocks
                .Where(x =>
                {
                    return x.Json.spawnWeights.Any(y => currentItem.spawnWeights.Contains(y));
                })
                // Items cannot roll the same affix twice, nor two affixes of the same group.
                // For example, an item cannot have two item find affixes, though it could have both item find and gold find.
                // Similarly, a rare weapon can never have two physical damage affixes, and a rare helmet can never have two maximum life affixes.
                .Where(x=>x.Json.Json.tags.Contains("unique") == false)
                .Where(x=>currentItem.implicitMods.All(y=>y.jsonStatReferenceId != x.Json.statDefId) )
                .Where(x=>currentItem.allStats.All(y=>y.jsonStatReferenceId != x.Json.statDefId) )
                .Where(x=> x.CanShow(currentItem.rarity) )
                .ToList();
            

            //Order so that it will sort it so that same type of stat on top
            var type = _itemStatTypeSlotBonus.First(x => x.slotIndex == _lastSelectedStatSlotUI.allModIndex).SlotType;
            _jsonStatApplicable = filteredTags.OrderByDescending(x => x.Json.Json.tags.Contains(type)).ToList();

            //If stat slot unlocked, the stat must be the top
            if (_lastSelectedStatSlotUI.SlotItemJsonStat.jsonRuntimeStatReference != null)
            {
                _jsonStatApplicable.Insert(0,
                    _jsonStatUnlocks.First(x =>
                        x.Json.statDefId == _lastSelectedStatSlotUI.SlotItemJsonStat.jsonRuntimeStatReference.statDefId));
            }
            
            UpdateUIAbilityStatSlots();
            _abilityController.UpdateCraftStatsSlots(true);
            
            if (_jsonStatApplicable.Count > 0)
            {
                unlockableInfoAbilityStat.UpdateCurrentStatInfo(_jsonStatApplicable[0].CurrentStatInfo(), _jsonStatApplicable[0]);
            }
            else
            {
                unlockableInfoAbilityStat.UpdateCurrentStatInfo("No stats available.\nPurchase new stat power ups.", null);
            }

            unlockableCraftsAbilityStat.gameObject.SetActive(true);

            _isStats = true;
            
            OnGoldChanged();
        }

        private void PromptBuySlot(EquipmentItem equipmentItem, int allModIndex)
        {
            // Cost comes from the same slot-index table as the ordering, so an index with no entry
            // makes First throw.
            var cost = _itemStatTypeSlotBonus.First(x => x.slotIndex == allModIndex).Cost;
            var confirmMsg = "Confirm if you want to purchase the item stat slot\n";
            confirmMsg += "Gold: " + cost.ToString("n0");
            ConfirmationWindowUI.Instance.Show(confirmMsg, () =>
            {
                // The cost is turned into float here, and gold is checked against that float
                // value.
                ConfirmedEquipmentStatSlotUnlock(equipmentItem, allModIndex, (float)cost);
            }, null, false);
        }

        private void PromptBuySlot(AbilityItem abilityItem, int allModIndex)
        {
            var cost = _itemStatTypeSlotBonus.First(x => x.slotIndex == allModIndex).Cost;
            var confirmMsg = "Confirm if you want to purchase the item stat slot\n";
            confirmMsg += "Gold: " + cost.ToString("n0");
            ConfirmationWindowUI.Instance.Show(confirmMsg, () =>
            {
                ConfirmedAbilityStatSlotUnlock(abilityItem, allModIndex, (float)cost);
            }, null, false);
        }

        private void ConfirmedEquipmentStatSlotUnlock(EquipmentItem equipmentItem, int allModIndex, float cost)
        {
            // CheckGoldIssues runs before the comparison so the gold check sees its result.
            CheckGoldIssues();
            // Nothing changes if gold is short. The prompt has already closed, so the player must
            // select the slot again.
            if (_gameStateSo.Gold < cost)
            {
                GlobalMessageManager.Instance.Show("Not enough gold!", 5f);
                return;
            }
        
            _gameStateSo.ModifyGold(-cost);
            // The slot price is added to the item's gold cost on top of being taken from the
            // player.
            equipmentItem.AddToGoldCost(cost);
            // Setting the flag to true opens the slot; later calls to GetApplicableCrafts go on to
            // the stat list.
            equipmentItem.allSlotsLocked[allModIndex] = true;

            // Refreshes the slot that was selected when the prompt opened, which this flow assumes
            // is still the selected one.
            _lastSelectedStatSlotUI.UpdateItemStateSlotLock();
        }

        private void ConfirmedAbilityStatSlotUnlock(AbilityItem abilityItem, int allModIndex, float cost)
        {
            CheckGoldIssues();
            if (_gameStateSo.Gold < cost)
            {
                GlobalMessageManager.Instance.Show("Not enough gold!", 5f);
                return;
            }
        
            _gameStateSo.ModifyGold(-cost);
            abilityItem.AddToGoldCost(cost);
            abilityItem.allSlotsLocked[allModIndex] = true;

            _lastSelectedStatSlotUI.UpdateItemStateSlotLock();
        }

        private Action _removeAllNodesStatsFromAllTree;
        private Action _allNodesStatsFromAllTree;
        
        public void GetApplicableStatsUpgrade()
        {
            UpdateUIStatsUpgradeSlots();
            // ElementAt(0) throws when no runtime stats exist, so at least one stat definition
            // must have spawn weights without "None".
            unlockableInfStat.UpdateInfo(_jsonStatsRuntime.ElementAt(0).Value);
            // _isStats false marks the stat upgrade view, as opposed to the item and ability stat
            // lists that set it true.
            _isStats = false;
            
            //If search has something
            if (_search.Length > 0)
            {
                SearchItems(_search);
            }
            
            OnGoldChanged();
        }

        //STAT SEARCH
        private string _searchInStatsAbility;

        private Action _onStartRun;
        private UnitComponentManager[] _playerUnits;
        private LevelController _levelController;
        private int _currentDropPercent;
        private CurrencyController _currencyController;
        private bool _oncePerRun;
        private bool isInit;
    }
}
