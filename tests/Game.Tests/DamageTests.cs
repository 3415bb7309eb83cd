using System;
using System.Linq;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.PassiveTree;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>The damage rules a run rests on, through a started run's own units; and the DIY move and party wipe of a run.</summary>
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
            Assert.All(Snapshots(enemy, 50), d => Assert.Equal(1, d.CritMulti));

            // 50 base with 100% increased is 100, capped at 90.
            Set(enemy, "Critical Strike Chance", 50);
            Set(enemy, "#% increased Critical Strike Chance", 100);
            var rolls = Snapshots(enemy, 200);
            Assert.All(rolls, d => Assert.True(d.CritMulti == 1 || Math.Abs(d.CritMulti - 3) < 1e-6));
            Assert.InRange(rolls.Count(d => d.CritMulti > 1), 160, 199);

            var plain = Hit(player, rolls.First(d => d.CritMulti == 1));
            Assert.True(plain > 0);
            Assert.Equal(3 * plain, Hit(player, rolls.First(d => d.CritMulti > 1)), 4);
        }

        [Fact]
        public void ResistanceCutsItsOwnElementUpToTheCap()
        {
            using var game = new Game();
            var (player, enemy) = StartRun(game, RunMode.Classic);
            Set(enemy, "Critical Strike Chance", 0);
            Set(enemy, "Physical Damage", 100);
            var full = Touch(enemy, player);
            Assert.True(full > 0);

            Set(player, "+#% to Physical Resistance", 60);
            Assert.Equal(0.4 * full, Touch(enemy, player), 3);
            Set(player, "+#% to Physical Resistance", 200);
            Assert.Equal(0.05 * full, Touch(enemy, player), 3);
            Set(player, "+#% to Physical Resistance", -100);
            Assert.Equal(2 * full, Touch(enemy, player), 3);

            Set(enemy, "Physical Damage", 0);
            Set(enemy, "Fire Damage", 100);
            Assert.Equal(full, Touch(enemy, player), 3);
            Set(player, "+#% to Fire Resistance", 200);
            Assert.Equal(0.05 * full, Touch(enemy, player), 3);
        }

        [Fact]
        public void BlockStopsWholeHitsUpToItsCap()
        {
            using var game = new Game();
            var (player, enemy) = StartRun(game, RunMode.Classic);
            Set(enemy, "Critical Strike Chance", 0);
            Assert.DoesNotContain(0d, Enumerable.Range(0, 20).Select(_ => Touch(enemy, player)));

            // 100% block is capped at 75%.
            Set(player, "+#% Chance to Block Damage", 100);
            var blocked = Enumerable.Range(0, 200).Count(_ => Touch(enemy, player) == 0);
            Assert.InRange(blocked, 120, 180);
        }

        [Fact]
        public void FullAilmentChancesApplyTheirAilmentsAndShockRaisesLaterHits()
        {
            using var game = new Game();
            var (player, enemy) = StartRun(game, RunMode.Classic);
            var life = player.StatController.StatsDict["Life"].value;
            Set(enemy, "Critical Strike Chance", 0);
            Set(enemy, "Lightning Damage", 100);
            Set(enemy, "#% Chance to Shock", 100);

            var first = Touch(enemy, player);
            Assert.Equal(new[] { "Shock" }, player.TagController.Tags);
            // A shocked unit takes 10% more, plus up to 50% by the shocking hit's share of its life.
            var shock = 0.1 + 0.5 * Math.Pow(100 / life, 0.4);
            Assert.Equal(first * (1 + shock), Touch(enemy, player), 2);

            foreach (var chance in new[] { "#% Chance to cause Bleeding", "#% Chance to Poison", "#% Chance to Ignite", "#% Chance to Freeze", "#% Chance to Maim on Hit", "#% Chance to Blind on Hit" })
                Set(enemy, chance, 100);
            Touch(enemy, player);
            foreach (var ailment in new[] { "Bleed", "Poison", "Ignite", "Freeze", "Chill", "Maim", "Blind" })
                Assert.Contains(ailment, player.TagController.Tags);
        }

        [Fact]
        public void DiyModeMovesTheSelectedUnitByInput()
        {
            using var game = new Game();
            StartRun(game, RunMode.DIY);
            var unit = Players().Single(u => u.Movement.CurrentlySelected);
            var input = game.Get<PlayerInput>();
            var start = unit.transform.position;

            input.Perform("Move", new Vector2(1, 0));
            game.Play(1);
            var moved = unit.transform.position;
            Assert.InRange(moved.x - start.x, 0.5f, 2f);
            Assert.InRange(moved.y - start.y, -0.01f, 0.01f);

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
            for (var t = 0; t < 60 && state.WaveDamageRequired >= state.WaveDamageRequiredMax; t++) game.Play(1);
            var wave = state.WaveCount;
            var sanity = state.SanityTime;
            Assert.True(state.WaveDamageRequired < state.WaveDamageRequiredMax);

            // The party's only unit falls: 10 sanity for the death, 30 for the wipe, and the wave starts over.
            Set(enemy, "Physical Damage", 1e6f);
            Touch(enemy, player);
            Assert.True(game.Logged("You still have Sanity! Keep Going!"));
            Assert.Equal(sanity - 40, state.SanityTime, 3);
            Assert.Equal(wave, state.WaveCount);
            Assert.Equal(state.WaveDamageRequiredMax, state.WaveDamageRequired);

            game.Play(2);
            Assert.False(game.Logged("Run ended!"));
            Assert.False(player.skip || player.Damageable.IsDead);
        }

        /// <summary>Starts a run from the menu; returns the party's first unit and an enemy of the run's pool.</summary>
        private static (UnitComponentManager player, UnitComponentManager enemy) StartRun(Game game, RunMode mode)
        {
            var tree = game.Get<PassiveTreeUI>();
            tree.RunModeSelection((int)mode);
            tree.PrepareRun();
            game.Play(1);
            return (Players().First(u => !u.skip), game.Manager.EnemyManager.EnemyUnits.First(u => !u.isBoss && !u.isEventBoss));
        }

        private static UnitComponentManager[] Players() =>
            Engine.SceneObjects.Select(o => o.GetComponent<UnitComponentManager>()).Where(u => u != null && u.isPlayer).ToArray();

        private static void Set(UnitComponentManager unit, string stat, float value) => unit.StatController.OverrideStats(stat, value);

        /// <summary>Fresh damage snapshots of the unit, each built as its AbilityAction builds one.</summary>
        private static Damage[] Snapshots(UnitComponentManager unit, int count)
        {
            _ValsaDex.Scripts.Ability.Ability none = null;
            return Enumerable.Range(0, count).Select(_ => new Damage(unit, ref none)).ToArray();
        }

        private static double Hit(UnitComponentManager target, Damage damage) => Shown(target, () => target.Damageable.TryToDealDamage(damage));

        /// <summary>An enemy touching a player: its damage taken afresh from its stats, as at its revive, then dealt as on contact.</summary>
        private static double Touch(UnitComponentManager enemy, UnitComponentManager player)
        {
            enemy.AbilityAction.UpdateDamage(1);
            return Shown(player, () => enemy.AbilityAction.TryToDealDamageToPlayer(player, 0));
        }

        /// <summary>The damage number that the hit puts up over the target (0 when none, as for a block).</summary>
        private static double Shown(UnitComponentManager target, Action hit)
        {
            double shown = 0;
            Action<double, Color, UnitComponentManager> record = (amount, _, _) => shown = shown == 0 ? -amount : shown;
            target.Damageable.OnLifeModified += record;
            hit();
            target.Damageable.OnLifeModified -= record;
            return shown;
        }
    }
}
