using System;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.UI;
using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// One save slot entry. The active slot reads from SavedState, other slots read from their own
    /// stored state, and a null state is labelled [NEW].
    /// </summary>
    public class SaveSlotUI : MonoBehaviour
    {
        /// <summary>
        /// Subscribes after the first refresh. There is no unsubscribe, so calling Init again adds
        /// a second handler.
        /// </summary>
        public void Init(SaveLoadManager saveLoadManager, SettingsManager settingsManager)
        {
            _saveLoadManager = saveLoadManager;
            _settingsManager = settingsManager;
            UpdateSlotInfo();

            _saveLoadManager.OnUpdateSaveSlotInfo += UpdateSlotInfo;
        }

        public void UpdateSlotInfo()
        {
            // Load, import and wipe are hidden for the active slot. Export stays available for
            // every slot.
            var thisSlot = _saveLoadManager.currentSaveSlot == this.slot;
            
            currentSlotIcon.SetActive(thisSlot);
            loadBtn.SetActive(!thisSlot);
            importBtn.SetActive(!thisSlot);
            wipeBtn.SetActive(!thisSlot);
            
            switch (slot)
            {
                // slot 1
                case ESaveSlot.Slot1:
                    
                    statusText.text = "Slot 1 ";
                    if (thisSlot)
                    {
                        statusText.text += "[Active]";
                        statusText.text += "\nLast Played:\n" + _saveLoadManager.SavedState.lastSaveDateUTC;
                        statusText.text += "\nTotal Play Time:\n" + FormatText(_saveLoadManager.SavedState.gameManagerState.totalSecondsPlayed);
                    }
                    else
                    {
                        if (_saveLoadManager.SavedStateOne == null)
                        {
                            statusText.text += "[NEW]";
                        }
                        else
                        {
                            statusText.text += "\nLast Played:\n" + _saveLoadManager.SavedStateOne.lastSaveDateUTC;
                            statusText.text += "\nTotal Play Time:\n" + FormatText(_saveLoadManager.SavedStateOne.gameManagerState.totalSecondsPlayed);
                        }
                    }
                    break;
                // slot 2
                case ESaveSlot.Slot2:
                    
                    statusText.text = "Slot 2 ";
                    if (thisSlot)
                    {
                        statusText.text += "[Active]";
                        statusText.text += "\nLast Played:\n" + _saveLoadManager.SavedState.lastSaveDateUTC;
                        statusText.text += "\nTotal Play Time:\n" + FormatText(_saveLoadManager.SavedState.gameManagerState.totalSecondsPlayed);
                    }
                    else
                    {
                        if (_saveLoadManager.SavedStateTwo == null)
                        {
                            statusText.text += "[NEW]";
                        }
                        else
                        {
                            statusText.text += "\nLast Played:\n" + _saveLoadManager.SavedStateTwo.lastSaveDateUTC;
                            statusText.text += "\nTotal Play Time:\n" + FormatText(_saveLoadManager.SavedStateTwo.gameManagerState.totalSecondsPlayed);
                        }
                    }
                    break;
                // slot 3
                case ESaveSlot.Slot3:
                    statusText.text = "Slot 3 ";
                    if (thisSlot)
                    {
                        statusText.text += "[Active]";
                        statusText.text += "\nLast Played:\n" + _saveLoadManager.SavedState.lastSaveDateUTC;
                        statusText.text += "\nTotal Play Time:\n" + FormatText(_saveLoadManager.SavedState.gameManagerState.totalSecondsPlayed);
                    }
                    else
                    {
                        if (_saveLoadManager.SavedStateThree == null)
                        {
                            statusText.text += "[NEW]";
                        }
                        else
                        {
                            statusText.text += "\nLast Played:\n" + _saveLoadManager.SavedStateThree.lastSaveDateUTC;
                            statusText.text += "\nTotal Play Time:\n" + FormatText(_saveLoadManager.SavedStateThree.gameManagerState.totalSecondsPlayed);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Formatted as days:hours:minutes:seconds. For example 90061 seconds is 01:01:01:01.
        /// </summary>
        private string FormatText(double time)
        {
            var days = TimeSpan.FromSeconds(time).Days;
            var hours = TimeSpan.FromSeconds(time).Hours;
            var minutes = TimeSpan.FromSeconds(time).Minutes;
            var seconds = TimeSpan.FromSeconds(time).Seconds;
            return $"{days:00}:{hours:00}:{minutes:00}:{seconds:00}";
        }

        public void Load()
        {
            // Two confirmations are required. The nested dialog opens only after the first one is
            // accepted, and the load runs only after the second.
            ConfirmationWindowUI.Instance.Show("Are you sure you want to load the save file?", () =>
            {
                ConfirmationWindowUI.Instance.Show("Are you really really really sure you want to load the save file?", () =>
                {
                    _saveLoadManager.LoadSpecificSaveLoad(slot);
                }, null, true);
            }, null, true);
        }

        public void Export()
        {
            _settingsManager.Export(slot);
        }

        public void Import()
        {
            _settingsManager.Import(slot);
        }

        public void Wipe()
        {
            // Wiping also needs two confirmations, because the save is deleted as soon as the
            // second one is accepted.
            ConfirmationWindowUI.Instance.Show("Are you sure you want to delete the save file?", () =>
            {
                ConfirmationWindowUI.Instance.Show("Are you really really really sure you want to delete the save file?", () =>
                {
                    _saveLoadManager.WipeSave(slot);
                }, null, true);
            }, null, true);
        }

        public ESaveSlot slot;
        public TextMeshProUGUI statusText;
        public GameObject currentSlotIcon;
        public GameObject loadBtn;
        public GameObject exportBtn;
        public GameObject importBtn;
        public GameObject wipeBtn;
        
        private SaveLoadManager _saveLoadManager;
        private SettingsManager _settingsManager;
    }
}
