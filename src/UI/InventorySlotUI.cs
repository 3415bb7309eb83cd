using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.Scriptable;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValsaDexStats;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// One inventory slot on screen. The controller it is set up with owns the item and count;
    /// the slot reads and writes them through its index. A slot set up with a CurrencyItem shows
    /// that currency and the controller's total count of it instead. inventorySlotType decides
    /// what the clicks do.
    /// </summary>
    public class InventorySlotUI : MonoBehaviour
    {
        [SerializeField] private InventorySlotType inventorySlotType;
        [SerializeField] private InventorySlotUIIcon icon;
        [SerializeField] private TextMeshProUGUI numberText;
        [SerializeField] private Image searchHighlight;
        [SerializeField] private InputReaderSo inputReaderSo;

        private ItemController _itemController;
        private AbilityController _abilityController;
        private CurrencyController _currencyController;
        private CurrencyItem _currencyItem;
        private int _index = -1;
        private MouseEnterExitEvents _mouseEnterExitEvents;
        private bool _selected;
        private string _search = "";

        public void Setup(AbilityController inventory, int index)
        {
            Bind(null, inventory, null, index);
        }

        public void Setup(CurrencyController inventory, int index)
        {
            Bind(null, null, inventory, index);
        }

        public void Setup(ItemController inventory, int index)
        {
            Bind(inventory, null, null, index);
        }

        /// <summary>
        /// Shows one currency of the item window, with its count summed over the inventory.
        /// </summary>
        public void Setup(ItemController inventory, CurrencyItem currencyItem)
        {
            Bind(inventory, null, null, -1);
            _currencyItem = currencyItem;
        }

        public void UpdateSlot()
        {
            var item = GetItem();
            icon.SetItem(item);
            var showNumber = item != null && (_currencyItem != null || item.IsStackable());
            numberText.text = showNumber ? GetNumber().ToString("n0") : "";
        }

        /// <summary>
        /// The refresh the item window's currency slots get; it is the same as UpdateSlot.
        /// </summary>
        public void UpdateCraftSlot()
        {
            UpdateSlot();
        }

        public void HighlightIfSearchMatch(string search)
        {
            // Kept so that adding items can reapply the current search.
            _search = search;
            var item = GetItem();
            if (search.Length == 0 || item == null)
            {
                searchHighlight.gameObject.SetActive(false);
                return;
            }

            // The search text comes lower-cased from the controllers.
            var matchesSearch = ("" + item.ToolTipInfo()).ToLowerInvariant().Contains(search);
            searchHighlight.gameObject.SetActive(matchesSearch);
        }

        /// <summary>
        /// Null before Setup and for an empty slot.
        /// </summary>
        public Item GetItem()
        {
            if (_currencyItem != null)
            {
                return _currencyItem;
            }

            if (_index < 0)
            {
                return null;
            }

            if (_itemController != null)
            {
                return _itemController.GetItemInSlot(_index);
            }

            if (_abilityController != null)
            {
                return _abilityController.GetItemInSlot(_index);
            }

            return _currencyController != null ? _currencyController.GetItemInSlot(_index) : null;
        }

        public int GetNumber()
        {
            if (_currencyItem != null)
            {
                return _itemController.GetNumberFromJson(_currencyItem.jsonItem);
            }

            if (_index < 0)
            {
                return 0;
            }

            if (_itemController != null)
            {
                return _itemController.GetNumberInSlot(_index);
            }

            if (_abilityController != null)
            {
                return _abilityController.GetNumberInSlot(_index);
            }

            return _currencyController != null ? _currencyController.GetNumberInSlot(_index) : 0;
        }

        /// <summary>
        /// Empties the slot.
        /// </summary>
        public void RemoveItems()
        {
            RemoveItems(GetNumber());
        }

        /// <summary>
        /// swap is not used. A currency slot of the item window only shows a count, so nothing is
        /// removed through it.
        /// </summary>
        public void RemoveItems(int number, bool swap = false)
        {
            if (_currencyItem != null || _index < 0)
            {
                return;
            }

            if (_itemController != null)
            {
                _itemController.RemoveFromSlot(_index, number);
            }
            else if (_abilityController != null)
            {
                _abilityController.RemoveFromSlot(_index, number);
            }
            else if (_currencyController != null)
            {
                _currencyController.RemoveFromSlot(_index, number);
            }

            HighlightIfSearchMatch(_search);
        }

        /// <summary>
        /// Puts the items in this slot. The controller sends them to another slot if this one is
        /// taken, or onto a stack of the same item; a currency slot adds to that currency's stack.
        /// </summary>
        public void AddItems(Item item, int number)
        {
            if (_currencyItem != null)
            {
                _itemController.AddToFirstEmptySlot(item, number);
            }
            else if (_index >= 0)
            {
                if (_itemController != null)
                {
                    _itemController.AddItemToSlot(_index, item, number);
                }
                else if (_abilityController != null)
                {
                    _abilityController.AddItemToSlot(_index, item, number);
                }
                else if (_currencyController != null)
                {
                    _currencyController.AddItemToSlot(_index, item, number);
                }
            }

            // Re-shows the tooltip while hovered so it describes the new item.
            if (_selected)
            {
                OnMouseEnter();
            }

            HighlightIfSearchMatch(_search);
        }

        /// <summary>
        /// Writes the item into this slot whatever it holds, keeping the count; this is how a
        /// crafted item replaces its original. An empty slot gets a count of 1.
        /// </summary>
        public void ForceAddItems(Item item)
        {
            if (_currencyItem != null || _index < 0)
            {
                return;
            }

            var number = GetNumber() > 0 ? 0 : 1;
            if (_itemController != null)
            {
                _itemController.ForceAddItemToSlot(_index, item, number);
            }
            else if (_abilityController != null)
            {
                _abilityController.ForceAddItemToSlot(_index, item, number);
            }
            else if (_currencyController != null)
            {
                _currencyController.ForceAddItemToSlot(_index, item, number);
            }

            HighlightIfSearchMatch(_search);
        }

        // ===================================================== clicks

        /// <summary>
        /// The Button's click. Player inventory slots send their item to the craft slot; the use
        /// slot of the consumables window uses one consumable.
        /// </summary>
        public void OnLeftClick()
        {
            switch (inventorySlotType)
            {
                case InventorySlotType.InventoryCraft:
                case InventorySlotType.InventoryEquipment:
                    if (_itemController != null && _currencyItem == null)
                    {
                        _itemController.OnInventorySlotLeftClick(this);
                    }
                    else if (_abilityController != null)
                    {
                        _abilityController.OnInventorySlotLeftClick(this);
                    }
                    break;
                case InventorySlotType.ConsumableUse:
                    _currencyController?.UseConsumables();
                    break;
            }
        }

        /// <summary>
        /// Craft slots give their item back to the inventory, inventory slots move theirs to the
        /// craft slot (craft window) or equip it (equipment window), currency slots make their
        /// stack the active consumable, and the discard slot offers to discard everything
        /// unlocked.
        /// </summary>
        public void OnRightClick()
        {
            switch (inventorySlotType)
            {
                case InventorySlotType.Craft:
                    if (_itemController != null)
                    {
                        _itemController.OnCraftSlotRightClick(this);
                    }
                    else if (_currencyController != null)
                    {
                        _currencyController.OnCraftSlotRightClick(this);
                    }
                    break;
                case InventorySlotType.InventoryCraft:
                    if (_itemController != null && _currencyItem == null)
                    {
                        _itemController.OnInventoryCraftSlotRightClick(this);
                    }
                    else if (_abilityController != null)
                    {
                        _abilityController.OnInventoryEquipmentSlotRightClick(this);
                    }
                    else if (_currencyController != null)
                    {
                        _currencyController.OnInventoryCraftSlotRightClick(this);
                    }
                    break;
                case InventorySlotType.InventoryEquipment:
                    if (_itemController != null && _currencyItem == null)
                    {
                        _itemController.OnInventoryEquipmentSlotRightClick(this);
                    }
                    else if (_abilityController != null)
                    {
                        _abilityController.OnInventoryEquipmentSlotRightClick(this);
                    }
                    break;
                case InventorySlotType.Currency:
                    _currencyController?.OnInventoryCraftSlotRightClick(this);
                    break;
                case InventorySlotType.Discard:
                    if (_itemController != null)
                    {
                        _itemController.OnDiscardSlotRightClick();
                    }
                    else if (_abilityController != null)
                    {
                        _abilityController.OnDiscardSlotRightClick();
                    }
                    break;
                case InventorySlotType.ConsumableUse:
                    _currencyController?.UseConsumables();
                    break;
            }
        }

        /// <summary>
        /// Locks or unlocks the item of an equipment or ability slot.
        /// </summary>
        public void OnMiddleClick()
        {
            if (_currencyItem != null || _index < 0)
            {
                return;
            }

            if (_itemController != null)
            {
                _itemController.ToggleLockItem(_index);
            }
            else if (_abilityController != null)
            {
                var item = GetItem();
                if (item == null)
                {
                    return;
                }

                item.Toggle();
                _abilityController.UpdateUISlots();
            }
            else
            {
                return;
            }

            if (_selected)
            {
                OnMouseEnter();
            }
        }

        // ===================================================== pointer and selection

        private void Bind(ItemController itemController, AbilityController abilityController,
            CurrencyController currencyController, int index)
        {
            _itemController = itemController;
            _abilityController = abilityController;
            _currencyController = currencyController;
            _currencyItem = null;
            _index = index;
        }

        private string GetTooltip()
        {
            var item = GetItem();
            if (item == null)
            {
                return null;
            }

            var tooltip = item.ToolTipInfo();
            if (_currencyItem != null || item.IsStackable())
            {
                tooltip += "\nQuantity: " + GetNumber().ToString("n0");
            }

            return tooltip;
        }

        private void OnMouseEnter()
        {
            _selected = true;
            var tooltip = GetTooltip();
            if (tooltip == null)
            {
                return;
            }

            TooltipUI.Instance?.Show(tooltip, 0, GetItem().GetIcon());
        }

        private void OnSelected(Vector3 position)
        {
            _selected = true;
            var tooltip = GetTooltip();
            if (tooltip == null)
            {
                return;
            }

            TooltipUI.Instance?.ShowSelected(tooltip, transform.position, gameObject);
        }

        private void OnMouseExit()
        {
            _selected = false;
            TooltipUI.Instance?.Hide();
        }

        /// <summary>
        /// Gamepad clicks reach every slot, so only the hovered or selected one acts on them.
        /// </summary>
        private void OnGamepadRightClick()
        {
            if (_selected)
            {
                OnRightClick();
            }
        }

        private void OnGamepadMiddleClick()
        {
            if (_selected)
            {
                OnMiddleClick();
            }
        }

        private void OnEnable()
        {
            if (_mouseEnterExitEvents == null)
            {
                _mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }

            if (_mouseEnterExitEvents != null)
            {
                _mouseEnterExitEvents.OnMouseEnter += OnMouseEnter;
                _mouseEnterExitEvents.OnMouseExit += OnMouseExit;
                _mouseEnterExitEvents.OnSelectEvent += OnSelected;
                _mouseEnterExitEvents.OnRightClick += OnRightClick;
                _mouseEnterExitEvents.OnMiddleClick += OnMiddleClick;
            }

            if (inputReaderSo != null)
            {
                inputReaderSo.OnGamepadRightClickEvent += OnGamepadRightClick;
                inputReaderSo.OnGamepadMiddleClickEvent += OnGamepadMiddleClick;
            }

            _selected = false;
        }

        private void OnDisable()
        {
            if (_mouseEnterExitEvents != null)
            {
                _mouseEnterExitEvents.OnMouseEnter -= OnMouseEnter;
                _mouseEnterExitEvents.OnMouseExit -= OnMouseExit;
                _mouseEnterExitEvents.OnSelectEvent -= OnSelected;
                _mouseEnterExitEvents.OnRightClick -= OnRightClick;
                _mouseEnterExitEvents.OnMiddleClick -= OnMiddleClick;
            }

            if (inputReaderSo != null)
            {
                inputReaderSo.OnGamepadRightClickEvent -= OnGamepadRightClick;
                inputReaderSo.OnGamepadMiddleClickEvent -= OnGamepadMiddleClick;
            }

            _selected = false;
        }
    }
}
