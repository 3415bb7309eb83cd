/*
 * Tests the combat rules of a started run by driving real units: each test starts a run through
 * StartRun, overrides unit stats with Set, and reads the outcome from the damage number a hit puts
 * up, caught by Shown. A hit comes either from a Damage snapshot built by Snapshots and applied
 * with Hit, or from an enemy's contact damage through Touch, which rebuilds that damage from the
 * enemy's current stats first. Other tests cover DIY input movement, party wipes, kill rewards,
 * ability visuals and animation restarts by playing game time and reading the shared state in
 * Scene.GameState and the run's log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Components;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.World;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>The damage rules a run rests on, through a started run's own units; and the DIY move, kills and party wipe of a run.</summary>
    public class DamageTests
    {
        [Fact]
        public void CritChanceIsCappedAndACritMultipliesTheHit()
        {
            using var game = new Game();
            var (player, enemy) = StartRun(game, RunMode.Classic);
            Set(enemy, "Physical Damage", 20);
            Set(enemy, "Critical Strike Multiplier", 300);
            Set(enemy, "Critical Strike Chance", 0);
            // With crit chance at 0, every one of 50 snapshots must carry a multiplier of exactly
            // 1.
            Assert.All(Snapshots(enemy, 50), d => Assert.Equal(1, d.CritMulti));

            // 50 base with 100% increased is 100, capped at 90.
            Set(enemy, "Critical Strike Chance", 50);
            Set(enemy, "#% increased Critical Strike Chance", 100);
            var rolls = Snapshots(enemy, 200);
            // Each roll is either a plain hit or one multiplied by 3, the Critical Strike
            // Multiplier of 300 taken as a factor.
            Assert.All(rolls, d => Assert.True(d.CritMulti == 1 || Math.Abs(d.CritMulti - 3) < 1e-6));
            // At the 90% cap about 180 of 200 rolls crit; 160 to 199 allows for chance, yet an
            // uncapped 100% giving 200 of 200 would fail.
            Assert.InRange(rolls.Count(d => d.CritMulti > 1), 160, 199);

            // The enemy's snapshots are applied to the player, so a plain roll and a crit roll of
            // the same stats can be compared by the number shown.
            var plain = Hit(player, rolls.First(d => d.CritMulti == 1));
            Assert.True(plain > 0);
            // A crit roll shows three times the plain roll, to 4 decimal places.
            Assert.Equal(3 * plain, Hit(player, rolls.First(d => d.CritMulti > 1)), 4);
        }

        [Fact]
        public void ResistanceCutsItsOwnElementUpToTheCap()
        {
            using var game = new Game();
            var (player, enemy) = StartRun(game, RunMode.Classic);
            Set(enemy, "Critical Strike Chance", 0);
            Set(enemy, "Physical Damage", 100);
            // Contact damage at run time 0 is the baseline every later case is scaled from.
            var full = Touch(enemy, player);
            Assert.True(full > 0);
            // the run's time strengthens an enemy's hit: 1.4 times after 100 seconds in world 1
            Assert.Equal(1.4 * full, Shown(player, () => enemy.AbilityAction.TryToDealDamageToPlayer(player, 100)), 3);

            Set(player, "+#% to Physical Resistance", 60);
            // 60% resistance leaves 40% of the hit.
            Assert.Equal(0.4 * full, Touch(enemy, player), 3);
            Set(player, "+#% to Physical Resistance", 200);
            // 200% is held at a 95% cap, so 5% gets through.
            Assert.Equal(0.05 * full, Touch(enemy, player), 3);
            Set(player, "+#% to Physical Resistance", -100);
            // Negative resistance is not clamped at 0: -100% doubles the hit.
            Assert.Equal(2 * full, Touch(enemy, player), 3);

            Set(enemy, "Physical Damage", 0);
            Set(enemy, "Fire Damage", 100);
            // With the damage moved wholly to fire, the -100 physical resistance no longer
            // applies, and the same 100 gives the unreduced baseline.
            Assert.Equal(full, Touch(enemy, player), 3);
            Set(player, "+#% to Fire Resistance", 200);
            // Fire resistance has the same 95% cap.
            Assert.Equal(0.05 * full, Touch(enemy, player), 3);
        }

        [Fact]
        public void BlockStopsWholeHitsUpToItsCap()
        {
            using var game = new Game();
            var (player, enemy) = StartRun(game, RunMode.Classic);
            Set(enemy, "Critical Strike Chance", 0);
            // Without block none of 20 contacts may show 0, so a 0 further down can only come from
            // a block.
            Assert.DoesNotContain(0d, Enumerable.Range(0, 20).Select(_ => Touch(enemy, player)));

            // 100% block is capped at 75%.
            Set(player, "+#% Chance to Block Damage", 100);
            // At the 75% cap about 150 of 200 touches are blocked; 120 to 180 leaves room for
            // chance and still rules out blocking every hit.
            var blocked = Enumerable.Range(0, 200).Count(_ => Touch(enemy, player) == 0);
            Assert.InRange(blocked, 120, 180);
        }

        [Fact]
        public void FullAilmentChancesApplyTheirAilmentsAndShockRaisesLaterHits()
        {
            using var game = new Game();
            var (player, enemy) = StartRun(game, RunMode.Classic);
            // Maximum life, which the shock formula below divides the shocking hit by.
            var life = player.StatController.StatsDict["Life"].value;
            Set(enemy, "Critical Strike Chance", 0);
            Set(enemy, "Lightning Damage", 100);
            Set(enemy, "#% Chance to Shock", 100);

            var first = Touch(enemy, player);
            // The first hit leaves the shock tag alone on the player, so no other ailment was
            // applied by it.
            Assert.Equal(new[] { "Shock" }, player.TagController.Tags);
            // A shocked unit takes 10% more, plus up to 50% by the shocking hit's share of its life.
            var shock = 0.1 + 0.5 * Math.Pow(100 / life, 0.4);
            // The second hit, landing on a shocked player, is the first one scaled by 1 + shock,
            // to 2 decimal places.
            Assert.Equal(first * (1 + shock), Touch(enemy, player), 2);

            // Every other ailment chance is set to 100%, so one touch must apply them all.
            foreach (var chance in new[] { "#% Chance to cause Bleeding", "#% Chance to Poison", "#% Chance to Ignite", "#% Chance to Freeze", "#% Chance to Maim on Hit", "#% Chance to Blind on Hit" })
                Set(enemy, chance, 100);
            Touch(enemy, player);
            // Chill is expected alongside Freeze, though no chill chance of its own is set here.
            foreach (var ailment in new[] { "Bleed", "Poison", "Ignite", "Freeze", "Chill", "Maim", "Blind" })
                Assert.Contains(ailment, player.TagController.Tags);
        }

        [Fact]
        public void DiyModeMovesTheSelectedUnitByInput()
        {
            using var game = new Game();
            StartRun(game, RunMode.DIY);
            // DIY mode is expected to have exactly one selected player unit, the one input steers.
            var unit = Players().Single(u => u.Movement.CurrentlySelected);
            var input = game.Get<PlayerInput>();
            var start = unit.transform.position;

            // Holding right for one second of game time must move it between 0.5 and 2 units along
            // x and leave y within 0.01.
            input.Perform("Move", new Vector2(1, 0));
            game.Play(1);
            var moved = unit.transform.position;
            Assert.InRange(moved.x - start.x, 0.5f, 2f);
            Assert.InRange(moved.y - start.y, -0.01f, 0.01f);

            // A zero move input must stop it fully: after another second the position is exactly
            // the same.
            input.Perform("Move", Vector2.zero);
            game.Play(1);
            Assert.Equal(moved, unit.transform.position);
        }

        [Fact]
        public void PartyWipeRestartsTheWaveWithThePartyBack()
        {
            using var game = new Game();
            var state = Scene.GameState;
            var (player, enemy) = StartRun(game, RunMode.Classic);
            // Plays up to 60 seconds until the wave has taken some damage, so that its reset to
            // the maximum can be seen below.
            for (var t = 0; t < 60 && state.WaveDamageRequired >= state.WaveDamageRequiredMax; t++) game.Play(1);
            var wave = state.WaveCount;
            var sanity = state.SanityTime;
            Assert.True(state.WaveDamageRequired < state.WaveDamageRequiredMax);

            // The party's only unit falls: 10 sanity for the death, 30 for the wipe, and the wave starts over.
            Set(enemy, "Physical Damage", 1e6f);
            Touch(enemy, player);
            Assert.True(game.Logged("You still have Sanity! Keep Going!"));
            // Sanity drops by 40, the 10 and the 30 together, while the wave number stays and its
            // required damage is back at the maximum.
            Assert.Equal(sanity - 40, state.SanityTime, 3);
            Assert.Equal(wave, state.WaveCount);
            Assert.Equal(state.WaveDamageRequiredMax, state.WaveDamageRequired);

            // Two more seconds must neither end the run nor leave the player skipped or dead.
            game.Play(2);
            Assert.False(game.Logged("Run ended!"));
            Assert.False(player.skip || player.Damageable.IsDead);
        }

        [Fact]
        public void ACulledEnemyIsDeadAndItsKillCounted()
        {
            using var game = new Game();
            var (player, _) = StartRun(game, RunMode.Classic);
            // Any alive regular enemy serves here; it need not be the one StartRun returned.
            var enemy = Alive(game).First();
            var (kills, counted) = (player.RunTracker.Kills, Scene.GameState.EnemyKills);
            // Maximum life of 1e6 with current life at 3e5 puts the enemy at 30%, under the
            // player's 40% cull.
            Set(enemy, "Life", 1e6f);
            enemy.StatController.StatsDict["Life"].OverrideCurrentValue(3e5);
            Set(player, "Culling Strike", 40);

            // The hit leaves it at about 30% of its life, which a 40% cull takes.
            Assert.True(enemy.Damageable.TryToDealDamage(Snapshots(player, 1)[0]));
            Assert.True(enemy.Damageable.IsDead);
            // The cull sets life to exactly 0 and counts the kill both in the player's RunTracker
            // and in the global EnemyKills.
            Assert.Equal(0, enemy.StatController.StatsDict["Life"].currentValue);
            Assert.Equal(kills + 1, player.RunTracker.Kills);
            Assert.Equal(counted + 1, Scene.GameState.EnemyKills);
        }

        [Fact]
        public void AKillWhileEveryPooledDeathAnimationIsBusyPaysItsGoldAndExperience()
        {
            using var game = new Game();
            var state = Scene.GameState;
            var (player, _) = StartRun(game, RunMode.Classic);
            // Every pooled animation is taken, far from the party so none comes free meanwhile.
            foreach (var busy in Serialized.Get<List<DeathAnimation>>(game.Manager.EnemyManager, "_deathAnimations"))
            {
                // Moved 1000 units along x and activated, each pooled animation reads as in use.
                busy.transform.position = new Vector3(1000, 0, 0);
                busy.gameObject.SetActive(true);
            }
            var enemy = Alive(game).First();
            enemy.transform.position = player.transform.position;
            var (gold, exp) = (state.Gold, state.ExperienceCurrentPerRun);
            // The base physical damage is kept so it can be put back once the snapshot is built.
            var damage = player.StatController.StatsDict["Physical Damage"].baseValue;
            Set(player, "Physical Damage", 1e6f);
            // The snapshot keeps the 1e6 it was built with after the stat is restored, so only
            // this blow carries it.
            var blow = Snapshots(player, 1)[0];
            Set(player, "Physical Damage", (float)damage);

            Hit(enemy, blow);
            Assert.True(enemy.Damageable.IsDead);
            // One second of play must still pay the kill's gold and experience though no death
            // animation was free.
            game.Play(1);
            Assert.True(state.Gold > gold);
            Assert.True(state.ExperienceCurrentPerRun > exp);
        }

        [Fact]
        public void AbilityVisualsOffHidesTheAbilitySprites()
        {
            using var game = new Game();
            // The setting is changed in the menu, before any ability of the run exists.
            game.Get<SettingsManager>().OnAbilityVisualDropdown(1);
            var (player, _) = StartRun(game, RunMode.Classic);
            // Collects the player's ability actions that are active in the scene at the moment of
            // the call.
            AbilityAction[] Cast() => Engine.SceneObjects.Select(o => o.GetComponent<AbilityAction>()).Where(a => a != null && a.gameObject.activeSelf && a.UnitSelf == player).ToArray();
            // Plays up to 60 seconds until the player has cast at least once.
            for (var t = 0; t < 60 && Cast().Length == 0; t++) game.Play(1);
            var shown = Cast();
            Assert.NotEmpty(shown);
            Assert.All(shown, a => Assert.False(a.GetComponent<SpriteRenderer>().enabled));
        }

        [Fact]
        public void PartyWipeKeepsTheEnemiesWorldStats()
        {
            using var game = new Game();
            // Rewards world 2 and then selects world 1, whose asset is read below as worlds[1].
            game.Get<UnlockManager>().RewardThisWorld(2, true);
            game.Get<WorldController>().WorldSelection(1);
            // the world asset is shared by every test's scene: its stat is taken off again at the end
            var crypt = Serialized.Get<World[]>(game.Manager, "worlds")[1];
            // Gives the world one stat, 25 fire resistance, which each enemy of the run should
            // carry.
            Serialized.Set(crypt, "StatSos", new[] { new StatSo { StatId = "+#% to Fire Resistance", StatValue = 25 } });
            try
            {
                var (player, enemy) = StartRun(game, RunMode.Classic);
                var enemies = game.Manager.EnemyManager.EnemyUnits;
                // Every enemy starts the run carrying the world's 25.
                Assert.All(enemies, e => Assert.Equal(25, e.StatController.StatsDict["+#% to Fire Resistance"].value, 3));

                Set(enemy, "Physical Damage", 1e6f);
                Touch(enemy, player);
                Assert.True(game.Logged("You still have Sanity! Keep Going!"));
                // After the wipe every enemy still holds exactly 25, neither lost nor added a
                // second time.
                Assert.All(enemies, e => Assert.Equal(25, e.StatController.StatsDict["+#% to Fire Resistance"].value, 3));
            }
            finally
            {
                // Puts an empty stat array back on the asset even when an assertion has failed.
                Serialized.Set(crypt, "StatSos", new StatSo[0]);
            }
        }

        [Fact]
        public void SwitchingBetweenIdleAndRunningRestartsTheAnimation()
        {
            using var game = new Game();
            StartRun(game, RunMode.DIY);
            var unit = Players().Single(u => u.Movement.CurrentlySelected);
            // Sixteen frames of a second each, so a restart is told from a run that went on.
            var frames = Enumerable.Range(0, 16).Select(_ => new Sprite()).ToArray();
            // Both the idle and the run animation get the same 16 frames over 16 seconds, so the
            // frame index equals the seconds played.
            foreach (var animation in new[] { unit.GetAnimationSoIdle(), unit.GetAnimationSoRun() })
            {
                Serialized.Set(animation, "FrameArray", frames);
                Serialized.Set(animation, "TotalAnimationTime", 16f);
            }
            unit.Visualisation.UpdateUnitVisual();
            var input = game.Get<PlayerInput>();

            // Four seconds of running, one of idle, then 1.5 of running again.
            input.Perform("Move", new Vector2(1, 0));
            game.Play(4);
            input.Perform("Move", Vector2.zero);
            game.Play(1);
            input.Perform("Move", new Vector2(1, 0));
            game.Play(1.5f);
            // Restarted, 1.5 s of running is one or two frames in; carried on, it would be three or more.
            Assert.InRange(Array.IndexOf(frames, unit.Visualisation.SpriteRenderer.sprite), 1, 2);
        }

        [Fact]
        public void MindOverMatterPaysItsShareOfAHitPastTheShield()
        {
            using var game = new Game();
            var (player, enemy) = StartRun(game, RunMode.Classic);
            Set(enemy, "Critical Strike Chance", 0);
            Set(enemy, "Physical Damage", 100);
            Set(enemy, "Chaos Damage", 100);
            // Mana of 1e5 is far above what the hit can take, so mana never runs out during it.
            Set(player, "Mana", 1e5f);
            Set(player, "Mind Over Matter Stat", 50);
            Set(player, "Energy Shield", 10);
            // Both pools are refilled to their new maximums before the hit.
            player.StatController.StatsDict["Mana"].ResetCurrentValue();
            player.StatController.StatsDict["Energy Shield"].ResetCurrentValue();
            var life = player.StatController.StatsDict["Life"];
            var before = life.currentValue;

            // The shield takes 10; mana pays half of the rest, of the chaos part and the other part alike.
            var hit = Touch(enemy, player);
            // 100 physical plus 100 chaos, with no crit and at run time 0, shows as 200.
            Assert.Equal(200, hit, 3);
            // Life loses (200 - 10) / 2 = 95.
            Assert.Equal((hit - 10) / 2, before - life.currentValue, 3);
        }

        [Fact]
        public void EachEventBossKilledPaysItsBonusAndABossMayHaveNoAbility()
        {
            using var game = new Game();
            var (player, enemy) = StartRun(game, RunMode.Classic);
            var enemies = game.Manager.EnemyManager;
            // Past the time limit one comes every 3 seconds, so two can be alive at once.
            enemies.SpawnEventBoss(1);
            enemies.SpawnEventBoss(2);
            // Both spawned event bosses are alive at the same time.
            var bosses = enemies.EnemyUnits.Where(u => u.isEventBoss && !u.skip).ToArray();
            Assert.Equal(2, bosses.Length);
            // A damage of 1e9 lets one snapshot kill each boss.
            Set(player, "Physical Damage", 1e9f);
            foreach (var boss in bosses) Hit(boss, Snapshots(player, 1)[0]);
            // Five seconds let both deaths be handled, and each must log its own defeat.
            game.Play(5);
            Assert.Equal(2, game.Log.Count(l => l.Contains("Event Boss defeated!")));

            var unitSo = enemy.UnitSo;
            var abilities = unitSo.AbilitySo;
            // The unit asset holds an empty ability list for the revive only; finally puts the
            // kept list back even if the revive throws.
            Serialized.Set(unitSo, "AbilitySo", new List<AbilitySo>());
            try
            {
                enemy.ReviveEnemy(unitSo, 1, true, 1);
            }
            finally
            {
                Serialized.Set(unitSo, "AbilitySo", abilities);
            }
            // The revived enemy has no abilities, and the revive did not fail on the empty list.
            Assert.Empty(enemy.AbilityManager.Abilities);
        }

        /// <summary>Starts a run from the menu; returns the party's first unit and an enemy of the run's pool.</summary>
        private static (UnitComponentManager player, UnitComponentManager enemy) StartRun(Game game, RunMode mode)
        {
            // Selects the run mode, prepares the run and plays one second, so the party and the
            // enemy pool exist before they are read.
            var tree = game.Get<PassiveTreeUI>();
            tree.RunModeSelection((int)mode);
            tree.PrepareRun();
            game.Play(1);
            // The first non-skipped player and the first enemy that is neither a boss nor an event
            // boss.
            return (Players().First(u => !u.skip), game.Manager.EnemyManager.EnemyUnits.First(u => !u.isBoss && !u.isEventBoss));
        }

        /// <summary>
        /// All player units in the scene, skipped ones included.
        /// </summary>
        private static UnitComponentManager[] Players() =>
            Engine.SceneObjects.Select(o => o.GetComponent<UnitComponentManager>()).Where(u => u != null && u.isPlayer).ToArray();

        private static UnitComponentManager[] Alive(Game game) =>
            game.Manager.EnemyManager.EnemyUnits.Where(u => !u.skip && !u.isBoss && !u.isEventBoss).ToArray();

        /// <summary>
        /// Overrides the stat on the unit's StatController; tests use it for damage, chances,
        /// resistances and pools alike.
        /// </summary>
        private static void Set(UnitComponentManager unit, string stat, float value) => unit.StatController.OverrideStats(stat, value);

        /// <summary>Fresh damage snapshots of the unit, each built as its AbilityAction builds one.</summary>
        private static Damage[] Snapshots(UnitComponentManager unit, int count)
        {
            _ValsaDex.Scripts.Ability.Ability none = null;
            return Enumerable.Range(0, count).Select(_ => new Damage(unit, ref none)).ToArray();
        }

        /// <summary>
        /// Applies a prebuilt snapshot to the target and returns the number it shows, so crits,
        /// culls and kills are tested without an enemy's contact code.
        /// </summary>
        private static double Hit(UnitComponentManager target, Damage damage) => Shown(target, () => target.Damageable.TryToDealDamage(damage));

        /// <summary>An enemy touching a player: its damage taken afresh from its stats, as at its revive, then dealt as on contact.</summary>
        private static double Touch(UnitComponentManager enemy, UnitComponentManager player)
        {
            // UpdateDamage picks up stats set since the last touch; without it a changed stat
            // would not reach the hit.
            enemy.AbilityAction.UpdateDamage(1);
            // Run time 0 leaves out the scaling that a time of 100 applies as 1.4 in world 1.
            return Shown(player, () => enemy.AbilityAction.TryToDealDamageToPlayer(player, 0));
        }

        /// <summary>The damage number that the hit puts up over the target (0 when none, as for a block).</summary>
        private static double Shown(UnitComponentManager target, Action hit)
        {
            double shown = 0;
            // Damage arrives as a negative amount, so it is negated; only the first nonzero event
            // is kept, so a later life change during the same hit cannot replace the hit's own
            // number.
            Action<double, Color, UnitComponentManager> record = (amount, _, _) => shown = shown == 0 ? -amount : shown;
            // Subscribed for this hit only and removed right after, so no handler builds up across
            // calls.
            target.Damageable.OnLifeModified += record;
            hit();
            target.Damageable.OnLifeModified -= record;
            return shown;
        }
    }
}
