using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.LoadOut;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Scriptable.World;
using _ValsaDex.Scripts.UI;
using Cinemachine;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MetaTests
    {
        [Fact]
        public void SettingsTakeEffectAndAreTheSameAfterSaveAndLoad()
        {
            string saveDir;
            using (var game = new Game())
            {
                saveDir = game.SaveDir;
                var settings = game.Get<SettingsManager>();
                var music = Field<AudioSource>(AudioManager.Instance, "runBackgroundMusicSource");
                Assert.True(music.isPlaying);
                var life = Life(StartRun(game, 2).First());
                EndRun(game);

                Field<Slider>(settings, "healthSlider").value = 2;
                settings.OnHealthSlider(2);
                Field<TMP_Dropdown>(settings, "musicDropdown").value = 1;
                settings.OnMusicDropdown(1);
                Assert.False(music.isPlaying);
                // A health slider value of 2 must exactly double the Life of a run's first regular
                // enemy, compared to 6 decimal places.
                Assert.Equal(2 * life, Life(StartRun(game, 2).First()), 6);
                EndRun(game);
                Assert.False(music.isPlaying);

                // Quitting needs the confirmation window to be confirmed before
                // Engine.QuitRequested is set.
                Quit(game);
                Assert.True(Engine.QuitRequested);
            }

            // The second Game is built from the first one's save directory, so everything asserted
            // here must have survived the save and the quit.
            using (var again = new Game(saveDir))
            {
                Assert.Equal(2f, Scene.GameState.HealthScale);
                Assert.Equal(1, Field<TMP_Dropdown>(again.Get<SettingsManager>(), "musicDropdown").value);
                Assert.False(Field<AudioSource>(AudioManager.Instance, "runBackgroundMusicSource").isPlaying);
            }
        }

        [Fact]
        public void ATutorialReadStaysRead()
        {
            string saveDir;
            using (var game = new Game())
            {
                saveDir = game.SaveDir;
                var tutorial = game.Get<TutorialManager>();
                Assert.True(Field<GameObject>(tutorial, "bestiary").activeSelf);
                tutorial.ReadTutorial(9);
                Quit(game);
            }

            using (var again = new Game(saveDir))
            {
                var tutorial = again.Get<TutorialManager>();
                Assert.False(Field<GameObject>(tutorial, "bestiary").activeSelf);
                Assert.True(Field<GameObject>(tutorial, "sharedTree").activeSelf);
            }
        }

        [Fact]
        public void BestiaryCountsKillsAndChallengesChangeTheRun()
        {
            string saveDir;
            using (var first = new Game())
            {
                saveDir = first.SaveDir;
                // This reward makes world button 1 active, which the world selection in the second
                // game depends on.
                first.Get<UnlockManager>().RewardThisWorld(2, true);
                Quit(first);
            }

            using var game = new Game(saveDir);
            var bestiary = game.Get<BestiaryManager>();
            var challenges = game.Get<ChallengeController>();
            var ghost = bestiary.Beasts["Ghost"];
            game.Get<SettingsManager>().OnDamageSlider(0);
            game.Get<WorldController>().WorldSelection(1);
            var life = Life(StartRun(game, 2).First());
            // The run is played one second at a time for at most 60 seconds, stopping at the first
            // regular Ghost kill.
            for (var t = 0; t < 60 && ghost.BestiaryStats.regularKills == 0; t++) game.Play(1);
            EndRun(game);
            Assert.True(ghost.BestiaryStats.regularKills > 0);

            var gold = challenges.GetGoldMultiplier();
            var buttons = Field<ChallengeButtonUI[]>(challenges, "challengeButtonUI");
            // The buttons must follow ChallengeType's declaration order, so buttons[0] is the
            // first challenge type.
            Assert.Equal(System.Enum.GetValues<ChallengeType>(), buttons.Select(b => Field<ChallengeType>(b, "challengeType")));
            buttons[0].Toggle();
            // Toggling the first challenge multiplies gold by 2.7 and enemy Life by 10, and the
            // box shows the multiplier to two decimals.
            Assert.Equal(2.7 * gold, challenges.GetGoldMultiplier(), 4);
            Assert.Equal("Gold Multiplier: x" + challenges.GetGoldMultiplier().ToString("f2"), Field<TextMeshProUGUI>(challenges, "goldMultiplierBox").text);
            Assert.Equal(10 * life, Life(StartRun(game, 2).First()), 6);
            EndRun(game);

            // The first locked-stat button is unlocked before Challenge, and then every enemy in
            // the run must be the Ghost unit.
            Field<List<UnlockableButton>>(bestiary, "unlockableButtonsLockedStat")[0].OnClick();
            bestiary.Challenge();
            game.Get<PassiveTreeUI>().PrepareChallengeRun();
            game.Play(2);
            Assert.True(game.Manager.EnemyManager.InChallenge);
            Assert.All(Alive(game), e => Assert.Same(ghost.Json, e.UnitSo));
        }

        [Fact]
        public void LoadOutSavedAndAppliedRestoresTheTreeAndAnEmptyNameIsRefused()
        {
            using var game = new Game();
            var tree = game.Get<PassiveTreeUI>();
            var loadOuts = game.Get<LoadOutManager>();
            game.Get<SettingsManager>().OnDamageSlider(0);
            foreach (var i in new[] { 0, 1, 2, 4, 5 }) game.Get<SetupRunController>().SetClassAsPlayable(i);
            StartRun(game, 0);
            // Plays up to 150 seconds until a global level-up is logged, so a passive point exists
            // to allocate.
            for (var t = 0; t < 150 && !game.Logged("Global Level up!"); t++) game.Play(1);
            EndRun(game);
            tree.Nodes.First(n => n.PassiveNode.Id == 48828).OnClick();
            ConfirmationWindowUI.Instance.Confirm();
            Assert.Contains(48828, tree.GetAllocatedNodes());

            loadOuts.SetLoadOutTypeToTree();
            var name = Field<TMP_InputField>(loadOuts, "skillInputField");
            // With the name field empty, saving only logs a refusal and opens no confirmation
            // window.
            loadOuts.SaveSkillLoadOut();
            Assert.True(game.Logged("Please add a valid name"));
            Assert.False(ConfirmationWindowUI.Instance.IsConfirmationUp);
            name.text = "Might";
            loadOuts.SaveSkillLoadOut();
            ConfirmationWindowUI.Instance.Confirm();

            tree.OnClearTreeConfirmation();
            ConfirmationWindowUI.Instance.Confirm();
            Assert.DoesNotContain(48828, tree.GetAllocatedNodes());
            // Slot 0 is reused after each later save, and each time it loads back what was just
            // saved under the current load-out type.
            var button = Field<List<LoadOutButton>>(loadOuts, "skillLoadOutButtons")[0];
            Assert.True(button.gameObject.activeSelf);
            button.LoadOut();
            ConfirmationWindowUI.Instance.Confirm();
            Assert.Contains(48828, tree.GetAllocatedNodes());

            loadOuts.SetLoadOutTypeToRun();
            name.text = "Classic run";
            loadOuts.SaveSkillLoadOut();
            ConfirmationWindowUI.Instance.Confirm();
            // Run mode, classes and tree are all changed before loading, so the load must restore
            // all three.
            var classes = tree.CurrentClassList;
            tree.RunModeSelection((int)RunMode.DIY);
            game.Get<SetupRunController>().SetClassAsPlayable(0);
            tree.OnClearTreeConfirmation();
            ConfirmationWindowUI.Instance.Confirm();
            button.LoadOut();
            ConfirmationWindowUI.Instance.Confirm();
            Assert.Equal(RunMode.Classic, tree.CurrentRunMode);
            Assert.Equal(classes, tree.CurrentClassList);
            Assert.Contains(48828, tree.GetAllocatedNodes());
            UnitsHitWithTheirEquippedAbilities(game);

            loadOuts.SetLoadOutTypeToSkills();
            name.text = "Skills";
            loadOuts.SaveSkillLoadOut();
            ConfirmationWindowUI.Instance.Confirm();
            button.LoadOut();
            ConfirmationWindowUI.Instance.Confirm();
            UnitsHitWithTheirEquippedAbilities(game);
        }

        [Fact]
        public void SelectingAWorldChangesTheEnemiesOfTheNextRun()
        {
            using var game = new Game();
            var worlds = game.Get<WorldController>();
            var crypt = Field<World[]>(game.Manager, "worlds")[1];
            game.Get<UnlockManager>().RewardThisWorld(2, true);
            Assert.True(Field<Button[]>(worlds, "worldButtons")[1].gameObject.activeSelf);

            worlds.WorldSelection(1);
            Assert.All(StartRun(game, 2), e => Assert.Contains(e.UnitSo, crypt.enemyUnitSo));
            // World index 1 is selected, but EnemyManager.WorldId reads 2, one more than the
            // index.
            Assert.Equal(2, game.Manager.EnemyManager.WorldId);
        }

        [Fact]
        public void ARunEventChangesStatsWhileItLasts()
        {
            using var game = new Game();
            var state = Scene.GameState;
            game.Get<SettingsManager>().OnDamageSlider(0);
            StartRun(game, 0);
            var runEvent = state.CurrentEvents.Single();
            // The stat is read from the first player unit that is not skipped, and it must be the
            // one the event targets.
            var stat = Field<UnitComponentManager[]>(game.Manager, "_playerUnits").First(u => !u.skip).StatController.StatsDict[runEvent.StatID];
            var before = stat.baseValue;

            // Up to 70 seconds for the event to start and up to 40 more for it to end; the base
            // value must then be back where it started.
            for (var t = 0; t < 70 && state.RunEventActive <= 0; t++) game.Play(1);
            Assert.True(game.Logged("New Random Phenomenon Active!"));
            Assert.Equal(before + runEvent.EventRoll, stat.baseValue, 6);
            Assert.Contains(Alive(game), e => e.isEventBoss);

            for (var t = 0; t < 40 && state.RunEventActive > 0; t++) game.Play(1);
            Assert.Equal(before, stat.baseValue, 6);
        }

        [Fact]
        public void PauseHoldsTheRunAndEndRunAsksThenReturnsToTheMenu()
        {
            using var game = new Game();
            var state = Scene.GameState;
            var hud = game.Get<HudManager>();
            var tree = game.Get<PassiveTreeUI>();
            game.Get<SetupRunController>().SetClassAsPlayable(0);
            tree.RunModeSelection((int)RunMode.DIY);
            tree.PrepareRun();
            game.Play(1);

            hud.RunWindowOpened();
            // While the run window is open, GameTime must not advance.
            var held = state.GameTime;
            game.Play(1);
            Assert.Equal(held, state.GameTime);
            hud.RunWindowClosed();
            game.Play(1);
            Assert.True(state.GameTime > held);

            // a level-up offer's window holds a DIY run until cancel closes it
            game.Get<AbilityStatManager>().RewardLevelUpPerRun(RunMode.DIY, 1);
            game.Play(1);
            held = state.GameTime;
            game.Play(1);
            Assert.Equal(held, state.GameTime);
            game.Manager.GetComponent<PlayerInput>().Perform("Cancel");
            game.Play(1);
            Assert.True(state.GameTime > held);

            var camera = Field<CinemachineVirtualCamera>(game.Manager, "_vCam");
            var units = Field<UnitComponentManager[]>(game.Manager, "_playerUnits");
            var infos = Field<UnitInfoUI[]>(hud, "unitInfoUIs").Select(i => i.transform.GetChild(0).gameObject.activeSelf);
            Assert.Equal(units.Select(u => u.PlayedThisRun), infos);
            // Each info panel mirrors whether its unit played this run, and at least one unit did
            // not.
            Assert.Contains(false, infos);
            // The camera starts on unit 3, and SwitchCamera(0) moves it to unit 0.
            Assert.Same(units[3].MyTransform, camera.Follow);
            hud.SwitchCamera(0);
            Assert.Same(units[0].MyTransform, camera.Follow);

            hud.EndRun();
            // Cancelling the end-run confirmation leaves the run going and logs nothing.
            ConfirmationWindowUI.Instance.Cancel();
            game.Play(1);
            Assert.False(game.Manager.InMenu);
            Assert.False(game.Logged("Run ended!"));
            hud.EndRun();
            ConfirmationWindowUI.Instance.Confirm();
            Assert.True(game.Manager.InMenu);
            Assert.True(game.Logged("Run ended!"));
            // Five seconds are played before the "Run ended!" message is looked up and hidden.
            game.Play(5);
            var ended = Messages().Single(m => Field<TextMeshProUGUI>(m, "text").text == "Run ended!");
            ended.Hide();
            game.Play(1);
            Assert.False(ended.gameObject.activeSelf);
        }

        [Fact]
        public void ArrowKeysMoveTheMenuSelectionAndTheStickShowsTheTreeNodeItReaches()
        {
            using var game = new Game();
            var ui = game.Get<UIController>();
            var input = game.Manager.GetComponent<PlayerInput>();
            var modes = Field<Button[]>(game.Get<PassiveTreeUI>(), "runModeButtons");
            var world = Field<Button[]>(game.Get<WorldController>(), "worldButtons")[0].gameObject;
            game.Play(1);
            Assert.Same(Field<GameObject>(ui, "newGameInMenuSelectableObjectDefault"), EventSystem.current.currentSelectedGameObject);
            input.Perform("Navigate", new Vector2(1, 0));
            game.Play(Program.Step);
            Assert.Same(modes[0].gameObject, EventSystem.current.currentSelectedGameObject);
            input.Perform("Navigate", new Vector2(0, -1));
            game.Play(Program.Step);
            Assert.Same(world, EventSystem.current.currentSelectedGameObject);
            Assert.True(Field<GameObject>(world.GetComponent<SelectableObject>(), "selectImage").activeSelf);
            Assert.False(Field<GameObject>(modes[0].GetComponent<SelectableObject>(), "selectImage").activeSelf);

            // the stick held toward the node nearest the start until the view snaps onto it
            var tree = game.Get<PassiveTreeUI>();
            var view = (RectTransform)tree.TreeContent.transform;
            Vector2 At(PassiveNodeUI n) => new Vector2(-n.PassiveNode.posX, n.PassiveNode.posY);
            // Node 1 is left out, so the target is the nearest other node to the view's current
            // position, with posX negated.
            var target = tree.Nodes.Where(n => n.PassiveNode.Id != 1).OrderBy(n => (At(n) - view.anchoredPosition).magnitude).First();
            input.currentControlScheme = "Gamepad";
            tree.TreeContent.InTree();
            for (var t = 0; t < 90 && EventSystem.current.currentSelectedGameObject != target.gameObject; t++)
            {
                // The stick points from the target toward the view position, and the loop stops
                // after 90 steps or once the node is selected.
                input.Perform("Move", (view.anchoredPosition - At(target)).normalized);
                game.Play(Program.Step);
            }
            Assert.Same(target.gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.Equal(target.PassiveNode.TooltipInfo(), Game.Tooltip());
        }

        [Fact]
        public void GoldPerSecondKeepsTheWaveAndTimeOfItsTruePeak()
        {
            using var game = new Game();
            var state = Scene.GameState;
            state.GoldPerRun = 0; // a fresh run: the peaks start again
            (state.WaveCount, state.GameTime, state.GoldPerRun) = (1, 9, 57); // 5.7 gold a second
            (state.WaveCount, state.GameTime, state.GoldPerRun) = (2, 19, 104); // 5.2
            game.Get<GoldPerSecond>().GetComponent<_ValsaDex.Scripts.Misc.MouseEnterExitEvents>().OnPointerEnter(null);
            // Wave 1's rate is the higher of the two, so its figures are expected: the rate shows
            // as "6" and the time as 00:10, for a GameTime of 9.
            Assert.Contains("Peak Gold per Second: 6\n\nPeak Gold per Second Wave: 1\n\nPeak Gold per Second Time: 00:10", Game.Tooltip());
        }

        /// <summary>
        /// Reads a serialized member by its name, so renaming any of these fields breaks the tests
        /// at run time.
        /// </summary>
        private static T Field<T>(object target, string name) => Serialized.Get<T>(target, name);

        /// <summary>The global messages on screen.</summary>
        private static GlobalMessageUI[] Messages() => GlobalMessageManager.Instance.GetComponentsInChildren<GlobalMessageUI>();

        /// <summary>Starts a classic run from the menu, plays it, and gives the enemies then alive that are not bosses.</summary>
        private static List<UnitComponentManager> StartRun(Game game, float seconds)
        {
            var tree = game.Get<PassiveTreeUI>();
            tree.RunModeSelection((int)RunMode.Classic);
            tree.PrepareRun();
            game.Play(seconds);
            // Bosses and event bosses are dropped so that callers' First() is always a regular
            // enemy.
            return Alive(game).Where(e => !e.isBoss && !e.isEventBoss).ToList();
        }

        /// <summary>Starts a run and checks that each unit in it has the abilities of its equipped ability items and hits with them.</summary>
        private static void UnitsHitWithTheirEquippedAbilities(Game game)
        {
            StartRun(game, 0);
            var units = Field<UnitComponentManager[]>(game.Manager, "_playerUnits").Where(u => !u.skip).ToList();
            // Up to 30 seconds until every non-skipped unit has dealt some damage.
            for (var t = 0; t < 30 && units.Any(u => u.RunTracker.DamageDealt <= 0); t++) game.Play(1);
            Assert.All(units, u =>
            {
                // Slots up to Ability6 count as ability slots, which relies on the order of the
                // ItemSlot values.
                var equipped = u.AbilityManager.EquippedItems.Where(kv => kv.Key <= Item.ItemSlot.Ability6).Select(kv => kv.Value.ID);
                Assert.Equal(equipped.OrderBy(id => id), u.AbilityManager.Abilities.Select(a => a.AbilitySo.AbilityID).OrderBy(id => id));
                // At least one ability that dealt damage must be among the unit's current
                // abilities.
                Assert.Contains(u.RunTracker.AbilityDamageDealt.Keys, u.AbilityManager.Abilities.Contains);
            });
            EndRun(game);
        }

        private static void EndRun(Game game)
        {
            game.Get<HudManager>().EndRun();
            ConfirmationWindowUI.Instance.Confirm();
        }

        private static void Quit(Game game)
        {
            game.Get<SettingsManager>().ApplicationQuit();
            ConfirmationWindowUI.Instance.Confirm();
        }

        private static List<UnitComponentManager> Alive(Game game) => game.Manager.EnemyManager.EnemyUnits.Where(e => !e.skip).ToList();

        /// <summary>
        /// Uses the stat's value rather than its baseValue, so the health scale is included.
        /// </summary>
        private static double Life(UnitComponentManager unit) => unit.StatController.StatsDict["Life"].value;
    }
}
