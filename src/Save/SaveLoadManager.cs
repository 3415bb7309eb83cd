using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Steam;
using _ValsaDex.Scripts.UI;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace _ValsaDex.Scripts.Save
{
    public class SaveLoadManager : MonoBehaviour
    {
        private float _autoSaveInterval = 60.0f;
        private List<ISaveable> _saveHandlers = new List<ISaveable>();
        private float _timeUntilNextAutoSave = 60.0f;

        public ESaveSlot currentSaveSlot = ESaveSlot.None;

        private GameManager _gameManager;

        private SteamHelper _steamHelper;
        private bool _isBackupAvailable;
        
        public SaveGameState SavedState { get; private set; }
        public SaveGameState SavedStateOne { get; private set; }
        public SaveGameState SavedStateTwo { get; private set; }
        public SaveGameState SavedStateThree { get; private set; }
        public event Action OnUpdateSaveSlotInfo;
        public bool IsNewGame { get; private set; } = false;
        private bool _wipingSave = false;
        private bool _gameLoaded = false;

        /// <summary>
        /// Resolves only System.String. Any other type name throws SerializationException, which
        /// the load paths catch and treat as a damaged file.
        /// </summary>
        private sealed class StringOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(string).FullName)
                {
                    return typeof(string);
                }
                throw new SerializationException("Unexpected type in save data: " + typeName);
            }
        }

        public void Init(GameManager gameManager, SteamHelper steamHelper)
        {
            _gameManager = gameManager;
            _steamHelper = steamHelper;
            
            //initiate steam
            _steamHelper.Init();
            
            SavedState = new SaveGameState();
            // Only Auto saves count here. A folder holding only backups is still reported as a new
            // game, which leads into the restore branch below.
            IsNewGame = !DoesAnySaveExist(ESaveType.Auto);
            _isBackupAvailable = DoesAnyBackupSaveExist(ESaveType.Auto);
            //cant load, new game
            if (IsNewGame)
            {
                if (_isBackupAvailable)
                {
                    ESaveSlot backupSaveSlot = GetFirstBackupSaveFile(ESaveType.Auto);
                    // The backup is copied over the main file first, so the slot has a main file
                    // again for later existence checks and saves.
                    File.Copy(GetFilePathBackup(backupSaveSlot, ESaveType.Auto), GetFilePath(backupSaveSlot, ESaveType.Auto), true);
                    RequestBackupLoad(backupSaveSlot, ESaveType.Auto);
                    // Returning here skips the welcome messages and the new-slot pick that a true
                    // first start gets.
                    return;
                }
                
                GlobalMessageManager.Instance.Show("Welcome to the game!", 15f);
                GlobalMessageManager.Instance.Show("I hope you have fun!", 15f);
                RequestLoad(ESaveSlot.None, ESaveType.Auto);
            }
            else //can load
            {
                // Fills SavedStateOne to SavedStateThree. These feed the most-recent comparison
                // and the slot info shown to the player.
                RequestLoadOnAll(ESaveType.Auto);
                
                //load most recent saved game
                var elapsedSeconds1 = SavedStateOne != null
                    ? (DateTime.UtcNow - SavedStateOne.lastSaveDateUTC).TotalSeconds : double.MaxValue;
                var elapsedSeconds2 = SavedStateTwo != null
                    ? (DateTime.UtcNow - SavedStateTwo.lastSaveDateUTC).TotalSeconds : double.MaxValue;
                var elapsedSeconds3 = SavedStateThree != null
                    ? (DateTime.UtcNow - SavedStateThree.lastSaveDateUTC).TotalSeconds : double.MaxValue;
                // A slot with no loaded state gets double.MaxValue, so any loaded slot beats it.
                // The checks run in order and a later tie overwrites an earlier one. For example,
                // slot 1 saved 120 s ago and slot 2 saved 30 s ago gives Slot2. If all three are
                // null, all are MaxValue and Slot3 wins.
                ESaveSlot recentSaveSlot = ESaveSlot.Slot1;
                if (elapsedSeconds1 <= elapsedSeconds2 && elapsedSeconds1 <= elapsedSeconds3)
                {
                    recentSaveSlot = ESaveSlot.Slot1;
                }
                if (elapsedSeconds2 <= elapsedSeconds1 && elapsedSeconds2 <= elapsedSeconds3)
                {
                    recentSaveSlot = ESaveSlot.Slot2;
                }
                if (elapsedSeconds3 <= elapsedSeconds1 && elapsedSeconds3 <= elapsedSeconds2)
                {
                    recentSaveSlot = ESaveSlot.Slot3;
                }
                RequestLoad(recentSaveSlot, ESaveType.Auto);
            }
        }

        /// <summary>
        /// Autosave runs only once SavedState exists. The timer is reset to the full interval, not
        /// carried over, so a long frame does not shorten the next wait.
        /// </summary>
        private void Update()
        {
            if (SavedState == null)
            {
                return;
            }

            _timeUntilNextAutoSave -= Time.deltaTime;
            if (_timeUntilNextAutoSave > 0)
            {
                return;
            }
            _timeUntilNextAutoSave = _autoSaveInterval;
            RequestSave(currentSaveSlot, ESaveType.Auto);
        }
        
        /// <summary>
        /// All three guards must pass before anything is written. The game must have reported
        /// loaded, a real slot must be chosen, and no wipe, import or slot switch may be in
        /// progress.
        /// </summary>
        private void RequestSave(ESaveSlot slot, ESaveType saveType)
        {
            if (!_gameLoaded)
            {
                return;
            }
            
            if (slot == ESaveSlot.None) //skip saving
            {
                return;
            }

            if (_wipingSave)
            {
                return;
            }
            
            string savePath = GetFilePath(slot, saveType);
            string saveBackupPath = GetFilePathBackup(slot, saveType);
            SaveGameState newState = new SaveGameState();
            try
            {
                // Existence is checked before any handler runs or file is touched, so the backup
                // decision reflects the files as they were before this save.
                var doesSaveExist = DoesSaveExist(slot, saveType);
                var doesBackupSaveExist = DoesBackupSaveExist(slot, saveType);
                // Null entries are skipped, so a destroyed handler that was never removed does not
                // stop the save.
                for (int i = 0; i < _saveHandlers.Count; i++)
                {
                    var saveHandler = _saveHandlers[i];
                    if (saveHandler == null)
                    {
                        continue;
                    }
                    saveHandler.PrepareForSave(newState);
                }
                
                //create save backup
                if (doesSaveExist && doesBackupSaveExist != false)
                {
                    var currentSave = File.ReadAllText(savePath);
                    var currentSaveBackup = File.ReadAllText(saveBackupPath);
                    if (currentSave != currentSaveBackup) //do not copy if nothing changed
                    {
                        File.Copy(savePath, saveBackupPath, true);
                    }
                }
                else if (doesSaveExist)
                {
                    File.Copy(savePath, saveBackupPath, true);
                }
                
                // Stored format is indented JSON, serialized as a string by BinaryFormatter, then
                // base64-encoded. The load path undoes these steps in reverse.
                string saveData = JsonConvert.SerializeObject(newState, Formatting.Indented);
                BinaryFormatter bf = new BinaryFormatter();
                MemoryStream memoryStream = new MemoryStream();
                bf.Serialize(memoryStream, saveData);
                string base64 = Convert.ToBase64String(memoryStream.ToArray());
                
                File.WriteAllText(savePath, base64);
                // After a successful write the backup is made identical to the new main file.
                File.Copy(savePath, saveBackupPath, true);
                GlobalMessageManager.Instance.Show("Game saved", 5f);
                
                //sync to steam
                _steamHelper.CloudSave(saveData);
            }
            catch (Exception ex)
            {
                // The catch first logs, then copies the backup over the main file.
                Debug.LogError("RequestSave " + ex);

                //restore save backup
                File.Copy(saveBackupPath, savePath, true);
                GlobalMessageManager.Instance.Show("Game failed to save!\nRestoring save backup!", 30f);
            }
            // These run after both success and failure, so the in-memory state and slot always
            // move to what the handlers just produced.
            currentSaveSlot = slot;
            SavedState = newState;
        }

        /// <summary>
        /// Passing None starts a fresh game instead of reading a file.
        /// </summary>
        private void RequestLoad(ESaveSlot slot, ESaveType saveType)
        {
            if (slot == ESaveSlot.None)
            {
                // Picks the first slot, in enum order, that has no Auto save file. If every slot
                // is taken, currentSaveSlot keeps its previous value.
                foreach (var saveSlot in Enum.GetValues(typeof(ESaveSlot)))
                {
                    var newSaveSlot = (ESaveSlot) saveSlot;
                    if (newSaveSlot == ESaveSlot.None) //choose an actual save slot
                    {
                        continue;
                    }

                    var doesSaveExist = DoesSaveExist(newSaveSlot, ESaveType.Auto);
                    if (doesSaveExist) //save taken
                    {
                        continue;
                    }

                    currentSaveSlot = newSaveSlot;
                    break;
                }
                IsNewGame = true;
                GlobalMessageManager.Instance.Show("New Save loaded!", 5f);
                return;
            }

            string saveFilePath = GetFilePath(slot, saveType);
            currentSaveSlot = slot;
            // Resets the timer so the first autosave comes a full interval after loading, not
            // right away.
            _timeUntilNextAutoSave = _autoSaveInterval;
            
            try
            {
                string json = File.ReadAllText(saveFilePath);
                // Files containing this marker text are read as plain JSON. Anything else is taken
                // as base64 of a BinaryFormatter-serialized string that holds the JSON.
                if (!json.Contains("Path Of Survivors"))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    // The binder must be set before Deserialize, so that a payload naming any type
                    // other than string fails instead of being built.
                    bf.Binder = new StringOnlyBinder();
                    var bytes = Convert.FromBase64String(json);
                    MemoryStream memoryStream = new MemoryStream(bytes);
                    var decodedJson = (string) bf.Deserialize(memoryStream);
                    SavedState = JsonConvert.DeserializeObject<SaveGameState>(decodedJson);
                }
                else
                {
                    SavedState = JsonConvert.DeserializeObject<SaveGameState>(json);
                }
                GlobalMessageManager.Instance.Show("Game Save loaded!", 5f);
                
                //sync to steam
                _steamHelper.CloudRead();
            }
            catch (Exception ex)
            {
                Debug.LogError("RequestLoad " + ex);
                GlobalMessageManager.Instance.Show("Failed to load saved data!", 5f);
                // Falls back to the backup only when Init found a backup in some slot. Otherwise a
                // fresh game is started.
                if (_isBackupAvailable)
                {
                    RequestBackupLoad(slot, saveType);
                }
                else
                {
                    GlobalMessageManager.Instance.Show("No backup saved data found!", 5f);
                    RequestLoad(ESaveSlot.None, ESaveType.Auto);
                }
            }
        }
        
        /// <summary>
        /// All three states are cleared first, so a slot whose file and backup both fail to load
        /// stays null. That null is what the import prompts and the slot switch check.
        /// </summary>
        private void RequestLoadOnAll(ESaveType saveType)
        {
            SavedStateOne = null;
            SavedStateTwo = null;
            SavedStateThree = null;
            
            #region Slot1
            //slot 1 load
            if (DoesSaveExist(ESaveSlot.Slot1, saveType))
            {
                var saveSlot = ESaveSlot.Slot1;
                string saveFilePath = GetFilePath(saveSlot, saveType);
                try
                {
                    string json = File.ReadAllText(saveFilePath);
                    if (!json.Contains("Path Of Survivors")) //json broken, use binary
                    {
                        BinaryFormatter bf = new BinaryFormatter();
                        bf.Binder = new StringOnlyBinder();
                        var bytes = Convert.FromBase64String(json);
                        MemoryStream memoryStream = new MemoryStream(bytes);
                        var decodedJson = (string) bf.Deserialize(memoryStream);
                        SavedStateOne = JsonConvert.DeserializeObject<SaveGameState>(decodedJson);
                    }
                    else
                    {
                        SavedStateOne = JsonConvert.DeserializeObject<SaveGameState>(json);
                        // IsNewGame is cleared only on the plain-JSON and backup paths. The binary
                        // path leaves it unchanged.
                        IsNewGame = false;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("RequestLoadOnAll Slot 1" + ex);
                    GlobalMessageManager.Instance.Show("Failed to load saved data on Slot 1!", 5f);

                    if (DoesBackupSaveExist(saveSlot, saveType))
                    {
                        saveFilePath = GetFilePathBackup(saveSlot, saveType);
                        try
                        {
                            string json = File.ReadAllText(saveFilePath);
                            SavedStateOne = JsonConvert.DeserializeObject<SaveGameState>(ReadSaveText(json));
                            IsNewGame = false;
                        }
                        catch (Exception ex2)
                        {
                            Debug.LogError("RequestBackupLoadOnAllSlot1 " + ex2);
                            GlobalMessageManager.Instance.Show("Failed to load backup saved data on Slot 1!", 5f);
                        }
                    }
                }
            }
            #endregion
            
            #region Slot2
            //slot 2 load
            if (DoesSaveExist(ESaveSlot.Slot2, saveType))
            {
                var saveSlot = ESaveSlot.Slot2;
                string saveFilePath = GetFilePath(saveSlot, saveType);
                try
                {
                    string json = File.ReadAllText(saveFilePath);
                    if (!json.Contains("Path Of Survivors")) //json broken, use binary
                    {
                        BinaryFormatter bf = new BinaryFormatter();
                        bf.Binder = new StringOnlyBinder();
                        var bytes = Convert.FromBase64String(json);
                        MemoryStream memoryStream = new MemoryStream(bytes);
                        var decodedJson = (string) bf.Deserialize(memoryStream);
                        SavedStateTwo = JsonConvert.DeserializeObject<SaveGameState>(decodedJson);
                    }
                    else
                    {
                        SavedStateTwo = JsonConvert.DeserializeObject<SaveGameState>(json);
                        IsNewGame = false;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("RequestLoadOnAll Slot 2" + ex);
                    GlobalMessageManager.Instance.Show("Failed to load saved data on Slot 2!", 5f);

                    if (DoesBackupSaveExist(saveSlot, saveType))
                    {
                        saveFilePath = GetFilePathBackup(saveSlot, saveType);
                        try
                        {
                            string json = File.ReadAllText(saveFilePath);
                            SavedStateTwo = JsonConvert.DeserializeObject<SaveGameState>(ReadSaveText(json));
                            IsNewGame = false;
                        }
                        catch (Exception ex2)
                        {
                            Debug.LogError("RequestBackupLoadOnAllSlot2 " + ex2);
                            GlobalMessageManager.Instance.Show("Failed to load backup saved data on Slot 2!", 5f);
                        }
                    }
                }
            }
            #endregion
            
            #region Slot3
            //slot 3 load
            if (DoesSaveExist(ESaveSlot.Slot3, saveType))
            {
                var saveSlot = ESaveSlot.Slot3;
                string saveFilePath = GetFilePath(saveSlot, saveType);
                try
                {
                    string json = File.ReadAllText(saveFilePath);
                    if (!json.Contains("Path Of Survivors")) //json broken, use binary
                    {
                        BinaryFormatter bf = new BinaryFormatter();
                        bf.Binder = new StringOnlyBinder();
                        var bytes = Convert.FromBase64String(json);
                        MemoryStream memoryStream = new MemoryStream(bytes);
                        var decodedJson = (string) bf.Deserialize(memoryStream);
                        SavedStateThree = JsonConvert.DeserializeObject<SaveGameState>(decodedJson);
                    }
                    else
                    {
                        SavedStateThree = JsonConvert.DeserializeObject<SaveGameState>(json);
                        IsNewGame = false;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("RequestLoadOnAll Slot 3" + ex);
                    GlobalMessageManager.Instance.Show("Failed to load saved data on Slot 3!", 5f);

                    if (DoesBackupSaveExist(saveSlot, saveType))
                    {
                        saveFilePath = GetFilePathBackup(saveSlot, saveType);
                        try
                        {
                            string json = File.ReadAllText(saveFilePath);
                            SavedStateThree = JsonConvert.DeserializeObject<SaveGameState>(ReadSaveText(json));
                            IsNewGame = false;
                        }
                        catch (Exception ex2)
                        {
                            Debug.LogError("RequestBackupLoadOnAllSlot3 " + ex2);
                            GlobalMessageManager.Instance.Show("Failed to load backup saved data on Slot 3!", 5f);
                        }
                    }
                }
            }
            #endregion
        }
        
        /// <summary>
        /// Text of a save file as JSON: plain JSON as it is, else the base64 of a
        /// BinaryFormatter-serialized string, as RequestSave writes it.
        /// </summary>
        private static string ReadSaveText(string text)
        {
            if (text.Contains("Path Of Survivors"))
            {
                return text;
            }
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new StringOnlyBinder();
            return (string) bf.Deserialize(new MemoryStream(Convert.FromBase64String(text)));
        }

        /// <summary>
        /// Reads the backup, a copy of the main file. If that fails it starts a fresh game, so
        /// loading always ends with some state.
        /// </summary>
        private void RequestBackupLoad(ESaveSlot slot, ESaveType saveType)
        {
            string saveFilePath = GetFilePathBackup(slot, saveType);
            currentSaveSlot = slot;
            _timeUntilNextAutoSave = _autoSaveInterval;

            try
            {
                string json = File.ReadAllText(saveFilePath);
                SavedState = JsonConvert.DeserializeObject<SaveGameState>(ReadSaveText(json));
                IsNewGame = false;
                GlobalMessageManager.Instance.Show("Backup save file loaded!", 10f);
            }
            catch (Exception ex)
            {
                Debug.LogError("RequestBackupLoad " + ex);
                GlobalMessageManager.Instance.Show("Failed to load backup saved data!", 5f);
                RequestLoad(ESaveSlot.None, ESaveType.Auto);
            }
        }

        /// <summary>
        /// Duplicates are ignored, so each handler's PrepareForSave runs once per save.
        /// </summary>
        public void RegisterHandler(ISaveable handler)
        {
            if (_saveHandlers.Contains(handler))
            {
                return;
            }

            _saveHandlers.Add(handler);
        }
        
        private bool DoesSaveExist(ESaveSlot slot, ESaveType saveType)
        {
            return File.Exists(GetFilePath(slot, saveType));
        }
        
        private bool DoesAnySaveExist(ESaveType saveType)
        {
            bool doesSaveExistSlot1 = File.Exists(GetFilePath(ESaveSlot.Slot1, saveType));
            bool doesSaveExistSlot2 = File.Exists(GetFilePath(ESaveSlot.Slot2, saveType));
            bool doesSaveExistSlot3 = File.Exists(GetFilePath(ESaveSlot.Slot3, saveType));
            return doesSaveExistSlot1 || doesSaveExistSlot2 || doesSaveExistSlot3;
        }
        
        private bool DoesBackupSaveExist(ESaveSlot slot, ESaveType saveType)
        {
            return File.Exists(GetFilePathBackup(slot, saveType));
        }
        
        private bool DoesAnyBackupSaveExist(ESaveType saveType)
        {
            bool doesSaveExistSlot1 = File.Exists(GetFilePathBackup(ESaveSlot.Slot1, saveType));
            bool doesSaveExistSlot2 = File.Exists(GetFilePathBackup(ESaveSlot.Slot2, saveType));
            bool doesSaveExistSlot3 = File.Exists(GetFilePathBackup(ESaveSlot.Slot3, saveType));
            return doesSaveExistSlot1 || doesSaveExistSlot2 || doesSaveExistSlot3;
        }
        
        /// <summary>
        /// Checks slots 1, 2, 3 in that order. Returns None only when no backup exists, which
        /// Init's earlier check rules out on its path.
        /// </summary>
        private ESaveSlot GetFirstBackupSaveFile(ESaveType saveType)
        {
            bool doesSaveExistSlot1 = File.Exists(GetFilePathBackup(ESaveSlot.Slot1, saveType));
            bool doesSaveExistSlot2 = File.Exists(GetFilePathBackup(ESaveSlot.Slot2, saveType));
            bool doesSaveExistSlot3 = File.Exists(GetFilePathBackup(ESaveSlot.Slot3, saveType));
            if (doesSaveExistSlot1)
            {
                return ESaveSlot.Slot1;
            }

            if (doesSaveExistSlot2)
            {
                return ESaveSlot.Slot2;
            }

            if (doesSaveExistSlot3)
            {
                return ESaveSlot.Slot3;
            }
            return ESaveSlot.None;
        }

        /// <summary>
        /// Produces names like "SaveFile_Slot{n}_Auto.json", where n is the enum's integer value.
        /// </summary>
        private string GetFilePath(ESaveSlot slot, ESaveType saveType)
        {
            return Path.Combine(Application.persistentDataPath, $"SaveFile_Slot{(int)slot}_{saveType.ToString()}.json");
        }
        
        private string GetFilePathBackup(ESaveSlot slot, ESaveType saveType)
        {
            return Path.Combine(Application.persistentDataPath, $"SaveFile_Slot{(int)slot}_{saveType.ToString()}_Backup.json");
        }
        
        /// <summary>
        /// Date and time parts are joined without zero padding. For example, hour 1 minute 23 and
        /// hour 12 minute 3 both give "123", so two wipes can map to the same name, and the copy
        /// overwrites.
        /// </summary>
        private string GetFilePathWipe(ESaveSlot slot, ESaveType saveType)
        {
            return Path.Combine(Application.persistentDataPath,
                $"Wiped_SaveFile_Slot{(int) slot}_{(saveType.ToString() + DateTime.UtcNow.Month + DateTime.UtcNow.Day + DateTime.UtcNow.Year + "_" + DateTime.UtcNow.Hour + DateTime.UtcNow.Minute + DateTime.UtcNow.Second)}.json");
        }

        /// <summary>
        /// The usual guards still apply. Nothing is written before GameLoaded, during a wipe, or
        /// with no slot.
        /// </summary>
        private void OnApplicationQuit()
        {
            //save file on quit
            RequestSave(currentSaveSlot, ESaveType.Auto);
        }

        /// <summary>
        /// Listeners are told after the save attempt, so slot info reflects the file just written.
        /// </summary>
        public void Save()
        {
            RequestSave(currentSaveSlot, ESaveType.Auto);
            
            OnUpdateSaveSlotInfo?.Invoke();
        }

        /// <summary>
        /// _wipingSave stays true while the scene reloads, so no autosave or quit save can recreate
        /// the deleted file. Reloaded clears it again.
        /// </summary>
        public void WipeSave(ESaveSlot slot)
        {
            _wipingSave = true;
            if (DoesSaveExist(slot, ESaveType.Auto))
            {
                //make a copy
                File.Copy(GetFilePath(slot, ESaveType.Auto), GetFilePathWipe(slot, ESaveType.Auto), true);
                //delete the actual save file
                File.Delete(GetFilePath(slot, ESaveType.Auto));
                
                if (DoesBackupSaveExist(slot, ESaveType.Auto))
                {
                    //delete the actual save backup file
                    File.Delete(GetFilePathBackup(slot, ESaveType.Auto));
                }
            }
            
            // Wiping the active slot restarts from scene 0. Any other slot only needs its cached
            // state refreshed.
            if (slot == currentSaveSlot)
            {
                SceneManager.LoadScene(0);
            }
            else
            {
                _wipingSave = false;
                RequestLoadOnAll(ESaveType.Auto);
            }
            
            OnUpdateSaveSlotInfo?.Invoke();
        }
            
        /// <summary>
        /// Every branch only shows a confirmation. Nothing is written unless the player confirms,
        /// and then ImportDataConfirmed runs.
        /// </summary>
        public void ImportSave(ESaveSlot lastImportSlot, SaveGameState tempSaveData)
        {
            if (currentSaveSlot == lastImportSlot)
            {
                try
                {
                    // The current slot is saved first, so SavedState holds live progress for the
                    // playtime comparison.
                    RequestSave(currentSaveSlot, ESaveType.Auto);
                    if (tempSaveData.gameManagerState.totalSecondsPlayed < SavedState.gameManagerState.totalSecondsPlayed)
                    {
                        string message = "Imported data has less playtime: " +
                                         tempSaveData.gameManagerState.totalSecondsPlayed.ToString("n0");
                        message += "\nthan the current save file playtime: " +
                                   SavedState.gameManagerState.totalSecondsPlayed.ToString("n0");
                        message += "\n\nDo you want to continue with the import?";
                        ConfirmationWindowUI.Instance.Show(message, () =>
                        {
                            ImportDataConfirmed(lastImportSlot, tempSaveData);
                        }, null, true);
                    }
                    else
                    {
                        string message = "Imported data playtime: " +
                                         tempSaveData.gameManagerState.totalSecondsPlayed.ToString("n0");
                        message += "\ncurrent save file playtime: " +
                                   SavedState.gameManagerState.totalSecondsPlayed.ToString("n0");
                        message += "\n\nDo you want to continue with the import?";
                        ConfirmationWindowUI.Instance.Show(message, () =>
                        {
                            ImportDataConfirmed(lastImportSlot, tempSaveData);
                        }, null, true);                    }
                }
                catch (Exception ex)
                {
                    // A null gameManagerState in either state ends up here. The import is dropped
                    // and no window is shown.
                    Debug.LogError("Unable to parse imported data: " + ex);
                    TooltipUI.Instance.Show("Unable to parse imported data: " + ex, 5f, null, false);
                    return;
                }
            }
            else if (lastImportSlot == ESaveSlot.Slot1)
            {
                try
                {
                    // No comparison is possible for an empty slot, so only the imported playtime
                    // is shown.
                    if (SavedStateOne != null)
                    {
                        if (tempSaveData.gameManagerState.totalSecondsPlayed < SavedStateOne.gameManagerState.totalSecondsPlayed)
                        {
                            string message = "Imported data has less playtime: " +
                                             tempSaveData.gameManagerState.totalSecondsPlayed.ToString("n0");
                            message += "\nthan the current save file playtime: " +
                                       SavedStateOne.gameManagerState.totalSecondsPlayed.ToString("n0");
                            message += "\n\nDo you want to continue with the import?";
                            ConfirmationWindowUI.Instance.Show(message, () =>
                            {
                                ImportDataConfirmed(lastImportSlot, tempSaveData);
                            }, null, true);
                        }
                        else
                        {
                            string message = "Imported data playtime: " +
                                             tempSaveData.gameManagerState.totalSecondsPlayed.ToString("n0");
                            message += "\ncurrent save file playtime: " +
                                       SavedStateOne.gameManagerState.totalSecondsPlayed.ToString("n0");
                            message += "\n\nDo you want to continue with the import?";
                            ConfirmationWindowUI.Instance.Show(message, () =>
                            {
                                ImportDataConfirmed(lastImportSlot, tempSaveData);
                            }, null, true);
                        }
                    }
                    else
                    {
                        string message = "Imported data playtime: " +
                                         tempSaveData.gameManagerState.totalSecondsPlayed.ToString("n0");
                        message += "\n\nDo you want to continue with the import?";
                        ConfirmationWindowUI.Instance.Show(message, () =>
                        {
                            ImportDataConfirmed(lastImportSlot, tempSaveData);
                        }, null, true);                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("Unable to parse imported data: " + ex);
                    TooltipUI.Instance.Show("Unable to parse imported data: " + ex, 5f, null, false);
                    return;
                }
            }
            else if (lastImportSlot == ESaveSlot.Slot2)
            {
                try
                {
                    if (SavedStateTwo != null)
                    {
                        if (tempSaveData.gameManagerState.totalSecondsPlayed < SavedStateTwo.gameManagerState.totalSecondsPlayed)
                        {
                            string message = "Imported data has less playtime: " +
                                             tempSaveData.gameManagerState.totalSecondsPlayed.ToString("n0");
                            message += "\nthan the current save file playtime: " +
                                       SavedStateTwo.gameManagerState.totalSecondsPlayed.ToString("n0");
                            message += "\n\nDo you want to continue with the import?";
                            ConfirmationWindowUI.Instance.Show(message, () =>
                            {
                                ImportDataConfirmed(lastImportSlot, tempSaveData);
                            }, null, true);
                        }
                        else
                        {
                            string message = "Imported data playtime: " +
                                             tempSaveData.gameManagerState.totalSecondsPlayed.ToString("n0");
                            message += "\ncurrent save file playtime: " +
                                       SavedStateTwo.gameManagerState.totalSecondsPlayed.ToString("n0");
                            message += "\n\nDo you want to continue with the import?";
                            ConfirmationWindowUI.Instance.Show(message, () =>
                            {
                                ImportDataConfirmed(lastImportSlot, tempSaveData);
                            }, null, true);
                        }
                    }
                    else
                    {
                        string message = "Imported data playtime: " +
                                         tempSaveData.gameManagerState.totalSecondsPlayed.ToString("n0");
                        message += "\n\nDo you want to continue with the import?";
                        ConfirmationWindowUI.Instance.Show(message, () =>
                        {
                            ImportDataConfirmed(lastImportSlot, tempSaveData);
                        }, null, true);                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("Unable to parse imported data: " + ex);
                    TooltipUI.Instance.Show("Unable to parse imported data: " + ex, 5f, null, false);
                    return;
                }
            }
            else if (lastImportSlot == ESaveSlot.Slot3)
            {
                try
                {
                    if (SavedStateThree != null)
                    {
                        if (tempSaveData.gameManagerState.totalSecondsPlayed < SavedStateThree.gameManagerState.totalSecondsPlayed)
                        {
                            string message = "Imported data has less playtime: " +
                                             tempSaveData.gameManagerState.totalSecondsPlayed.ToString("n0");
                            message += "\nthan the current save file playtime: " +
                                       SavedStateThree.gameManagerState.totalSecondsPlayed.ToString("n0");
                            message += "\n\nDo you want to continue with the import?";
                            ConfirmationWindowUI.Instance.Show(message, () =>
                            {
                                ImportDataConfirmed(lastImportSlot, tempSaveData);
                            }, null, true);
                        }
                        else
                        {
                            string message = "Imported data playtime: " +
                                             tempSaveData.gameManagerState.totalSecondsPlayed.ToString("n0");
                            message += "\ncurrent save file playtime: " +
                                       SavedStateThree.gameManagerState.totalSecondsPlayed.ToString("n0");
                            message += "\n\nDo you want to continue with the import?";
                            ConfirmationWindowUI.Instance.Show(message, () =>
                            {
                                ImportDataConfirmed(lastImportSlot, tempSaveData);
                            }, null, true);
                        }
                    }
                    else
                    {
                        string message = "Imported data playtime: " +
                                         tempSaveData.gameManagerState.totalSecondsPlayed.ToString("n0");
                        message += "\n\nDo you want to continue with the import?";
                        ConfirmationWindowUI.Instance.Show(message, () =>
                        {
                            ImportDataConfirmed(lastImportSlot, tempSaveData);
                        }, null, true);                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("Unable to parse imported data: " + ex);
                    TooltipUI.Instance.Show("Unable to parse imported data: " + ex, 5f, null, false);
                    return;
                }
            }
        }
        
        /// <summary>
        /// The flag blocks autosaves between writing the imported file and the reload. Without it,
        /// a save could overwrite the import with the old in-memory state.
        /// </summary>
        private void ImportDataConfirmed(ESaveSlot lastImportSlot, SaveGameState tempSavedState)
        {
            //reload game state
            _wipingSave = true;
            string newState = JsonConvert.SerializeObject(tempSavedState, Formatting.Indented);
            // Written as plain indented JSON, without the binary and base64 wrapping RequestSave
            // uses.
            File.WriteAllText(GetFilePath(lastImportSlot, ESaveType.Auto), newState);
            if (currentSaveSlot == lastImportSlot)
            {
                SceneManager.LoadScene(0);
            }
            else
            {
                _wipingSave = false;
                RequestLoadOnAll(ESaveType.Auto);
            }
            OnUpdateSaveSlotInfo?.Invoke();
        }

        public void GameLoaded()
        {
            // Until this is called RequestSave does nothing, including autosave and the quit save.
            _gameLoaded = true;
        }

        /// <summary>
        /// Picks the target state from a fresh reload of all slots. A slot with no loaded state
        /// starts as a new game. _wipingSave blocks saves until Reloaded runs.
        /// </summary>
        public void LoadSpecificSaveLoad(ESaveSlot slot)
        {
            if (slot == currentSaveSlot)
            {
                return;
            }
            
            _wipingSave = true;
            RequestLoadOnAll(ESaveType.Auto);

            if (slot == ESaveSlot.Slot1 && SavedStateOne != null)
            {
                SavedState = SavedStateOne;
            }
            else if (slot == ESaveSlot.Slot2 && SavedStateTwo != null)
            {
                SavedState = SavedStateTwo;
            }
            else if (slot == ESaveSlot.Slot3 && SavedStateThree != null)
            {
                SavedState = SavedStateThree;
            }
            else
            {
                IsNewGame = true;
                SavedState = new SaveGameState();
            }
            _gameManager.Reload(slot);
        }

        /// <summary>
        /// Clears the flags, then saves right away, so the chosen slot has a file in the current
        /// format. It then refreshes all slot states for the slot UI.
        /// </summary>
        public void Reloaded(ESaveSlot slot)
        {
            currentSaveSlot = slot;
            IsNewGame = false;
            _wipingSave = false;
            
            //load and save current slot
            RequestSave(currentSaveSlot, ESaveType.Auto);
            
            //load everythign again
            RequestLoadOnAll(ESaveType.Auto);

            OnUpdateSaveSlotInfo?.Invoke();
        }
    }
}
