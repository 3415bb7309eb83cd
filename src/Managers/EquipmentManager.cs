using System.Collections.Generic;
using UnityEngine;
using _ValsaDex.Scripts.UI;

namespace _ValsaDex.Scripts.Managers
{
    public class EquipmentManager : MonoBehaviour
    {
        private UnitComponentManager _unitSelf;
        private ItemController _itemController;

        public Dictionary<Item.ItemSlot, Item> EquippedItems { get; private set; } = new Dictionary<Item.ItemSlot, Item>();
        private List<Item.ItemSlot> _statsAdded = new List<Item.ItemSlot>();
        private List<string> _statsAddedId = new List<string>();

        public void Init(UnitComponentManager unitSelf, ItemController itemController)
        {
            _unitSelf = unitSelf;
            _itemController = itemController;
        }

        /// <summary>
        /// Replaces the dictionary with a new empty one but leaves _statsAdded and _statsAddedId as
        /// they are.
        /// </summary>
        public void Reload()
        {
            EquippedItems = new Dictionary<Item.ItemSlot, Item>();

        }

        /// <summary>
        /// The item is stored even when its requirements are not met. Its stats are then withheld
        /// until ConfirmAttributes finds the requirements satisfied.
        /// </summary>
        public void AddItem(Item.ItemSlot slot, Item item)
        {
            if (_statsAdded.Contains(slot) && EquippedItems.TryGetValue(slot, out Item oldItem) && oldItem is EquipmentItem oldEquipment)
            {
                _statsAdded.Remove(slot);
                _statsAddedId.Remove(oldEquipment.guid);
                _unitSelf.StatController.RemoveEquipmentItemStats(oldEquipment);
            }
            EquippedItems[slot] = item;
            if(CheckRequirements(item) == false)
            {
                return;
            }

            if(item is EquipmentItem equipmentItem)
            {
                // _statsAdded is keyed by slot, so a slot that already granted stats is not
                // granted them a second time.
                if(_statsAdded.Contains(slot) == false)
                {
                    _statsAdded.Add(slot);
                    _statsAddedId.Add(equipmentItem.guid);

                    _unitSelf.StatController.AddEquipmentItemStats(equipmentItem);
                }
            }

            // Re-checks every slot, because the stats just added may let other equipped items meet
            // their requirements, or the change may affect items already granted.
            ConfirmAttributes();

        }

        public void RemoveItem(Item.ItemSlot slot)
        {
            // Stats are withdrawn before the slot is removed from EquippedItems, because the item
            // is looked up through that dictionary.
            if (_statsAdded.Contains(slot))
            {
                if (EquippedItems[slot] is EquipmentItem equipmentItem)
                {
                    _statsAdded.Remove(slot);
                    _statsAddedId.Remove(equipmentItem.guid);

                    _unitSelf.StatController.RemoveEquipmentItemStats(equipmentItem);
                }
            }

            // Removing a slot that is not present does nothing.
            EquippedItems.Remove(slot);

            ConfirmAttributes();

        }

        /// <summary>
        /// Returns null both for an empty slot and for a slot that holds null.
        /// </summary>
        public Item GetItemInSlot(Item.ItemSlot equipLocation)
        {
            if(EquippedItems.ContainsKey(equipLocation) == false)
            {
                return null;
            }
            return EquippedItems[equipLocation];
        }

        /// <summary>
        /// After a revive, stats may differ, so every item's eligibility is evaluated again.
        /// </summary>
        public void Revive()
        {
            ConfirmAttributes();
        }


        /// <summary>
        /// This makes a single pass over the slots. Each item is judged against the stats as they
        /// stand when it is reached, so bonuses granted earlier in the same pass count toward later
        /// items. Only _statsAdded is changed while iterating; EquippedItems is not, which keeps
        /// the foreach valid.
        /// </summary>
        public void ConfirmAttributes()
        {
            foreach (KeyValuePair<Item.ItemSlot, Item> item in EquippedItems)
            {
                if (item.Value != null)
                {
                    // previously set none meet the requirment, double check
                    bool meetsRequirement = CheckRequirements(item.Value);
                    _itemController.HighlightRequirements(item.Value, meetsRequirement);

                    

                    if (meetsRequirement && !_statsAdded.Contains(item.Key))
                    {
                        // if item is updated to meet requirements, give it's attributes
                        if(item.Value is EquipmentItem equipmentItem)
                        {
                            _statsAdded.Add(item.Key);

                            _unitSelf.StatController.AddEquipmentItemStats(equipmentItem);
                        }
                    }
                    else if (meetsRequirement == false && _statsAdded.Contains(item.Key))
                    {
                        // if an item was equipped but was not updated meet the required attributes, remove the attributess it granted
                        // but only if it previously HAD attributes

                        if (item.Value is EquipmentItem equipmentItem)
                        {
                            _statsAdded.Remove(item.Key);

                            _unitSelf.StatController.RemoveEquipmentItemStats(equipmentItem);
                        }
                    }
                }

            }
        }


        /// <summary>
        /// Checks run in the order level, Strength, Dexterity, Intelligence. Only the first unmet
        /// one shows a tooltip, and it is shown as a side effect on every call, including those
        /// made from ConfirmAttributes. Items that are not EquipmentItem always fail.
        /// </summary>
        private bool CheckRequirements(Item item)
        {
            if(item is EquipmentItem equipmentItem)
            {
                if (equipmentItem.NoRequirements)
                {
                    return true;
                }

                // Requires an entry named "Level" in StatsDict, and likewise "Strength",
                // "Dexterity" and "Intelligence" below.
                if (_unitSelf.StatController.StatsDict["Level"].value < equipmentItem.RequiredLevel)
                {
                    TooltipUI.Instance.Show("Player Level too low!");
                    return false;
                }
                if (_unitSelf.StatController.StatsDict["Strength"].value < equipmentItem.RequiredStrength)
                {
                    TooltipUI.Instance.Show("Equipped Item needs more Strength!");
                    return false;
                }
                if (_unitSelf.StatController.StatsDict["Dexterity"].value < equipmentItem.RequiredDex)
                {
                    TooltipUI.Instance.Show("Equipped Item needs more Dexterity!");
                    return false;
                }
                if (_unitSelf.StatController.StatsDict["Intelligence"].value < equipmentItem.RequiredInt)
                {
                    TooltipUI.Instance.Show("Equipped Item needs more Intelligence!");
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only the bookkeeping is cleared. No stats are removed from StatController here.
        /// </summary>
        public void ResetStats()
        {
            _statsAdded.Clear();
            _statsAddedId.Clear();
        }

        /// <summary>
        /// Any slot value without a case returns an empty list. The list holds an entry only for
        /// slots present in EquippedItems.
        /// </summary>
        public List<Item> GetItemsInSlot(Item.ItemSlot equipLocation)
        {
            List<Item> itemList = new List<Item>();

            switch (equipLocation)
            {
                case Item.ItemSlot.BodyArmour:
                    if (EquippedItems.ContainsKey(equipLocation))
                    {
                        itemList.Add(EquippedItems[equipLocation]);
                    }
                    break;
                case Item.ItemSlot.Amulet:
                    if (EquippedItems.ContainsKey(equipLocation))
                    {
                        itemList.Add(EquippedItems[equipLocation]);
                    }
                    break;
                case Item.ItemSlot.Boots:
                    if (EquippedItems.ContainsKey(equipLocation))
                    {
                        itemList.Add(EquippedItems[equipLocation]);
                    }
                    break;
                case Item.ItemSlot.Helmet:
                    if (EquippedItems.ContainsKey(equipLocation))
                    {
                        itemList.Add(EquippedItems[equipLocation]);
                    }
                    break;
                case Item.ItemSlot.Belt:
                    if (EquippedItems.ContainsKey(equipLocation))
                    {
                        itemList.Add(EquippedItems[equipLocation]);
                    }
                    break;

                // This case matches only the combined Ring1 | Ring2 value, not Ring1 or Ring2
                // alone. It returns whichever of the two rings are present, Ring1 first.
                case Item.ItemSlot.Ring1 | Item.ItemSlot.Ring2:
                    if (EquippedItems.ContainsKey(Item.ItemSlot.Ring1))
                    {
                        itemList.Add(EquippedItems[Item.ItemSlot.Ring1]);
                    }
                    if (EquippedItems.ContainsKey(Item.ItemSlot.Ring2))
                    {
                        itemList.Add(EquippedItems[Item.ItemSlot.Ring2]);
                    }
                    break;
                // This case matches only the combined value. Single MainHand or Offhand requests
                // are handled by the cases below.
                case Item.ItemSlot.MainHand | Item.ItemSlot.Offhand:
                    if (EquippedItems.ContainsKey(Item.ItemSlot.MainHand))
                    {
                        itemList.Add(EquippedItems[Item.ItemSlot.MainHand]);
                    }
                    if (EquippedItems.ContainsKey(Item.ItemSlot.Offhand))
                    {
                        itemList.Add(EquippedItems[Item.ItemSlot.Offhand]);
                    }
                    break;
                case Item.ItemSlot.MainHand:
                    if (EquippedItems.ContainsKey(Item.ItemSlot.MainHand))
                    {
                        itemList.Add(EquippedItems[Item.ItemSlot.MainHand]);
                    }
                    break;
                case Item.ItemSlot.Offhand:
                    if (EquippedItems.ContainsKey(Item.ItemSlot.Offhand))
                    {
                        itemList.Add(EquippedItems[Item.ItemSlot.Offhand]);
                    }

                    break;
            }

            


            return itemList;
        }


    }

    
}
