using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.UI;
using Host;
using Steamworks;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// One full run from the menu: pause, waves, kills, the end windows and the automatic next run.
    /// </summary>
    public class RunTests
    {
        [Fact]
        public void RunFromMenuKillsWavesLevelsEndsAndStartsTheNext()
        {
            // Clears in-memory Steam state left by earlier tests before this run.
            InMemorySteam.Reset();
            using var game = new Game();
            var state = Scene.GameState;
            var tree = game.Get<PassiveTreeUI>();
            tree.RunModeSelection((int)RunMode.Classic);
            tree.PrepareRun();
            game.Play(1);
            Assert.False(game.Manager.InMenu);

            var hud = game.Get<HudManager>();
            // Pause toggles. Game time must not move while paused and must move again after the
            // second call.
            hud.Pause();
            var held = state.GameTime;
            game.Play(5);
            Assert.Equal(held, state.GameTime);
            hud.Pause();
            game.Play(1);
            Assert.True(state.GameTime > held);

            int kills = 0, wave = 0;
            // The highest kills and wave seen during the run are checked, not the values read
            // after it ends.
            for (var t = 0; t < 900 && !game.Logged("Run ended!"); t++)
            {
                game.Play(1);
                kills = System.Math.Max(kills, state.EnemyKills);
                wave = System.Math.Max(wave, state.WaveCount);
            }
            Assert.True(game.Logged("Run ended!"));
            Assert.True(kills > 0);
            Assert.True(wave > 1);
            Assert.True(state.Gold > 0);
            Assert.True(state.LevelCurrent > 0);
            Assert.True(game.Logged("Global Level up!"));
            // the new high score's window from the run's level-up, then the run-stat window: cancel closes the newest
            game.Play(1);
            var window = Serialized.Get<ButtonOnClickAction>(game.Get<RunStatController>(), "runStatWindowClose").transform.parent.gameObject;
            var highScore = InformationWindowUI.Instance.gameObject;
            Assert.True(window.activeSelf);
            Assert.True(highScore.activeSelf);
            // Cancel closes only the newest window.
            game.Manager.GetComponent<PlayerInput>().Perform("Cancel");
            Assert.False(window.activeSelf);
            Assert.True(highScore.activeSelf);

            // Waits past GameOverTime, or 2 if it is not set, so the next run starts by itself.
            // That gives two "New run started!" lines: PrepareRun's and the automatic one.
            game.Play(state.GameOverTime > 0 ? (float)state.GameOverTime + 2 : 2);
            Assert.False(game.Manager.InMenu);
            Assert.Equal(2, game.Log.FindAll(l => l == "New run started!").Count);
        }
    }
}
