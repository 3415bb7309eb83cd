using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Steam;
using _ValsaDex.Scripts.UI;
using _ValsaDex.Scripts.Unlocks;
using Host;
using Steamworks;
using TMPro;
using Unity.Services.Analytics;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class UnlockTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these resets give every test empty
        /// achievements and analytics events.
        /// </summary>
        public UnlockTests()
        {
            InMemorySteam.Reset();
            AnalyticsService.Reset();
        }

        [Fact]
        public void ShopSellsAbilityClassStatAndWorldForGoldWithAchievementsAndPurchaseEvents()
        {
            using var game = new Game();
            var state = Scene.GameState;
            var unlocks = game.Get<UnlockManager>();
            var tree = game.Get<PassiveTreeUI>();
            // Paging right and then back left must show every unlock again, in list order.
            unlocks.OnRight(true);
            unlocks.OnLeft(true);
            Assert.Equal(unlocks.Unlocks.Select(u => u.ID), Buttons(unlocks).Where(b => b.gameObject.activeSelf).Select(b => Serialized.Get<Unlock>(b, "_unlock").ID));

            // Exactly the price of the three purchases below, as the zero balance afterwards
            // asserts.
            state.Gold = 2700;
            Buy(unlocks, "shuriken");
            Buy(unlocks, "centaurUnlock");
            Buy(unlocks, "global_knockback");
            Assert.Equal(0, state.Gold);
            Assert.Contains("shuriken", unlocks.AbilitiesRewarded);
            var inventory = game.Get<AbilityController>();
            // The bought ability must land in one of the first 20 inventory slots.
            Assert.Contains(Enumerable.Range(0, 20).Select(inventory.GetItemInSlot).OfType<AbilityItem>(), i => i.ID == "shuriken");
            Assert.Contains((int)StartingClasses.Centaur, tree.ActiveClasses);
            Assert.True(game.Logged("New Class Unlocked!\nCentaur"));
            Assert.True(game.Logged("New Ability Stat Unlocked!\nEnemy Knockback On Hit"));
            // Unity names instantiated copies with a "(Clone)" suffix. This finds the active
            // celebration.
            Assert.Contains(Engine.SceneObjects, o => o.name == state.CelebrationAnimationPrefab.name + "(Clone)" && o.activeSelf);

            // World two can be bought only after world 1 is cleared.
            unlocks.OnWorldCleared(1); // what the end of a won world 1 run calls
            state.Gold = 5000;
            Buy(unlocks, "worldTwoUnlock");
            Assert.Equal(new[] { 1, 2 }, unlocks.WorldRewarded);
            var worlds = game.Get<WorldController>();
            // Selection index 1 runs the world whose id is 2.
            worlds.WorldSelection(1);
            tree.PrepareRun();
            game.Play(3);
            Assert.False(game.Manager.InMenu);
            Assert.Equal(2, worlds.CurrentWorld.worldId);
            Assert.Contains(Engine.SceneObjects.Select(o => o.GetComponent<UnitComponentManager>()),
                u => u != null && u.UnitSo.StartingClasses == StartingClasses.Centaur && u.PlayedThisRun);

            var bought = new[] { "shuriken", "centaurUnlock", "global_knockback", "worldTwoUnlock" };
            // Achievements are compared without order, but purchase events must arrive in buying
            // order.
            Assert.Equal(bought.OrderBy(x => x), InMemorySteam.StoredAchievements.OrderBy(x => x));
            Assert.Equal(bought, AnalyticsService.Flushed.Where(e => e.Name == "UnlockablePurchased").Select(e => e.Parameters["unlockableName"]));
        }

        [Fact]
        public void ShopRefusesWithoutGoldOrAClearedWorldAndGivesNothing()
        {
            using var game = new Game();
            var unlocks = game.Get<UnlockManager>();

            Buy(unlocks, "shuriken");
            Assert.Equal("Not enough Gold!", Game.Tooltip());

            // There is enough gold, so this refusal comes only from world 1 not being cleared.
            Scene.GameState.Gold = 5000;
            Buy(unlocks, "worldTwoUnlock");
            Assert.Equal("World 1 Must be cleared!", Game.Tooltip());

            // Refused purchases take no gold and record no achievement or analytics event.
            Assert.Equal(5000, Scene.GameState.Gold);
            Assert.DoesNotContain("shuriken", unlocks.AbilitiesRewarded);
            Assert.Equal(new[] { 1 }, unlocks.WorldRewarded);
            Assert.Empty(InMemorySteam.StoredAchievements);
            Assert.Empty(AnalyticsService.Recorded);
        }

        [Fact]
        public void BuyingOneUnlockShowsNoRefusalOfAnotherAndItStaysBought()
        {
            using var game = new Game();
            var unlocks = game.Get<UnlockManager>();
            var shuriken = unlocks.Unlocks.First(u => u.ID == "shuriken");
            Scene.GameState.Gold = shuriken.Cost;
            Buy(unlocks, "shuriken");
            Assert.Contains("shuriken", unlocks.AbilitiesRewarded);
            // Buying must not show the refusal tooltip of any other unlock.
            Assert.False(TooltipUI.Instance.gameObject.activeSelf);
            // The bought unlock is flagged with Skip.
            Assert.True(shuriken.Skip);
        }

        [Fact]
        public void LeaderboardPanelShowsTheRunsUploadedKillsRanked()
        {
            using var game = new Game();
            var tree = game.Get<PassiveTreeUI>();
            tree.RunModeSelection((int)RunMode.Classic);
            tree.PrepareRun();
            // Plays in steps of ten, for at most 120, until the first kill.
            for (var t = 0; t < 120 && Scene.GameState.EnemyKills == 0; t += 10) game.Play(10);
            var kills = Scene.GameState.EnemyKills;
            Assert.True(kills > 0);
            game.Get<HudManager>().EndRun();
            ConfirmationWindowUI.Instance.Confirm();
            // Gives the end-of-run score upload time to finish before it is read.
            game.Play(0.5f);
            Assert.Equal(kills, InMemorySteam.GetScore("PlaytestWorldOneMostKillsInClassic"));
            Assert.True(game.Logged("Playtest World One Most Kills In Classic New High Score!"));

            var panel = game.Get<LeaderboardUIManager>();
            // These selections must lead to the board that the run uploaded to.
            panel.LeaderboardTypeDropdown(1);
            panel.RunDropdown((int)RunMode.Classic);
            panel.WorldDropdown(0);
            panel.RankTypeDropdown(1);
            panel.RefreshLeaderboard();
            game.Play(0.5f);
            var rows = panel.GetComponentsInChildren<LeaderboardEntry>(true).Where(r => r.gameObject.activeSelf)
                .Select(r => string.Join("|", r.GetComponentsInChildren<TextMeshProUGUI>(true).Select(t => t.text))).ToList();
            // The player ranks first, so the top row and the player's own row read the same.
            Assert.Equal(new[] { $"#1|Player|{kills:n0}", $"#1|Player|{kills:n0}" }, rows); // the first row and the player's own row
        }

        [Fact]
        public void SaveWritesTheCloudFileAndTheNextStartReadsItBack()
        {
            // Sets the Steam persona name that the welcome message shows.
            Environment.SetEnvironmentVariable("STEAM_PERSONA_NAME", "Valsa");
            try
            {
                string saveDir;
                using (var game = new Game())
                {
                    saveDir = game.SaveDir;
                    Assert.True(game.Logged("Welcome Valsa!"));
                    // Quitting writes the cloud save even though the prompt is cancelled and the
                    // game keeps running.
                    game.Get<SettingsManager>().ApplicationQuit();
                    ConfirmationWindowUI.Instance.Cancel();
                    game.Play(0.5f);
                    Assert.True(game.Logged("Steam Cloud Save Successful!"));
                    var local = File.ReadAllText(Path.Combine(saveDir, "SaveFile_Slot1_Auto.json"));
                    // The cloud file holds the bytes whose Base64 form is the local save text.
                    Assert.Equal(local, Convert.ToBase64String(InMemorySteam.ReadCloudFile("MSDATA")));
                }

                using var again = new Game(saveDir);
                again.Play(0.5f);
                Assert.True(again.Logged("Game Save loaded!"));
                Assert.True(again.Logged("Steam Cloud Read Successful!"));
            }
            finally
            {
                // Cleared so later tests do not inherit the persona name.
                Environment.SetEnvironmentVariable("STEAM_PERSONA_NAME", null);
            }
        }

        [Fact]
        public void WithoutSteamTheGameSaysSoAndStillPlays()
        {
            Environment.SetEnvironmentVariable("STEAM_NOT_RUNNING", "1");
            try
            {
                using var game = new Game();
                Assert.True(game.Logged("Steam is not initialized!"));
                var tree = game.Get<PassiveTreeUI>();
                tree.PrepareRun();
                game.Play(20);
                // More than 15 seconds of game time shows the run went on without Steam.
                Assert.True(Scene.GameState.GameTime > 15);
                game.Get<HudManager>().EndRun();
                ConfirmationWindowUI.Instance.Confirm();
                game.Play(0.5f);
                Assert.True(game.Logged("Run ended!"));
                game.Get<LeaderboardUIManager>().RefreshLeaderboard();
                Assert.True(game.Logged("Unable to communicate with the Steam servers"));
                Assert.False(game.Logged("A Game Breaking Error Has Occured!"));
                // Without Steam, nothing is written to the cloud.
                Assert.Null(InMemorySteam.ReadCloudFile("MSDATA"));
            }
            finally
            {
                // Cleared so later tests find Steam running.
                Environment.SetEnvironmentVariable("STEAM_NOT_RUNNING", null);
            }
        }

        private static List<UnlockableButton> Buttons(UnlockManager unlocks) => Serialized.Get<List<UnlockableButton>>(unlocks, "unlockableButtonsLocked");

        /// <summary>Clicks the unlock's shop button and presses buy.</summary>
        private static void Buy(UnlockManager unlocks, string id)
        {
            // Single throws unless exactly one active button holds this unlock.
            Buttons(unlocks).Single(b => b.gameObject.activeSelf && Serialized.Get<Unlock>(b, "_unlock").ID == id).OnClick();
            unlocks.OnPurchaseUnlockable();
        }
    }
}
