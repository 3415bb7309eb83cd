using System.IO;
using System.Linq;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.UI;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Save and load through real files in the Game's SaveDir: backups, slots, import/export and
    /// wipes.
    /// </summary>
    public class SaveTests
    {
        [Fact]
        public void RunGoldRunModeAndSettingComeBackAfterSaveAndQuit()
        {
            string saveDir;
            double gold;
            using (var game = new Game())
            {
                saveDir = game.SaveDir;
                var tree = game.Get<PassiveTreeUI>();
                tree.RunModeSelection((int)RunMode.Classic);
                tree.PrepareRun();
                game.Play(30);
                game.Get<HudManager>().EndRun();
                ConfirmationWindowUI.Instance.Confirm();
                game.Play(1);
                Assert.True(game.Manager.InMenu);
                gold = Scene.GameState.Gold;
                Assert.True(gold > 0);

                // Quitting asks for confirmation and writes the main file and an identical backup.
                SetDamageScale(game, 1.5f);
                game.Get<SettingsManager>().ApplicationQuit();
                ConfirmationWindowUI.Instance.Confirm();
                game.Play(1);
                Assert.True(Engine.QuitRequested);
                var main = File.ReadAllText(Path.Combine(saveDir, "SaveFile_Slot1_Auto.json"));
                Assert.DoesNotContain("Path Of Survivors", main);
                Assert.Equal(main, File.ReadAllText(Path.Combine(saveDir, "SaveFile_Slot1_Auto_Backup.json")));
            }

            // GameState is static, so it is reset here. 1.5 after loading can then only come from
            // the file.
            Scene.GameState.DamageScale = 1;
            using (var again = new Game(saveDir))
            {
                Assert.True(again.Logged("Game Save loaded!"));
                Assert.Equal(gold, Scene.GameState.Gold);
                Assert.Equal(1.5f, Scene.GameState.DamageScale);
                Assert.Equal((int)RunMode.Classic, again.Get<PassiveTreeUI>().CurrentMode);
            }
        }

        [Fact]
        public void DamagedMainFileFallsBackToItsBackupAndALoneBackupIsRestored()
        {
            string saveDir;
            using (var game = new Game())
            {
                saveDir = game.SaveDir;
                SetDamageScale(game, 1.5f);
                game.Get<SaveLoadManager>().Save();
                Assert.True(game.Logged("Game saved"));
            }
            var main = Path.Combine(saveDir, "SaveFile_Slot1_Auto.json");
            var text = File.ReadAllText(main);
            // Cutting the file in half makes it fail to load, which forces the backup.
            File.WriteAllText(main, text.Substring(0, text.Length / 2));

            using (var again = new Game(saveDir))
            {
                Assert.True(again.Logged("Failed to load saved data!"));
                Assert.True(again.Logged("Backup save file loaded!"));
                Assert.False(again.Logged("Failed to load backup"));
                Assert.Equal(1.5f, Scene.GameState.DamageScale);
            }

            // With the main file gone, the backup must load and the main file must be written
            // again from it.
            File.Delete(main);
            Scene.GameState.DamageScale = 1;
            using (var third = new Game(saveDir))
            {
                Assert.True(third.Logged("Backup save file loaded!"));
                Assert.False(third.Logged("New Save loaded!"));
                Assert.Equal(1.5f, Scene.GameState.DamageScale);
                Assert.True(File.Exists(main));
            }
        }

        [Fact]
        public void ANewGameAfterEverySlotFailsToLoadLeavesSlotOneAlone()
        {
            string saveDir;
            using (var game = new Game())
            {
                saveDir = game.SaveDir;
                game.Get<SaveLoadManager>().Save();
            }
            var main = Path.Combine(saveDir, "SaveFile_Slot1_Auto.json");
            // Both slot-1 files fail to load, so a new save starts in slot 2 and slot 1's files
            // are left untouched.
            File.WriteAllText(main, "damaged");
            File.WriteAllText(Path.Combine(saveDir, "SaveFile_Slot1_Auto_Backup.json"), "damaged");

            using var again = new Game(saveDir);
            Assert.True(again.Logged("New Save loaded!"));
            again.Get<SaveLoadManager>().Save();
            Assert.Equal("damaged", File.ReadAllText(main));
            Assert.Equal(ESaveSlot.Slot2, again.Get<SaveLoadManager>().currentSaveSlot);
        }

        [Fact]
        public void ExportedSlotImportsIntoAnotherSlotAndAGarbledStringIsRefused()
        {
            using var game = new Game();
            var saves = game.Get<SaveLoadManager>();
            SetDamageScale(game, 1.5f);
            saves.Save();
            Slot(game, ESaveSlot.Slot1).Export();
            var exported = GUIUtility.systemCopyBuffer;
            Assert.True(game.Logged("Copied to clipboard"));

            // Changing and saving slot 1 after the import must not alter slot 2's copy, which
            // still loads 1.5.
            Import(game, ESaveSlot.Slot2, exported);
            Assert.Contains("Total Play Time", Slot(game, ESaveSlot.Slot2).statusText.text);
            SetDamageScale(game, 1.2f);
            saves.Save();
            LoadSlot(game, ESaveSlot.Slot2);
            Assert.Equal(ESaveSlot.Slot2, saves.currentSaveSlot);
            Assert.Equal(1.5f, Scene.GameState.DamageScale);

            // Replacing the first 10 characters must be refused, with no file written and no state
            // held for slot 3.
            Import(game, ESaveSlot.Slot3, "garbled" + exported.Substring(10));
            Assert.True(game.Logged("Imported text is corrupted"));
            Assert.False(File.Exists(Path.Combine(game.SaveDir, "SaveFile_Slot3_Auto.json")));
            Assert.Null(saves.SavedStateThree);
        }

        [Fact]
        public void MostRecentSlotLoadsAtStartSlotsLoadAndWipe()
        {
            string saveDir;
            using (var first = new Game())
            {
                saveDir = first.SaveDir;
                SetDamageScale(first, 1.5f);
                first.Get<SaveLoadManager>().Save();
                // Loading an unused slot starts from default settings, so the scale is 1.
                LoadSlot(first, ESaveSlot.Slot2);
                Assert.Equal(1f, Scene.GameState.DamageScale);
                Assert.Contains("[Active]", Slot(first, ESaveSlot.Slot2).statusText.text);
                Assert.Contains("Total Play Time", Slot(first, ESaveSlot.Slot1).statusText.text);
            }

            // 0 is a value neither slot holds, so reading 1 proves the most recently used slot 2
            // loaded at start.
            Scene.GameState.DamageScale = 0;
            using var game = new Game(saveDir);
            var saves = game.Get<SaveLoadManager>();
            Assert.Equal(ESaveSlot.Slot2, saves.currentSaveSlot);
            Assert.Equal(1f, Scene.GameState.DamageScale);
            LoadSlot(game, ESaveSlot.Slot1);
            Assert.Equal(ESaveSlot.Slot1, saves.currentSaveSlot);
            Assert.Equal(1.5f, Scene.GameState.DamageScale);

            // A wipe keeps a Wiped_ copy, removes both files and shows the slot as new.
            Wipe(game, ESaveSlot.Slot2);
            Assert.Single(Directory.GetFiles(saveDir, "Wiped_SaveFile_Slot2_Auto*.json"));
            Assert.False(File.Exists(Path.Combine(saveDir, "SaveFile_Slot2_Auto.json")));
            Assert.False(File.Exists(Path.Combine(saveDir, "SaveFile_Slot2_Auto_Backup.json")));
            Assert.Contains("[NEW]", Slot(game, ESaveSlot.Slot2).statusText.text);

            // Wiping the active slot replaces the SaveLoadManager and starts a new save without an
            // error.
            Wipe(game, ESaveSlot.Slot1);
            Assert.NotSame(saves, game.Get<SaveLoadManager>());
            Assert.True(game.Logged("New Save loaded!"));
            Assert.Equal(1f, Scene.GameState.DamageScale);
            Assert.False(game.Logged("A Game Breaking Error Has Occured!"));
        }

        /// <summary>The damage slider moved by the player: its value and the handler it is wired to.</summary>
        private static void SetDamageScale(Game game, float value)
        {
            var settings = game.Get<SettingsManager>();
            Serialized.Get<Slider>(settings, "damageSlider").value = value;
            settings.OnDamageSlider(value);
        }

        /// <summary>
        /// Includes inactive children; exactly one SaveSlotUI per slot is expected.
        /// </summary>
        private static SaveSlotUI Slot(Game game, ESaveSlot slot) =>
            game.Get<SettingsManager>().GetComponentsInChildren<SaveSlotUI>(true).Single(s => s.slot == slot);

        /// <summary>
        /// A load asks two confirmations, and one step is needed to apply it. Wipe works the same
        /// way.
        /// </summary>
        private static void LoadSlot(Game game, ESaveSlot slot)
        {
            Slot(game, slot).Load();
            ConfirmationWindowUI.Instance.Confirm();
            ConfirmationWindowUI.Instance.Confirm();
            game.Play(1);
        }

        private static void Wipe(Game game, ESaveSlot slot)
        {
            Slot(game, slot).Wipe();
            ConfirmationWindowUI.Instance.Confirm();
            ConfirmationWindowUI.Instance.Confirm();
            game.Play(1);
        }

        /// <summary>The import window: the pasted text, its confirm button, then the answers to the questions.</summary>
        private static void Import(Game game, ESaveSlot slot, string text)
        {
            var settings = game.Get<SettingsManager>();
            Slot(game, slot).Import();
            // Last is the window Import just opened.
            var window = settings.GetComponentsInChildren<TextInputController>(true).Last();
            Serialized.Get<TMP_InputField>(window, "inputField").text = text;
            window.OnConfirm();
            ConfirmationWindowUI.Instance.Confirm();
            ConfirmationWindowUI.Instance.Confirm();
            game.Play(1);
        }
    }
}
