/*
 * Shows one ability equipment slot and lets drag-and-drop, mouse and gamepad input change what it
 * holds. The slot stores nothing itself: every read and write goes to the AbilityController passed
 * to Setup, keyed by equipLocation, so Setup must run before the item methods are used. Hovering
 * or selecting the slot sets _selected, and each click handler returns early unless it is set.
 * That matters for the gamepad events from inputReaderSo, which are not tied to this slot. The
 * last search string is kept so that adding or removing an item re-applies the highlight.
 */
using System;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ValsaDexStats
{
    public class AbilitySlotUINew : MonoBehaviour, IDragContainer<Item>
    {
        [FormerlySerializedAs("aura")] [SerializeField] private Item.ItemSlot equipLocation;
        [SerializeField]
        private InventorySlotUIIcon icon;
        [SerializeField] private Image searchHighlight;
        [SerializeField] private InputReaderSo inputReaderSo;
        /// <summary>
        /// True from hover or selection until mouse exit or disable; every click handler checks it
        /// first.
        /// </summary>
        private bool _selected;
        private StatController playerStatController;
        private MouseEnterExitEvents mouseEnterExitEvents;
        private AbilityController inventory;
        public Item.ItemSlot EquipLocation => equipLocation;

        /// <summary>
        /// Caches the controller and the character's stat controller, fetches the event component
        /// if OnEnable has not already done so, then draws the current icon.
        /// </summary>
        public void Setup(AbilityController inventory)
        {
            this.inventory = inventory;
            playerStatController = inventory.CurrentCharacter.StatController;
            if (mouseEnterExitEvents == null)
            {
                mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }
            UpdateSlot();
        }
        
        public void OnLeftClick()
        {
            if (!_selected)
            {
                return;
            }
            inventory.OnEquipmentSlotLeftClick(this);
        }
        
        private void OnRightClick()
        {
            if (!_selected)
            {
                return;
            }
            inventory.OnEquipmentSlotRightClick(this);
        }
        
        
        /// <summary>
        /// Accepts one item only when the slot is empty and item.slot contains every bit of
        /// equipLocation. For example, an item whose slot combines Support1 and Support2 passes in
        /// a Support2 slot; anything else gets 0.
        /// </summary>
        public int MaxAcceptable(Item item)
        {
            if (!item.slot.HasFlag(equipLocation))
            {
                return 0;
            }
            if (GetItem() != null)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// number is ignored because a slot holds one item. Re-running OnMouseEnter while selected
        /// refreshes the tooltip to the new item, and the stored search is applied to the new
        /// contents.
        /// </summary>
        public void AddItems(Item item, int number)
        {
            inventory.AddItem(equipLocation, item);
            if (_selected)
            {
                OnMouseEnter();
            }

            HighlightIfSearchMatch(_search);
        }

        public Item GetItem()
        {
            return inventory.GetItemInSlot(equipLocation);
        }

        public int GetNumber()
        {
            if (GetItem() == null)
            {
                return 0;
            }
            return 1; ;
        }

        /// <summary>
        /// number and swap are ignored: the whole slot is cleared, and the highlight check then
        /// hides the highlight because the slot is empty.
        /// </summary>
        public void RemoveItems(int number, bool swap = false)
        {
            inventory.RemoveItem(equipLocation);
            HighlightIfSearchMatch(_search);
        }

        /// <summary>
        /// Returns quietly before Setup, so code that runs earlier can call it.
        /// </summary>
        public void UpdateSlot()
        {
            if (inventory == null)
            {
                return;
            }
            icon.SetItem(inventory.GetItemInSlot(equipLocation));
        }

        public void HighlightIfSearchMatch(string search)
        {
            // Stored so that AddItems and RemoveItems can re-run the check with the same text.
            _search = search;
            Item item = GetItem();
            if (search.Length == 0 || item == null)
            {
                searchHighlight.gameObject.SetActive(false);
                return;
            }

            // Concatenating with an empty string turns a null tooltip into an empty one. Only the
            // tooltip is lowered, so "fire" matches a tooltip containing "Fire" but "Fire" does
            // not.
            string lowerCase = ("" + item.ToolTipInfo()).ToLowerInvariant();
            bool matchesSearch = lowerCase.Contains(search);
            searchHighlight.gameObject.SetActive(matchesSearch);
        }


        /// <summary>
        /// Also marks the slot selected so that clicks are accepted. Any of the six empty support
        /// slots shows one prompt and every other empty slot shows the crafting prompt; a filled
        /// slot shows the item's text and icon.
        /// </summary>
        private void OnMouseEnter()
        {
            _selected = true;
            Item item = GetItem();
            string t = "";
            if (item == null)
            {
                switch (equipLocation)
                {
                    case Item.ItemSlot.Support1:
                    case Item.ItemSlot.Support2:
                    case Item.ItemSlot.Support3:
                    case Item.ItemSlot.Support4:
                    case Item.ItemSlot.Support5:
                    case Item.ItemSlot.Support6:
                        t += "Empty Support Ability Slot";
                        break;
                    default:
                        t += "Click to craft a new Ability";
                        break;
                }

                TooltipUI.Instance?.Show(t);
                return;
            }else
            {
                t += "Click to modify this ability\n";
                t += item.ToolTipInfo();
                TooltipUI.Instance?.Show(t, 0, item.GetIcon());
            }
        }
        
        /// <summary>
        /// Navigation selection sets the same flag, but the tooltip is anchored at this slot's own
        /// position, the position argument is unused, and empty support slots also get the crafting
        /// prompt.
        /// </summary>
        private void OnSelected(Vector3 position)
        {
            _selected = true;
            string t = "";
            if (GetItem() == null)
            {
                t += "Click to craft a new Ability";
                TooltipUI.Instance?.ShowSelected(t, transform.position, gameObject);
                return;
            }
            else
            {
                t += "Click to modify this ability\n";
                t += GetItem().ToolTipInfo();
                TooltipUI.Instance?.ShowSelected(t, transform.position, gameObject);
            }
        }

        private void OnMouseExit()
        {
            _selected = false;
            TooltipUI.Instance?.Hide();
        }
        
        private void OnEnable()
        {
            if (mouseEnterExitEvents == null)
            {
                mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }
            
            mouseEnterExitEvents.OnMouseEnter += OnMouseEnter;
            mouseEnterExitEvents.OnMouseExit += OnMouseExit;
            mouseEnterExitEvents.OnSelectEvent += OnSelected;
            mouseEnterExitEvents.OnRightClick += OnRightClick;
            mouseEnterExitEvents.OnMiddleClick += OnMiddleClick;
            inputReaderSo.OnGamepadRightClickEvent += OnRightClick;
            
            inputReaderSo.OnGamepadMiddleClickEvent += OnMiddleClick;
            // Cleared so a slot hovered when it was disabled does not take clicks after being
            // re-enabled.
            _selected = false;
        }

        

        private void OnDisable()
        {
            if (mouseEnterExitEvents == null)
            {
                mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }
            mouseEnterExitEvents.OnMouseEnter -= OnMouseEnter;
            mouseEnterExitEvents.OnMouseExit -= OnMouseExit;
            mouseEnterExitEvents.OnSelectEvent -= OnSelected;
            mouseEnterExitEvents.OnRightClick -= OnRightClick;
            mouseEnterExitEvents.OnMiddleClick -= OnMiddleClick;
            inputReaderSo.OnGamepadRightClickEvent -= OnRightClick;
            
            inputReaderSo.OnGamepadMiddleClickEvent -= OnMiddleClick;

            _selected = false;
        }
        
        /// <summary>
        /// Toggles the slot's item, refreshes all equipment slots through the controller, then
        /// redraws this tooltip to show the new state; an empty slot ignores the click.
        /// </summary>
        private void OnMiddleClick()
        {
            if (!_selected)
            {
                return;
            }
            
            var item = inventory.GetItemInSlot(equipLocation);
            if (item == null)
            {
                return;
            }
            item.Toggle();
            inventory.UpdateEquipmentSlots();
            OnMouseEnter();
        }
        private string _search = "";
    }
}
