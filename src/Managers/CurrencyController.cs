using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Components;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.UI;
using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Slot 0 is the active craft slot and slots 1..N mirror the currencySlots UI list, so
    /// _inventorySlots always holds one more entry than currencySlots. Stacking and empty-slot
    /// searches skip slot 0.
    /// </summary>
    public class CurrencyController : MonoBehaviour, ISaveable
    {
        [SerializeField] private TextMeshProUGUI currentText;
        [SerializeField] private InventorySlotUI currentCraftSlot;
        [SerializeField] private List<InventorySlotUI> currencySlots;

        private InventorySlot[] _inventorySlots;
        private Dictionary<string, JsonItemDefinition> items;

        private List<JsonItemDefinition> currencyOnly;
        private List<CurrencyItem> currencyItems;
        private AbilityController _abilityController;
        private ItemController _itemController;
        private CraftOptionManager _craftOptionManager;
        private UnitComponentManager[] _playerUnits;
        private LevelController _levelController;
        private GameStateSo _gameStateSo;

        private Coroutine _useAllRoutine;

        public UnitComponentManager CurrentCharacter { get; private set; }

        public void Init(PassiveTreeUI passiveTreeUI, SaveLoadManager saveLoadManager,
            AbilityController abilityController, ItemController itemController, CraftOptionManager craftOptionManager,
            ref UnitComponentManager[] playerUnits, LevelController levelController, GameStateSo gameStateSo)
        {
            _abilityController = abilityController;
            _itemController = itemController;
            _craftOptionManager = craftOptionManager;
            _playerUnits = playerUnits;
            _levelController = levelController;
            _gameStateSo = gameStateSo;

            items = passiveTreeUI.ItemDefinitions;

            var list = new List<JsonItemDefinition>();
            foreach (var item in items.Values)
            {
                if (item.itemType != "Currency") continue;

                list.Add(item);
            }

            // Currency definitions are kept sorted by minimumLevel. Lookups by name return the
            // first match in that order.
            currencyOnly = list.OrderBy(a => a.scaling.minimumLevel).ToList();

            currencyItems = new List<CurrencyItem>();
            for (var i = 0; i < currencyOnly.Count; i++)
            {
                var item = new CurrencyItem(currencyOnly[i]);
                currencyItems.Add(item);
            }

            // One extra entry for the active slot at index 0. With 8 UI slots the array holds 9,
            // and UI slot i is bound to index 1 + i.
            _inventorySlots = new InventorySlot[currencySlots.Count + 1];
            for (var i = 0; i < _inventorySlots.Length; i++)
            {
                _inventorySlots[i] = new InventorySlot { item = null, number = 0 };
            }

            for (var i = 0; i < currencySlots.Count; i++)
            {
                currencySlots[i].Setup(this, 1 + i);
                currencySlots[i].UpdateSlot();
            }

            currentCraftSlot.Setup(this, 0);
            currentCraftSlot.UpdateSlot();

            // Load runs last because saved entries are written straight into _inventorySlots,
            // which must already exist.
            Load(saveLoadManager);
        }

        /// <summary>
        /// Every non-empty slot, including the active slot 0, is appended with its index. The
        /// caller supplies the list, and this method does not clear it.
        /// </summary>
        public void PrepareForSave(SaveGameState gameState)
        {
            for (var i = 0; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item != null)
                {
                    gameState.currencyControllerState.InventoryItems.Add(
                        new SaveGameState.InventoryControllerState.InventoryItem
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

            return "Unidentified";
        }

        /// <summary>
        /// Always returns an empty list, so no mods are written for currency entries.
        /// </summary>
        private List<SaveGameState.InventoryControllerState.InventoryItemMods> GetItemMods(Item item)
        {
            var returnList = new List<SaveGameState.InventoryControllerState.InventoryItemMods>();

            return returnList;
        }

        private void Load(SaveLoadManager saveLoadManager)
        {
            // The handler is registered before the new-game check, so a new game still gets saved
            // later.
            saveLoadManager.RegisterHandler(this);

            if (saveLoadManager.IsNewGame)
            {
                return;
            }

            foreach (var inventoryItem in saveLoadManager.SavedState.currencyControllerState.InventoryItems)
            {
                LoadInventoryItem(inventoryItem);
            }
        }

        private void LoadInventoryItem(SaveGameState.InventoryControllerState.InventoryItem item)
        {
            // Only "Currency" entries are restored. Other saved types are skipped without a
            // message.
            if (item.type == "Currency")
            {
                var currencyItem = GetCurrencyItem(item);
                // An unknown id is only logged. AddItemToSlot rejects a null item, so that entry
                // is dropped.
                if (currencyItem == null)
                {
                    Debug.LogError("Could not find currency: " + item.id);
                }

                // The saved slot is a request. If it is occupied, or a stack of the same id
                // exists, the quantity lands elsewhere.
                AddItemToSlot(item.currentSlot, currencyItem, item.quantity);
            }
        }

        private CurrencyItem GetCurrencyItem(SaveGameState.InventoryControllerState.InventoryItem item)
        {
            foreach (var currency in currencyOnly)
            {
                if (currency.itemDefinitionName == item.id)
                {
                    // A fresh CurrencyItem is built for each saved entry instead of reusing the
                    // shared one in currencyItems.
                    return new CurrencyItem(currency);
                }
            }

            return null;
        }

        public Item GetItemInSlot(int slot)
        {
            // -1 means no slot and gives null. Any other index outside the array throws.
            if (slot == -1)
                return null;

            return _inventorySlots[slot].item;
        }

        public int GetNumberInSlot(int slot)
        {
            return _inventorySlots[slot].number;
        }

        public bool HasSpaceFor(Item item)
        {
            return FindSlot(item) >= 0;
        }

        /// <summary>
        /// An existing stack is preferred over an empty slot. -1 means neither was found.
        /// </summary>
        private int FindSlot(Item item)
        {
            var stackIndex = FindStack(item);
            if (stackIndex < 0)
                stackIndex = FindEmptySlot();
            return stackIndex;
        }

        /// <summary>
        /// Stacks are matched by ID from slot 1 up, so the active slot never takes items through
        /// this path.
        /// </summary>
        private int FindStack(Item item)
        {
            if (item == null)
                return -1;

            if (!item.IsStackable())
                return -1;

            for (var i = 1; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item != null && _inventorySlots[i].item.ID == item.ID)
                {
                    return i;
                }
            }

            return -1;
        }

        private int FindEmptySlot()
        {
            for (var i = 1; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item == null)
                    return i;
            }

            return -1;
        }

        public bool AddToFirstEmptySlot(Item item, int number)
        {
            var i = FindSlot(item);
            if (i < 0)
            {
                return false;
            }

            // For a stack this replaces the held item with the incoming instance of the same ID
            // and adds to the count. For an empty slot the count starts from 0.
            _inventorySlots[i].item = item;
            _inventorySlots[i].number += number;

            // Only the list slots are refreshed. Slot 0 is never chosen by FindSlot.
            foreach (var currencySlot in currencySlots)
            {
                currencySlot.UpdateSlot();
            }

            return true;
        }

        public bool AddItemToSlot(int slot, Item item, int number)
        {
            if (item == null)
            {
                return false;
            }

            // An occupied target sends the item to the first stack or empty slot instead, which
            // may be the same stack when IDs match.
            if (_inventorySlots[slot].item != null)
            {
                return AddToFirstEmptySlot(item, number);
            }

            // An existing stack takes priority over the requested empty slot, so one ID never
            // spreads over two list slots.
            var i = FindStack(item);
            if (i >= 0)
                slot = i;

            _inventorySlots[slot].item = item;
            _inventorySlots[slot].number += number;

            // The slot-0 text and UI are refreshed only when slot 0 is still the target after the
            // stack redirect.
            if (slot == 0)
            {
                currentText.text = item.ToolTipInfo();
                currentCraftSlot.UpdateSlot();
            }

            foreach (var currencySlot in currencySlots)
            {
                currencySlot.UpdateSlot();
            }

            return true;
        }

        /// <summary>
        /// Writes the slot with no stack or occupancy check. Putting a different item into an
        /// occupied slot keeps the old count and adds to it.
        /// </summary>
        public bool ForceAddItemToSlot(int slot, Item item, int number)
        {
            if (item == null)
            {
                return false;
            }

            _inventorySlots[slot].item = item;
            _inventorySlots[slot].number += number;

            foreach (var currencySlot in currencySlots)
            {
                currencySlot.UpdateSlot();
            }

            return true;
        }

        /// <summary>
        /// Removing the whole count or more clears the slot, and the count never goes below 0.
        /// </summary>
        public void RemoveFromSlot(int slot, int number)
        {
            _inventorySlots[slot].number -= number;
            if (_inventorySlots[slot].number <= 0)
            {
                _inventorySlots[slot].number = 0;
                _inventorySlots[slot].item = null;
            }

            // The slot-0 prompt is reset even when some of the stack remains.
            if (slot == 0)
            {
                currentText.text = "Right click on any consumables";
                currentCraftSlot.UpdateSlot();
            }

            foreach (var currencySlot in currencySlots)
            {
                currencySlot.UpdateSlot();
            }
        }

        /// <summary>
        /// A negative number can empty the slot. The result is clamped at 0 and the item is
        /// cleared.
        /// </summary>
        private void AddToSlot(int slot, int number)
        {
            _inventorySlots[slot].number += number;
            if (_inventorySlots[slot].number <= 0)
            {
                _inventorySlots[slot].number = 0;
                _inventorySlots[slot].item = null;
            }

            if (slot == 0)
            {
                currentCraftSlot.UpdateSlot();
            }

            foreach (var currencySlot in currencySlots)
            {
                currencySlot.UpdateSlot();
            }
        }

        /// <summary>
        /// Counts slot 0 too. The inventory is full only when every list slot and the active slot
        /// are occupied.
        /// </summary>
        private bool InventoryFull()
        {
            return _inventorySlots.All(slot => slot.item != null);
        }

        /// <summary>
        /// Moves the active stack back into the list. Slot 0 is cleared only after the add
        /// succeeds, so a failure loses nothing.
        /// </summary>
        public void OnCraftSlotRightClick(InventorySlotUI inventorySlotUI)
        {
            if (InventoryFull())
            {
                TooltipUI.Instance.Show("Inventory full!", 2);
                return;
            }

            if (currentCraftSlot.GetItem() is CurrencyItem item)
            {
                if (AddToFirstEmptySlot(item, currentCraftSlot.GetNumber()))
                {
                    _inventorySlots[0].item = null;
                    _inventorySlots[0].number = 0;

                    currentCraftSlot.UpdateSlot();
                    currentText.text = "Right click on any consumables";

                    return;
                }

                TooltipUI.Instance.Show("Inventory full!", 2);
                return;
            }

            TooltipUI.Instance.Show("Slot Empty!", 2);
        }

        /// <summary>
        /// Swaps a list stack into the active slot. Any current active stack is pushed back into
        /// the list first.
        /// </summary>
        public void OnInventoryCraftSlotRightClick(InventorySlotUI inventorySlotUI)
        {
            if (InventoryFull())
            {
                TooltipUI.Instance.Show("Inventory full!", 2);
                return;
            }

            var item = inventorySlotUI.GetItem() as CurrencyItem;
            var number = inventorySlotUI.GetNumber();

            if (item == null)
            {
                TooltipUI.Instance.Show("Slot Empty!", 2);
                return;
            }

            if (currentCraftSlot.GetItem() is CurrencyItem existingItem)
            {
                // The old active stack goes back first, so it can reuse the slot being emptied
                // only if it stacks. Otherwise it needs a free slot, and the swap is aborted with
                // nothing changed.
                if (AddToFirstEmptySlot(existingItem, currentCraftSlot.GetNumber()))
                {
                    _inventorySlots[0].item = item;
                    _inventorySlots[0].number = number;

                    currentCraftSlot.UpdateSlot();
                    currentText.text = item.ToolTipInfo();

                    // The source slot is emptied after slot 0 is written, so the whole stack moves
                    // and none is duplicated.
                    inventorySlotUI.RemoveItems(number);

                    return;
                }

                TooltipUI.Instance.Show("Inventory full!", 2);
                return;
            }

            _inventorySlots[0].item = item;
            _inventorySlots[0].number = number;

            currentCraftSlot.UpdateSlot();
            currentText.text = item.ToolTipInfo();

            inventorySlotUI.RemoveItems(number);
        }

        /// <summary>
        /// Exactly one unit is taken only when TryToUseConsumable succeeds. On failure the count
        /// stays as it was.
        /// </summary>
        public bool UseConsumables()
        {
            if (_inventorySlots[0].item is CurrencyItem item)
            {
                if (TryToUseConsumable(item) == false)
                {
                    return false;
                }

                GlobalMessageManager.Instance.Show(item.jsonItem.displayName + " consumed!", 0.1f);
                _inventorySlots[0].number -= 1;
                if (_inventorySlots[0].number < 1)
                {
                    _inventorySlots[0].item = null;
                    _inventorySlots[0].number = 0;

                    currentText.text = "Right click on any consumables";
                }

                currentCraftSlot.UpdateSlot();

                return true;
            }

            TooltipUI.Instance.Show("Slot Empty!", 2);

            return false;
        }

        /// <summary>
        /// Any running use-all loop is stopped first, so two loops never drain slot 0 at once.
        /// </summary>
        public void UseAllConsumables()
        {
            if (_inventorySlots[0].item is CurrencyItem currencyItem)
            {
                if (_useAllRoutine != null)
                {
                    StopCoroutine(_useAllRoutine);
                }

                _useAllRoutine = StartCoroutine(UseAllConsumablesRoutine());

                return;
            }

            TooltipUI.Instance.Show("Slot Empty!", 2);
        }

        /// <summary>
        /// Uses one unit every 0.25 s. For example, a stack of 10 takes about 2.5 s. The loop ends
        /// when the stack runs out or a use fails, for example a full target inventory.
        /// </summary>
        private IEnumerator UseAllConsumablesRoutine()
        {
            while (_inventorySlots[0].number > 0)
            {
                // The wait comes before each use, so the first unit is used 0.25 s after the
                // start.
                yield return new WaitForSeconds(0.25f);
                if (UseConsumables() == false)
                {
                    break;
                }
            }
            _useAllRoutine = null;
        }


        /// <summary>
        /// Returns true only when a unit should be deducted. Ids without a case, and the
        /// crafting-menu-only ids, return false and cost nothing.
        /// </summary>
        private bool TryToUseConsumable(CurrencyItem currentItem)
        {
            switch (currentItem.jsonItem.itemDefinitionName)
            {
                default:
                {
                    return false;
                }

                case "Currency0":
                {
                    // Both target inventories are checked because ForceItemDrop may give either
                    // equipment or an ability.
                    if (_itemController.InventoryFull())
                    {
                        GlobalMessageManager.Instance.Show("Equipment Inventory full!", 0.1f);
                        return false;
                    }

                    if (_abilityController.InventoryFull())
                    {
                        GlobalMessageManager.Instance.Show("Ability Inventory full!", 0.1f);
                        return false;
                    }

                    // The drop is made only when at least 3 options come back, and then one of
                    // them is picked uniformly. Fewer than 3 fails without using a unit.
                    var items = _craftOptionManager.ForceItemDrop().ToList();
                    if (items.Count < 3)
                        return false;

                    var item = items[Random.Range(0, items.Count)];
                    var shouldShred = false;
                    // Rarities not listed keep shouldShred false.
                    switch (item.rarity)
                    {
                        case Rarity.Common:
                            shouldShred = _gameStateSo.DiscardCommon;
                            break;
                        case Rarity.Magic:
                            shouldShred = _gameStateSo.DiscardMagic;
                            break;
                        case Rarity.Rare:
                            shouldShred = _gameStateSo.DiscardRare;
                            break;
                        case Rarity.Epic:
                            shouldShred = _gameStateSo.DiscardEpic;
                            break;
                        case Rarity.Legendary:
                            shouldShred = _gameStateSo.DiscardLegendary;
                            break;
                        case Rarity.Unique:
                            shouldShred = _gameStateSo.DiscardUnique;
                            break;
                    }

                    if (shouldShred)
                    {
                        // A discard refunds 70% of accumulatedGoldCost. For example, a cost of 200
                        // gives 140 gold. The unit still counts as used.
                        _gameStateSo.ModifyGold(item.accumulatedGoldCost * 0.70);
                        var message = "Auto discarded item with rarity " + item.rarity.ToString();
                        GlobalMessageManager.Instance.Show(message, 0.1f);
                        return true;
                    }

                    if (item is EquipmentItem)
                    {
                        // The inventory was checked as not full above. If adding still fails, the
                        // item is turned into gold rather than lost.
                        if (_itemController.AddToFirstEmptySlot(item, 1) == false)
                        {
                            _gameStateSo.ModifyGold(item.accumulatedGoldCost * 0.70);
                            var message = "Auto discarded item with rarity " + item.rarity.ToString();
                            GlobalMessageManager.Instance.Show(message, 0.1f);
                        }
                    }

                    if (item is AbilityItem)
                    {
                        if (_abilityController.AddToFirstEmptySlot(item, 1) == false)
                        {
                            _gameStateSo.ModifyGold(item.accumulatedGoldCost * 0.70);
                            var message = "Auto discarded item with rarity " + item.rarity.ToString();
                            GlobalMessageManager.Instance.Show(message, 0.1f);
                        }
                    }

                    // Returns true even for an item that is neither equipment nor an ability, so
                    // the unit is used up.
                    return true;
                }

                case "Currency1":
                {
                    // Fails when no character is selected, so the unit is kept.
                    if (CurrentCharacter == null)
                    {
                        return false;
                    }

                    _levelController.OnConsumableAPUsed(CurrentCharacter.UnitSo.RootNodeID);
                    return true;
                }

                case "Currency2":
                {
                    TooltipUI.Instance?.Show("Can only be used in the equipment or ability crafting menu!", 2);
                    return false;
                }

                case "Currency3":
                {
                    TooltipUI.Instance?.Show("Can only be used in the equipment or ability crafting menu!", 2);
                    return false;
                }

                case "Currency4":
                {
                    if (_itemController.InventoryFull())
                    {
                        GlobalMessageManager.Instance.Show("Equipment Inventory full!", 0.1f);
                        return false;
                    }

                    var items = _craftOptionManager.ForceUniqueDrop().ToList();
                    if (items.Count < 3)
                        return false;

                    var item = items[Random.Range(0, items.Count)];
                    var shouldShred = false;
                    switch (item.rarity)
                    {
                        case Rarity.Common:
                            shouldShred = _gameStateSo.DiscardCommon;
                            break;
                        case Rarity.Magic:
                            shouldShred = _gameStateSo.DiscardMagic;
                            break;
                        case Rarity.Rare:
                            shouldShred = _gameStateSo.DiscardRare;
                            break;
                        case Rarity.Epic:
                            shouldShred = _gameStateSo.DiscardEpic;
                            break;
                        case Rarity.Legendary:
                            shouldShred = _gameStateSo.DiscardLegendary;
                            break;
                        case Rarity.Unique:
                            shouldShred = _gameStateSo.DiscardUnique;
                            break;
                    }

                    if (shouldShred)
                    {
                        _gameStateSo.ModifyGold(item.accumulatedGoldCost * 0.70);
                        var message = "Auto discarded item with rarity " + item.rarity.ToString();
                        GlobalMessageManager.Instance.Show(message, 0.1f);
                        return true;
                    }

                    if (item is EquipmentItem)
                    {
                        if (_itemController.AddToFirstEmptySlot(item, 1) == false)
                        {
                            _gameStateSo.ModifyGold(item.accumulatedGoldCost * 0.70);
                            var message = "Auto discarded item with rarity " + item.rarity.ToString();
                            GlobalMessageManager.Instance.Show(message, 0.1f);
                        }
                    }

                    return true;
                }

                case "Currency5":
                {
                    if (_abilityController.InventoryFull())
                    {
                        GlobalMessageManager.Instance.Show("Ability Inventory full!", 0.1f);
                        return false;
                    }

                    var items = _craftOptionManager.ForceUniqueAbilityDrop().ToList();
                    if (items.Count < 3)
                        return false;

                    var item = items[Random.Range(0, items.Count)];
                    var shouldShred = false;
                    switch (item.rarity)
                    {
                        case Rarity.Common:
                            shouldShred = _gameStateSo.DiscardCommon;
                            break;
                        case Rarity.Magic:
                            shouldShred = _gameStateSo.DiscardMagic;
                            break;
                        case Rarity.Rare:
                            shouldShred = _gameStateSo.DiscardRare;
                            break;
                        case Rarity.Epic:
                            shouldShred = _gameStateSo.DiscardEpic;
                            break;
                        case Rarity.Legendary:
                            shouldShred = _gameStateSo.DiscardLegendary;
                            break;
                        case Rarity.Unique:
                            shouldShred = _gameStateSo.DiscardUnique;
                            break;
                    }

                    if (shouldShred)
                    {
                        _gameStateSo.ModifyGold(item.accumulatedGoldCost * 0.70);
                        var message = "Auto discarded item with rarity " + item.rarity.ToString();
                        GlobalMessageManager.Instance.Show(message, 0.1f);
                        return true;
                    }

                    if (item is AbilityItem)
                    {
                        if (_abilityController.AddToFirstEmptySlot(item, 1) == false)
                        {
                            _gameStateSo.ModifyGold(item.accumulatedGoldCost * 0.70);
                            var message = "Auto discarded item with rarity " + item.rarity.ToString();
                            GlobalMessageManager.Instance.Show(message, 0.1f);
                        }
                    }

                    return true;
                }
            }
        }

        public void UpdateCurrentCharacter(int index)
        {
            // Not range-checked. The index must be valid for the playerUnits array passed to Init.
            CurrentCharacter = _playerUnits[index];
        }

        /// <summary>
        /// Searches slot 0 as well, and returns only the first match.
        /// </summary>
        public CurrencyItem GetItemByID(string itemID)
        {
            for (var i = 0; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item != null && (_inventorySlots[i].item as CurrencyItem)?.jsonItem.itemDefinitionName == itemID)
                {
                    return _inventorySlots[i].item as CurrencyItem;
                }
            }

            return null;
        }
        
        
        public int GetItemQtyByID(string itemID)
        {
            for (var i = 0; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item != null && (_inventorySlots[i].item as CurrencyItem)?.jsonItem.itemDefinitionName == itemID)
                {
                    return _inventorySlots[i].number;
                }
            }

            return 0;
        }
        
        
        /// <summary>
        /// Every slot holding this id is changed by qty, slot 0 included. A qty of 0 calls
        /// RemoveFromSlot with 0, which refreshes the slot without changing its count.
        /// </summary>
        public void ModifyItemQty(string itemID, int qty)
        {
            for (var i = 0; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item != null && (_inventorySlots[i].item as CurrencyItem)?.jsonItem.itemDefinitionName == itemID)
                {
                    if (qty > 0)
                    {
                        AddToSlot(i, qty);
                    }
                    else
                    {
                        RemoveFromSlot(i, -qty);
                    }
                }
            }
        }

        public void DropConsumable(LootItem lootItem, int worldId)
        {
            var item = currencyItems.FirstOrDefault(x => x.jsonItem.itemDefinitionName == lootItem.itemID);
            if (item == null)
            {
                Debug.LogError(lootItem.itemID + " does not exist!");
                return;
            }

            // The quantity scales with worldId. For example, a roll of 3 in world 4 gives 12. A
            // worldId of 0 gives 0.
            var qty = lootItem.GetRandomQty() * worldId;
            // The result is not checked. When there is no stack or free slot, nothing is added but
            // the message is still shown.
            AddToFirstEmptySlot(item, qty);

            var message = "+" + qty + " " + item.jsonItem.displayName;
            GlobalMessageManager.Instance.Show(message, 3);
        }

        public void OnWorldCleared(int worldId, string currencyId)
        {
            var item = currencyItems.FirstOrDefault(x => x.jsonItem.itemDefinitionName == currencyId);
            if (item == null)
            {
                Debug.LogError(currencyId + " does not exist!");
                return;
            }

            // The reward is 4 plus the world id. For example, world 3 gives 7.
            var qty = 4 + worldId;
            AddToFirstEmptySlot(item, qty);

            var message = "+" + qty + " " + item.jsonItem.displayName;
            GlobalMessageManager.Instance.Show(message, 3);
        }
    }
}
