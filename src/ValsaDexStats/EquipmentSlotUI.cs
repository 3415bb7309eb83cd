/*
 * Connects one equipment location of an ItemController to the UI: it shows the slot's item, takes
 * part in drag and drop, and builds hover or select tooltips. Setup must run before most members
 * work, because it stores the inventory that every handler except UpdateSlot and GetItem uses
 * without a null check. OnEnable subscribes mouse and gamepad events that set the _selected flag,
 * and that flag decides whether clicks are forwarded to the inventory. UpdateRequirements stores a
 * requirements flag, which drives the icon and whether tooltips list missing stats. The last
 * search text is kept and reapplied whenever the slot's contents change.
 */
using System;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ValsaDexStats 
{
  // Class to manage the UI for equipment slots.
  public class EquipmentSlotUI : MonoBehaviour, IDragContainer<Item>, IDragDestination<Item>, IDragSource<Item> 
  {
    /// <summary>
    /// The location this slot stands for; item slots are tested against it with HasFlag, so an
    /// item's slot value is read as a set of flags.
    /// </summary>
    [SerializeField]
    private Item.ItemSlot equipLocation = default;

    [SerializeField] 
    private InventorySlotUIIcon icon = null;

    [SerializeField]
    private InputReaderSo inputReaderSo;

    [SerializeField] 
    private Image searchHighlight = null;  
    
    public Item.ItemSlot EquipLocation
    {
      get { return equipLocation; }
    }

    private MouseEnterExitEvents mouseEnterExitEvents;
    private ItemController inventory;
    private StatController playerStatController;
    
    /// <summary>
    /// Last value given by UpdateRequirements for this slot's item; it starts false, so tooltips
    /// list missing requirements until a true value arrives.
    /// </summary>
    private bool _checkRequirements = false;

    /// <summary>
    /// Set on hover or select and cleared on exit, enable and disable; the click handlers act only
    /// while it is true, so gamepad clicks reach only the slot last entered or selected.
    /// </summary>
    private bool _selected = false;

    public void Setup(ItemController inventory)
    {
      this.inventory = inventory;
      // The stat controller is read again in CheckRequirements and GetMissingRequirements, so a
      // later character change is picked up there.
      playerStatController = inventory.CurrentCharacter.StatController;
      if (mouseEnterExitEvents == null)
        mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
      UpdateSlot();
    }

    public void UpdateSlot()
    {
      if (inventory == null) return;
      icon.SetItem(inventory.GetItemInSlot(equipLocation), _checkRequirements);
    }

    /// <summary>
    /// Returns 1 only when the item's slot flags include this location and the slot is empty. For
    /// example, a Ring1 slot already holding a ring returns 0, so the drop is refused.
    /// </summary>
    public int MaxAcceptable(Item item)
    {
      if (!item.slot.HasFlag(equipLocation))
        return 0;

      if (GetItem() != null) return 0;

      return 1;
    }
    
    /// <summary>
    /// For an EquipmentItem, NoRequirements passes at once; otherwise level, strength, dexterity
    /// and intelligence are checked in that order. The first stat below its requirement shows a
    /// tooltip and returns false. Any item that is not an EquipmentItem returns false.
    /// </summary>
    private bool CheckRequirements(Item item)
    {
      if (item is EquipmentItem)
      {
        if (item.NoRequirements) return true;
        playerStatController = inventory.CurrentCharacter.StatController;
        if (playerStatController.StatsDict["Level"].value < item.RequiredLevel)
        {
          TooltipUI.Instance.Show("Player Level too low!",2);
          return false;
        }
        if (playerStatController.StatsDict["Strength"].value < item.RequiredStrength)
        {
          TooltipUI.Instance.Show("Player Strength too low!",2);
          return false;
        }
        if (playerStatController.StatsDict["Dexterity"].value < item.RequiredDex)
        {
          TooltipUI.Instance.Show("Player Dexterity too low!",2);
          return false;
        }
        if (playerStatController.StatsDict["Intelligence"].value < item.RequiredInt)
        {
          TooltipUI.Instance.Show("Player Intelligence too low!",2);
          return false;
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Places the single item in equipLocation. It refreshes the tooltip if the slot is hovered and
    /// reapplies the stored search to the new contents.
    /// </summary>
    public void AddItems(Item item, int number)
    {
      inventory.AddItem(equipLocation, item);
      if (_selected)
        OnMouseEnter();
      HighlightIfSearchMatch(_search);
    }

    // Fetch the item that is in this slot.  Returns null if no item is present.
    public Item GetItem()
    {
      return inventory?.GetItemInSlot(equipLocation);
    }

    /// <summary>
    /// Always 0 or 1, because a slot holds at most one item.
    /// </summary>
    public int GetNumber()
    {
      int count = GetItem() == null ? 0 : 1;
      return count;
    }

    /// <summary>
    /// Clears the whole slot whatever number is passed. It then reapplies the search, which hides
    /// the highlight once the slot is empty.
    /// </summary>
    public void RemoveItems(int number, bool swap = false)
    {
      inventory.RemoveItem(equipLocation);
      HighlightIfSearchMatch(_search);
    }
    
    /// <summary>
    /// An empty slot shows the craft prompt; a filled slot shows item info plus missing
    /// requirements while _checkRequirements is false. AddItems and OnMiddleClick also call this to
    /// refresh the text.
    /// </summary>
    private void OnMouseEnter()
    {
      _selected = true;
      var item = GetItem();

      string tooltip_text = "";

      if (item == null)
      {
        tooltip_text += "Click to craft a new item";
        TooltipUI.Instance?.Show(tooltip_text);
      }
      else
      {
        tooltip_text += "Click to modify this item\n";
        tooltip_text += item.ToolTipInfo();
        if (!_checkRequirements) {
          tooltip_text += GetMissingRequirements() ;
        }
        TooltipUI.Instance?.Show(tooltip_text, 0, item.GetIcon());
      }
    }
    
    /// <summary>
    /// Always starts with the header, even when nothing is missing. It then adds one line per stat
    /// below its requirement. For example, a level 10 character with an item needing level 12, and
    /// all other stats met, gets the header followed by "Level 12". It needs an item in the slot;
    /// callers call it only when one is present.
    /// </summary>
    private string GetMissingRequirements() {
      string missingRequirements = "\nMISSING REQUIREMENTS\n";
      playerStatController = inventory.CurrentCharacter.StatController;
      
      Item item = GetItem();
      if (playerStatController.StatsDict["Level"].value < item.RequiredLevel)
        missingRequirements +=  "Level " + item.RequiredLevel + "\n";

      if (playerStatController.StatsDict["Strength"].value < item.RequiredStrength)
        missingRequirements += "Strength " + item.RequiredStrength + "\n";

      if (playerStatController.StatsDict["Dexterity"].value < item.RequiredDex)
        missingRequirements += "Dexterity " + item.RequiredDex + "\n"; 

      if (playerStatController.StatsDict["Intelligence"].value < item.RequiredInt)
        missingRequirements += "Intelligence " + item.RequiredInt + "\n";

      return missingRequirements;
    }
    

    private void OnMouseExit()
    {
      _selected = false;
      TooltipUI.Instance?.Hide();
    }

    /// <summary>
    /// These subscriptions must mirror OnDisable, or handlers would pile up after each re-enable.
    /// Gamepad events fire on every enabled slot, so the _selected check picks the slot that
    /// reacts.
    /// </summary>
    private void OnEnable()
    {
      if (mouseEnterExitEvents == null)
        mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();

      mouseEnterExitEvents.OnMouseEnter += OnMouseEnter;
      mouseEnterExitEvents.OnMouseExit += OnMouseExit;
      mouseEnterExitEvents.OnSelectEvent += OnSelected;
      mouseEnterExitEvents.OnRightClick += OnRightClick;
      mouseEnterExitEvents.OnMiddleClick += OnMiddleClick;
      
      inputReaderSo.OnGamepadRightClickEvent += OnRightClick;
      inputReaderSo.OnGamepadMiddleClickEvent += OnMiddleClick;
      _selected = false;
    }

    private void OnDisable()
    {
      if (mouseEnterExitEvents == null)
        mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();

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
    /// Calls for other slots are ignored: the item must match this location's flag, the slot must
    /// hold an item, and its guid must equal the given item's. Only then are the flag and icon
    /// updated.
    /// </summary>
    public void UpdateRequirements(Item equippedItem, bool checkRequirements)
    {
      if (!equippedItem.slot.HasFlag(equipLocation)) return;
      Item item = GetItem();
      if (item == null) return;
      if (item.guid != equippedItem.guid) return;
      _checkRequirements = checkRequirements;
      icon.Requirements(equippedItem, checkRequirements);
    }

    /// <summary>
    /// Builds the same text as OnMouseEnter, but anchors the tooltip at this slot's own transform
    /// for controller selection.
    /// </summary>
    private void OnSelected(Vector3 position)
    {
      _selected = true;
      string tooltip_text = "";
      if (GetItem() == null)
      {
        tooltip_text += "Click to craft a new item";
        TooltipUI.Instance?.ShowSelected(tooltip_text, this.transform.position, this.gameObject);
      }
      else
      {
        tooltip_text += "Click to modify this item\n" ;
        tooltip_text += GetItem().ToolTipInfo();
        if (!_checkRequirements) {
          tooltip_text += GetMissingRequirements() ;
        }
        TooltipUI.Instance?.ShowSelected(tooltip_text, this.transform.position, this.gameObject);
      }
    }
    private void OnRightClick()
    {
      if (!_selected) 
        return;
      inventory.OnEquipmentSlotRightClick(this);
    }

    /// <summary>
    /// Public, and not subscribed here, so another component must call it.
    /// </summary>
    public void OnLeftClick()
    {
      if (!_selected) 
        return;
      inventory.OnEquipmentSlotLeftClick(this);
    }
    
    /// <summary>
    /// Toggles the equipped item, then refreshes all equipment slots and this slot's tooltip so the
    /// change shows at once.
    /// </summary>
    private void OnMiddleClick()
    {
      if (!_selected) 
        return;
      Item item = inventory.GetItemInSlot(equipLocation);
      if(item == null) return;
      item.Toggle();
      inventory.UpdateEquipmentSlots();
      OnMouseEnter();
    }
    
    /// <summary>
    /// Last search passed in; AddItems and RemoveItems reapply it.
    /// </summary>
    private string _search = "";
    
    /// <summary>
    /// An empty search or an empty slot hides the highlight. Otherwise the lowercased tooltip text
    /// is searched with the search used as given, so a search matches only if it is already
    /// lowercase.
    /// </summary>
    public void HighlightIfSearchMatch(string search)
    {
      _search = search;
      Item item = GetItem();
      if (search.Length == 0 || item == null)
      {
        searchHighlight.gameObject.SetActive(false);
        return;
      }
      bool hightlight =
        item.ToolTipInfo().ToLowerInvariant().Contains(search);
      searchHighlight.gameObject.SetActive(hightlight);
    }

    /// <summary>
    /// Matches exact, case-sensitive class names. Ring1 and Ring2 both accept "Ring". MainHand
    /// takes two-handed and one-handed weapon classes plus "MainHand"; Offhand takes one-handed
    /// classes, Quiver, Shield, Gloves and "Offhand".
    /// </summary>
    public bool CompatibleItemClass(string item_class)
    {
      bool compat = false;

      switch (EquipLocation)
      {
        case Item.ItemSlot.BodyArmour :
          return item_class == "BodyArmour";
        case Item.ItemSlot.Amulet :
          return item_class == "Amulet" ;
        case Item.ItemSlot.Boots :
          return item_class == "Boots" ;
        case Item.ItemSlot.Helmet :
          return item_class == "Helmet" ;
        case Item.ItemSlot.Belt :
          return item_class == "Belt" ;
        case Item.ItemSlot.Ring1 :
        case Item.ItemSlot.Ring2 :
          return item_class == "Ring" ;
        case Item.ItemSlot.MainHand :
          return item_class == "Two Hand Sword" ||
                 item_class == "Two Hand Mace"||
                 item_class == "Two Hand Axe"|| 
                 item_class == "Warstaff"|| 
                 item_class == "Staff"|| 
                 item_class == "Bow"|| 
                 item_class == "Wand"|| 
                 item_class == "Thrusting One Hand Sword" ||
                 item_class == "One Hand Sword"||
                 item_class == "One Hand Axe"||
                 item_class == "One Hand Mace"||
                 item_class == "Sceptre"||
                 item_class == "Dagger"||
                 item_class == "Rune Dagger"||
                 item_class == "Claw" || 
                 item_class == "MainHand";
        case Item.ItemSlot.Offhand :
          return item_class == "Wand"||
                 item_class == "Thrusting One Hand Sword" ||
                 item_class == "One Hand Sword"||
                 item_class == "One Hand Axe"||
                 item_class == "One Hand Mace"||
                 item_class == "Sceptre"||
                 item_class == "Dagger"||
                 item_class == "Rune Dagger"||
                 item_class == "Claw" || 
                 item_class == "Quiver" || 
                 item_class == "Shield" ||
                 item_class == "Gloves" ||
                 item_class == "Offhand" ;
      }

      // Reached only for locations with no case, including combined flag values, and it is always
      // false.
      return compat;
    }

  }
}
