using System.IO;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewGameReachesMenuAutosavesAndLoadsOnNextStart()
        {
            string saveDir;
            using (var game = new Game())
            {
                saveDir = game.SaveDir;
                game.Play(61);
                Assert.True(game.Manager.InMenu);
                Assert.True(game.Logged("New Save loaded!"));
                Assert.False(game.Logged("A Game Breaking Error Has Occured!"));
                Assert.True(File.Exists(Path.Combine(saveDir, "SaveFile_Slot1_Auto.json")));
            }

            // Reopening the same save directory must load the autosave written above instead of
            // creating a new save.
            using (var again = new Game(saveDir))
            {
                Assert.True(again.Logged("Game Save loaded!"));
                Assert.False(again.Logged("New Save loaded!"));
                Assert.False(again.Logged("A Game Breaking Error Has Occured!"));
            }
        }
    }
}
