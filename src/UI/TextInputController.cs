using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Modal text box for exporting or importing a save string, with confirm and cancel paths that
    /// each destroy the window.
    /// </summary>
    public class TextInputController : MonoBehaviour
    {
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private GameObject cancelObj;

        private Action<string> _yesAction;
        private Action _noAction;

        private GameObject _lastObjectedSelected;

        /// <summary>
        /// Remembers what was selected before opening so focus can return there on close, then
        /// gives focus to the cancel button.
        /// </summary>
        public void Init(Action<string> yesAction, Action noAction)
        {
            _yesAction = yesAction;
            _noAction = noAction;
            SelectablesRegister();
            _lastObjectedSelected = EventSystem.current.currentSelectedGameObject;
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(cancelObj);
        }


        public void OnConfirm()
        {
            ConfirmationWindowUI.Instance.Show($"Are you sure you want to continue?", OnYesClick, OnNoClick, false);
        }

        /// <summary>
        /// Both actions are nulled as they are used so neither can fire twice before the object is
        /// destroyed.
        /// </summary>
        private void OnYesClick()
        {
            _yesAction?.Invoke(inputField.text);
            _yesAction = null;
            SelectablesDeRegister();
            Destroy(gameObject);
        }

        private void OnNoClick()
        {
            _noAction?.Invoke();
            _noAction = null;

            SelectablesDeRegister();
            Destroy(gameObject);
        }

        public void OnCancel()
        {
            _yesAction = null;
            _noAction = null;

            SelectablesDeRegister();
            Destroy(gameObject);
        }

        /// <summary>
        /// Puts the save string in the field and copies it to the system clipboard, then takes
        /// focus the same way Init does.
        /// </summary>
        public void Export(string saveString)
        {
            inputField.text = saveString;

            GUIUtility.systemCopyBuffer = saveString;

            GlobalMessageManager.Instance.Show("Copied to clipboard", 5f);
            SelectablesRegister();
            _lastObjectedSelected = EventSystem.current.currentSelectedGameObject;
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(cancelObj);
        }

        private void SelectablesRegister()
        {
            foreach (var t in GetComponentsInChildren<SelectableObject>())
            {
                UIController.Instance?.Register(t);
            }
        }

        /// <summary>
        /// Deregisters this window's navigation nodes and restores the earlier selection.
        /// </summary>
        private void SelectablesDeRegister()
        {
            foreach (var t in GetComponentsInChildren<SelectableObject>())
            {
                UIController.Instance?.DeRegister(t);
            }

            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(_lastObjectedSelected);
        }
    }
}
