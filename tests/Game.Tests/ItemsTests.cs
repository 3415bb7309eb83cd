using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.UI;
using Host;
using ValsaDexStats;
using Xunit;
using Slot = _ValsaDex.Scripts.Managers.Item.ItemSlot;

namespace Game.Tests
{
    /// <summary>
    /// Items, abilities, crafting and consumables, played through the windows' slots and buttons. Gold for
    /// purchases is set on the game state as a test setup; stones come from the drops an event boss gives.
    /// </summary>
    public class ItemsTests
    {
        [Fact]
        public void NewGameGivesEveryUnitAStarterSwordAndAbility()
        {
            using var game = new Game();
            var units = Serialized.Get<UnitComponentManager[]>(game.Get<ItemController>(), "_playerUnits");
            Assert.Equal(6, units.Length);
            foreach (var unit in units)
            {
                var sword = Assert.IsType<EquipmentItem>(unit.EquipmentManager.GetItemInSlot(Slot.MainHand));
                Assert.Equal("MainHand0", sword.ID);
                Assert.Equal("#% increased Physical Damage", sword.prefixStats[0].jsonStatReferenceId);
                Assert.Equal(sword.prefixStats[0], sword.allStats[0]);
                Assert.True(sword.allSlotsLocked[0] && sword.allSlotsLocked[3]);
                Assert.True(unit.StatController.StatsDict["Physical Damage"].value > 20);
                Assert.Equal(unit.UnitSo.AbilitySo[0].AbilityID, unit.AbilityManager.GetItemInSlot(Slot.Ability1).ID);
            }
        }

        [Fact]
        public void WithNoCurrentCharacterTheItemWindowTakesTheUnitOfTheStartingClass()
        {
            using var game = new Game();
            var controller = game.Get<ItemController>();
            Serialized.Set(controller, "CurrentCharacter", null);
            Assert.Equal("MainHand0", controller.GetItemInSlot(Slot.MainHand).ID);
            Assert.Equal(game.Get<PassiveTreeUI>().StartingClassID, controller.CurrentCharacter.UnitSo.RootNodeID);
        }

        [Fact]
        public void ARunsDropIsPickedIntoTheInventory()
        {
            using var game = new Game();
            Buy(game, 2000, "shuriken", "bubble");
            var items = Slots(game.Get<ItemController>());
            var abilities = Slots(game.Get<AbilityController>());
            var held = items.Concat(abilities).Count(s => s.GetItem() != null);
            var tree = game.Get<PassiveTreeUI>();
            tree.RunModeSelection((int)RunMode.Classic);
            tree.PrepareRun();
            game.Play(1);
            game.Get<AbilityStatManager>().RewardItems(RunMode.Classic, 1, true); // what an event boss's death calls
            Assert.True(game.Logged("Item Drop Available!"));

            var reward = Serialized.Get<RewardSlotUI>(game.Get<AbilityStatManager>(), "rewardSlotUISpawnedItem");
            var offered = Serialized.Get<AbilityStatManager.RewardResults[]>(reward, "_rewardResultsArray")[0];
            reward.FirstButton.onClick.Invoke();
            Assert.True(game.Logged("Equipment picked") || game.Logged("Ability picked"));
            Assert.Equal(held + 1, items.Concat(abilities).Count(s => s.GetItem() != null));
            Assert.Contains(items.Concat(abilities), s => s.GetItem() == ((Item)offered.EquipmentItem ?? offered.AbilityItem));
        }

        [Fact]
        public void EquippingRaisesTheUnitsStatsAndUnequippingLowersThem()
        {
            using var game = new Game();
            var controller = game.Get<ItemController>();
            var inventory = Slots(controller);
            Scene.GameState.Gold = 1000;
            BuyItem(game, inventory[0], "BodyArmour0");
            BuyItem(game, inventory[1], "UniqueMainHand0");
            var stats = controller.CurrentCharacter.StatController.StatsDict;
            var life = stats["Life"].value;
            var armour = (EquipmentItem)inventory[0].GetItem();

            inventory[0].GetComponent<MouseEnterExitEvents>().RightClick();
            Assert.Same(armour, controller.CurrentCharacter.EquipmentManager.GetItemInSlot(Slot.BodyArmour));
            Assert.Equal(life + armour.implicitMods[0].rolledValue, stats["Life"].value);
            var armourSlot = Serialized.Get<List<EquipmentSlotUI>>(controller, "equipmentSlots").First(s => s.EquipLocation == Slot.BodyArmour);
            armourSlot.GetComponent<MouseEnterExitEvents>().OnPointerEnter(null);
            armourSlot.GetComponent<MouseEnterExitEvents>().RightClick();
            Assert.Null(controller.CurrentCharacter.EquipmentManager.GetItemInSlot(Slot.BodyArmour));
            Assert.Same(armour, inventory[0].GetItem());
            Assert.Equal(life, stats["Life"].value);

            // The unique needs level 5: it takes the main hand, the starter goes back, and no stat comes with it.
            var damage = stats["Physical Damage"].value;
            inventory[1].GetComponent<MouseEnterExitEvents>().RightClick();
            Assert.Equal("UniqueMainHand0", controller.CurrentCharacter.EquipmentManager.GetItemInSlot(Slot.MainHand).ID);
            Assert.Contains(inventory, s => s.GetItem()?.ID == "MainHand0");
            Assert.Equal("Player Level too low!", Game.Tooltip());
            Assert.True(stats["Physical Damage"].value < damage);

            var abilities = game.Get<AbilityController>();
            Buy(game, 500, "shuriken");
            Slots(abilities)[0].GetComponent<MouseEnterExitEvents>().RightClick();
            Assert.Equal("shuriken", abilities.CurrentCharacter.AbilityManager.GetItemInSlot(Slot.Ability2).ID);
            Assert.Contains(abilities.CurrentCharacter.AbilityManager.Abilities, a => a.AbilitySo.AbilityID == "shuriken");
        }

        [Fact]
        public void CraftsSpendTheirPricesAndAreRefusedWithoutGold()
        {
            using var game = new Game();
            var state = Scene.GameState;
            var controller = game.Get<ItemController>();
            var craft = game.Get<CraftOptionManager>();
            var inventory = Slots(controller);
            var prefix = Serialized.Get<List<InventoryItemStatSlotUI>>(controller, "itemStatsPrefixCraftSlots");

            state.Gold = 3;
            var price = BuyItem(game, inventory[0], "MainHand0");
            Assert.True(game.Logged("Not enough gold!"));
            Assert.Null(inventory[0].GetItem());
            Assert.Equal(3, state.Gold);

            state.Gold = 20000;
            BuyItem(game, inventory[0], "MainHand0");
            Assert.Equal(20000 - (int)price, state.Gold);
            var sword = controller.GetParentItem();
            Assert.Same(sword, inventory[0].GetItem());

            // Stat slot 1 costs 250,000: refused; slot 0 costs 1,000.
            var gold = state.Gold;
            prefix[1].OnClick();
            craft.GetApplicableCrafts();
            Confirm();
            Assert.Equal(2, game.Log.Count(l => l == "Not enough gold!"));
            Assert.False(sword.allSlotsLocked[1]);
            Assert.Equal(gold, state.Gold);
            prefix[0].OnClick();
            craft.GetApplicableCrafts();
            Confirm();
            Assert.True(sword.allSlotsLocked[0]);
            Assert.Equal(gold - controller.ItemStatTypeSlotBonus[0].Cost, state.Gold, 3);

            gold = state.Gold;
            craft.GetApplicableCrafts();
            var button = Serialized.Get<List<UnlockableButton>>(craft, "unlockableButtonsLocked")[0];
            var stat = Serialized.Get<JsonStatUnlock>(button, "_jsonStat");
            var statPrice = stat.CostToBuy;
            button.OnClick();
            craft.PurchaseStat();
            Confirm();
            Assert.Equal(stat.Json.statDefId, sword.prefixStats[0].jsonStatReferenceId);
            Assert.Equal(gold - statPrice, state.Gold, 3);

            gold = state.Gold;
            var mod = sword.prefixStats[0];
            var rerollPrice = mod.rolledValue < mod.jsonRuntimeStatReference.MaxValue(0, sword.rarity) ? mod.jsonRuntimeStatReference.CostToOther * mod.jsonRuntimeStatReference.GetSlotBonusValue(0) : 0;
            craft.ReRollStatItem();
            Confirm();
            Assert.Equal(gold - rerollPrice, state.Gold, 3);
            Assert.True(sword.prefixStats[0].rolledValue >= mod.rolledValue);
            craft.LockItemStat();
            Assert.True(sword.statLocked[0]);
            gold = state.Gold;
            craft.ReRollStatItem();
            Confirm();
            Assert.Equal(gold, state.Gold);
            craft.LockItemStat();
            craft.RemoveStatFromItem();
            Confirm();
            Assert.Null(sword.prefixStats[0].jsonStatReferenceId);

            // Raising Common to Magic costs one rarity stone, duplicating Magic one duplication stone.
            var stones = game.Get<CurrencyController>();
            for (var i = 0; i < 200 && (stones.GetItemQtyByID("Currency2") == 0 || stones.GetItemQtyByID("Currency3") == 0); i++) craft.ConsumableDrop(1, state.EnemyUnitSo[0]);
            var (duplication, rarity) = (stones.GetItemQtyByID("Currency2"), stones.GetItemQtyByID("Currency3"));
            gold = state.Gold;
            craft.RaiseItemRarity();
            Confirm();
            Assert.Equal(Rarity.Magic, sword.rarity);
            Assert.Equal(2, sword.implicitMods.Count);
            Assert.Equal(rarity - 1, stones.GetItemQtyByID("Currency3"));
            craft.DuplicateItem();
            Confirm();
            Assert.Equal(duplication - 1, stones.GetItemQtyByID("Currency2"));
            Assert.Equal(gold, state.Gold);
            var copy = Assert.IsType<EquipmentItem>(inventory[1].GetItem());
            Assert.NotEqual(sword.guid, copy.guid);
            Assert.Equal(Rarity.Magic, copy.rarity);

            // Search, lock and sort: the locked copy comes first.
            controller.SearchItems("Training");
            Assert.True(Serialized.Get<UnityEngine.UI.Image>(inventory[1], "searchHighlight").gameObject.activeSelf);
            Assert.False(Serialized.Get<UnityEngine.UI.Image>(inventory[2], "searchHighlight").gameObject.activeSelf);
            craft.SearchItemsInStats("fire");
            Assert.All(Serialized.Get<List<UnlockableButton>>(craft, "unlockableButtonsLocked").Where(b => b.gameObject.activeSelf),
                b => Assert.Contains("fire", Serialized.Get<JsonStatUnlock>(b, "_jsonStat").Json.statDefId, StringComparison.OrdinalIgnoreCase));
            inventory[1].OnMiddleClick();
            Assert.True(copy.locked);
            controller.SortItems(2);
            Assert.Same(copy, inventory[0].GetItem());
            Assert.Same(sword, inventory[1].GetItem());

            // The selected sword (now in slot 2 after the sort) is discarded for 70% of what it cost.
            inventory[1].OnLeftClick();
            craft.LockItem();
            craft.DiscardItem();
            Confirm();
            Assert.Same(sword, inventory[1].GetItem());
            craft.LockItem();
            gold = state.Gold;
            craft.DiscardItem();
            Confirm();
            Assert.Null(inventory[1].GetItem());
            Assert.Equal(gold + sword.accumulatedGoldCost * 0.7, state.Gold, 3);
        }

        [Fact]
        public void ConsumablesAreUsedUpForTheirEffects()
        {
            using var game = new Game();
            var state = Scene.GameState;
            Buy(game, 500, "shuriken");
            var currency = game.Get<CurrencyController>();
            var craft = game.Get<CraftOptionManager>();
            for (var i = 0; i < 200 && (currency.GetItemQtyByID("Currency0") == 0 || currency.GetItemQtyByID("Currency1") == 0); i++) craft.ConsumableDrop(1, state.EnemyUnitSo[0]);
            currency.OnWorldCleared(1, "Currency4");
            currency.OnWorldCleared(1, "Currency5");
            var items = Slots(game.Get<ItemController>());
            var abilities = Slots(game.Get<AbilityController>());
            var level = game.Get<LevelController>();
            var units = Serialized.Get<UnitComponentManager[]>(game.Get<ItemController>(), "_playerUnits");
            level.UnitButtonClicked(Array.IndexOf(units, game.Get<ItemController>().CurrentCharacter));
            int Held() => items.Concat(abilities).Count(s => s.GetItem() != null);

            var held = Held();
            Assert.True(Use(currency, "Currency0"));
            Assert.Equal(held + 1, Held());
            var points = level.CurrentCharacterAttributes.AvailableAttributes;
            Assert.True(Use(currency, "Currency1"));
            Assert.Equal(points + 1, level.CurrentCharacterAttributes.AvailableAttributes);
            var count = currency.GetItemQtyByID("Currency4");
            Assert.True(Use(currency, "Currency4"));
            Assert.Equal(count - 1, currency.GetItemQtyByID("Currency4"));
            Assert.Contains(items, s => s.GetItem()?.rarity == Rarity.Unique);

            count = currency.GetItemQtyByID("Currency5");
            held = Held();
            Select(currency, "Currency5");
            currency.UseAllConsumables();
            game.Play(count * 0.25f + 1);
            Assert.Equal(0, currency.GetItemQtyByID("Currency5"));
            Assert.Equal(count, game.Log.Count(l => l == "Unique Ability Chest consumed!"));
            Assert.Equal(held + count, Held());
            Assert.Equal(count, abilities.Count(s => s.GetItem()?.rarity == Rarity.Unique));
        }

        [Fact]
        public void ItemsModsAndSlotsAreKeptThroughSaveAndLoad()
        {
            string dir, equipped, held, ability;
            int stones;
            using (var game = new Game())
            {
                dir = game.SaveDir;
                Scene.GameState.Gold = 100000;
                var controller = game.Get<ItemController>();
                var craft = game.Get<CraftOptionManager>();
                // A suffix (stat slot 3) on the equipped starter sword, a bought helmet with stat slot 9 open and locked.
                var main = Serialized.Get<List<EquipmentSlotUI>>(controller, "equipmentSlots").First(s => s.EquipLocation == Slot.MainHand);
                main.GetComponent<MouseEnterExitEvents>().OnPointerEnter(null);
                main.OnLeftClick();
                Serialized.Get<List<InventoryItemStatSlotUI>>(controller, "itemStatsSuffixCraftSlots")[0].OnClick();
                craft.GetApplicableCrafts();
                Serialized.Get<List<UnlockableButton>>(craft, "unlockableButtonsLocked")[0].OnClick();
                craft.PurchaseStat();
                Confirm();
                controller.OnItemCraftWindowClose();
                var inventory = Slots(controller);
                BuyItem(game, inventory[3], "Helmet0");
                Serialized.Get<List<InventoryItemStatSlotUI>>(controller, "itemStatsCorruptedCraftSlots")[0].OnClick();
                craft.GetApplicableCrafts();
                Confirm();
                craft.LockItem();
                Buy(game, 500, "shuriken");
                for (var i = 0; i < 200 && game.Get<CurrencyController>().GetItemQtyByID("Currency3") == 0; i++) craft.ConsumableDrop(1, Scene.GameState.EnemyUnitSo[0]);

                var sword = (EquipmentItem)controller.CurrentCharacter.EquipmentManager.GetItemInSlot(Slot.MainHand);
                Assert.Equal(3, sword.suffixStats[0].modIndex);
                equipped = Describe(sword);
                held = Describe((EquipmentItem)inventory[3].GetItem());
                ability = Describe(Slots(game.Get<AbilityController>())[0].GetItem());
                stones = game.Get<CurrencyController>().GetItemQtyByID("Currency3");
                game.Get<SettingsManager>().ApplicationQuit();
            }

            using (var again = new Game(dir))
            {
                Assert.True(again.Logged("Game Save loaded!"));
                var controller = again.Get<ItemController>();
                Assert.Equal(equipped, Describe(controller.CurrentCharacter.EquipmentManager.GetItemInSlot(Slot.MainHand)));
                Assert.Equal(held, Describe(Slots(controller)[3].GetItem()));
                Assert.Equal(ability, Describe(Slots(again.Get<AbilityController>())[0].GetItem()));
                Assert.Equal(stones, again.Get<CurrencyController>().GetItemQtyByID("Currency3"));
            }
        }

        [Fact]
        public void CraftingAnEquippedItemChangesTheUnitByExactlyThat()
        {
            using var game = new Game();
            Scene.GameState.Gold = 100000;
            var controller = game.Get<ItemController>();
            var craft = game.Get<CraftOptionManager>();
            var unit = controller.CurrentCharacter;
            var sword = (EquipmentItem)unit.EquipmentManager.GetItemInSlot(Slot.MainHand);
            var main = Hover<EquipmentSlotUI>(controller, s => s.EquipLocation == Slot.MainHand);
            string Unequipped()
            {
                controller.OnItemCraftWindowClose();
                main.GetComponent<MouseEnterExitEvents>().RightClick();
                var stats = Stats(unit);
                Slots(controller).First(s => s.GetItem() == sword).GetComponent<MouseEnterExitEvents>().RightClick();
                main.OnLeftClick();
                return stats;
            }
            var bare = Unequipped();

            // The starter's damage mod comes off, then a rarity stone adds an implicit: each time
            // the unit without the sword is the same as before.
            PickFirstPrefix(controller, craft.GetApplicableCrafts);
            craft.RemoveStatFromItem();
            Confirm();
            Assert.Null(sword.prefixStats[0].jsonStatReferenceId);
            Assert.Equal(bare, Unequipped());

            game.Get<CurrencyController>().OnWorldCleared(1, "Currency3");
            craft.RaiseItemRarity();
            Confirm();
            Assert.Equal(2, sword.implicitMods.Count);
            Assert.Equal(bare, Unequipped());
        }

        [Fact]
        public void RemovingAModFromAnEquippedAbilityKeepsItsOneAbility()
        {
            using var game = new Game();
            Buy(game, 100000, "shuriken");
            var abilities = game.Get<AbilityController>();
            var craft = game.Get<CraftOptionManager>();
            // an ability in the inventory picked first: the craft on the equipped one leaves it there
            var held = Slots(abilities)[0].GetItem();
            Slots(abilities)[0].OnLeftClick();
            Hover<AbilitySlotUINew>(abilities, s => s.EquipLocation == Slot.Ability1).OnLeftClick();
            PickFirstPrefix(abilities, craft.GetApplicableCraftsAbility);
            var (ability, inUse) = (abilities.CurrentCharacter.AbilityManager.PreRunAbilities[0], abilities.AbilitiesInUseCount);

            craft.RemoveStatFromAbility();
            Confirm();
            Assert.Same(ability, abilities.CurrentCharacter.AbilityManager.PreRunAbilities[0]);
            Assert.Equal(inUse, abilities.AbilitiesInUseCount);
            Assert.Same(held, Slots(abilities)[0].GetItem());
        }

        [Fact]
        public void UnequippingAnAbilityPastAnEmptySlotReturnsThatSlotsOwnAbility()
        {
            using var game = new Game();
            Buy(game, 500, "shuriken");
            var abilities = game.Get<AbilityController>();
            var manager = abilities.CurrentCharacter.AbilityManager;
            var third = Hover<AbilitySlotUINew>(abilities, s => s.EquipLocation == Slot.Ability3);
            third.AddItems(Slots(abilities)[0].GetItem(), 1);
            var (starter, shuriken) = (manager.PreRunAbilities[0], manager.PreRunAbilities[2]);
            Assert.Equal("shuriken", shuriken.AbilitySo.AbilityID);

            third.GetComponent<MouseEnterExitEvents>().RightClick();
            Assert.Null(manager.GetItemInSlot(Slot.Ability3));
            Assert.DoesNotContain(shuriken, abilities.AbilitiesInUse);
            Assert.Contains(starter, abilities.AbilitiesInUse);
        }

        [Fact]
        public void CraftingADuplicateLeavesTheOriginalAsItIs()
        {
            using var game = new Game();
            Scene.GameState.Gold = 100000;
            var controller = game.Get<ItemController>();
            var craft = game.Get<CraftOptionManager>();
            Hover<EquipmentSlotUI>(controller, s => s.EquipLocation == Slot.MainHand).OnLeftClick();
            var sword = controller.GetParentItem();
            var mod = sword.prefixStats[0];
            craft.DuplicateItem();
            Confirm();
            controller.OnItemCraftWindowClose();

            var copy = Slots(controller).First(s => s.GetItem() is EquipmentItem e && e != sword);
            copy.OnLeftClick();
            PickFirstPrefix(controller, craft.GetApplicableCrafts);
            craft.RemoveStatFromItem();
            Confirm();
            Assert.Null(((EquipmentItem)copy.GetItem()).prefixStats[0].jsonStatReferenceId);
            Assert.Equal(mod, sword.prefixStats[0]);
            Assert.Equal(mod, sword.allStats[0]);

            // An ability's copy: a stat slot opened on it stays shut on the original.
            var abilities = game.Get<AbilityController>();
            Hover<AbilitySlotUINew>(abilities, s => s.EquipLocation == Slot.Ability1).OnLeftClick();
            var ability = abilities.GetParentItem();
            game.Get<CurrencyController>().OnWorldCleared(1, "Currency2");
            craft.DuplicateAbility();
            Confirm();
            abilities.OnItemCraftWindowClose();
            var abilityCopy = Slots(abilities).First(s => s.GetItem() is AbilityItem a && a != ability);
            abilityCopy.OnLeftClick();
            PickFirstPrefix(abilities, craft.GetApplicableCraftsAbility);
            Assert.True(((AbilityItem)abilityCopy.GetItem()).allSlotsLocked[0]);
            Assert.False(ability.allSlotsLocked[0]);
        }

        [Fact]
        public void ADroppedItemCostsTheSlotsAndStatsItHolds()
        {
            using var game = new Game();
            var craft = game.Get<CraftOptionManager>();
            var bonus = game.Get<ItemController>().ItemStatTypeSlotBonus;
            Buy(game, 2000, "shuriken", "bubble");
            Scene.GameState.GoldMax = 1e7;
            UnityEngine.Random.InitState(15);
            var drops = craft.ForceUniqueDrop().Concat(craft.ForceUniqueAbilityDrop()).ToList();
            while (!drops.Any(d => d is EquipmentItem && d.rarity != Rarity.Unique) || !drops.Any(d => d is AbilityItem && d.rarity != Rarity.Unique))
                drops.AddRange(craft.GetItemDrops(1));

            // Slots 6 to 8 are never bought for a drop.
            double Cost(bool[] open, JsonStatValue[] stats) => Enumerable.Range(0, open.Length).Where(i => open[i] && (i < 6 || i > 8)).Sum(i =>
                bonus.First(b => b.slotIndex == i).Cost + (stats[i].jsonRuntimeStatReference == null ? 0 : stats[i].jsonRuntimeStatReference.CostToOther * stats[i].jsonRuntimeStatReference.GetSlotBonusValue(i)));
            foreach (var drop in drops)
            {
                var (cost, expected) = drop is EquipmentItem e ? (e.accumulatedGoldCost, Cost(e.allSlotsLocked, e.allStats)) : (drop.accumulatedGoldCost, Cost(((AbilityItem)drop).allSlotsLocked, ((AbilityItem)drop).allStats));
                Assert.True(expected > 0);
                Assert.Equal(expected, cost, 1e-6);
            }
        }

        private static void Confirm()
        {
            if (ConfirmationWindowUI.Instance.IsConfirmationUp) ConfirmationWindowUI.Instance.Confirm();
        }

        /// <summary>Points at the window's equipment slot, as the mouse over it does before a click.</summary>
        private static T Hover<T>(UnityEngine.Component controller, Func<T, bool> at) where T : UnityEngine.Component
        {
            var slot = Serialized.Get<List<T>>(controller, "equipmentSlots").First(at);
            slot.GetComponent<MouseEnterExitEvents>().OnPointerEnter(null);
            return slot;
        }

        /// <summary>Picks the craft window's first prefix stat slot, buying it open if it is shut.</summary>
        private static void PickFirstPrefix(UnityEngine.Component controller, Action applicable)
        {
            Serialized.Get<List<InventoryItemStatSlotUI>>(controller, "itemStatsPrefixCraftSlots")[0].OnClick();
            applicable();
            Confirm();
        }

        private static string Stats(UnitComponentManager unit) => string.Join(";", unit.StatController.StatsDict.Select(kv => $"{kv.Key}={kv.Value.value:f4}"));

        private static List<InventorySlotUI> Slots(UnityEngine.Component controller) => Serialized.Get<List<InventorySlotUI>>(controller, "inventorySlotsPlayer");

        /// <summary>Buys unlocks in the unlock window, with the gold for them given first.</summary>
        private static void Buy(Game game, double gold, params string[] ids)
        {
            Scene.GameState.Gold += gold;
            var unlocks = game.Get<UnlockManager>();
            foreach (var id in ids)
            {
                unlocks.UpdateInfo(unlocks.Unlocks.First(u => u.ID == id));
                unlocks.OnPurchaseUnlockable();
            }
        }

        /// <summary>
        /// Opens the item window anew, picks an inventory slot and buys a base item into it from the item craft list;
        /// returns its price. (Picking an empty slot while the craft slot still holds an item would copy that item
        /// into it on the next craft-slot refresh.)
        /// </summary>
        private static double BuyItem(Game game, InventorySlotUI slot, string id)
        {
            var controller = game.Get<ItemController>();
            var craft = game.Get<CraftOptionManager>();
            craft.CloseUnlockableCrafts();
            controller.OnItemCraftWindowClose();
            slot.OnLeftClick();
            Serialized.Get<InventoryItemStatSlotUI>(controller, "currentCraftSlotItem").OnClickItem();
            craft.GetApplicableItemCrafts();
            var button = Serialized.Get<List<UnlockableButton>>(craft, "unlockableButtonsLockedItem")
                .First(b => b.gameObject.activeSelf && Serialized.Get<JsonItemUnlock>(b, "_jsonItem").Json.itemDefinitionName == id);
            button.OnClick();
            craft.PurchaseItem();
            Confirm();
            return Serialized.Get<JsonItemUnlock>(button, "_jsonItem").CostToBuy;
        }

        /// <summary>Right-clicks the currency slot holding the consumable, making it the one to use.</summary>
        private static void Select(CurrencyController currency, string id) =>
            Serialized.Get<List<InventorySlotUI>>(currency, "currencySlots").First(s => s.GetItem()?.ID == id).GetComponent<MouseEnterExitEvents>().RightClick();

        private static bool Use(CurrencyController currency, string id)
        {
            Select(currency, id);
            return currency.UseConsumables();
        }

        private static string Describe(Item item) => item switch
        {
            EquipmentItem e => Describe(e.ID, e.rarity, e.locked, e.accumulatedGoldCost, e.implicitMods, e.allStats, e.allSlotsLocked, e.statLocked),
            AbilityItem a => Describe(a.ID, a.rarity, a.locked, a.accumulatedGoldCost, a.implicitMods, a.allStats, a.allSlotsLocked, a.statLocked),
            _ => "none"
        };

        private static string Describe(string id, object rarity, bool locked, double cost, IEnumerable<JsonStatValue> implicits, JsonStatValue[] stats, bool[] open, bool[] statLocked) =>
            $"{id} {rarity} {locked} {cost:f3} | " + string.Join(";", implicits.Select(m => $"{m.jsonStatReferenceId}={m.rolledValue}")) + " | " +
            string.Join(";", stats.Select(m => $"{m.jsonStatReferenceId}={m.rolledValue}@{m.modIndex}")) + " | " +
            string.Join("", open.Select(b => b ? 1 : 0)) + string.Join("", statLocked.Select(b => b ? 1 : 0));
    }
}
