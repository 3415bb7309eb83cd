/*
 * Tests progress in and out of runs: experience and attribute points spent on stats through
 * LevelController, stat power-ups bought and refunded with gold through CraftOptionManager, unit
 * selection, AI type and class choice, and abilities equipped into slots through
 * AbilityController. Run tests start a run through PassiveTreeUI, play game time and drive
 * AbilityStatManager's reward offers, rerolls and picks. Private serialized fields are read with
 * Serialized.Get, and purchases, refunds and rerolls are completed through
 * ConfirmationWindowUI.Instance.Confirm.
 */
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.UI;
using Host;
using TMPro;
using Xunit;

namespace Game.Tests
{
    public class ProgressTests
    {
        /// <summary>
        /// Key of the warrior in LevelController.AttributesToUnitMap, used by most tests.
        /// </summary>
        private const int Warrior = 50986;
        /// <summary>
        /// Stat id of the maximum-life upgrade, looked up in CraftOptionManager.JsonStatsRuntime.
        /// </summary>
        private const string LifeStat = "+# to maximum Life";

        [Fact]
        public void LevellingGivesPointsAndSpendingThemRaisesTheStatTheyName()
        {
            using var game = new Game();
            var level = game.Get<LevelController>();
            var warrior = level.AttributesToUnitMap[Warrior];
            var life = warrior.unit.StatController.StatsDict["Life"];
            var lifeBefore = life.value;

            // Experience of 108 plus 164 is exactly two level-ups, each logged once.
            level.OnExpAdd(Warrior, 108 + 164);
            Assert.Equal(2, game.Log.Count(l => l == "Warrior Level up!"));
            // Two levels bring 6 attribute points and 2 level-tree points.
            Assert.Equal(6, warrior.AvailableAttributes);
            Assert.Equal(2, warrior.LevelTreeAvailable);
            Assert.Equal(2, warrior.unit.StatController.StatsDict["Level"].value);

            // The spend path: applicable upgrades are found, the life stat is selected and
            // Multiplier is called, and AddStr then acts on that selection.
            level.GetApplicableStatsUpgrade();
            level.UpdateInfo(game.Get<CraftOptionManager>().JsonStatsRuntime[LifeStat]);
            level.Multiplier();
            level.AddStr(1);
            // One AddStr under Multiplier raises the stat by two levels and gives 20 life; the
            // expected points, 6 - 1 - 3, spend 4 of the 6.
            Assert.Equal(2, warrior.AttributeLevel[LifeStat]);
            Assert.Equal(6 - 1 - 3, warrior.AvailableAttributes);
            Assert.Equal(lifeBefore + 20, life.value);

            // AddStr(-1) takes back both levels, all points and the life.
            level.AddStr(-1);
            Assert.Equal(0, warrior.AttributeLevel[LifeStat]);
            Assert.Equal(6, warrior.AvailableAttributes);
            Assert.Equal(lifeBefore, life.value);
        }

        [Fact]
        public void SpendingWithoutPointsGoldOrLevelIsRefused()
        {
            using var game = new Game();
            var state = Scene.GameState;
            var level = game.Get<LevelController>();
            var craft = game.Get<CraftOptionManager>();
            var warrior = level.AttributesToUnitMap[Warrior];
            var life = warrior.unit.StatController.StatsDict["Life"];
            var lifeBefore = life.value;
            var stat = craft.JsonStatsRuntime[LifeStat];

            // The first AddStr has no stat selected; after selecting, neither a raise without
            // points nor a lowering below 0 changes anything.
            level.AddStr(1);
            level.UpdateInfo(stat);
            level.AddStr(1);
            level.AddStr(-1);
            Assert.Equal(0, warrior.AvailableAttributes);
            Assert.Equal(0, warrior.AttributeLevel[LifeStat]);
            Assert.Equal(lifeBefore, life.value);

            // 1000 gold rules out gold as the reason the purchase is refused; the log shows the
            // global level is.
            state.ModifyGold(1000);
            craft.UpdateInfo(stat);
            craft.PurchaseStatUpgrade();
            Assert.True(game.Logged("Global level too low!"));
            // The refund at level 1 is refused too; neither refusal opens a confirmation window,
            // and level and gold stay as they were.
            craft.RefundStatUpgrade();
            Assert.True(game.Logged("Cannot refund!"));
            Assert.False(ConfirmationWindowUI.Instance.IsConfirmationUp);
            Assert.Equal(1, stat.Level);
            Assert.Equal(1000, state.Gold);
        }

        [Fact]
        public void UnitButtonsSelectTheUnitWhoseAiTypeAndClassSkinArePicked()
        {
            using var game = new Game();
            var level = game.Get<LevelController>();
            // Key of the knight's entry, which unit button 1 selects.
            var knight = level.AttributesToUnitMap[47175];
            var life = knight.unit.StatController.StatsDict["Life"].value;

            level.UnitButtonClicked(1);
            Assert.Same(knight.unit, game.Get<AbilityController>().CurrentCharacter);
            Assert.Same(knight, level.CurrentCharacterAttributes);

            // AI type 2 is stored both on the unit and on its attributes record.
            level.AiType(2);
            Assert.Equal(2, knight.unit.AiType);
            Assert.Equal(2, knight.AiType);

            // Clicking class pick 1 gives the knight class two and its 20 extra life, while the
            // warrior keeps class one.
            Serialized.Get<List<ClassPickUI>>(level, "classPickUi")[1].OnClick();
            Assert.Equal("two", knight.unit.ActiveClassUnit.classId);
            Assert.Equal("two", knight.classId);
            Assert.Equal(life + 20, knight.unit.StatController.StatsDict["Life"].value);
            Assert.Equal("one", level.AttributesToUnitMap[Warrior].unit.ActiveClassUnit.classId);
        }

        [Fact]
        public void AbilityEquippedIntoASlotIsCastInTheNextRun()
        {
            using var game = new Game();
            var state = Scene.GameState;
            var tree = game.Get<PassiveTreeUI>();
            var abilities = game.Get<AbilityController>();
            var unlocks = game.Get<UnlockManager>();
            var warrior = game.Get<LevelController>().AttributesToUnitMap[Warrior].unit;
            tree.RunModeSelection((int)RunMode.Classic);
            tree.PrepareRun();
            // Plays up to two minutes until 500 gold is earned, enough for the purchase below.
            for (var t = 0; t < 120 && state.Gold < 500; t++) game.Play(1);

            unlocks.UpdateInfo(unlocks.Unlocks.First(u => u.ID == "shuriken"));
            unlocks.OnPurchaseUnlockable();
            var inventory = Serialized.Get<List<InventorySlotUI>>(abilities, "inventorySlotsPlayer");
            // The bought ability lands in the first inventory slot.
            Assert.Equal("shuriken", inventory[0].GetItem().ID);
            // Right-clicking equips it into Ability2 and empties the inventory slot; the equipped
            // text at index 1 names it.
            abilities.OnInventoryEquipmentSlotRightClick(inventory[0]);
            Assert.Null(inventory[0].GetItem());
            Assert.Equal("shuriken", warrior.AbilityManager.GetItemInSlot(Item.ItemSlot.Ability2).ID);
            Assert.StartsWith("Ping Pong Shuriken", Serialized.Get<TextMeshProUGUI[]>(abilities, "equippedAbilityText")[1].text);

            // Ending the run needs the confirmation; one second later the game is back in the
            // menu.
            game.Get<HudManager>().EndRun();
            ConfirmationWindowUI.Instance.Confirm();
            game.Play(1);
            Assert.True(game.Manager.InMenu);
            // The first slot's ability costs more mana than the unit has: it holds back no other.
            var sweep = state.AbilitySos.First(a => a.AbilityID == "sweep").AbilityInfo;
            // Set back to 0 in finally even when the next run throws.
            sweep.mana_cost = 1e9f;
            try
            {
                // Three seconds of the new run; shuriken must have an active action object, so it
                // was cast although sweep could not be.
                tree.PrepareRun();
                game.Play(3);
            }
            finally
            {
                sweep.mana_cost = 0;
            }
            var shuriken = warrior.AbilityManager.Abilities.Single(a => a.AbilitySo.AbilityID == "shuriken");
            Assert.Contains(shuriken.AbilityActionGameObjects, a => a.gameObject.activeSelf);
        }

        [Fact]
        public void AbilitySlotsFiveAndSixOpenOnlyWithTheRewardsOfWorldsFourAndFive()
        {
            using var game = new Game();
            var abilities = game.Get<AbilityController>();
            var craft = game.Get<CraftOptionManager>();
            var warrior = game.Get<LevelController>().AttributesToUnitMap[Warrior].unit.AbilityManager;
            var inventory = Serialized.Get<List<InventorySlotUI>>(abilities, "inventorySlotsPlayer");
            // Four abilities are rewarded into the inventory.
            foreach (var id in new[] { "shuriken", "bubble", "crossbone", "nether" }) craft.RewardThisAbility(id);

            // The asserts expect nether in Ability1 with sweep back in inventory slot 0, and
            // Ability5 still closed.
            for (var i = 0; i < 4; i++) abilities.OnInventoryEquipmentSlotRightClick(inventory[i]);
            Assert.Equal("nether", warrior.GetItemInSlot(Item.ItemSlot.Ability1).ID);
            Assert.Equal("sweep", inventory[0].GetItem().ID);
            Assert.Null(warrior.GetItemInSlot(Item.ItemSlot.Ability5));

            // Rewarding world 4 opens Ability5 alone: sweep goes there and Ability6 stays empty.
            game.Get<UnlockManager>().RewardThisWorld(4);
            abilities.OnInventoryEquipmentSlotRightClick(inventory[0]);
            Assert.Equal("sweep", warrior.GetItemInSlot(Item.ItemSlot.Ability5).ID);
            Assert.Null(warrior.GetItemInSlot(Item.ItemSlot.Ability6));
        }

        [Fact]
        public void StatPowerUpBoughtRaisesItsLevelAndTheUnitsStatForGoldAndRefundGivesItBack()
        {
            using var game = new Game();
            var state = Scene.GameState;
            var level = game.Get<LevelController>();
            var craft = game.Get<CraftOptionManager>();
            var runStats = game.Get<RunStatController>();
            var warrior = level.AttributesToUnitMap[Warrior];
            var life = warrior.unit.StatController.StatsDict["Life"];
            var stat = craft.JsonStatsRuntime[LifeStat];

            // 272 experience gives global level 2 after VictoryStats, and 6 attribute points to
            // the warrior.
            runStats.AddToExp(108 + 164);
            runStats.VictoryStats(1, 0);
            Assert.Equal(2, state.LevelCurrent);
            Assert.Equal(6, warrior.AvailableAttributes);
            // lifeBefore is read after this spend, so the checks below see only the power-up.
            level.UpdateInfo(stat);
            level.AddStr(1);
            var lifeBefore = life.value;
            state.ModifyGold(1000);

            craft.GetApplicableStatsUpgrade();
            craft.UpdateInfo(stat);
            // A purchase at level 1 costs CostToBuyAtLevel(1), raises the stat to level 2 and adds
            // 10 life.
            craft.PurchaseStatUpgrade();
            ConfirmationWindowUI.Instance.Confirm();
            Assert.Equal(2, stat.Level);
            Assert.Equal(1000 - stat.CostToBuyAtLevel(1), state.Gold, 6);
            Assert.Equal(lifeBefore + 10, life.value);

            // The refund returns the full price and the life.
            craft.RefundStatUpgrade();
            ConfirmationWindowUI.Instance.Confirm();
            Assert.Equal(1, stat.Level);
            Assert.Equal(1000, state.Gold, 6);
            Assert.Equal(lifeBefore, life.value);

            // Buying all raises at least four stats and costs more than four single life
            // purchases; refunding all sets every stat back to level 1 and restores the 1000 gold
            // exactly.
            craft.PurchaseAllStatUpgrade();
            ConfirmationWindowUI.Instance.Confirm();
            Assert.True(state.Gold < 1000 - 4 * stat.CostToBuyAtLevel(1));
            Assert.True(craft.JsonStatsRuntime.Values.Count(s => s.Level == 2) >= 4);
            craft.RefundAllStatUpgrade();
            ConfirmationWindowUI.Instance.Confirm();
            Assert.All(craft.JsonStatsRuntime.Values, s => Assert.Equal(1, s.Level));
            Assert.Equal(1000, state.Gold, 6);
        }

        [Fact]
        public void RewardOfferedInARunIsPickedIntoTheUnitsStatsAndARerollCostsExperience()
        {
            using var game = new Game();
            var state = Scene.GameState;
            var tree = game.Get<PassiveTreeUI>();
            var rewards = game.Get<AbilityStatManager>();
            var units = game.Get<LevelController>().AttributesToUnitMap.Values.Select(a => a.unit).ToList();
            tree.RunModeSelection((int)RunMode.Classic);
            tree.PrepareRun();
            // Reads the offer shown for a reward kind; the empty kind is the boss offer's field.
            AbilityStatManager.RewardResults[] Shown(string kind) => Serialized.Get<AbilityStatManager.RewardResults[]>(rewards, "_currentlyShownReward" + kind);
            game.Play(1);
            // what surviving a while and a mini boss's death call, and the experience of some kills
            rewards.RewardTimeBased(RunMode.Classic, 1);
            rewards.RewardBossDefeat(RunMode.Classic, 1);
            // Experience is set to 20% of the run's maximum; the three rerolls below take 15% of
            // it.
            state.ExperienceCurrentPerRun = state.ExperienceMaxPerRun * 0.2f;
            Assert.NotNull(Shown("Survivor"));
            Assert.NotNull(Shown(""));

            var survivor = Serialized.Get<RewardSlotUI>(rewards, "rewardSlotUISpawnedSurvivor");
            var offer = Shown("Survivor");
            var exp = state.ExperienceCurrentPerRun;
            // A confirmed reroll costs 5% of the maximum experience and replaces the shown array.
            survivor.ReRoll();
            ConfirmationWindowUI.Instance.Confirm();
            Assert.Equal(exp - state.ExperienceMaxPerRun * 0.05f, state.ExperienceCurrentPerRun, 3);
            var rerolled = Shown("Survivor");
            Assert.NotSame(offer, rerolled);

            var mod = rerolled[0].Mod;
            // Survivor offers carry the defence tag.
            Assert.Contains("defence", mod.jsonRuntimeStatReference.Json.tags);
            var before = units.Select(u => u.StatController.StatsDict[mod.jsonStatReferenceId].value).ToList();
            // Taking the first survivor offer adds its rolled value to that stat on every unit and
            // logs it.
            survivor.FirstButton.onClick.Invoke();
            Assert.Equal(before.Select(v => v + mod.rolledValue), units.Select(u => u.StatController.StatsDict[mod.jsonStatReferenceId].value));
            Assert.True(game.Logged("All players gained: "));

            // The second boss offer names one player and a stat tagged damage.
            var boss = Shown("")[1];
            Assert.Contains("damage", boss.Mod.jsonRuntimeStatReference.Json.tags);
            Serialized.Get<RewardSlotUI>(rewards, "rewardSlotUISpawned").SecondButton.onClick.Invoke();
            // Each of that player's abilities now has a showModAsIs stat of that id at least as
            // high as the rolled value.
            Assert.All(boss.Player.AbilityManager.Abilities, a => Assert.Contains(a.AbilityStats,
                s => s.format == "showModAsIs" && s.id == boss.Mod.jsonStatReferenceId && s.value >= boss.Mod.rolledValue));
            Assert.True(game.Logged(boss.Player.UnitSo.UnitName + "'s abilities gained: "));

            // Two kill rewards are queued; after one is taken, the next is shown as a new array.
            rewards.RewardKillCount(RunMode.Classic, 1);
            rewards.RewardKillCount(RunMode.Classic, 1);
            var kill = Serialized.Get<RewardSlotUI>(rewards, "rewardSlotUISpawnedKill");
            kill.ReRoll();
            ConfirmationWindowUI.Instance.Confirm();
            var killOffer = Shown("Kill");
            // Kill offers, rerolled ones included, carry the rare tag.
            Assert.All(killOffer, r => Assert.Contains("rare", r.Mod.jsonRuntimeStatReference.Json.tags));
            kill.FirstButton.onClick.Invoke();
            var nextOffer = Shown("Kill");
            Assert.NotNull(nextOffer);
            Assert.NotSame(killOffer, nextOffer);

            // a level offer rerolled is drawn from the level offers' own pool
            rewards.RewardLevelUpPerRun(RunMode.Classic, 1);
            Serialized.Get<RewardSlotUI>(rewards, "rewardSlotUISpawnedLevel").ReRoll();
            ConfirmationWindowUI.Instance.Confirm();
            // Three rerolls so far, 5% each, leave 20% - 15% = 5% of the maximum.
            Assert.Equal(exp - state.ExperienceMaxPerRun * 0.15f, state.ExperienceCurrentPerRun, 3);
            // Level offers carry the resource tag.
            Assert.All(Shown("Level"), r => Assert.Contains("resource", r.Mod.jsonRuntimeStatReference.Json.tags));
        }

        [Fact]
        public void RandomModePicksTheOfferedRewardItself()
        {
            using var game = new Game();
            var tree = game.Get<PassiveTreeUI>();
            var rewards = game.Get<AbilityStatManager>();
            tree.RunModeSelection((int)RunMode.Random);
            tree.PrepareRun();
            // Plays up to 90 seconds until a reward has been picked.
            for (var t = 0; t < 90 && !game.Logged("All players gained: "); t++) game.Play(1);

            Assert.True(game.Logged("All players gained: "));
            // The pick is made without a Reward Available prompt and leaves no survivor or level
            // reward pending.
            Assert.False(game.Logged("Reward Available!"));
            Assert.Empty(Serialized.Get<List<AbilityStatManager.RewardResults[]>>(rewards, "_pendingRewardsSurvivor"));
            Assert.Empty(Serialized.Get<List<AbilityStatManager.RewardResults[]>>(rewards, "_pendingRewardsLevel"));
        }

        [Fact]
        public void ARerollWithNothingToRollKeepsTheExperienceAndTheOffer()
        {
            using var game = new Game();
            var state = Scene.GameState;
            var rewards = game.Get<AbilityStatManager>();
            var craft = game.Get<CraftOptionManager>();
            var tree = game.Get<PassiveTreeUI>();
            tree.RunModeSelection((int)RunMode.Classic);
            tree.PrepareRun();
            game.Play(1);
            rewards.RewardKillCount(RunMode.Classic, 1);
            // Each rare stat shown in rewards is toggled off, so the kill pool has nothing left to
            // draw.
            foreach (var stat in craft.JsonStatsRuntime.Values.Where(s => s.ShowInReward && s.Json.tags.Contains("rare")).ToList())
            {
                craft.UpdateInfo(stat);
                craft.EnableDisableRunReward();
            }

            state.ExperienceCurrentPerRun = state.ExperienceMaxPerRun / 2;
            var offer = Serialized.Get<AbilityStatManager.RewardResults[]>(rewards, "_currentlyShownRewardKill");
            Serialized.Get<RewardSlotUI>(rewards, "rewardSlotUISpawnedKill").ReRoll();
            ConfirmationWindowUI.Instance.Confirm();
            // The refused reroll neither takes the experience nor replaces the shown offer.
            Assert.Equal(state.ExperienceMaxPerRun / 2, state.ExperienceCurrentPerRun);
            Assert.Same(offer, Serialized.Get<AbilityStatManager.RewardResults[]>(rewards, "_currentlyShownRewardKill"));
        }
    }
}
