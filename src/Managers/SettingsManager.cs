using System;
using System.Collections;
using System.IO;
using System.Linq;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.UI;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.Managers
{
    public class SettingsManager : MonoBehaviour, ISaveable
    {
        [SerializeField] private TextMeshProUGUI gameVersionText;
        [SerializeField] private AudioMixer masterMixer;
        [SerializeField] private GameStateSo gameStateSo;
        [SerializeField] private GameObject inGameTreeClose;
        [SerializeField] private TextInputController textInputController;
        [SerializeField] private TextInputController textExportController;
        [SerializeField] private TMP_Dropdown fpsDropdown;
        [SerializeField] private TMP_Dropdown musicDropdown;
        [SerializeField] private TMP_Dropdown sfxDropdown;
        [SerializeField] private TMP_Dropdown confirmDropdown;
        [SerializeField] private TMP_Dropdown damageDropdown;
        [SerializeField] private TMP_Dropdown damageFlashDropdown;
        [SerializeField] private TMP_Dropdown abilityVisualDropdown;
        [SerializeField] private TMP_Dropdown globalMessageDropdown;
        [SerializeField] private TMP_Dropdown resolutionDropdown;

        [SerializeField] private TMP_Dropdown commonDropdown;
        [SerializeField] private TMP_Dropdown magicDropdown;
        [SerializeField] private TMP_Dropdown rareDropdown;
        [SerializeField] private TMP_Dropdown epicDropdown;
        [SerializeField] private TMP_Dropdown legendaryDropdown;
        [SerializeField] private TMP_Dropdown fullScreenMode;

        [SerializeField] private Slider musicSlider;
        [SerializeField] private Slider sfxSlider;
        [SerializeField] private Slider masterSlider;
        [SerializeField] private Slider damageSlider;
        [SerializeField] private TextMeshProUGUI damageSliderVal;
        [SerializeField] private Slider healthSlider;
        [SerializeField] private TextMeshProUGUI healthSliderVal;
        [SerializeField] private Slider speedSlider;
        [SerializeField] private TextMeshProUGUI speedSliderVal;
        [SerializeField] private Slider visualSlider;
        [SerializeField] private TextMeshProUGUI visualSliderVal;
        
        [SerializeField] private SaveSlotUI saveSlotUIOne;
        [SerializeField] private SaveSlotUI saveSlotUITwo;
        [SerializeField] private SaveSlotUI saveSlotUIThree;

        [Header("In Editor Save Import")]
        [SerializeField] private TextAsset binarySaveFileJson;

        private SaveLoadManager _saveLoadManager;
        private PassiveTreeUI _passiveTreeUI;
        private DamagePopupManager _damagePopupManager;
        private UnitComponentManager[] _playerUnits;
        private EnemyManager _enemyManager;
        private ChromaticVolumeController _chromaticVolumeController;
        private AbilityStatManager _abilityStatManager;
        
        public void Init(SaveLoadManager saveLoadManager, DamagePopupManager damagePopupManager, ref UnitComponentManager[] playerUnits, EnemyManager enemyManager,
            ChromaticVolumeController chromaticVolumeController, AbilityStatManager abilityStatManager)
        {
            _passiveTreeUI = GetComponent<PassiveTreeUI>();
            _saveLoadManager = saveLoadManager;
            _damagePopupManager = damagePopupManager;
            // The array reference is copied, so reassigning the caller's array later does not
            // update this field.
            _playerUnits = playerUnits;
            _enemyManager = enemyManager;
            _chromaticVolumeController = chromaticVolumeController;
            _abilityStatManager = abilityStatManager;
            
            saveSlotUIOne.Init(saveLoadManager, this);
            saveSlotUITwo.Init(saveLoadManager, this);
            saveSlotUIThree.Init(saveLoadManager, this);

            // Load reads the dropdowns and sliders, so the save slots and references above must be
            // set first.
            Load(saveLoadManager);
        }

        public void OnFPSDropdown(int option)
        {
            // Options 0 to 3 map to 30, 60, 90 and 120 FPS. Option 4 is a special case that sets
            // 300.
            if (option == 4)
            {
                Application.targetFrameRate = 300; 
                return;
            }
            Application.targetFrameRate = 30 + 30 * option;
        }

        public void OnResolutionDropdown(int option)
        {
            // Resolution cannot be set on WebGL, so the choice is ignored there. Options outside 0
            // to 4 also leave the resolution unchanged.
            if (Application.platform == RuntimePlatform.WebGLPlayer) return;
            
            switch (option)
            {
                case 0:
                    // The current window mode is kept; only the size changes.
                    Screen.SetResolution(854, 480, Screen.fullScreenMode);
                    break;
                case 1:
                    Screen.SetResolution(1280, 720, Screen.fullScreenMode);
                    break;
                case 2:
                    Screen.SetResolution(1920, 1080, Screen.fullScreenMode);
                    break;
                case 3:
                    Screen.SetResolution(2560, 1440, Screen.fullScreenMode);
                    break;
                case 4:
                    Screen.SetResolution(3840, 2160, Screen.fullScreenMode);
                    break;
            }
        }
        
        public void OnMusicDropdown(int option)
        {
            AudioManager.Instance.SetMusic(option);
        }

        public void OnMusicSlider(float option)
        {
            // This converts the slider's linear value to decibels for the mixer. For example, 1
            // gives 0 dB, 0.5 gives about -6 dB and 0.1 gives -20 dB.
            masterMixer.SetFloat("musicVol", Mathf.Log10(option) * 20);
        }

        public void OnSFXSlider(float option)
        {
            masterMixer.SetFloat("sfxVol", Mathf.Log10(option) * 20);
        }

        public void OnMasterSlider(float option)
        {
            masterMixer.SetFloat("masterVol", Mathf.Log10(option) * 20);
        }

        public void OnDamageSlider(float option)
        {
            gameStateSo.DamageScale = option;
            // The displayed value is the scale as a whole percentage, so 1.25 shows as "125%".
            damageSliderVal.text = (option * 100).ToString("f0") + "%";
        }

        public void OnHealthSlider(float option)
        {
            gameStateSo.HealthScale = option;
            healthSliderVal.text = (option * 100).ToString("f0") + "%";
        }

        public void OnSpeedSlider(float option)
        {
            gameStateSo.SpeedScale = option;
            speedSliderVal.text = (option * 100).ToString("f0") + "%";
        }
        
        public void OnVisualSlider(float option)
        {
            visualSliderVal.text = (option * 100).ToString("f0") + "%";
            // The alpha is pushed to every unit in the array that Init received. Units added to a
            // different array later are not updated.
            foreach (var unit in _playerUnits)
            {
                unit.AbilityManager.SetAbilityVisualAlphaSetting(option);
            }
        }

        public void OnSfxDropdown(int option)
        {
            AudioManager.Instance.SetSfx(option);
        }

        public void OnConfirmDropdown(int option)
        {
            ConfirmationWindowUI.Instance.ConfirmDropdown(option == 0);
        }
        
        public void OnDamagePopupDropdown(int option)
        {
            _damagePopupManager.SetDamagePopups(option == 0);
        }

        public void OnDamageFlashDropdown(int option)
        {
            foreach (var unit in _playerUnits)
            {
                // Option 0 turns flashes on and any other option turns them off. The same flag
                // goes to the player units, the enemies and the chromatic effect.
                unit.Visualisation.SetFlashSetting(option == 0);
            }
            _enemyManager.SetFlashSetting(option == 0);
            _chromaticVolumeController.SetShow(option == 0);
        }
        
        public void OnAbilityVisualDropdown(int option)
        {
            foreach (var unit in _playerUnits)
            {
                unit.AbilityManager.SetAbilityVisualSetting(option == 0);
            }
        }

        public void OnGlobalMessageDropdown(int option)
        {
            GlobalMessageManager.Instance.OnDropdown(option == 0);
        }
        
        public void OnWindowMode(int option)
        {
            // Any option other than 1 falls back to full-screen window.
            Screen.fullScreenMode = option switch
            {
                0 => FullScreenMode.FullScreenWindow,
                1 => FullScreenMode.Windowed,
                _ => FullScreenMode.FullScreenWindow
            };
        }
        
        public void OnAutoDiscardCommon(int option)
        {
            // For the auto-discard dropdowns, option 1 turns discarding on for that rarity and
            // option 0 turns it off.
            _abilityStatManager.UpdateAutoDiscard(Rarity.Common, option == 1);
        }
        
        public void OnAutoDiscardMagic(int option)
        {
            _abilityStatManager.UpdateAutoDiscard(Rarity.Magic, option == 1);
        }
        
        public void OnAutoDiscardRare(int option)
        {
            _abilityStatManager.UpdateAutoDiscard(Rarity.Rare, option == 1);
        }
        
        public void OnAutoDiscardEpic(int option)
        {
            _abilityStatManager.UpdateAutoDiscard(Rarity.Epic, option == 1);
        }
        
        public void OnAutoDiscardLegendary(int option)
        {
            _abilityStatManager.UpdateAutoDiscard(Rarity.Legendary, option == 1);
        }

        public void OpenLink(string link)
        {
            Application.OpenURL(link);
        }

        public void Export(ESaveSlot slot)
        {
            // Only the Auto save of a slot can be exported. If that file is missing, a short
            // tooltip is shown and nothing else happens.
            if (!DoesSaveExist(slot, ESaveType.Auto))
            {
                TooltipUI.Instance.Show("Action not possible", 2f, null, false);
                return;
            }
            
            var saveString = File.ReadAllText(GetFilePath(slot, ESaveType.Auto));
            string base64String;
            // Only plain JSON saves contain the title text, so only they get wrapped and Base64
            // encoded. Any other file content is exported unchanged on the assumption that it is
            // already in export form.
            if (saveString.Contains("Path Of Survivors"))
            {
                base64String = Convert.ToBase64String(WriteSerializedString(saveString));
            }
            else
            {
                base64String = saveString;
            }

            // On WebGL the string is built, but no export window is shown.
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                Instantiate(textExportController, transform).Export(base64String);
            }
        }
        
        private string GetFilePath(ESaveSlot slot, ESaveType saveType)
        {
            return Path.Combine(Application.persistentDataPath, $"SaveFile_Slot{(int)slot}_{saveType.ToString()}.json");
        }
        
        private bool DoesSaveExist(ESaveSlot slot, ESaveType saveType)
        {
            var filePath = GetFilePath(slot, saveType);
            return File.Exists(filePath);
        }

        // Writes a string in the binary serialization stream layout used by exported saves.
        private static byte[] WriteSerializedString(string value)
        {
            // The field order here must match ReadSerializedString exactly: one byte, four Int32
            // values (16 bytes), a byte, an Int32, the string and a closing byte. Changing any
            // field breaks the import of saves exported before the change.
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((byte)0);
                writer.Write(1);
                writer.Write(-1);
                writer.Write(1);
                writer.Write(0);
                writer.Write((byte)6);
                writer.Write(1);
                writer.Write(value);
                writer.Write((byte)11);
                writer.Flush();
                return stream.ToArray();
            }
        }

        // Reads a string from the binary serialization stream layout without deserializing any objects.
        private static string ReadSerializedString(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                // Exported data must open with a zero byte and carry a 6 ahead of the string.
                // Anything else throws, and every caller treats that as a corrupt import.
                if (reader.ReadByte() != 0) throw new NotSupportedException();
                // These 16 bytes are the four Int32 values written after the leading byte in
                // WriteSerializedString. Their contents are skipped, not checked.
                reader.ReadBytes(16);
                if (reader.ReadByte() != 6) throw new NotSupportedException();
                // This skips the Int32 that WriteSerializedString writes between the 6 and the
                // string.
                reader.ReadInt32();
                // BinaryReader reads the length-prefixed string that BinaryWriter.Write(string)
                // produced. The trailing byte written after it is never read.
                return reader.ReadString();
            }
        }

        /// <summary>
        /// This remembers the target slot across the asynchronous input window or file upload.
        /// </summary>
        private ESaveSlot _lastImportSlot = ESaveSlot.Slot10;

        public void Import(ESaveSlot slot)
        {
            _lastImportSlot = slot;
            // WebGL goes through the file upload path. Other platforms use a paste-text window.
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                TextUploader();
            }
            else
            {
                OpenTextInputWindow();
            }
        }

        private void OpenTextInputWindow()
        {
            Instantiate(textInputController, transform).Init(OnImportConfirm, null);
        }
        
        private void OnImportConfirm(string inputText)
        { 
            var jsonString = inputText;

            // The game is paused while the pasted save is decoded and applied. The finally block
            // resumes it at scale 1 on success or failure, not at whatever scale was set before.
            Time.timeScale = 0;
            try
            {
                // Bad Base64, a wrong layout, invalid JSON or a missing header all throw here or
                // below. They all end in the catch, so the player sees a single generic message.
                var jSONData = ReadSerializedString(Convert.FromBase64String(jsonString));

                var jsonSaveBase = JsonConvert.DeserializeObject<SaveGameState>(jSONData);

                // An import is accepted only when all three header identity fields match the
                // expected values. Other JSON that deserializes is still rejected.
                if (false == (jsonSaveBase.header.GameTitle == "Path Of Survivors" &&
                              jsonSaveBase.header.GameCreatorAlias == "ValsaDex" &&
                              jsonSaveBase.header.GameCreatorName == "AlreLor"))
                {
                    Debug.LogError("jSONData is corrupted");
                    throw new NotSupportedException();
                }

                // This writes to the slot picked in the last Import call. Before any Import it is
                // the default Slot10.
                _saveLoadManager.ImportSave(_lastImportSlot, jsonSaveBase);
            }
            catch
            {
                Debug.LogError("Error in loading");
                InformationWindowUI.Instance.Show("Imported text is corrupted\nTry another save file");
            }
            finally
            {
                Time.timeScale = 1;
            }
        }

        private void TextUploader()
        {
        }
        
        public void SavedFileSelected(string url)
        {
            StartCoroutine(LoadText(url));
        }

        private IEnumerator LoadText(string url)
        {
            var sav = new WWW(url);
            // The coroutine waits here until the download finishes, so the decoding below runs on
            // a later frame.
            yield return sav;
            var jsonString = sav.text;

            // This follows the same pause, decode, check and import order as OnImportConfirm, but
            // for text fetched from an uploaded file URL.
            Time.timeScale = 0;
            try
            {
                var jSONData = ReadSerializedString(Convert.FromBase64String(jsonString));

                var jsonSaveBase = JsonConvert.DeserializeObject<SaveGameState>(jSONData);

                if (false == (jsonSaveBase.header.GameTitle == "Path Of Survivors" &&
                              jsonSaveBase.header.GameCreatorAlias == "ValsaDex" &&
                              jsonSaveBase.header.GameCreatorName == "AlreLor"))
                {
                    Debug.LogError("jSONData is corrupted");
                    throw new NotSupportedException();
                }

                _saveLoadManager.ImportSave(_lastImportSlot, jsonSaveBase);
            }
            catch
            {
                Debug.LogError("Error in loading");
                InformationWindowUI.Instance.Show("Imported File is corrupted\nTry another save file");
            }
            finally
            {
                Time.timeScale = 1;
            }
        }

        public void PrepareForSave(SaveGameState gameState)
        {
            // Only UI control values are stored, not the applied engine state. Load rebuilds that
            // state by calling the handlers.
            gameState.settingsState.musicEnabled = musicDropdown.value;
            gameState.settingsState.sfxEnabled = sfxDropdown.value;
            gameState.settingsState.fpsValue = fpsDropdown.value;
            gameState.settingsState.confirmValue = confirmDropdown.value;
            gameState.settingsState.damageValue = damageDropdown.value;
            gameState.settingsState.damageFlashValue = damageFlashDropdown.value;
            gameState.settingsState.abilityVisualValue = abilityVisualDropdown.value;
            gameState.settingsState.globalMessageValue = globalMessageDropdown.value;
            gameState.settingsState.resolutionValue = resolutionDropdown.value;
            
            gameState.settingsState.commonValue = commonDropdown.value;
            gameState.settingsState.magicValue = magicDropdown.value;
            gameState.settingsState.rareValue = rareDropdown.value;
            gameState.settingsState.epicValue = epicDropdown.value;
            gameState.settingsState.legendaryValue = legendaryDropdown.value;
            gameState.settingsState.fullScreenMode = fullScreenMode.value;
            
            gameState.settingsState.masterVol = masterSlider.value;
            gameState.settingsState.musicVol = musicSlider.value;
            gameState.settingsState.sfxVol = sfxSlider.value;
            gameState.settingsState.damageScale = damageSlider.value;
            gameState.settingsState.healthScale = healthSlider.value;
            gameState.settingsState.speedScale = speedSlider.value;
            gameState.settingsState.visualAlpha = visualSlider.value;
        }

        private void Load(SaveLoadManager saveLoadManager)
        {
            // The handler is registered before any values are restored, so this component takes
            // part in later saves.
            saveLoadManager.RegisterHandler(this);
            // A fresh header is created only to read the version it holds. No saved data is
            // involved.
            var header = new SaveGameState.SaveHeader();
            gameVersionText.text = "Path of Survivors - " + header.Version;
            // A new game applies fixed defaults: 60 FPS, option 1 resolution (1280x720), full
            // volume and 100% scales.
            if (saveLoadManager.IsNewGame)
            {
                fpsDropdown.value = 1;
                sfxDropdown.value = 0;
                musicDropdown.value = 0;
                confirmDropdown.value = 0;
                damageDropdown.value = 0;
                damageFlashDropdown.value = 0;
                abilityVisualDropdown.value = 0;
                globalMessageDropdown.value = 0;
                resolutionDropdown.value = 1;
                
                commonDropdown.value = 0;
                magicDropdown.value = 0;
                rareDropdown.value = 0;
                epicDropdown.value = 0;
                legendaryDropdown.value = 0;
                fullScreenMode.value = 0;
                
                masterSlider.value = 1;
                musicSlider.value = 1;
                sfxSlider.value = 1;
                damageSlider.value = 1;
                healthSlider.value = 1;
                speedSlider.value = 1;
                visualSlider.value = 1;
                
                // Each handler is called explicitly because setting a dropdown or slider to the
                // value it already has does not fire its change event. Without these calls, the
                // defaults would not reach the mixer, the screen or the managers.
                OnFPSDropdown(fpsDropdown.value);
                OnWindowMode(fullScreenMode.value);
                OnMusicDropdown(musicDropdown.value);
                OnSfxDropdown(sfxDropdown.value);
                OnConfirmDropdown(confirmDropdown.value);
                OnDamagePopupDropdown(damageDropdown.value);
                OnDamageFlashDropdown(damageFlashDropdown.value);
                OnAbilityVisualDropdown(abilityVisualDropdown.value);
                OnGlobalMessageDropdown(globalMessageDropdown.value);
                OnResolutionDropdown(resolutionDropdown.value);
                
                OnAutoDiscardCommon(commonDropdown.value);
                OnAutoDiscardMagic(magicDropdown.value);
                OnAutoDiscardRare(rareDropdown.value);
                OnAutoDiscardEpic(epicDropdown.value);
                OnAutoDiscardLegendary(legendaryDropdown.value);
                
                OnMasterSlider(masterSlider.value);
                OnMusicSlider(musicSlider.value);
                OnSFXSlider(sfxSlider.value);
                OnDamageSlider(damageSlider.value);
                OnHealthSlider(healthSlider.value);
                OnSpeedSlider(speedSlider.value);
                OnVisualSlider(visualSlider.value);
            }
            else
            {
                sfxDropdown.value = saveLoadManager.SavedState.settingsState.sfxEnabled;
                musicDropdown.value = saveLoadManager.SavedState.settingsState.musicEnabled;
                fpsDropdown.value = saveLoadManager.SavedState.settingsState.fpsValue;
                confirmDropdown.value = saveLoadManager.SavedState.settingsState.confirmValue;
                damageDropdown.value = saveLoadManager.SavedState.settingsState.damageValue;
                damageFlashDropdown.value = saveLoadManager.SavedState.settingsState.damageFlashValue;
                abilityVisualDropdown.value = saveLoadManager.SavedState.settingsState.abilityVisualValue;
                globalMessageDropdown.value = saveLoadManager.SavedState.settingsState.globalMessageValue;
                resolutionDropdown.value = saveLoadManager.SavedState.settingsState.resolutionValue;
                
                commonDropdown.value = saveLoadManager.SavedState.settingsState.commonValue;
                magicDropdown.value = saveLoadManager.SavedState.settingsState.magicValue;
                rareDropdown.value = saveLoadManager.SavedState.settingsState.rareValue;
                epicDropdown.value = saveLoadManager.SavedState.settingsState.epicValue;
                legendaryDropdown.value = saveLoadManager.SavedState.settingsState.legendaryValue;
                fullScreenMode.value = saveLoadManager.SavedState.settingsState.fullScreenMode;
                
                masterSlider.value = saveLoadManager.SavedState.settingsState.masterVol;
                musicSlider.value = saveLoadManager.SavedState.settingsState.musicVol;
                sfxSlider.value = saveLoadManager.SavedState.settingsState.sfxVol;
                damageSlider.value = saveLoadManager.SavedState.settingsState.damageScale;
                healthSlider.value = saveLoadManager.SavedState.settingsState.healthScale;
                speedSlider.value = saveLoadManager.SavedState.settingsState.speedScale;
                visualSlider.value = saveLoadManager.SavedState.settingsState.visualAlpha;
                OnFPSDropdown(fpsDropdown.value);
                OnWindowMode(fullScreenMode.value);
                OnMusicDropdown(musicDropdown.value);
                OnSfxDropdown(sfxDropdown.value);
                OnConfirmDropdown(confirmDropdown.value);
                OnDamagePopupDropdown(damageDropdown.value);
                OnDamageFlashDropdown(damageFlashDropdown.value);
                OnAbilityVisualDropdown(abilityVisualDropdown.value);
                OnGlobalMessageDropdown(globalMessageDropdown.value);
                OnResolutionDropdown(resolutionDropdown.value);
                
                OnAutoDiscardCommon(commonDropdown.value);
                OnAutoDiscardMagic(magicDropdown.value);
                OnAutoDiscardRare(rareDropdown.value);
                OnAutoDiscardEpic(epicDropdown.value);
                OnAutoDiscardLegendary(legendaryDropdown.value);
                
                OnMasterSlider(masterSlider.value);
                OnMusicSlider(musicSlider.value);
                OnSFXSlider(sfxSlider.value);
                OnDamageSlider(damageSlider.value);
                OnHealthSlider(healthSlider.value);
                OnSpeedSlider(speedSlider.value);
                OnVisualSlider(visualSlider.value);
            }
        }

        [ContextMenu("ConvertSaveFile")]
        void ConvertSaveFile(ESaveSlot slot)
        {
            if (binarySaveFileJson == null)
            {
                Debug.LogError("No save file provided!");
                return; 
            }
            
            var jsonString = binarySaveFileJson.text;

            try
            {
                var jSONData = ReadSerializedString(Convert.FromBase64String(jsonString));

                var jsonSaveBase = JsonConvert.DeserializeObject<SaveGameState>(jSONData);

                if (false == (jsonSaveBase.header.GameTitle == "Path Of Survivors" &&
                              jsonSaveBase.header.GameCreatorAlias == "ValsaDex" &&
                              jsonSaveBase.header.GameCreatorName == "AlreLor"))
                {
                    Debug.LogError("jSONData is corrupted");
                    throw new NotSupportedException();
                }

                // The converted save is written as indented plain JSON to the Auto file of the
                // given slot, overwriting any existing file.
                File.WriteAllText(GetFilePath(slot, ESaveType.Auto), JsonConvert.SerializeObject(jsonSaveBase, Formatting.Indented));
            }
            catch
            {
                Debug.LogError("Error in loading");
                GlobalMessageManager.Instance.Show("Imported File is corrupted\nTry another save file", 10);
            }
        }

        public void ApplicationQuit()
        {
            // The game is saved before the confirmation window appears, so it is saved even if the
            // player cancels the quit.
            _saveLoadManager.Save();
            ConfirmationWindowUI.Instance.Show("Are you sure you want to quit?", Application.Quit);
        }
    }
}
