using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace _ValsaDex.Scripts.Managers
{
    public class AbilityController : MonoBehaviour, ISaveable
    {
        public UnitComponentManager CurrentCharacter { get; private set; }
        public List<ItemStatTypeSlotBonus> ItemStatTypeSlotBonus { get; private set; } = new();

        public int AbilitiesInUseCount => AbilitiesInUse.Count;
        public int AbilitiesNotInUseCount => AbilitiesNotInUse.Count;
        public int SpawnedAbilitiesCount => SpawnedAbilities.Count;
        public int SpawnedAbilitiesActiveCount => _spawnedAbilitiesActiveCount;
        
        public List<Ability.Ability> SpawnedAbilities { get; private set; } = new();
        public List<Ability.Ability> AbilitiesInUse { get; private set; } = new();
        public List<Ability.Ability> AbilitiesNotInUse { get; private set; } = new();
        
        [SerializeField] private List<ValsaDexStats.AbilitySlotUINew> equipmentSlots;
        [SerializeField] private InventorySlotUI currentCraftSlot;
        [SerializeField] private InventoryItemStatSlotUI currentCraftSlotItem;
        [SerializeField] private TextMeshProUGUI currentText;
        [SerializeField] private List<InventoryItemStatSlotUI> itemStatsPrefixCraftSlots;
        [SerializeField] private List<InventoryItemStatSlotUI> itemStatsSuffixCraftSlots;
        [SerializeField] private List<InventoryItemStatSlotUI> itemStatsUniqueCraftSlots;
        [SerializeField] private List<InventoryItemStatSlotUI> itemStatsCorruptedCraftSlots;
        [SerializeField] private List<InventoryItemStatSlotUI> itemStatsEssenceCraftSlots;
        [SerializeField] private List<InventorySlotUI> inventorySlotsPlayer;
        [SerializeField] private TextMeshProUGUI classNameText;
        [SerializeField] private TextMeshProUGUI dpsText;
        [SerializeField] private TextMeshProUGUI mpsText;
        [SerializeField] private TextMeshProUGUI mcpsText;
        [SerializeField] private TextMeshProUGUI[] equippedAbilityText;
        [SerializeField] private TMP_InputField inventoryPlayerSearchInput;
        [SerializeField] private TMP_Dropdown inventoryPlayerSortDropdown;

        private InventorySlot[] _inventorySlots;
        private ValsaDexStats.AbilitySlotUINew _lastEquipmentSlotUICraft;
        private InventorySlotUI _lastInventorySlotUICraft;
        private PassiveTreeUI _passiveTreeUI;
        private UnitComponentManager[] _playerUnits;
        private Dictionary<string, JsonStatDefinition> jsonStats = new();
        private InventoryItemStatSlotUI _lastSelectedItemSlotUI;
        private InventoryItemStatSlotUI _lastSelectedStatSlotUI;
        private AbilitySo[] _abilitySos;
        private Dictionary<string, JsonStatRuntime> jsonStatsRuntime = new();
        private UnlockManager _unlockManager;
        private int _sortSlot;
        private string _searchInput = "";
        private GameStateSo _gameStateSo;
        private int _spawnedAbilitiesActiveCount;

        /// <summary>
        /// Counts active action objects across every pooled ability, including abilities that are
        /// not in use. The result is cached in _spawnedAbilitiesActiveCount for
        /// SpawnedAbilitiesActiveCount.
        /// </summary>
        public void GetActiveAbilityActions()
        {
            var totalCount = 0;
            foreach (var ability in SpawnedAbilities)
            {
                foreach (var t in ability.AbilityActionGameObjects)
                {
                    if (t.gameObject.activeSelf)
                    {
                        totalCount++;
                    }
                }
            }
            _spawnedAbilitiesActiveCount = totalCount;
        }

        public void Init(PassiveTreeUI passiveTreeUI, SaveLoadManager saveLoadManager,
            ref UnitComponentManager[] playerUnits, AbilitySo[] abilitySos, UnlockManager unlockManager,
            CraftOptionManager craftOptionManager, GameStateSo gameStateSo)
        {
            // Slot 0 is the craft slot and slots 1..N mirror the player inventory UI slots, so the
            // array holds one more entry than there are UI slots. Stack and empty-slot searches
            // start at 1 and never place items in the craft slot.
            _inventorySlots = new InventorySlot[inventorySlotsPlayer.Count + 1];
            for (var i = 0; i < _inventorySlots.Length; i++)
            {
                _inventorySlots[i] = new InventorySlot();
            }

            _gameStateSo = gameStateSo;
            _unlockManager = unlockManager;
            _abilitySos = abilitySos;
            _passiveTreeUI = passiveTreeUI;
            jsonStats = passiveTreeUI.JsonStats;
            jsonStatsRuntime = craftOptionManager.JsonStatsRuntime;
            
            _playerUnits = playerUnits;

            GenerateItemStatTypeSlotBonus();

            // Set player character
            for (var i = 0; i < _playerUnits.Length; i++)
            {
                // If more than one unit matches the starting class, the last match becomes the
                // current character. If none matches, CurrentCharacter stays null, and later calls
                // that read it will fail.
                if (_playerUnits[i].UnitSo.RootNodeID == _passiveTreeUI.StartingClassID)
                {
                    UpdateCurrentCharacter(i);
                }
            }

            for (var i = 0; i < inventorySlotsPlayer.Count; i++)
            {
                // UI slot i is bound to inventory index 1+i, because index 0 is reserved for the
                // craft slot set up below with index 0.
                inventorySlotsPlayer[i].Setup(this, 1+i);
                inventorySlotsPlayer[i].UpdateSlot();
            }

            for (var i = 0; i < equipmentSlots.Count; i++)
            {
                equipmentSlots[i].Setup(this);
                equipmentSlots[i].UpdateSlot();
            }
            
            currentCraftSlot.Setup(this, 0);
            currentCraftSlot.UpdateSlot();
            UpdateCraftStatsSlots();
            
            // Loading runs after all slot UIs are set up. Restored items update those slots
            // through AddItemToSlot and UpdateCurrentCharacter.
            Load(saveLoadManager);

            // Clears any crafting selection left by loading, so the window opens with an empty
            // craft slot.
            OnItemCraftWindowClose();
        }

        /// <summary>
        /// Builds fifteen fixed tiers, three for each stat type, with ids 0..14 in order. Each tier
        /// pairs a gold threshold with a multiplier in the column for its type. For example, id 1
        /// is "damage" at 250000 with 2 in the damage column and 1 elsewhere.
        /// </summary>
        private void GenerateItemStatTypeSlotBonus()
        {
            ItemStatTypeSlotBonus = new List<ItemStatTypeSlotBonus>();

            // Damage
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(0, "damage", 1000, 1.5f, 1, 1, 1, 1, 1));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(1, "damage", 250000, 2, 1, 1, 1, 1, 1));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(2, "damage", 100000000, 2.5f, 1, 1, 1, 1, 1));
            
            // Resource
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(3, "resource", 10000, 1, 1.5f, 1, 1, 1, 1));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(4, "resource", 350000, 1, 2, 1, 1, 1, 1));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(5, "resource", 200000000, 1, 2.5f, 1, 1, 1, 1));
            
            // Unique
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(6, "unique", 60000, 1, 1, 1, 1, 1.5f, 1));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(7, "unique", 2000000, 1, 1, 1, 1, 2, 1));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(8, "unique", 1600000000, 1, 1, 1, 1, 2.5f, 1));

            // Defence
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(9, "defence", 20000, 1, 1, 1.5f, 1, 1, 1));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(10, "defence", 500000, 1, 1, 2, 1, 1, 1));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(11, "defence", 400000000, 1, 1, 2.5f, 1, 1, 1));
            
            // Utility
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(12, "utility", 30000, 1, 1, 1, 1.5f, 1, 1));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(13, "utility", 1000000, 1, 1, 1, 2, 1, 1));
            ItemStatTypeSlotBonus.Add(new ItemStatTypeSlotBonus(14, "utility", 800000000, 1, 1, 1, 2.5f, 1, 1));
        }
        
        /// <summary>
        /// Copies the equipped ability into craft slot 0 with a count of 1. The equipment slot
        /// keeps its item, and _lastEquipmentSlotUICraft remembers the source so crafting changes
        /// can be written back.
        /// </summary>
        public void OnEquipmentSlotLeftClick(ValsaDexStats.AbilitySlotUINew equipmentSlotUI)
        {
            _lastEquipmentSlotUICraft = equipmentSlotUI;
            _lastInventorySlotUICraft = null;
            if (equipmentSlotUI.GetItem() is not AbilityItem item) return;
            _inventorySlots[0].item = item;
            _inventorySlots[0].number = 1;
            currentCraftSlot.UpdateSlot();
            UpdateCraftStatsSlots(false);
            // Clearing the selection first makes the following select call take effect even when
            // the craft slot was already selected.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(currentCraftSlot.gameObject);
        }
        
        /// <summary>
        /// With updateOriginalSlot true, the crafted item is also pushed back into the equipment or
        /// inventory slot it came from. Callers that only load an item into the craft slot pass
        /// false so the source is not written to again.
        /// </summary>
        public void UpdateCraftStatsSlots(bool updateOriginalSlot = true)
        {
            // Every stat slot is blanked first, so slots beyond the item's current mod count show
            // nothing from a previous item.
            ResetCraftSlots();

            if (currentCraftSlot.GetItem() is not AbilityItem item)
            {
                currentText.text = "Craft an Ability in the center slot";
                ShowCraftSlots(false);
                return;
            }

            ShowCraftSlots(true);

            currentText.text = item.ToolTipInfo();
            
            currentCraftSlotItem.Setup(this, item, new JsonStatValue());
            
            // Assumes each UI list is at least as long as the matching stat array on the item. A
            // longer array would index past the list.
            for (var i = 0; i < item.prefixStats.Length; i++)
            {
                itemStatsPrefixCraftSlots[i].Setup(this, item, item.prefixStats[i]);
            }
            
            for (var i = 0; i < item.suffixStats.Length; i++)
            {
                itemStatsSuffixCraftSlots[i].Setup(this, item, item.suffixStats[i]);
            }
            
            for (var i = 0; i < item.corruptedStats.Length; i++)
            {
                itemStatsCorruptedCraftSlots[i].Setup(this, item, item.corruptedStats[i]);
            }

            for (var i = 0; i < item.essenceStats.Length; i++)
            {
                itemStatsEssenceCraftSlots[i].Setup(this, item, item.essenceStats[i]);
            }

            if (_lastEquipmentSlotUICraft is not null && updateOriginalSlot)
            {
                _lastEquipmentSlotUICraft.AddItems(item, 1);
            }

            if (_lastInventorySlotUICraft is not null && updateOriginalSlot)
            {
                _lastInventorySlotUICraft.ForceAddItems(item);
            }
        }
        
        private void ResetCraftSlots()
        {
            currentCraftSlotItem.Setup(this, null, new JsonStatValue());

            foreach (var t in itemStatsPrefixCraftSlots)
            {
                t.Setup(this, null, new JsonStatValue());
            }
            
            foreach (var t in itemStatsSuffixCraftSlots)
            {
                t.Setup(this, null, new JsonStatValue());
            }
            
            foreach (var t in itemStatsUniqueCraftSlots)
            {
                t.Setup(this, null, new JsonStatValue());
            }
            
            foreach (var t in itemStatsCorruptedCraftSlots)
            {
                t.Setup(this, null, new JsonStatValue());
            }

            foreach (var t in itemStatsEssenceCraftSlots)
            {
                t.Setup(this, null, new JsonStatValue());
            }
        }

        private void ShowCraftSlots(bool show)
        {
            foreach (var t in itemStatsPrefixCraftSlots)
            {
                t.gameObject.SetActive(show);
            }
            
            foreach (var t in itemStatsSuffixCraftSlots)
            {
                t.gameObject.SetActive(show);
            }
            
            foreach (var t in itemStatsUniqueCraftSlots)
            {
                t.gameObject.SetActive(show);
            }
            
            foreach (var t in itemStatsCorruptedCraftSlots)
            {
                t.gameObject.SetActive(show);
            }

            foreach (var t in itemStatsEssenceCraftSlots)
            {
                t.gameObject.SetActive(show);
            }
        }
        
        public void AddItem(Item.ItemSlot equipLocation, Item item)
        {
            CurrentCharacter.AbilityManager.AddItem(equipLocation, item);
            UpdateEquipmentSlots();
        }
        
        /// <summary>
        /// If the requested slot is taken, the item goes to the first stack or empty slot instead.
        /// If it is free, an existing stack of the same item still takes priority over the
        /// requested index.
        /// </summary>
        public bool AddItemToSlot(int slot, Item item, int number)
        {
            if (item == null)
            {
                return false;
            }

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
            // The count is added rather than set, which relies on emptied slots having their
            // number reset to 0.
            _inventorySlots[slot].number += number;

            // Slot 0 is the craft slot, so its tooltip text follows what is placed there.
            if (slot == 0)
            {
                currentText.text = item.ToolTipInfo();
            }
                
            
            foreach (var t in inventorySlotsPlayer)
            {
                t.UpdateSlot();
            }

            UpdateEquipmentSlots();

            return true;
        }
        
        /// <summary>
        /// Writes to the given index with no stack or occupancy check and adds to any existing
        /// count. Unlike AddItemToSlot, it does not refresh the equipment text.
        /// </summary>
        public bool ForceAddItemToSlot(int slot, Item item, int number)
        {
            if (item == null)
            {
                return false;
            }
            
            _inventorySlots[slot].item = item;
            _inventorySlots[slot].number += number;
            
            foreach (var t in inventorySlotsPlayer)
            {
                t.UpdateSlot();
            }

            return true;
        }
        
        public void RemoveItem(Item.ItemSlot equipLocation)
        {
            CurrentCharacter.AbilityManager.RemoveItem(equipLocation);
            UpdateEquipmentSlots();
        }
        
        public void RemoveFromSlot(int slot, int number)
        {
            _inventorySlots[slot].number -= number;

            // Currency items stay in the slot at zero or below, so the slot keeps its currency
            // type. Other items free the slot once the count reaches zero.
            if (_inventorySlots[slot].number <= 0 && _inventorySlots[slot].item is not CurrencyItem)
            {
                _inventorySlots[slot].number = 0;
                _inventorySlots[slot].item = null;
            }

            if (slot == 0)
            {
                currentText.text = "";
            }
                
            foreach (var t in inventorySlotsPlayer)
            {
                t.UpdateSlot();
            }

            UpdateEquipmentSlots();
        }

        public void DiscardItem(int index, Item item, int number)
        {
            
        }
        
        public void OnDiscardSlotRightClick()
        {
            ConfirmationWindowUI.Instance.Show("Do you want to discard all unlocked abilities and get back 70% of gold spent on each?", DiscardAllItems);
        }

        /// <summary>
        /// Refunds 70% of each unlocked item's accumulated gold cost, then removes one unit. For
        /// example, 1000 gold spent returns 700. Empty slots and locked items are skipped by the
        /// pattern check.
        /// </summary>
        private void DiscardAllItems()
        {
            foreach (var t in inventorySlotsPlayer)
            {
                var item = t.GetItem();
                
                if (item is not {locked: false}) continue;
                
                _gameStateSo.ModifyGold(item.accumulatedGoldCost * 0.7);
                t.RemoveItems(1);
            }
        }

        public void UpdateEquipmentSlots()
        {
            foreach (var t in equipmentSlots)
            {
                t.UpdateSlot();
            }

            // Ability slots 5 and 6 show their unlock requirement until worlds 4 and 5 have been
            // rewarded. The first four slots are always available.
            equippedAbilityText[0].text = "Empty";
            equippedAbilityText[1].text = "Empty";
            equippedAbilityText[2].text = "Empty";
            equippedAbilityText[3].text = "Empty";
            equippedAbilityText[4].text = _unlockManager.WorldRewarded.Contains(4) ? "Empty" : "Unlocks with World 4";
            equippedAbilityText[5].text = _unlockManager.WorldRewarded.Contains(5) ? "Empty" : "Unlocks with World 5";

            var totalDamage = 0.0;
            var totalManaCost = 0f;

            // Only equipped abilities with a matching runtime Ability add to the totals and get a
            // text line. Slots without one keep the default text set above.
            foreach (var preRunAbility in CurrentCharacter.AbilityManager.PreRunAbilitiesSosEquip)
            {
                var ability = CurrentCharacter.AbilityManager.Abilities.FirstOrDefault(x => x.AbilitySo == preRunAbility.Value);
                
                if (ability != null)
                {
                    totalDamage += ability.Dps;
                    totalManaCost += ability.Mps;

                    var text = ability.AbilitySo.AbilityName + "\n";
                    text += "DPS: " + ability.Dps.ToString("n0") + "\n";
                    text += "MCPS: " + ability.Mps.ToString("f2") + "\n";
                    text += "CD: " + ability.CooldownFinal.ToString("f2") + "\n";
                
                    switch (preRunAbility.Key)
                    {
                        case Item.ItemSlot.Ability1:
                            equippedAbilityText[0].text = text;
                            break;
                        case Item.ItemSlot.Ability2:
                            equippedAbilityText[1].text = text;
                            break;
                        case Item.ItemSlot.Ability3:
                            equippedAbilityText[2].text = text;
                            break;
                        case Item.ItemSlot.Ability4:
                            equippedAbilityText[3].text = text;
                            break;
                        case Item.ItemSlot.Ability5:
                            equippedAbilityText[4].text = text;
                            break;
                        case Item.ItemSlot.Ability6:
                            equippedAbilityText[5].text = text;
                            break;
                    }
                }
                
            }
            
            dpsText.text = "DPS: " + totalDamage.ToString("n0");
            // MPS is the character's mana gain from its stat controller, while MCPS is the summed
            // mana cost of the equipped abilities.
            mpsText.text = "MPS: " + CurrentCharacter.StatController.ManaPerSecond.ToString("f2") + "\n";
            mcpsText.text = "MCPS: " + totalManaCost.ToString("f2");
        }
        
        public List<Item> GetItemsInSlot(Item.ItemSlot equipLocation)
        {
            return CurrentCharacter.EquipmentManager.GetItemsInSlot(equipLocation);
        }
        
        public Item GetItemInSlot(Item.ItemSlot equipLocation)
        {
            return CurrentCharacter.AbilityManager.GetItemInSlot(equipLocation);
        }
        
        /// <summary>
        /// -1 stands for no slot and returns null instead of indexing the array.
        /// </summary>
        public Item GetItemInSlot(int slot)
        {
            if (slot == -1)
            {
                return null;
            }
            
            return _inventorySlots[slot].item;
        }
        
        public int GetNumberInSlot(int slot)
        {
            return _inventorySlots[slot].number;
        }
        
        /// <summary>
        /// Despite the name, this prefers an existing stack of the same item over an empty slot. It
        /// returns false when neither exists.
        /// </summary>
        public bool AddToFirstEmptySlot(Item item, int number)
        {
            var i = FindSlot(item);

            if (i < 0)
            {
                return false;
            }

            _inventorySlots[i].item = item;
            _inventorySlots[i].number += number;
            
            foreach (var t in inventorySlotsPlayer)
            {
                t.UpdateSlot();
            }
            return true;
        }
        
        /// <summary>
        /// Works like the equipment version, but remembers the inventory slot as the source to
        /// write back to.
        /// </summary>
        public void OnInventorySlotLeftClick(InventorySlotUI inventorySlotUI)
        {
            _lastInventorySlotUICraft = inventorySlotUI;
            _lastEquipmentSlotUICraft = null;
            if (inventorySlotUI.GetItem() is not AbilityItem item) return;
            _inventorySlots[0].item = item;
            _inventorySlots[0].number = 1;
            currentCraftSlot.UpdateSlot();
            UpdateCraftStatsSlots(false);
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(currentCraftSlot.gameObject);
        }
        
        public bool HasSpaceFor(Item item)
        {
            return FindSlot(item) >= 0;
        }
        
        private int FindSlot(Item item)
        {
            var i = FindStack(item);

            if (i < 0)
            {
                i = FindEmptySlot();
            }

            return i;
        }
        
        private int FindStack(Item item)
        {
            if (item == null)
            {
                return -1;
            }

            if (!item.IsStackable())
            {
                return -1;
            }

            for (var i = 1; i < _inventorySlots.Length; i++)
            {
                // Stacks match on the same ID reference, not equal string content. Two IDs with
                // equal text but different string objects will not stack.
                if (_inventorySlots[i].item == null || !ReferenceEquals(_inventorySlots[i].item.ID, item.ID)) continue;
                
                return i;
            }

            return -1;
        }

        private int FindEmptySlot()
        {
            for (var i = 1; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item == null)
                {
                    return i;
                }
            }

            return -1;
        }

        public void UpdateCurrentCharacter(int index)
        {
            CurrentCharacter = _playerUnits[index];
            classNameText.text = CurrentCharacter.UnitSo.UnitName;
            UpdateEquipmentSlots();
        }

        /// <summary>
        /// Both source references are cleared before the early return, so a later craft cannot
        /// write back to a stale slot even when the craft slot was empty.
        /// </summary>
        public void OnItemCraftWindowClose()
        {
            _lastEquipmentSlotUICraft = null;
            _lastInventorySlotUICraft = null;
            
            if (currentCraftSlot.GetItem() is not AbilityItem) return;
            _inventorySlots[0].item = null;
            _inventorySlots[0].number = 0;
            currentCraftSlot.UpdateSlot();
            UpdateCraftStatsSlots(false);
        }
        
        public bool InventoryFull()
        {
            for (var i = 1; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item == null)
                {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Moves an equipped ability into the inventory. It is rejected up front when no inventory
        /// slot is free, and again if placement fails.
        /// </summary>
        public void OnEquipmentSlotRightClick(ValsaDexStats.AbilitySlotUINew equipmentSlotUI)
        {
            if (InventoryFull())
            {
                TooltipUI.Instance.Show("Inventory full!", 2f);
                return;
            }

            if (equipmentSlotUI.GetItem() is not AbilityItem currentItem)
            {
                TooltipUI.Instance.Show("Slot Empty!", 2f);
                return;
            }

            if (AddToFirstEmptySlot(currentItem, 1))
            {
                equipmentSlotUI.RemoveItems(1);
                return;
            }

            TooltipUI.Instance.Show("Inventory full!", 2f);
        }
        
        public AbilityItem GetParentItem()
        {
            return currentCraftSlot.GetItem() as AbilityItem;
        }
        
        public ValsaDexStats.AbilitySlotUINew GetlastSelectedEquipSlot()
        {
            return _lastEquipmentSlotUICraft;
        }
        
        public InventoryItemStatSlotUI GetLastSelectedItem()
        {
            return _lastSelectedItemSlotUI;
        }
        
        public InventoryItemStatSlotUI GetLastSelectedMod()
        {
            return _lastSelectedStatSlotUI;
        }
        
        public InventorySlotUI GetlastSelectedInvSlot()
        {
            return _lastInventorySlotUICraft;
        }
        
        public InventorySlotUI GetCraftInvSlot()
        {
            return currentCraftSlot;
        }
        
        public void LastSelectedMod(InventoryItemStatSlotUI inventoryItemStatSlotUI)
        {
            _lastSelectedStatSlotUI = inventoryItemStatSlotUI;
        }
        
        public void LastSelectedItem(InventoryItemStatSlotUI inventoryItemStatSlotUI)
        {
            _lastSelectedItemSlotUI = inventoryItemStatSlotUI;
        }

        /// <summary>
        /// The search text is lowercased once, and matching is done by each slot. The input field
        /// is only rewritten when its text differs, which avoids changing the field with an
        /// identical value.
        /// </summary>
        public void SearchItems(string search)
        {
            search = search.ToLowerInvariant();
            
            foreach (var t in inventorySlotsPlayer)
            {
                t.HighlightIfSearchMatch(search);
            }
            
            foreach (var t in equipmentSlots)
            {
                t.HighlightIfSearchMatch(search);
            }
            
            currentCraftSlot.HighlightIfSearchMatch(search);
            
            if (inventoryPlayerSearchInput.text.ToLowerInvariant() != search)
            {
                inventoryPlayerSearchInput.text = search;
            }
            _searchInput = search;
        }
        
        /// <summary>
        /// Sort option 0 means no sort. Option 1 orders by item ID and option 2 puts locked items
        /// first. Occupied slots are packed from index 1, and the remaining slots are cleared. The
        /// dropdown is reset to 0 afterwards so the same option can be chosen again.
        /// </summary>
        public void SortItems(int slot)
        {
            _sortSlot = slot;

            if (slot == 0)
            {
                return;
            }

            var tempInventorySlots = new List<InventorySlot>();
            
            for (var i = 1; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item != null)
                {
                    // InventorySlot is a struct, so these are copies of each slot's item and number,
                    // and the slots can be overwritten below without changing the values still to
                    // be read.
                    tempInventorySlots.Add(_inventorySlots[i]);
                }
            }
            
            if (slot == 1)
            {
                // ToArray takes a snapshot of the order before the slots are overwritten in place.
                var newOrder = tempInventorySlots.OrderBy(x => x.item.ID).ToArray();

                if (newOrder.Length == 0)
                {
                    return;
                }

                var orderIndex = 0;

                for (var i = 1; i < _inventorySlots.Length; i++)
                {
                    if (orderIndex < newOrder.Length)
                    {
                        _inventorySlots[i].item = newOrder[orderIndex].item;
                        _inventorySlots[i].number = newOrder[orderIndex].number;
                        orderIndex++;
                    }
                    else
                    {
                        _inventorySlots[i].item = null;
                        _inventorySlots[i].number = 0;
                    }
                }
            }
            // Locked
            else if (slot == 2)
            {
                // OrderByDescending is a stable sort, so items keep their current relative order
                // within the locked and unlocked groups.
                var newOrder = tempInventorySlots.OrderByDescending(x => x.item.locked).ToArray();
                
                if (newOrder.Length == 0)
                {
                    return;
                }

                var orderIndex = 0;

                for (var i = 1; i < _inventorySlots.Length; i++)
                {
                    if (orderIndex < newOrder.Length)
                    {
                        _inventorySlots[i].item = newOrder[orderIndex].item;
                        _inventorySlots[i].number = newOrder[orderIndex].number;
                        orderIndex++;
                    }
                    else
                    {
                        _inventorySlots[i].item = null;
                        _inventorySlots[i].number = 0;
                    }
                }
                
            }
            UpdateUISlots();
            inventoryPlayerSortDropdown.value = 0;
        }
        
        public void UpdateUISlots()
        {
            foreach (var t in inventorySlotsPlayer)
            {
                t.UpdateSlot();
            }
            // Re-applies the current search so highlights follow the items' new positions.
            SearchItems(_searchInput);
        }

        private string GetTypeOfItem(Item item)
        {
            if(item is EquipmentItem)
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
        /// Only ability items carry mods. modIndex is the position within its group, and
        /// allModIndex is the item's own index for the mod. Unique mods are not written here.
        /// </summary>
        private List<SaveGameState.InventoryControllerState.InventoryItemMods> GetItemMods(Item item)
        {
            var mods = new List<SaveGameState.InventoryControllerState.InventoryItemMods>();

            if (item is CurrencyItem)
            {
                return mods;
            }

            if (item is EquipmentItem)
            {
                return mods;
            }

            if (item is AbilityItem i)
            {
                for (var j = 0; j < i.implicitMods.Count; j++)
                {
                    mods.Add(new SaveGameState.InventoryControllerState.InventoryItemMods
                    {
                        modType = "Implicit",
                        modID = "",
                        modStat = i.implicitMods[j].jsonStatReferenceId,
                        modStatValue = i.implicitMods[j].rolledValue,
                        modIndex = j,
                        allModIndex = i.implicitMods[j].modIndex
                    });
                }
                
                for (var j = 0; j < i.prefixStats.Length; j++)
                {
                    mods.Add(new SaveGameState.InventoryControllerState.InventoryItemMods
                    {
                        modType = "Prefix",
                        modID = "",
                        modStat = i.prefixStats[j].jsonStatReferenceId,
                        modStatValue = i.prefixStats[j].rolledValue,
                        modIndex = j,
                        allModIndex = i.prefixStats[j].modIndex
                    });
                }
                
                for (var j = 0; j < i.suffixStats.Length; j++)
                {
                    mods.Add(new SaveGameState.InventoryControllerState.InventoryItemMods
                    {
                        modType = "Suffix",
                        modID = "",
                        modStat = i.suffixStats[j].jsonStatReferenceId,
                        modStatValue = i.suffixStats[j].rolledValue,
                        modIndex = j,
                        allModIndex = i.suffixStats[j].modIndex
                    });
                }
                
                for (var j = 0; j < i.corruptedStats.Length; j++)
                {
                    mods.Add(new SaveGameState.InventoryControllerState.InventoryItemMods
                    {
                        modType = "Corrupted",
                        modID = "",
                        modStat = i.corruptedStats[j].jsonStatReferenceId,
                        modStatValue = i.corruptedStats[j].rolledValue,
                        modIndex = j,
                        allModIndex = i.corruptedStats[j].modIndex
                    });
                }
                
                for (var j = 0; j < i.essenceStats.Length; j++)
                {
                    mods.Add(new SaveGameState.InventoryControllerState.InventoryItemMods
                    {
                        modType = "Essence",
                        modID = "",
                        modStat = i.essenceStats[j].jsonStatReferenceId,
                        modStatValue = i.essenceStats[j].rolledValue,
                        modIndex = j,
                        allModIndex = i.essenceStats[j].modIndex
                    });
                }
            }

            return mods;
        }
        
        
        /// <summary>
        /// Inventory items keep their slot index, including craft slot 0. Equipped items are stored
        /// per character under the character's root node ID, and their slot is stored as the
        /// ItemSlot enum value.
        /// </summary>
        public void PrepareForSave(SaveGameState gameState)
        {
            for (var i = 0; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].item == null) continue;
                gameState.abilityControllerState.InventoryItems.Add(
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
                        allSlotsLocked = (_inventorySlots[i].item as AbilityItem)?.allSlotsLocked,
                        statLocked = (_inventorySlots[i].item as AbilityItem)?.statLocked
                    });
            }

            foreach (var t in _playerUnits)
            {
                var equipmentControllerState = new SaveGameState.InventoryControllerState();

                foreach (var item in t.AbilityManager.EquippedItems)
                {
                    if (item.Value == null) continue;
                    equipmentControllerState.InventoryItems
                        .Add(new SaveGameState.InventoryControllerState.InventoryItem
                        {
                            locked = item.Value.locked,
                            guid = item.Value.guid,
                            currentSlot = (int)item.Key,
                            quantity = 1,
                            id = item.Value.ID,
                            type = GetTypeOfItem(item.Value),
                            level = item.Value.Level,
                            itemLevel = item.Value.ItemLevel,
                            rarity = item.Value.rarity,
                            mods = GetItemMods(item.Value),
                            accumulatedGoldCost = item.Value.accumulatedGoldCost,
                            allSlotsLocked = (item.Value as AbilityItem)?.allSlotsLocked,
                            statLocked = (item.Value as AbilityItem)?.statLocked
                        });
                }
                
                // This is a dictionary add, so two units with the same root node ID would make it
                // throw.
                gameState.AbilityControllerState.Add((int)t.UnitSo.RootNodeID, equipmentControllerState);
            }
        }
        /// <summary>
        /// The handler is registered before the new-game return, so saving works from the first
        /// session. A new game only gives each unit its first ability, with its first stat as the
        /// implicit mod, in Ability1.
        /// </summary>
        private void Load(SaveLoadManager saveLoadManager)
        {
            saveLoadManager.RegisterHandler(this);
            if (saveLoadManager.IsNewGame)
            {
                foreach (var t in _playerUnits)
                {
                    var defaultAbilitySo = t.UnitSo.AbilitySo[0];
                    var jsonStatValue = new JsonStatValue
                    {
                        jsonStatReferenceId = defaultAbilitySo.AbilityInfo.StatSos[0].StatId,
                        rolledValue = (int)defaultAbilitySo.AbilityInfo.StatSos[0].StatValue,
                        jsonRuntimeStatReference = jsonStatsRuntime[defaultAbilitySo.AbilityInfo.StatSos[0].StatId],
                        modIndex = 999
                    };

                    var abilityItem = new AbilityItem(defaultAbilitySo, Rarity.Magic, 1, new List<JsonStatValue>{jsonStatValue}, false);
                    
                    t.AbilityManager.AddItem(Item.ItemSlot.Ability1, abilityItem);
                }

                return;
            }

            // Saves from builds before 7 get the same default ability per unit before the saved
            // items load on top. Saved equipment in the same slot then goes through AddItem again.
            if (saveLoadManager.SavedState.header.BuildNumber < 7)
            {
                foreach (var t in _playerUnits)
                {
                    var defaultAbilitySo = t.UnitSo.AbilitySo[0];
                    var jsonStatValue = new JsonStatValue
                    {
                        jsonStatReferenceId = defaultAbilitySo.AbilityInfo.StatSos[0].StatId,
                        rolledValue = (int)defaultAbilitySo.AbilityInfo.StatSos[0].StatValue,
                        jsonRuntimeStatReference = jsonStatsRuntime[defaultAbilitySo.AbilityInfo.StatSos[0].StatId],
                        modIndex = 999
                    };

                    var abilityItem = new AbilityItem(defaultAbilitySo, Rarity.Magic, 1, new List<JsonStatValue>{jsonStatValue}, false);
                    
                    t.AbilityManager.AddItem(Item.ItemSlot.Ability1, abilityItem);
                }
            }

            foreach (var item in saveLoadManager.SavedState.abilityControllerState.InventoryItems)
            {
                LoadInventoryItem(item);
            }

            foreach (var item in saveLoadManager.SavedState.AbilityControllerState)
            {
                LoadEquipmentItem(item);
            }

        }

        /// <summary>
        /// Only ability entries are restored. If the ability is not found, the error is logged and
        /// AddItemToSlot receives null and returns false.
        /// </summary>
        private void LoadInventoryItem(SaveGameState.InventoryControllerState.InventoryItem item)
        {
            switch (item.type)
            {
                case "Ability":
                    var abilityItem = GetEquipmentItem(item);

                    if (abilityItem == null)
                    {
                        Debug.LogError("Could not find equipment: " + item.id);
                    }

                    AddItemToSlot(item.currentSlot, abilityItem, item.quantity);
                    break;
            }
        }
        
        private void LoadEquipmentItem(KeyValuePair<int, SaveGameState.InventoryControllerState> item)
        {
            foreach (var t in _playerUnits)
            {
                if (t.UnitSo.RootNodeID != item.Key) continue;
                {
                    foreach (var t1 in item.Value.InventoryItems)
                    {
                        var abilityItem = GetEquipmentItem(t1);

                        if (abilityItem == null)
                        {
                            Debug.LogWarning("Could not find equipment: " + t1.id);
                            continue;
                        }

                        t.AbilityManager.AddItem((Item.ItemSlot)t1.currentSlot, abilityItem);
                    }
                }
            }

            // Runs once per saved character entry, so the current character and attribute
            // confirmation are refreshed after each unit's equipment is restored.
            for (var i = 0; i < _playerUnits.Length; i++)
            {
                if (_playerUnits[i].UnitSo.RootNodeID == _passiveTreeUI.StartingClassID)
                {
                    UpdateCurrentCharacter(i);
                }
                
                _playerUnits[i].EquipmentManager.ConfirmAttributes();
            }
        }

        /// <summary>
        /// Matches the saved id against the known abilities, and the last match wins. Mods whose
        /// stat is unknown are logged and dropped. Group mods go back to their saved modIndex,
        /// which must be 0..2.
        /// </summary>
        private AbilityItem GetEquipmentItem(SaveGameState.InventoryControllerState.InventoryItem item)
        {
            AbilitySo abilitySo = null;
            
            foreach (var equipmentSo in _abilitySos)
            {
                if (equipmentSo.AbilityID != item.id) continue;
                abilitySo = equipmentSo;
            }

            if (abilitySo is null)
            {
                return null;
            }
            
            var implicitMods = new List<JsonStatValue>();
            var allMods = new JsonStatValue[15];
            var prefixMods = new JsonStatValue[3];
            var suffixMods = new JsonStatValue[3];
            var uniqueMods = new JsonStatValue[3];
            var corruptedMods = new JsonStatValue[3];
            var essenceMods = new JsonStatValue[3];

            foreach (var mod in item.mods)
            {
                if(mod.modStat == null)continue;
                
                if (!jsonStats.ContainsKey(mod.modStat))
                {
                    Debug.LogError("Stat does not exist: " + mod.modStat);
                    continue;
                }
                
                if (mod.modType == "Implicit")
                {
                    var implicitMod = new JsonStatValue
                    {
                        jsonStatReferenceId = mod.modStat,
                        rolledValue = mod.modStatValue,
                        jsonRuntimeStatReference = jsonStatsRuntime[mod.modStat],
                        modIndex = 999
                    };
                    
                    implicitMods.Add(implicitMod);
                }
                if (mod.modType == "Prefix")
                {
                    var prefixMod = new JsonStatValue
                    {
                        jsonStatReferenceId = mod.modStat,
                        rolledValue = mod.modStatValue,
                        jsonRuntimeStatReference = jsonStatsRuntime[mod.modStat],
                        modIndex = mod.allModIndex
                    };
                    
                    prefixMods[mod.modIndex] = prefixMod;
                }

                if (mod.modType == "Suffix")
                {
                    var suffixMod = new JsonStatValue
                    {
                        jsonStatReferenceId = mod.modStat,
                        rolledValue = mod.modStatValue,
                        jsonRuntimeStatReference = jsonStatsRuntime[mod.modStat],
                        modIndex = mod.allModIndex
                    };
                    
                    suffixMods[mod.modIndex] = suffixMod;
                }

                if (mod.modType == "Unique")
                {
                    var uniqueMod = new JsonStatValue
                    {
                        jsonStatReferenceId = mod.modStat,
                        rolledValue = mod.modStatValue,
                        jsonRuntimeStatReference = jsonStatsRuntime[mod.modStat],
                        modIndex = mod.allModIndex
                    };

                    uniqueMods[mod.modIndex] = uniqueMod;
                }
                
                if (mod.modType == "Corrupted")
                {
                    var corruptedMod = new JsonStatValue
                    {
                        jsonStatReferenceId = mod.modStat,
                        rolledValue = mod.modStatValue,
                        jsonRuntimeStatReference = jsonStatsRuntime[mod.modStat],
                        modIndex = mod.allModIndex
                    };
                    
                    corruptedMods[mod.modIndex] = corruptedMod;
                }

                if (mod.modType == "Essence")
                {
                    var essenceMod = new JsonStatValue
                    {
                        jsonStatReferenceId = mod.modStat,
                        rolledValue = mod.modStatValue,
                        jsonRuntimeStatReference = jsonStatsRuntime[mod.modStat],
                        modIndex = mod.allModIndex
                    };

                    essenceMods[mod.modIndex] = essenceMod;
                }
                
            }

            // allMods holds 15 entries in five groups of three, at offsets 0, 3, 6, 9 and 12 for
            // prefix, suffix, unique, corrupted and essence. For example, suffix index 1 goes to
            // allMods[4].
            for (var i = 0; i < prefixMods.Length; i++)
            {
                allMods[i] = prefixMods[i];
            }
            
            for (var i = 0; i < suffixMods.Length; i++)
            {
                allMods[i+3] = suffixMods[i];
            }
            
            for (var i = 0; i < uniqueMods.Length; i++)
            {
                allMods[i+6] = uniqueMods[i];
            }
            
            for (var i = 0; i < corruptedMods.Length; i++)
            {
                allMods[i+9] = corruptedMods[i];
            }
            
            for (var i = 0; i < essenceMods.Length; i++)
            {
                allMods[i+12] = essenceMods[i];
            }

            // Saves with no implicit mods get them rebuilt from the ability's base stats, with
            // each value truncated to int.
            if (implicitMods.Count == 0)
            {
                foreach (var statSo in abilitySo.AbilityInfo.StatSos)
                {
                    var jsonStatValue = new JsonStatValue
                    {
                        jsonStatReferenceId = statSo.StatId,
                        rolledValue = (int)statSo.StatValue,
                        jsonRuntimeStatReference = jsonStatsRuntime[statSo.StatId],
                        modIndex = 999
                    };
                    
                    implicitMods.Add(jsonStatValue);
                }
            }

            var allSlotLockedBools = new bool[15];
            // Expects both saved lock arrays to have at least 15 entries. A missing or shorter
            // array throws.
            for (var i = 0; i < 15; i++)
            {
                allSlotLockedBools[i] = item.allSlotsLocked[i];
            }
            var lockStatBools = new bool[15];
            for (var i = 0; i < 15; i++)
            {
                lockStatBools[i] = item.statLocked[i];
            }
            
            return new AbilityItem(abilitySo, item.rarity, item.itemLevel, implicitMods, allMods, prefixMods, suffixMods, corruptedMods, essenceMods, item.guid, item.locked, allSlotLockedBools, lockStatBools, item.accumulatedGoldCost);
        }

        /// <summary>
        /// Equips the clicked inventory ability into the first free unlocked ability slot. If all
        /// are full, the occupant of the first slot goes to the inventory and the new ability takes
        /// its place. Only the first slot is tried, since both loops return after one pass.
        /// </summary>
        public void OnInventoryEquipmentSlotRightClick(InventorySlotUI inventorySlotUI)
        {
            if (InventoryFull())
            {
                TooltipUI.Instance.Show("Inventory full!", 2f);
                return;
            }

            if (inventorySlotUI.GetItem() is not AbilityItem currentItem)
            {
                TooltipUI.Instance.Show("Slot Empty!", 2f);
                return;
            }

            var slots = new List<ValsaDexStats.AbilitySlotUINew>();
            slots.Add(equipmentSlots[0]);
            slots.Add(equipmentSlots[1]);
            slots.Add(equipmentSlots[2]);
            slots.Add(equipmentSlots[3]);
            if (_unlockManager.WorldRewarded.Contains(4))
            {
                slots.Add(equipmentSlots[4]);
            }
            if (_unlockManager.WorldRewarded.Contains(5))
            {
                slots.Add(equipmentSlots[5]);
            }
            
            var abilitySlots = slots.Where(x => x.GetItem() == null).ToList();
            var abilityFullSlots = slots.Where(x => x.GetItem() != null).ToList();
            
            if (abilitySlots.Any())
            {
                foreach (var t in abilitySlots)
                {
                    t.AddItems(currentItem, 1);
                    inventorySlotUI.RemoveItems(1);
                    return;
                }
            }

            if (abilityFullSlots.Any())
            {
                foreach (var t in abilityFullSlots)
                {
                    if (AddToFirstEmptySlot(t.GetItem(), 1))
                    {
                        t.RemoveItems(1);
                        t.AddItems(currentItem, 1);
                        inventorySlotUI.RemoveItems(1);
                        return;
                    }

                    TooltipUI.Instance.Show("Inventory full!", 2f);
                    return;
                }
            }
        }
        
        /// <summary>
        /// Every in-use ability is disabled and returned to the pool. The list is cleared only
        /// after the loop, because removing items while enumerating it would throw.
        /// </summary>
        public void EndRun()
        {
            foreach (var t in AbilitiesInUse)
            {
                t.DisableAbilities();
                AbilitiesNotInUse.Add(t);
            }
            AbilitiesInUse.Clear();
        }

        /// <summary>
        /// Reuses a free pooled instance of the same AbilitySo when one exists, and creates a new
        /// one otherwise. New instances are tracked in SpawnedAbilities for life and start in use.
        /// </summary>
        public Ability.Ability GetAbility(AbilitySo abilitySo)
        {
            Ability.Ability abilityToReturn = null;

            foreach (var ability in AbilitiesNotInUse)
            {
                if (ability.AbilitySo != abilitySo) continue;
                if (AbilitiesInUse.Contains(ability)) continue;

                abilityToReturn = ability;
                break;
            }

            if (abilityToReturn == null)
            {
                var ability = abilitySo.GetAbility();
                SpawnedAbilities.Add(ability);
                AbilitiesInUse.Add(ability);
                return ability;
            }

            AbilitiesNotInUse.Remove(abilityToReturn);
            AbilitiesInUse.Add(abilityToReturn);
            
            return abilityToReturn;
        }

        /// <summary>
        /// Ignores abilities that are not in use, so a double return cannot add the same instance
        /// to the free pool twice.
        /// </summary>
        public void ReturnAbility(Ability.Ability ability)
        {
            if (!AbilitiesInUse.Contains(ability)) return;
            
            AbilitiesInUse.Remove(ability);
            AbilitiesNotInUse.Add(ability);
        }

        public void AddToAbilityInUse(Ability.Ability ability)
        {
            if (AbilitiesInUse.Contains(ability)) return;
            
            AbilitiesNotInUse.Remove(ability);
            AbilitiesInUse.Add(ability);
        }

    }
}
