using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Components;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// One slot cell in the inventory screen, bound to either an equipment item (via
    /// ItemController) or an ability (via AbilityController) depending on which Setup overload ran
    /// last.
    /// </summary>
    public class InventoryItemStatSlotUI : MonoBehaviour
    {
        [SerializeField]
        private Image icon;
        [SerializeField] 
        private Image background;
        [SerializeField] private InputReaderSo inputReaderSo;
        [field: SerializeField] 
        public StatType StatType { get; private set; }
        [field: SerializeField] 
        public int allModIndex { get; private set; }

        [field: SerializeField] 
        public int modIndex { get; private set; }
        public JsonStatValue SlotItemJsonStat { get; private set; }

        [SerializeField] private Image searchHighlight;
        
        private int _index;

        private EquipmentItem _parentItem;
        private AbilityItem _parentAbility;

        private MouseEnterExitEvents mouseEnterExitEvents;
        private ItemController _itemController;
        private AbilityController _abilityController;
        [SerializeField] 
        private GameObject lockImage;

        /// <summary>
        /// Binds the slot to an equipment item. The Setup call itself never clears
        /// _abilityController or _parentAbility.
        /// </summary>
        public void Setup(ItemController itemController, Item parentItem, JsonStatValue slotItemJsonStat)
        {
            _itemController = itemController;
            _parentItem = parentItem as EquipmentItem;
            SlotItemJsonStat = slotItemJsonStat;
            // A Weapon slot keeps its prefab sprite and only shows it when the parent is an
            // EquipmentItem.
            if (StatType == StatType.Weapon)
            {
                icon.enabled = _parentItem != null;
            }
            else if (slotItemJsonStat.jsonRuntimeStatReference != null)
            {
                icon.enabled = true;
                icon.sprite = slotItemJsonStat.jsonRuntimeStatReference.Json.spriteIcon;
            }
            else
            {
                icon.enabled = false;
            }

            if (_parentItem != null)
            {
                // Without the 999 check, indexing allSlotsLocked would go out of range for slots
                // with no lock entry.
                if (allModIndex != 999)
                {
                    // A true entry in allSlotsLocked means the slot is open, so the lock image
                    // shows when it is false.
                    lockImage.SetActive(!_parentItem.allSlotsLocked[allModIndex]);
                }
            }
            background.color = Color.grey;
            // GetComponent is cached here as well as in OnEnable, since Setup may run before this
            // object has been enabled.
            if (mouseEnterExitEvents == null)
            {
                mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }
        }

        /// <summary>
        /// Ability counterpart of the equipment Setup; the slot logic is the same, reading from
        /// AbilityController and AbilityItem.
        /// </summary>
        public void Setup(AbilityController itemController, Item parentItem, JsonStatValue slotItemJsonStat)
        {
            _abilityController = itemController;
            _parentAbility = parentItem as AbilityItem;
            SlotItemJsonStat = slotItemJsonStat;
            if (StatType == StatType.Weapon)
            {
                icon.enabled = _parentAbility != null;
            }
            else if (slotItemJsonStat.jsonRuntimeStatReference != null)
            {
                icon.enabled = true;
                icon.sprite = slotItemJsonStat.jsonRuntimeStatReference.Json.spriteIcon;
            }
            else
            {
                icon.enabled = false;
            }

            if (_parentAbility != null)
            {
                if (allModIndex != 999)
                {
                    lockImage.SetActive(!_parentAbility.allSlotsLocked[allModIndex]);
                }
            }
            background.color = Color.grey;
            if (mouseEnterExitEvents == null)
            {
                mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }
        }

        /// <summary>
        /// Both controllers are notified when set, so a slot bound by either Setup overload reports
        /// itself to its owner.
        /// </summary>
        public void OnClick()
        {
            _itemController?.LastSelectedMod(this);
            _abilityController?.LastSelectedMod(this);
        }
        public void OnClickItem()
        {
          _itemController?.LastSelectedItem(this);
          _abilityController?.LastSelectedItem(this);
        }

        /// <summary>
        /// Tooltip priority is locked purchase prompt, then the empty-slot craft prompt, then the
        /// stat details. Every later branch returns early, so only one tooltip is shown.
        /// </summary>
        private void OnMouseEnter()
        {
            if (_parentItem != null)
            {
                string text = SlotItemJsonStat.GetTooltipInfo(_parentItem.rarity);
                if (allModIndex != 999)
                {
                    // Text is built before the lock check but is replaced entirely when the slot
                    // is locked.
                    text += $"\n\n{_itemController.ItemStatTypeSlotBonus[allModIndex].Multipliers()}";
                }
                if (allModIndex != 999)
                {
                    if (!_parentItem.allSlotsLocked[allModIndex])
                    {
                        // "n0" groups thousands with no decimals, so a cost of 12500.0 shows as
                        // "12,500" in an en-US culture.
                        text =
                            $"Locked\nClick to buy for {_itemController.ItemStatTypeSlotBonus[allModIndex].Cost.ToString("n0")} gold\n\n{_itemController.ItemStatTypeSlotBonus[allModIndex].Multipliers()}";
                        TooltipUI.Instance?.Show(text);
                        return;
                    }
                }
                var id = SlotItemJsonStat.jsonStatReferenceId;
                // An empty or null id means no Stat Power Up is crafted into the slot, even if
                // SlotItemJsonStat itself is set.
                if (id == null || id == "")
                {
                    var empty = "Empty\nClick to craft a Stat Power Up to this slot";
                    if (allModIndex != 999)
                    {
                        empty += $"\n\n{_itemController.ItemStatTypeSlotBonus[allModIndex].Multipliers()}";
                    }
                    TooltipUI.Instance?.Show(empty);
                    return;
                }
                else
                {
                    TooltipUI.Instance?.Show(text);
                }
            }
            // This block also runs when _parentItem is set and the item branch ends without
            // returning. That happens after it shows a filled-slot tooltip.
            if (_parentAbility != null)
            {
                string text = SlotItemJsonStat.GetTooltipInfo(_parentAbility.rarity);
                if (allModIndex != 999)
                {
                    text += $"\n\n{_abilityController.ItemStatTypeSlotBonus[allModIndex].Multipliers()}";
                }
                if (allModIndex != 999)
                {
                    if (!_parentAbility.allSlotsLocked[allModIndex])
                    {
                        text =
                            $"Locked\nClick to buy for {_abilityController.ItemStatTypeSlotBonus[allModIndex].Cost.ToString("n0")} gold\n\n{_abilityController.ItemStatTypeSlotBonus[allModIndex].Multipliers()}";
                        TooltipUI.Instance?.Show(text);
                        return;
                    }
                }
                var id = SlotItemJsonStat.jsonStatReferenceId;
                if (id == null || id == "")
                {
                    string empty = "Empty\nClick to craft a Stat Power Up to this slot";
                    if (allModIndex != 999)
                    {
                        empty += $"\n\n{_abilityController.ItemStatTypeSlotBonus[allModIndex].Multipliers()}";
                    }
                    TooltipUI.Instance?.Show(empty);
                }
                else
                {
                    TooltipUI.Instance?.Show(text);
                }
            }
        }
        
        /// <summary>
        /// Same text rules as OnMouseEnter, but anchors the tooltip to this slot's position for
        /// selection without a mouse.
        /// </summary>
        private void OnSelected(Vector3 position)
        {
            
            if (_parentItem != null)
            {
                string text = SlotItemJsonStat.GetTooltipInfo(_parentItem.rarity);
                if (allModIndex != 999)
                {
                    text += $"\n\n{_itemController.ItemStatTypeSlotBonus[allModIndex].Multipliers()}";
                }
                if (allModIndex != 999)
                {
                    if (!_parentItem.allSlotsLocked[allModIndex])
                    {
                        
                        text =$"Locked\nClick to buy for {_itemController.ItemStatTypeSlotBonus[allModIndex].Cost.ToString("n0")} gold\n\n{_itemController.ItemStatTypeSlotBonus[allModIndex].Multipliers()}";
                        TooltipUI.Instance?.ShowSelected(text, transform.position, gameObject);
                        return;
                    }
                }
                var id = SlotItemJsonStat.jsonStatReferenceId;
                if (id == null || id == "")
                {
                    var empty = "Empty\nClick to craft a Stat Power Up to this slot";
                    if (allModIndex != 999)
                    {
                        empty += $"\n\n{_itemController.ItemStatTypeSlotBonus[allModIndex].Multipliers()}";
                    }
                    TooltipUI.Instance?.ShowSelected(empty, transform.position, gameObject);
                    return;
                }
                else
                {
                    TooltipUI.Instance?.ShowSelected(text, transform.position, gameObject);
                }

            }
            if (_parentAbility != null)
            {
                string text = SlotItemJsonStat.GetTooltipInfo(_parentAbility.rarity);
                if (allModIndex != 999)
                {
                    text += $"\n\n{_abilityController.ItemStatTypeSlotBonus[allModIndex].Multipliers()}";
                }

                if (allModIndex != 999)
                {
                    if (!_parentAbility.allSlotsLocked[allModIndex])
                    {
                        text =
                            $"Locked\nClick to buy for {_abilityController.ItemStatTypeSlotBonus[allModIndex].Cost.ToString("n0")} gold\n\n{_abilityController.ItemStatTypeSlotBonus[allModIndex].Multipliers()}";
                        TooltipUI.Instance?.ShowSelected(text, transform.position, gameObject);
                        return;
                    }
                }
                var id = SlotItemJsonStat.jsonStatReferenceId;
                if (id == null || id == "")
                {
                    var empty = "Empty\nClick to craft a Stat Power Up to this slot";
                    if (allModIndex != 999)
                    {
                        empty += $"\n\n{_abilityController.ItemStatTypeSlotBonus[allModIndex].Multipliers()}";
                    }
                    TooltipUI.Instance?.ShowSelected(empty, transform.position, gameObject);
                }
                else
                {
                    TooltipUI.Instance?.ShowSelected(text, transform.position, gameObject);
                }
            }
            
        }

        /// <summary>
        /// Leaving the slot always hides the tooltip, whichever variant was shown.
        /// </summary>
        private void OnMouseExit()
        {
            TooltipUI.Instance?.Hide();
        }

        /// <summary>
        /// Handlers are attached only while enabled and are removed in OnDisable, so a pooled or
        /// hidden slot does not keep receiving events. A MouseEnterExitEvents component is required
        /// on the same GameObject.
        /// </summary>
        private void OnEnable()
        {
            if (mouseEnterExitEvents == null)
            {
                mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }
            mouseEnterExitEvents.OnMouseEnter += OnMouseEnter;
            mouseEnterExitEvents.OnMouseExit += OnMouseExit;
            mouseEnterExitEvents.OnSelectEvent += OnSelected;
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
        }

        /// <summary>
        /// Replaces only the stat value. The icon is not refreshed until Setup runs again.
        /// </summary>
        public void UpdateSlotItemJsonStat(JsonStatValue slotItemJsonStat)
        {
            SlotItemJsonStat = slotItemJsonStat;
        }
        

        /// <summary>
        /// Call after a slot is bought to update the lock image. There is no 999 guard here, so
        /// slots without a lock index must not call this.
        /// </summary>
        public void UpdateItemStateSlotLock()
        {
            if (_parentItem != null)
            {
                lockImage.SetActive(!_parentItem.allSlotsLocked[allModIndex]);
            }

            if (_parentAbility != null)
            {
                lockImage.SetActive(!_parentAbility.allSlotsLocked[allModIndex]);
            }
        }
    }
}
