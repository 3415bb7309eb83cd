using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.UI;
using ValsaDexStats;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace _ValsaDex.Scripts.Managers
{
    public class ItemController : MonoBehaviour, ISaveable
    {
        [SerializeField] private TMP_Dropdown inventorySortDropdown;
        [SerializeField] private TMP_InputField inventorySearchInput;
        [SerializeField] private TextMeshProUGUI currentText;
        [SerializeField] private InventorySlotUI currentCraftSlot;
        [SerializeField] private InventoryItemStatSlotUI currentCraftSlotItem;
        [SerializeField] private List<InventorySlotUI> currencySlots;
        [SerializeField] private List<InventorySlotUI> inventorySlotsPlayer;
        [SerializeField] private List<EquipmentSlotUI> equipmentSlots;
        [SerializeField] private List<InventoryItemStatSlotUI> itemStatsPrefixCraftSlots;
        [SerializeField] private List<InventoryItemStatSlotUI> itemStatsSuffixCraftSlots;
        [SerializeField] private List<InventoryItemStatSlotUI> itemStatsUniqueCraftSlots;
        [SerializeField] private List<InventoryItemStatSlotUI> itemStatsCorruptedCraftSlots;
        [SerializeField] private List<InventoryItemStatSlotUI> itemStatsEssenceCraftSlots;
        private UnitComponentManager[] _playerUnits;
        private InventorySlot[] _inventorySlots;
        private EquipmentItem _currentItem;
        public Dictionary<string, JsonMod> Mods { get; private set; } = new Dictionary<string, JsonMod>();
        private Dictionary<string, JsonStatDefinition> jsonStats = new Dictionary<string, JsonStatDefinition>();
        private Dictionary<string, JsonItemDefinition> items = new Dictionary<string, JsonItemDefinition>();
        public List<JsonItemDefinition> ItemsOnly { get; private set; } = new List<JsonItemDefinition>();
        private List<JsonItemDefinition> currencyOnly = new List<JsonItemDefinition>();
        private List<CurrencyItem> currencyItems = new List<CurrencyItem>();
        public UnitComponentManager CurrentCharacter {get; private set; }
        public event Action OnInventoryUpdated;
        public event Action OnEquipmentUpdated;
        private string _searchInput = "";
        private PassiveTreeUI _passiveTreeUI;
        private int _sortSlot;

        public List<ItemStatTypeSlotBonus> ItemStatTypeSlotBonus { get; private set; } =
            new List<ItemStatTypeSlotBonus>();
        private Dictionary<string, JsonStatRuntime> jsonStatsRuntime = new Dictionary<string, JsonStatRuntime>();
        private EquipmentSlotUI _lastEquipmentSlotUICraft;
        private InventorySlotUI _lastInventorySlotUICraft;
        private InventoryItemStatSlotUI _lastSelectedStatSlotUI;
        private InventoryItemStatSlotUI _lastSelectedItemSlotUI;
        private GameStateSo _gameStateSo;

        public void Init(PassiveTreeUI passiveTreeUI, SaveLoadManager saveLoadManager,
            ref UnitComponentManager[] playerUnits, CraftOptionManager craftOptionManager, GameStateSo gameStateSo
        )
        {
            // Slot layout: indices 0..currencySlots.Count-1 hold currency stacks, index
            // currencySlots.Count is the craft slot, and the player inventory follows. The +1
            // reserves the craft slot.
            _inventorySlots = new InventorySlot[currencySlots.Count + inventorySlotsPlayer.Count+1];
            ItemsOnly = new List<JsonItemDefinition>();
            
            for (int i = 0; i < _inventorySlots.Length; i++)
            {
                _inventorySlots[i] = new InventorySlot {item = null, number = 0};
            }
            _passiveTreeUI = passiveTreeUI;
            jsonStatsRuntime = craftOptionManager.JsonStatsRuntime;
            jsonStats = passiveTreeUI.JsonStats;

            _gameStateSo = gameStateSo;

            items = passiveTreeUI.ItemDefinitions;
            _playerUnits = playerUnits;
            GenerateItemStatTypeSlotBonus();
            // Equipment start
            for (var i = 0; i < _playerUnits.Length; i++)
            {
                // Chooses the unit whose RootNodeID equals the starting class ID as the current
                // character. If several match, the last one wins.
                if (_playerUnits[i].UnitSo.RootNodeID == _passiveTreeUI.StartingClassID)
                    UpdateCurrentCharacter(i);
            }

            foreach (var item in items.Values )
            {
                if (item.itemType == "Equipment")
                    ItemsOnly.Add(item);
            }
            // Equipment end
            // currency start
            List<JsonItemDefinition> tempJsonItems = new List<JsonItemDefinition>();
            foreach (var item in items.Values )
            {
                if (item.itemType == "Currency")
                    tempJsonItems.Add(item);
            }
            // Sorting by minimumLevel fixes the order in which currency types map to
            // currencySlots.
            currencyOnly = tempJsonItems.OrderBy(a => a.scaling.minimumLevel).ToList();
            currencyItems = new List<CurrencyItem>();
            for (int i = 0; i < currencyOnly.Count; i++)
            {
                CurrencyItem temp = new CurrencyItem(currencyOnly[i]);
                currencyItems.Add(temp);
            }
            // currency end

            for (int i = 0; i < currencySlots.Count; i++)
            {
                // Currency slots beyond the number of currency definitions stay unset.
                if (i+1 > currencyItems.Count) break;
                currencySlots[i].Setup(this, currencyItems[i]);
                currencySlots[i].UpdateCraftSlot();
            }
            for (int i = 0; i < inventorySlotsPlayer.Count; i++)
            {
                // Player slots start one past the craft slot, matching the layout of
                // _inventorySlots.
                inventorySlotsPlayer[i].Setup(this, currencySlots.Count+1 + i);
                inventorySlotsPlayer[i].UpdateSlot();
            }
            for (int i = 0; i < equipmentSlots.Count; i++)
            {
                equipmentSlots[i].Setup(this);
                equipmentSlots[i].UpdateSlot();
            }
            // The craft slot UI is bound to index currencySlots.Count, the single slot between
            // currency and player inventory.
            currentCraftSlot.Setup(this, currencySlots.Count);
            currentCraftSlot.UpdateSlot();
            UpdateCraftStatsSlots();
            
            for (int i = 0; i < currencySlots.Count; i++)
            {
                if (i+1 > currencyItems.Count) break;
                // Every currency type gets a slot with zero count at start, so later drops can
                // find an existing stack by definition. RemoveFromSlot never clears a
                // CurrencyItem, so these entries persist at zero.
                AddItemToSlot(i ,currencyItems[i],0);
            }
            // Load runs after the currency slots are seeded. Saved currency then lands in occupied
            // slots and stacks through FindStack or AddToFirstEmptySlot.
            Load(saveLoadManager);
            // Clears any equipment left in the craft slot by loading, so the window opens with an
            // empty craft slot.
            OnItemCraftWindowClose();
        }
        private void GenerateItemStatTypeSlotBonus()
        {
            ItemStatTypeSlotBonus = new List<ItemStatTypeSlotBonus>();
            // statType damage
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(0, "damage", 1000, 1.5f, 1f, 1f, 1f, 1f, 1f));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(1, "damage", 250000, 2f, 1f, 1f, 1f, 1f, 1f));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(2, "damage", 100000000, 2.5f, 1f, 1f, 1f, 1f, 1f));
            
            // statType resource
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(3, "resource", 10000, 1f, 1.5f, 1f, 1f, 1f, 1f));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(4, "resource", 350000, 1f, 2f, 1f, 1f, 1f, 1f));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(5, "resource", 200000000, 1f, 2.5f, 1f, 1f, 1f, 1f));
            
            // statType unique
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(6, "unique", 60000, 1f, 1f, 1f, 1f, 1.5f, 1f));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(7, "unique", 2000000, 1f, 1f, 1f, 1f, 2f, 1f));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(8, "unique", 1600000000, 1f, 1f, 1f, 1f, 2.5f, 1f));
            
            // statType defence
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(9, "defence", 20000, 1f, 1f, 1.5f, 1f, 1f, 1f));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(10, "defence", 500000, 1f, 1f, 2f, 1f, 1f, 1f));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(11, "defence", 400000000, 1f, 1f, 2.5f, 1f, 1f, 1f));
            
            // statType utility
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(12, "utility", 30000, 1f, 1f, 1f, 1.5f, 1f, 1f));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(13, "utility", 1000000, 1f, 1f, 1f, 2f, 1f, 1f));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(14, "utility", 800000000, 1f, 1f, 1f, 2.5f, 1f, 1f));

        }

        /// <summary>
        /// Saves inventory slots by their index, so the slot layout must match on load. The craft
        /// slot is saved too when it holds an item.
        /// </summary>
        public void PrepareForSave(SaveGameState gameState)
        {
            for (int i = 0; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item != null)
                {
                    gameState.inventoryControllerState.InventoryItems.Add(new SaveGameState.InventoryControllerState
                        .InventoryItem()
                    {
                        locked = _inventorySlots[i].item.locked,
                        guid = _inventorySlots[i].item.guid,
                        currentSlot = i,
                        quantity = _inventorySlots[i].number,
                        id = _inventorySlots[i].item.ID,
                        type = GetTypeOfItem(_inventorySlots[i].item),
                        level = _inventorySlots[i].item.Level,
                        itemLevel = _inventorySlots[i].item.ItemLevel,
                        rarity = _inventorySlots[i].item.rarity,
                        mods = GetItemMods(_inventorySlots[i].item),
                        accumulatedGoldCost = _inventorySlots[i].item.accumulatedGoldCost,
                        allSlotsLocked = (_inventorySlots[i].item as EquipmentItem)?.allSlotsLocked,
                        statLocked = (_inventorySlots[i].item as EquipmentItem)?.statLocked
                    });
                }
            }

            foreach (var unit in _playerUnits)
            {
                var state = new SaveGameState.InventoryControllerState();
                foreach (var slot in unit.EquipmentManager.EquippedItems)
                {
                    if (slot.Value != null)
                    {
                        state.InventoryItems.Add(new SaveGameState.InventoryControllerState.InventoryItem()
                        {
                            locked = slot.Value.locked,
                            guid = slot.Value.guid,
                            currentSlot = (int)slot.Key,
                            quantity = 1,
                            id = slot.Value.ID,
                            type = GetTypeOfItem(slot.Value),
                            level = slot.Value.Level,
                            itemLevel = slot.Value.ItemLevel,
                            rarity = slot.Value.rarity,
                            mods = GetItemMods(slot.Value),
                            accumulatedGoldCost = slot.Value.accumulatedGoldCost,
                            allSlotsLocked = (slot.Value as EquipmentItem)?.allSlotsLocked,
                            statLocked = (slot.Value as EquipmentItem)?.statLocked
                        });
                    }
                }

                // Equipment is keyed by the unit's RootNodeID. Two units with the same RootNodeID
                // would throw on Add.
                gameState.EquipmentControllerState.Add((int)unit.UnitSo.RootNodeID, state);
            }
        }

        private string GetTypeOfItem(Item item)
        {
            if (item is EquipmentItem)
            {
                return "Equipment";
            }

            if (item is CurrencyItem)
            {
                return "Currency";
            }

            if (item is AbilityItem)
            {
                return "Ability";
            }

            // Any Item type not listed here saves as "Unidentified", and LoadInventoryItem skips
            // it.
            return "Unidentified";
        }

        private List<SaveGameState.InventoryControllerState.InventoryItemMods> GetItemMods(Item item)
        {
            var mods = new List<SaveGameState.InventoryControllerState.InventoryItemMods>();
            // Currency carries no mods, so it saves an empty list.
            if (item is CurrencyItem)
                return mods;
            if (item is EquipmentItem equipmentItem)
            {
                for (int i = 0; i < equipmentItem.implicitMods.Count; i++)
                {
                    mods.Add(new SaveGameState.InventoryControllerState.InventoryItemMods()
                    {
                        modType = "Implicit",
                        modID = "",
                        modStat = equipmentItem.implicitMods[i].jsonStatReferenceId,
                        modStatValue = equipmentItem.implicitMods[i].rolledValue,
                        modIndex = i,
                        allModIndex = equipmentItem.implicitMods[i].modIndex
                    });
                }
                for (int i = 0; i < equipmentItem.prefixStats.Length; i++)
                {
                    mods.Add(new SaveGameState.InventoryControllerState.InventoryItemMods()
                    {
                        modType = "Prefix",
                        modID = "",
                        modStat = equipmentItem.prefixStats[i].jsonStatReferenceId,
                        modStatValue = equipmentItem.prefixStats[i].rolledValue,
                        modIndex = i,
                        allModIndex = equipmentItem.prefixStats[i].modIndex
                    });
                }
                for (int i = 0; i < equipmentItem.suffixStats.Length; i++)
                {
                    mods.Add(new SaveGameState.InventoryControllerState.InventoryItemMods()
                    {
                        modType = "Suffix",
                        modID = "",
                        modStat = equipmentItem.suffixStats[i].jsonStatReferenceId,
                        modStatValue = equipmentItem.suffixStats[i].rolledValue,
                        modIndex = i,
                        allModIndex = equipmentItem.suffixStats[i].modIndex
                    });
                }
                for (int i = 0; i < equipmentItem.corruptedStats.Length; i++)
                {
                    mods.Add(new SaveGameState.InventoryControllerState.InventoryItemMods()
                    {
                        modType = "Corrupted",
                        modID = "",
                        modStat = equipmentItem.corruptedStats[i].jsonStatReferenceId,
                        modStatValue = equipmentItem.corruptedStats[i].rolledValue,
                        modIndex = i,
                        allModIndex = equipmentItem.corruptedStats[i].modIndex
                    });
                }
                for (int i = 0; i < equipmentItem.essenceStats.Length; i++)
                {
                    mods.Add(new SaveGameState.InventoryControllerState.InventoryItemMods()
                    {
                        modType = "Essence",
                        modID = "",
                        modStat = equipmentItem.essenceStats[i].jsonStatReferenceId,
                        modStatValue = equipmentItem.essenceStats[i].rolledValue,
                        modIndex = i,
                        allModIndex = equipmentItem.essenceStats[i].modIndex
                    });
                }
            }

            return mods;
        }

        /// <summary>
        /// The handler is registered before the new-game check, so a new game still saves.
        /// </summary>
        private void Load(SaveLoadManager saveLoadManager)
        {
            saveLoadManager.RegisterHandler(this);
            if (saveLoadManager.IsNewGame)
                return;

            foreach (var item in saveLoadManager.SavedState.inventoryControllerState.InventoryItems)
            {
                LoadInventoryItem(item);
            }

            // Equipment loads after inventory, and each unit's block calls UpdateCurrentCharacter
            // again.
            foreach (var item in saveLoadManager.SavedState.EquipmentControllerState)
            {
                LoadEquipmentItem(item);
            }
        }

        private void LoadEquipmentItem(KeyValuePair<int, SaveGameState.InventoryControllerState> item)
        {
            foreach (var unit in _playerUnits)
            {
                if (unit.UnitSo.RootNodeID == item.Key)
                {
                    foreach (var equipmentItem in item.Value.InventoryItems)
                    {
                        var savedItem = GetEquipmentItem(equipmentItem);
                        if (savedItem == null)
                        {
                            Debug.LogWarning("Could not find equipment: " + equipmentItem.id);
                        }
                        else
                        {
                            unit.EquipmentManager.AddItem((Item.ItemSlot)equipmentItem.currentSlot, savedItem);
                        }
                    }
                }
            }

            // This runs once per saved unit entry. It reselects the starting character and
            // confirms the attributes of every unit.
            for (int i = 0; i < _playerUnits.Length; i++)
            {
                if (_playerUnits[i].UnitSo.RootNodeID == _passiveTreeUI.StartingClassID)
                    UpdateCurrentCharacter(i);
                _playerUnits[i].EquipmentManager.ConfirmAttributes();
            }

            OnEquipmentUpdated?.Invoke();
        }

        private void LoadInventoryItem(SaveGameState.InventoryControllerState.InventoryItem item)
        {
            if (item.type == "Currency")
            {
                var savedItem = GetCurrencyItem(item);
                if (savedItem == null)
                {
                    Debug.LogError("Could not find currency: " + item.id);
                }

                // If the currency lookup fails, savedItem is null and AddItemToSlot returns false,
                // so the entry is dropped after the error is logged.
                AddItemToSlot(item.currentSlot, savedItem, item.quantity);
            }

            if (item.type == "Equipment")
            {
                var savedItem = GetEquipmentItem(item);
                if (savedItem == null)
                {
                    Debug.LogError("Could not find equipment: " + item.id);
                }

                AddItemToSlot(item.currentSlot, savedItem, item.quantity);
            }
        }

        private EquipmentItem GetEquipmentItem(SaveGameState.InventoryControllerState.InventoryItem item)
        {
            JsonItemDefinition json = null;
            // No break, so if two definitions share a name, the last match wins.
            foreach (var itemsJson in ItemsOnly)
            {
                if (itemsJson.itemDefinitionName == item.id)
                {
                    json = itemsJson;
                }
            }
            
            if (json == null)
                return null;

            List<JsonStatValue> implicitMods = new List<JsonStatValue>();
            // allMods uses five blocks of 3: prefix 0-2, suffix 3-5, a block at 6-8 that is never
            // filled here, corrupted 9-11 and essence 12-14.
            JsonStatValue[] allMods = new JsonStatValue[3+3+3+3+3];
            JsonStatValue[] prefixMods = new JsonStatValue[3];
            JsonStatValue[] suffixMods = new JsonStatValue[3];
            JsonStatValue[] corruptionMods = new JsonStatValue[3];
            JsonStatValue[] essenceMods = new JsonStatValue[3];

            foreach (var mod in item.mods)
            {
                // Mods without a stat are skipped, so empty saved mod entries leave their array
                // position null.
                if (mod.modStat == null)
                    continue;
                if (!jsonStats.ContainsKey(mod.modStat))
                {
                    Debug.LogError("Stat does not exist: " + mod.modStat);
                    continue;
                }

                if (mod.modType == "Implicit")
                {
                    var temp = new JsonStatValue()
                    {
                        jsonStatReferenceId = mod.modStat,
                        rolledValue = mod.modStatValue,
                        jsonRuntimeStatReference = jsonStatsRuntime[mod.modStat],
                        modIndex = 999
                    };
                    implicitMods.Add(temp);
                }

                if (mod.modType == "Prefix")
                {
                    var temp = new JsonStatValue()
                    {
                        jsonStatReferenceId = mod.modStat,
                        rolledValue = mod.modStatValue,
                        jsonRuntimeStatReference = jsonStatsRuntime[mod.modStat],
                        modIndex = mod.allModIndex
                    };
                    // modIndex must be 0-2. A larger value throws IndexOutOfRangeException.
                    prefixMods[mod.modIndex] =temp;
                }

                if (mod.modType == "Suffix")
                {
                    var temp = new JsonStatValue()
                    {
                        jsonStatReferenceId = mod.modStat,
                        rolledValue = mod.modStatValue,
                        jsonRuntimeStatReference = jsonStatsRuntime[mod.modStat],
                        modIndex = mod.allModIndex
                    };
                    suffixMods[mod.modIndex] = temp;
                }
                if (mod.modType == "Corrupted")
                {
                    var temp = new JsonStatValue()
                    {
                        jsonStatReferenceId = mod.modStat,
                        rolledValue = mod.modStatValue,
                        jsonRuntimeStatReference = jsonStatsRuntime[mod.modStat],
                        modIndex = mod.allModIndex
                    };
                    corruptionMods[mod.modIndex] = temp;
                }
                if (mod.modType == "Essence")
                {
                    var temp = new JsonStatValue()
                    {
                        jsonStatReferenceId = mod.modStat,
                        rolledValue = mod.modStatValue,
                        jsonRuntimeStatReference = jsonStatsRuntime[mod.modStat],
                        modIndex = mod.allModIndex
                    };
                    essenceMods[mod.modIndex] = temp;
                }
            }

            for (int i = 0; i < prefixMods.Length; i++)
            {
                allMods[i] = prefixMods[i];
            }

            for (int i = 0; i < suffixMods.Length; i++)
            {
                allMods[i+3] = suffixMods[i];
            }
            
            for (int i = 0; i < corruptionMods.Length; i++)
            {
                allMods[i+3+3+3] = corruptionMods[i];
            }

            for (int i = 0; i < essenceMods.Length; i++)
            {
                allMods[i + 3 + 3 + 3 + 3] = essenceMods[i];
            }
            // The lock arrays in the save must have at least 15 entries, or this throws.
            var allModsLocked = new bool[15];
            for (int i = 0; i < 15; i++)
            {
                allModsLocked[i] = item.allSlotsLocked[i];
            }
            
            var statModsLocked = new bool[15];
            for (int i = 0; i < 15; i++)
            {
                statModsLocked[i] = item.statLocked[i];
            }

            return new EquipmentItem(json, item.rarity, item.itemLevel, implicitMods, allMods, prefixMods, suffixMods, corruptionMods, essenceMods, item.guid,
                item.locked,allModsLocked, statModsLocked, item.accumulatedGoldCost, false);
        }

        private EquipmentItem RollBaseItemDrop()
        {
            // The item level is one above the lifetime maximum of passive points. For example, a
            // maximum of 9 gives item level 10.
            int itemLevel = _passiveTreeUI.LifeTimePointsMax + 1;
            var filteredItemsByLevel = new List<JsonItemDefinition>();
            foreach (var item in ItemsOnly)
            {
                if (item.scaling.minimumLevel <= itemLevel)
                {
                    filteredItemsByLevel.Add(item);
                }
            }

            // When an equipment slot was last selected for crafting, only bases that fit that slot
            // can roll.
            var filteredItemsBySlotSelected = filteredItemsByLevel;
            if (_lastEquipmentSlotUICraft != null)
            {
                filteredItemsBySlotSelected = filteredItemsByLevel.Where(x =>
                    _lastEquipmentSlotUICraft.CompatibleItemClass(x.itemSlot)).ToList();
            }

            // Random.Range with ints excludes the upper bound. An empty filtered list throws here.
            var selectedItem = filteredItemsBySlotSelected[Random.Range(0, filteredItemsBySlotSelected.Count)];

            var implicitMods = new List<JsonStatValue>();
                // Rolled bases are always Common with no implicit mods.
                return new  EquipmentItem(selectedItem, Rarity.Common, itemLevel, implicitMods);
        }

        public JsonItemDefinition RollCurrencyItemDrop(int nodesClearedCount)
        {
            List<JsonItemDefinition> filteredItemsByLevel = new List<JsonItemDefinition>();
            foreach (var item in currencyOnly)
            {
                // A currency drops only once nodesClearedCount reaches its minimumLevel.
                if (item.scaling.minimumLevel <= nodesClearedCount)
                {
                    filteredItemsByLevel.Add(item);
                }
            }

            if (filteredItemsByLevel.Count == 0)
            {
                Debug.LogError("No currency drop with nodes cleared " + nodesClearedCount);
                return null;
            }
            JsonItemDefinition rolledJson = filteredItemsByLevel[Random.Range(0, filteredItemsByLevel.Count)];

            foreach (var invSlot in _inventorySlots)
            {
                // This cast assumes every occupied slot visited before the match holds a
                // CurrencyItem. Seeded currency slots come first, so the match is normally found
                // there.
                if (invSlot.item != null && ((CurrencyItem)invSlot.item).jsonItem == rolledJson)
                {
                    // The +1 goes onto the existing stack through FindStack, because a
                    // CurrencyItem instance for that ID already sits in a slot.
                    AddToFirstEmptySlot(invSlot.item, 1);
                    var message = "+1 " + rolledJson.itemDefinitionName +" gained";
                    GlobalMessageManager.Instance?.Show(message, 3f);
                    return rolledJson;
                }
            }
            return null;
        }

        /// <summary>
        /// Stacks on a matching stackable item first, otherwise uses the first empty player slot.
        /// Returns false when neither exists.
        /// </summary>
        public bool AddToFirstEmptySlot(Item item, int number)
        {
            int i = FindSlot(item);

            if (i < 0)
            {
                return false;
            }

            _inventorySlots[i].item = item;
            _inventorySlots[i].number += number;

            OnInventoryUpdated?.Invoke();
            foreach (var currencySlot in currencySlots)
            {
                currencySlot.UpdateCraftSlot();
            }

            foreach (var playerSlot in inventorySlotsPlayer)
            {
                playerSlot.UpdateSlot();
            }

            return true;
        }

        /// <summary>
        /// If the requested slot is taken, this falls back to the first stack or empty slot. If the
        /// slot is free, an existing stack of the same ID still takes priority over it.
        /// </summary>
        public bool AddItemToSlot(int slot, Item item, int number)
        {
            if (item == null)
                return false;

            if (_inventorySlots[slot].item != null)
            {
                return AddToFirstEmptySlot(item, number);
            }

            var i = FindStack(item);
            if (i >= 0)
            {
                slot = i;
            }


            _inventorySlots[slot].item = item;
            _inventorySlots[slot].number += number;
            // Filling the craft slot also shows the item's tooltip.
            if (slot == currencySlots.Count)
                currentText.text = item.ToolTipInfo();
            OnInventoryUpdated?.Invoke();
            foreach (var currencySlot in currencySlots)
            {
                currencySlot.UpdateCraftSlot();
            }

            foreach (var playerSlot in inventorySlotsPlayer)
            {
                playerSlot.UpdateSlot();
            }

            return true;
        }

        /// <summary>
        /// Writes to the slot with no occupancy or stacking checks. The count adds to any number
        /// already there.
        /// </summary>
        public bool ForceAddItemToSlot(int slot, Item item, int number)
        {
            if (item == null)
                return false;


            _inventorySlots[slot].item = item;
            _inventorySlots[slot].number += number;

            OnInventoryUpdated?.Invoke();
            foreach (var currencySlot in currencySlots)
            {
                currencySlot.UpdateCraftSlot();
            }

            foreach (var playerSlot in inventorySlotsPlayer)
            {
                playerSlot.UpdateSlot();
            }

            return true;
        }

        /// <summary>
        /// The count can go negative for currency, because currency entries are never cleared.
        /// Other items are cleared at zero or below.
        /// </summary>
        public void RemoveFromSlot(int slot, int number)
        {
            _inventorySlots[slot].number -= number;
            if (_inventorySlots[slot].number <= 0 && !(_inventorySlots[slot].item is CurrencyItem))
            {
                _inventorySlots[slot].number = 0;
                _inventorySlots[slot].item = null;
            }

            if (slot == currencySlots.Count)
                currentText.text = "";
            OnInventoryUpdated?.Invoke();

            foreach (var currencySlot in currencySlots)
            {
                currencySlot.UpdateCraftSlot();
            }

            foreach (var playerSlot in inventorySlotsPlayer)
            {
                playerSlot.UpdateSlot();
            }
        }

        public Item GetItemInSlot(int slot)
        {
            // -1 stands for no slot.
            if (slot == -1)
                return null;
            return _inventorySlots[slot].item;
        }

        public int GetNumberInSlot(int slot)
        {
            return _inventorySlots[slot].number;
        }

        public int GetNumberFromJson(JsonItemDefinition currency)
        {
            foreach (var invSlot in _inventorySlots)
            {
                if (invSlot.item != null && invSlot.item.ID == currency.itemDefinitionName)
                {
                    return invSlot.number;
                }
            }

            return 0;
        }

        private CurrencyItem GetCurrencyItem(SaveGameState.InventoryControllerState.InventoryItem item)
        {
            foreach (var json in currencyOnly)
            {
                if (json.itemDefinitionName == item.id)
                {
                    return new CurrencyItem(json);
                }
            }

            return null;
        }

        public bool HasSpaceFor(Item item)
        {
            return FindSlot(item) >= 0;
        }
        public bool InventoryFull()
        {
            // Only player slots count. Currency and craft slots are never checked for space.
            for (int i = currencySlots.Count + 1; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item == null)
                    return false;;
            }

            return true;
        }

        private int FindSlot(Item item)
        {
            int i = FindStack(item);
            if (i < 0)
            {
                i = FindEmptySlot();
            }

            return i;
        }

        private int FindStack(Item item)
        {
            if (item == null)
                return -1;
            if (!item.IsStackable())
                return -1;
            for (int i = 0; i < _inventorySlots.Length; i++)
            {
                // ReferenceEquals compares the ID string instances, not their text. Equal IDs from
                // separate strings may not match unless they are interned.
                if (_inventorySlots[i].item != null && ReferenceEquals(_inventorySlots[i].item.ID, item.ID))
                {
                    return i;
                }
            }

            return -1;
        }

        private int FindEmptySlot()
        {
            // Empty-slot search starts after the craft slot, so new items never land in currency
            // or craft positions.
            for (int i = currencySlots.Count + 1; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item == null)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Removes the number from every slot holding this currency ID, not just the first one.
        /// </summary>
        private void RemoveFromJson(JsonItemDefinition currency, int number)
        {
            for (int i = 0; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item == null || _inventorySlots[i].item.ID != currency.itemDefinitionName)
                    continue;
                RemoveFromSlot(i, number);
            }
        }

        private EquipmentItem TryToUseCurrencyOnItem(EquipmentItem item, CurrencyItem currencyItem)
        {
            EquipmentItem equipmentItem = UseCurrencyOnItem(item, currencyItem);
            return equipmentItem;
        }

        private EquipmentItem UseCurrencyOnItem(EquipmentItem item, CurrencyItem currencyItem)
        {
            // Consumes the stone even when nothing is selected. It returns a new base item and
            // does not change the passed item.
            if (currencyItem.ID == "Stone of Beginnings")
            {
                RemoveFromJson(currencyItem.jsonItem, 1);
                return RollBaseItemDrop();
            }

            if (currencyItem.ID == "Sacred Stone")
            {
                // For each stone, a stone is consumed only when the item operation reports
                // success. A null return means no change and no cost.
                if (item.RandomizePropertiesOnArmour())
                {
                    RemoveFromJson(currencyItem.jsonItem, 1);
                    return item;
                }

                return null;
            }

            if (currencyItem.ID == "Stone of Annulment")
            {
                if (item.RemoveRandomPrefixOrSuffixMod())
                {
                    RemoveFromJson(currencyItem.jsonItem, 1);
                    return item;
                }

                return null;
            }

            if (currencyItem.ID == "Divine Stone")
            {
                if (item.RandomizeAllPrefixAndSuffix())
                {
                    RemoveFromJson(currencyItem.jsonItem, 1);
                    return item;
                }
                return null;
            }

            if (currencyItem.ID == "Blessed Stone")
            {
                if (item.RandomizeImplicitMods())
                {
                    RemoveFromJson(currencyItem.jsonItem, 1);
                    return item;
                }

                return null;
            }

            if (currencyItem.ID == "Stone of Scouring")
            {
                if (item.ClearAllMods())
                {
                    RemoveFromJson(currencyItem.jsonItem, 1);
                    return item;
                }
                return null;
            }

            if (currencyItem.ID == "Stone of Augmentation")
            {
                return AddModToItem(item, currencyItem, Rarity.Magic);
            }
            if (currencyItem.ID == "Exalted Stone")
            {
                return AddModToItem(item, currencyItem, Rarity.Rare);
            }
            if (currencyItem.ID == "Stone of Chance")
            {
                return UpgradeFromRarityToTargetRarity(item, currencyItem, Rarity.Common);
            }
            if (currencyItem.ID == "Stone of Transmutation")
            {
                return UpgradeFromRarityToTargetRarity(item, currencyItem, Rarity.Common, Rarity.Magic);
            }
            if (currencyItem.ID == "Stone of Alchemy")
            {
                return UpgradeFromRarityToTargetRarity(item, currencyItem, Rarity.Common, Rarity.Rare);
            }
            if (currencyItem.ID == "Regal Stone")
            {
                return UpgradeFromRarityToTargetRarity(item, currencyItem, Rarity.Magic, Rarity.Rare);
            }
            // Alteration needs Magic. It clears the mods and drops the rarity to Common, so the
            // Common to Magic upgrade below applies.
            if (currencyItem.ID == "Stone of Alteration")
            {
                if (item.rarity != Rarity.Magic)
                {
                    return null;
                }

                item.ClearAllMods();
                return UpgradeFromRarityToTargetRarity(item, currencyItem, Rarity.Common, Rarity.Magic);

            } 
            if (currencyItem.ID == "Chaos Stone")
            {
                if (item.rarity != Rarity.Rare)
                {
                    return null;
                }

                item.ClearAllMods();
                return UpgradeFromRarityToTargetRarity(item, currencyItem, Rarity.Common, Rarity.Rare);
            }

            return null;
        }

        /// <summary>
        /// Only rarity is checked. The candidate loop stops at the first prefix or suffix without
        /// applying it, and the stone is always consumed once the rarity matches.
        /// </summary>
        private EquipmentItem AddModToItem(EquipmentItem item, CurrencyItem currencyItem, Rarity rarity)
        {
            if (item.rarity != rarity)
            {
                return null;
            }
            var mod = GetPossibleMods(item);
            var candidateMods = GetCandidateMods(item, mod);
            foreach (var candidateMod in candidateMods)
            {
                if (candidateMod.generation_type == "prefix")
                {
                    break;
                }
                
                if (candidateMod.generation_type == "suffix")
                {
                    break;
                }
            }
            RemoveFromJson(currencyItem.jsonItem, 1);
            
            return item;
        }

        private List<JsonMod> GetPossibleMods(EquipmentItem item)
        {
            // itemType is empty, so the outer loop runs zero times and possibleMods is always
            // empty.
            var itemType = "";
            var itemDomain = "";
            var itemLevel = item.itemLevel;
            List<JsonMod> possibleMods = new List<JsonMod>();
            foreach (var itemTag in itemType) 
            {
                foreach (var mod in Mods.Values)
                {
                    if (itemDomain != mod.domain) continue;
                    if (itemLevel < mod.required_level) continue;
                    if (mod.spawn_weights.Length == 0) continue;
                    if (mod.stats.Any(x=>x.id == "+# to Strength")) continue;
                    if (mod.stats.Any(x=>x.id == "+# to Dexterity")) continue;
                    if (mod.stats.Any(x=>x.id == "+# to Intelligence")) continue;
                    switch (mod.generation_type)
                    {
                        case "suffix":
                        case "prefix":
                        {
                            foreach (var weight in mod.spawn_weights)
                            {
                                // A mod is added once for each nonzero weight, so duplicates can
                                // occur. GetCandidateMods filters them out.
                                if (weight.weight != 0)
                                {
                                    possibleMods.Add(mod);
                                }
                            }

                            break;
                        }
                    }
                }
            }

            // check if stats exist for the mods
            foreach (var possibleMod in possibleMods)
            {
                bool modNotImplemented = false;
                foreach (var modStat in possibleMod.stats)
                {
                    // A mod counts as implemented only if the first player unit's stat dictionary
                    // has every stat it uses.
                    if (!_playerUnits[0].StatController.StatsDict.ContainsKey(modStat.id))
                    {
                        modNotImplemented = true;
                    }
                }

                possibleMod.implemented = !modNotImplemented;
            }
            
            return possibleMods;
        }

        private List<JsonMod> GetCandidateMods(EquipmentItem item, List<JsonMod> possibleMods)
        {
            List<JsonMod> candidateMods = new List<JsonMod>();
            List<string> groupsNoDuplicate = new List<string>();
            foreach (var modStat in item.implicitMods)
            {
                
            }

            // Shuffles the possible mods, then keeps at most one mod per group. It also rolls the
            // stat values on the shared JsonMod objects.
            var rng = new System.Random();
            foreach (var mod in possibleMods.OrderBy(a => rng.Next()).ToList())
            {
                if
                (
                    mod.implemented && 
                    !groupsNoDuplicate.Contains(mod.group) && 
                    !candidateMods.Contains(mod)
                )
                {
                    foreach (var modStat in mod.stats)
                    {
                        modStat.RollValue();
                    }
                    groupsNoDuplicate.Add(mod.group);
                    candidateMods.Add(mod);
                }
            }
            return candidateMods;
        }

        private EquipmentItem UpgradeFromRarityToTargetRarity(EquipmentItem item, CurrencyItem currencyItem,
            Rarity fromRarity, Rarity toRarity = Rarity.Unknown)
        {
            if (item.rarity != fromRarity)
            {
                return null;
            }
            
            var mod = GetPossibleMods(item);
            var candidateMods = GetCandidateMods(item, mod);
            var prefixCount = 0;
            var suffixCount = 0;

            // With no target rarity, there is roughly a 15% roll for Rare and Magic otherwise.
            if (toRarity == Rarity.Unknown)
            {
                var roll = UnityEngine.Random.Range(0f, 100f);
                if (roll <= 15)
                {
                    item.rarity = Rarity.Rare;
                }
                else item.rarity = Rarity.Magic;
            }
            else item.rarity = toRarity;

            switch (item.rarity)
            {
                case Rarity.Magic:
                    // Magic gets 0 or 1 prefix. With no prefix it always gets a suffix, so at
                    // least one affix is counted.
                    prefixCount = Random.Range(0, 2);
                    if (prefixCount == 0)
                        suffixCount = 1;
                    else suffixCount = Random.Range(0, 2);
                    break;
                case Rarity.Rare:
                    // Int Random.Range excludes the max, so Rare gets 2-3 of each.
                    prefixCount = Random.Range(2, 4);
                    suffixCount = Random.Range(2, 4);
                    break;
                case Rarity.Epic:
                    prefixCount = Random.Range(2, 5);
                    suffixCount = Random.Range(2, 5);
                    break;
                case Rarity.Legendary:
                    prefixCount = Random.Range(2, 6);
                    suffixCount = Random.Range(2, 6);
                    break;
                case Rarity.Common:
                    break;
            }
        
            // Only the counts are decremented. No mod is added to the item here.
            foreach (var candidate in candidateMods)
            {
                if (candidate.generation_type == "prefix")
                {
                    if (prefixCount <=0) continue;
                    prefixCount--;
                }

                if (candidate.generation_type == "suffix" && suffixCount > 0)
                {
                    suffixCount--;
                }
            }

            // The stone is consumed once the rarity check passes.
            RemoveFromJson(currencyItem.jsonItem, 1);
            
            return item;
        }

        public Item GetItemInSlot(Item.ItemSlot equipLocation)
        {
            if (CurrentCharacter == null)
            {
                // This passes the index of the unit whose RootNodeID is the class ID, as Init does.
                UpdateCurrentCharacter(Array.FindIndex(_playerUnits, x => x.UnitSo.RootNodeID == _passiveTreeUI.StartingClassID));
            }

            return CurrentCharacter.EquipmentManager.GetItemInSlot(equipLocation);
        }

        public List<Item> GetItemsInSlot(Item.ItemSlot equipLocation)
        {
            if (CurrentCharacter == null)
            {
                UpdateCurrentCharacter(Array.FindIndex(_playerUnits, x => x.UnitSo.RootNodeID == _passiveTreeUI.StartingClassID));
            }

            return CurrentCharacter.EquipmentManager.GetItemsInSlot(equipLocation);
        }

        public void AddItem(Item.ItemSlot equipLocation, Item item)
        {
            CurrentCharacter.EquipmentManager.AddItem(equipLocation, item);
            UpdateEquipmentSlots();
            OnEquipmentUpdated?.Invoke();
        }
        public void UpdateEquipmentSlots()
        {
            foreach (var equipmentSlot in equipmentSlots) equipmentSlot.UpdateSlot();
        }

        public void RemoveItem(Item.ItemSlot equipLocation)
        {
            CurrentCharacter.EquipmentManager.RemoveItem(equipLocation);
            foreach (var equipmentSlot in equipmentSlots) equipmentSlot.UpdateSlot();
            OnEquipmentUpdated?.Invoke();
        }

        public void UpdateCurrentCharacter(int index)
        {
            CurrentCharacter = _playerUnits[index];
            foreach (var equipmentSlot in equipmentSlots) equipmentSlot.UpdateSlot();
        }

        public void HighlightRequirements(Item equippedItem, bool checkRequirements)
        {
            foreach (var equipmentSlot in equipmentSlots)
            {
                equipmentSlot.UpdateRequirements(equippedItem, checkRequirements);
            }
        }

        public void UpdateUISlots()
        {
            foreach (var currencySlot in currencySlots)
            {
                currencySlot.UpdateCraftSlot();
            }

            foreach (var playerSlot in inventorySlotsPlayer)
            {
                playerSlot.UpdateSlot();
            }

            SearchItems(_searchInput);
        }

        public void OnCraftSlotRightClick(InventorySlotUI inventorySlotUI)
        {
            // Every right-click action refuses to run when all player slots are full, even if it
            // would free a slot.
            if (InventoryFull())
            {
                TooltipUI.Instance.Show("Inventory full!", 2f);
                return;
            }
            if (currentCraftSlot.GetItem() is EquipmentItem equipmentItem)
            {
                if (AddToFirstEmptySlot(equipmentItem, 1))
                {
                    // The craft slot is cleared only after the item has a place in the inventory,
                    // so nothing is lost.
                    _inventorySlots[currencySlots.Count].item = null;
                    _inventorySlots[currencySlots.Count].number = 0;
                    currentCraftSlot.UpdateSlot();
                    UpdateCraftStatsSlots();
                    currentText.text = "";
                    EventSystem.current.SetSelectedGameObject(null);
                    EventSystem.current.SetSelectedGameObject(currentCraftSlot.gameObject);
                }
                else
                {
                    TooltipUI.Instance.Show("Inventory full!", 2f);
                }
            }
            else
            {
                TooltipUI.Instance.Show("Slot Empty!", 2f);
            }
        }

        public void OnInventoryCraftSlotRightClick(InventorySlotUI inventorySlotUI)
        {
            if (InventoryFull())
            {
                TooltipUI.Instance.Show("Inventory full!", 2f);
                return;
            }

            if (inventorySlotUI.GetItem() is EquipmentItem newItem)
            {
                if (currentCraftSlot.GetItem() is EquipmentItem previousItem)
                {
                    // The previous craft item goes back to the inventory before the new item takes
                    // its place. This is a swap.
                    if (AddToFirstEmptySlot(previousItem, 1))
                    {
                        _inventorySlots[currencySlots.Count].item = newItem;
                        _inventorySlots[currencySlots.Count].number = 1;
                        currentCraftSlot.UpdateSlot();
                        UpdateCraftStatsSlots();
                        currentText.text = newItem.ToolTipInfo();
                        EventSystem.current.SetSelectedGameObject(null);
                        EventSystem.current.SetSelectedGameObject(currentCraftSlot.gameObject);
                        // The source slot is emptied last, after the craft slot holds the item.
                        inventorySlotUI.RemoveItems(1, false);
                    }
                    else
                    {
                        TooltipUI.Instance.Show("Inventory full!", 2f);
                    }
                }
                else
                {
                    _inventorySlots[currencySlots.Count].item = newItem;
                    _inventorySlots[currencySlots.Count].number = 1;
                    currentCraftSlot.UpdateSlot();
                    UpdateCraftStatsSlots();
                    currentText.text = newItem.ToolTipInfo();
                    EventSystem.current.SetSelectedGameObject(null);
                    EventSystem.current.SetSelectedGameObject(currentCraftSlot.gameObject);
                    inventorySlotUI.RemoveItems(1, false);
                }
            }
            else
            {
                TooltipUI.Instance.Show("Slot Empty!", 2f);
            }
        }

        public void OnEquipmentSlotRightClick(EquipmentSlotUI equipmentSlotUI)
        {
            if (InventoryFull())
            {
                TooltipUI.Instance.Show("Inventory full!", 2f);
                return;
            }

            if (equipmentSlotUI.GetItem() is EquipmentItem itemToDrop)
            {
                if (AddToFirstEmptySlot(itemToDrop, 1))
                {
                    equipmentSlotUI.RemoveItems(1, false);
                }
                else
                {
                    TooltipUI.Instance.Show("Inventory full!", 2f);
                }
            }
            else
            {
                TooltipUI.Instance.Show("Slot Empty!", 2f);
            }
        }

        public void OnInventorySlotLeftClick(InventorySlotUI inventorySlotUI)
        {
            _lastInventorySlotUICraft = inventorySlotUI;
            _lastEquipmentSlotUICraft = null;
            if (inventorySlotUI.GetItem() is EquipmentItem newItem)
            {
                //move to the craft slot
                _inventorySlots[currencySlots.Count].item = newItem;
                _inventorySlots[currencySlots.Count].number = 1;
                currentCraftSlot.UpdateSlot();
                // false means the original slot is not written back on selection.
                UpdateCraftStatsSlots(false);
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(currentCraftSlot.gameObject);
            }
        }

        public void OnEquipmentSlotLeftClick(EquipmentSlotUI equipmentSlotUI)
        {
            _lastEquipmentSlotUICraft = equipmentSlotUI;
            _lastInventorySlotUICraft = null;
            if (equipmentSlotUI.GetItem() is EquipmentItem newItem)
            {
                _inventorySlots[currencySlots.Count].item = newItem;
                _inventorySlots[currencySlots.Count].number = 1;
                currentCraftSlot.UpdateSlot();
                UpdateCraftStatsSlots(false);
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(currentCraftSlot.gameObject);
            }
        }

        public void UpdateCraftStatsSlots(bool updateOriginalSlot = true)
        {
            ResetCraftSlots();
            if (currentCraftSlot.GetItem() is EquipmentItem item)
            {
                ShowCraftSlots(true);
                currentText.text = item.ToolTipInfo();
                currentCraftSlotItem.Setup(this, item, new JsonStatValue());
                
                for (int i = 0; i < item.prefixStats.Length; i++)
                {
                    itemStatsPrefixCraftSlots[i].Setup(this, item, item.prefixStats[i]);
                }
                 
                for (int i = 0; i < item.suffixStats.Length; i++)
                {
                    itemStatsSuffixCraftSlots[i].Setup(this, item, item.suffixStats[i]);
                }
                
                for (int i = 0; i < item.corruptedStats.Length; i++)
                {
                    itemStatsCorruptedCraftSlots[i].Setup(this, item, item.corruptedStats[i]);
                }
                
                for (int i = 0; i < item.essenceStats.Length; i++)
                {
                    itemStatsEssenceCraftSlots[i].Setup(this, item, item.essenceStats[i]);
                }

                // After crafting, the changed item is written back to the slot it came from.
                if (_lastEquipmentSlotUICraft != null && updateOriginalSlot)
                {
                    _lastEquipmentSlotUICraft.AddItems(item, 1);
                }

                if (_lastInventorySlotUICraft != null && updateOriginalSlot)
                {
                    _lastInventorySlotUICraft.ForceAddItems(item);
                }
            }
            else
            {
                currentText.text = "Craft or equip an Item in the center slot";
                ShowCraftSlots(false);
            }
        }

        private void ResetCraftSlots()
        {
            currentCraftSlotItem.Setup(this, null, new JsonStatValue());
            foreach (var itemStatsCraftSlot in itemStatsPrefixCraftSlots) itemStatsCraftSlot.Setup(this, null, new JsonStatValue());
            foreach (var itemStatsCraftSlot in itemStatsSuffixCraftSlots) itemStatsCraftSlot.Setup(this, null, new JsonStatValue());
            foreach (var itemStatsCraftSlot in itemStatsUniqueCraftSlots) itemStatsCraftSlot.Setup(this, null, new JsonStatValue());
            foreach (var itemStatsCraftSlot in itemStatsCorruptedCraftSlots) itemStatsCraftSlot.Setup(this, null, new JsonStatValue());
            foreach (var itemStatsCraftSlot in itemStatsEssenceCraftSlots) itemStatsCraftSlot.Setup(this, null, new JsonStatValue());
        }

        private void ShowCraftSlots(bool show)
        {
            foreach (var itemStatsCraftSlot in itemStatsPrefixCraftSlots) itemStatsCraftSlot.gameObject.SetActive(show);
            foreach (var itemStatsCraftSlot in itemStatsSuffixCraftSlots) itemStatsCraftSlot.gameObject.SetActive(show);
            foreach (var itemStatsCraftSlot in itemStatsUniqueCraftSlots) itemStatsCraftSlot.gameObject.SetActive(show);
            foreach (var itemStatsCraftSlot in itemStatsCorruptedCraftSlots) itemStatsCraftSlot.gameObject.SetActive(show);
            foreach (var itemStatsCraftSlot in itemStatsEssenceCraftSlots) itemStatsCraftSlot.gameObject.SetActive(show);
        }

        public void OnItemCraftWindowClose()
        {
            _lastEquipmentSlotUICraft = null;
            _lastInventorySlotUICraft = null;
            // Only equipment is cleared. The source slot still holds the item, so nothing is
            // removed from the inventory.
            if (currentCraftSlot.GetItem() is EquipmentItem)
            {
                _inventorySlots[currencySlots.Count].item = null;
                _inventorySlots[currencySlots.Count].number = 0;
                currentCraftSlot.UpdateSlot();
                UpdateCraftStatsSlots(false);
            }
        }

        public void OnInventoryEquipmentSlotRightClick(InventorySlotUI inventorySlotUI)
        {
            if (InventoryFull())
            {
                TooltipUI.Instance.Show("Inventory full!", 2f);
                return;
            }

            if (inventorySlotUI.GetItem() is EquipmentItem equipmentItem)
            {
                List<EquipmentSlotUI> tempEquipmentSlots = new List<EquipmentSlotUI>();
                foreach (var slot in equipmentSlots)
                {
                    // ItemSlot is a flags value, so an item can fit several equipment locations.
                    if (equipmentItem.slot.HasFlag(slot.EquipLocation))
                    {
                        tempEquipmentSlots.Add(slot);
                    }
                }

                var emptySlotsToFill = tempEquipmentSlots.Where(x => x.GetItem() == null).ToList();
                var slotsToRemoveAndPutInInv = tempEquipmentSlots.Where(x => x.GetItem() != null).ToList();
                if (emptySlotsToFill.Any())
                {
                    foreach (var emptySlot in emptySlotsToFill)
                    {
                        // Fills only the first empty matching slot and then returns.
                        emptySlot.AddItems(inventorySlotUI.GetItem(), 1);
                        inventorySlotUI.RemoveItems(1, false);
                        return;
                    }
                }

                if (slotsToRemoveAndPutInInv.Any())
                {
                    foreach (var slot in slotsToRemoveAndPutInInv)
                    {
                        // When all matching slots are full, only the first is swapped. A failed
                        // move into the inventory stops with a message.
                        if (AddToFirstEmptySlot(slot.GetItem(), 1))
                        {
                            slot.RemoveItems(1, false);
                            slot.AddItems(inventorySlotUI.GetItem(), 1);
                            inventorySlotUI.RemoveItems(1, false);
                            return;
                        }
                        TooltipUI.Instance.Show("Inventory full!", 2f);
                        return;
                    }
                }
            }
        }

        // =========================================================== locking items during crafting start
        public void ToggleLockItem(int slot)
        {
            if (_inventorySlots[slot].item == null)
            {
                return;
            }

            _inventorySlots[slot].item.Toggle();
            UpdateUISlots();
        }
        // =========================================================== locking items during crafting end

        public void OnDiscardSlotRightClick()
        {
            ConfirmationWindowUI.Instance.Show("Do you want to discard all unlocked equipment and get back 70% of gold spent on each?", DiscardAllItems);
        }

        private void DiscardAllItems()
        {
            // Only player slots are discarded. Equipped, craft and currency items are kept.
            foreach (var playerSlot in inventorySlotsPlayer)
            {
                var item = playerSlot.GetItem();
                if (item != null && !item.locked)
                {
                    // Refunds 70% of the gold spent. For example, 1000 spent returns 700.
                    _gameStateSo.ModifyGold(item.accumulatedGoldCost*0.7);
                    playerSlot.RemoveItems(1, false);
                }
            }
        }

        public void SearchItems(string search)
        {
            search = search.ToLowerInvariant();
            foreach (var inventorySlotUI in inventorySlotsPlayer)
            {
                inventorySlotUI.HighlightIfSearchMatch(search);
            }
            foreach (var equipmentSlotUI in equipmentSlots)
            {
                equipmentSlotUI.HighlightIfSearchMatch(search);
            }
            currentCraftSlot.HighlightIfSearchMatch(search);
            // Rewrites the field only when it differs, which keeps the input caret from resetting
            // on each keystroke.
            if (inventorySearchInput.text.ToLowerInvariant() != search)
                inventorySearchInput.text = search;
            _searchInput = search;
        }

        /// <summary>
        /// 0 keeps the current order. 1 orders by equipment slot and 2 puts locked items first.
        /// Player items are packed to the front.
        /// </summary>
        public void SortItems(int slot)
        {
            _sortSlot = slot;
            if (slot == 0)
                return; //use original inventory
            List<InventorySlot> invSlots = new List<InventorySlot>();
            for (int i = currencySlots.Count + 1; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item != null)
                    invSlots.Add(_inventorySlots[i]);
            }
            
            if (slot == 1)//equipment first
            {
                
                InventorySlot[] sortedArray = invSlots.OrderBy(x => x.item.slot).ToArray();
                // With no items the method returns early and skips the UI refresh and dropdown
                // reset.
                if (sortedArray.Length == 0) return;
                //fill the inventory with the sorted list
                int n = 0;
                for (int i = currencySlots.Count + 1; i < _inventorySlots.Length; i++)
                {
                    if (n < sortedArray.Length)
                    {
                        _inventorySlots[i].item = sortedArray[n].item;
                        _inventorySlots[i].number = sortedArray[n].number;
                        n++;
                    } 
                    else
                    {
                        _inventorySlots[i].item = null;
                        _inventorySlots[i].number = 0;
                    }
                }
            }
            else if (slot == 2) // locked first
            {
                InventorySlot[] sortedArray = invSlots.OrderByDescending(x => x.item.locked).ToArray();
                if (sortedArray.Length == 0) return;
                //fill the inventory with the sorted list
                int n = 0;
                for (int i = currencySlots.Count + 1; i < _inventorySlots.Length; i++)
                {
                    if (n < sortedArray.Length)
                    {
                        _inventorySlots[i].item = sortedArray[n].item;
                        _inventorySlots[i].number = sortedArray[n].number;
                        n++;
                    } 
                    else
                    {
                        _inventorySlots[i].item = null;
                        _inventorySlots[i].number = 0;
                    }
                }
            }

            UpdateUISlots();
            // Resetting the dropdown to 0 makes sorting a one-time action instead of a lasting
            // mode.
            inventorySortDropdown.value = 0;
        }

        public EquipmentItem GetParentItem()
        {
            return currentCraftSlot.GetItem() as EquipmentItem;
        }

        public void LastSelectedMod(InventoryItemStatSlotUI lastSelectedSlotUI)
        {
            _lastSelectedStatSlotUI = lastSelectedSlotUI;
        }
        public InventoryItemStatSlotUI GetLastSelectedMod()
        {
            return _lastSelectedStatSlotUI;
        }
        
        public EquipmentSlotUI GetlastSelectedEquipSlot()
        {
            return _lastEquipmentSlotUICraft;
        }
        
        public InventorySlotUI GetlastSelectedInvSlot()
        {
            return _lastInventorySlotUICraft;
        }
        
        public InventorySlotUI GetCraftInvSlot()
        {
            return currentCraftSlot;
        }

        public void LastSelectedItem(InventoryItemStatSlotUI lastSelectedItemSlotUI)
        {
            _lastSelectedItemSlotUI = lastSelectedItemSlotUI;
        }

        public InventoryItemStatSlotUI GetLastSelectedItem()
        {
            return _lastSelectedItemSlotUI;
        }
    }
}
