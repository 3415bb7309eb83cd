using System;
using _ValsaDex.Scripts.Scriptable;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// A yes/no window. The confirm and cancel buttons call Confirm and Cancel, and the cancel
    /// input answers no while the window is up.
    /// </summary>
    public class ConfirmationWindowUI : MonoBehaviour
    {
        /// <summary>
        /// Last Awake wins; only one instance is expected.
        /// </summary>
        public static ConfirmationWindowUI Instance { get; private set; }

        [SerializeField] private GameObject window;
        [SerializeField] private TextMeshProUGUI messageText;
        [SerializeField] private Button confirmButton;
        [SerializeField] private Button cancelButton;
        [SerializeField] private InputReaderSo inputReaderSo;

        public bool IsConfirmationUp { get; private set; }

        private bool _confirmationsEnabled = true;
        private bool _cancelRequested;
        private Action _onConfirm;
        private Action _onCancel;
        private GameObject _lastSelected;

        private void Awake()
        {
            Instance = this;
            if (window == null)
            {
                window = gameObject;
            }

            confirmButton.onClick.AddListener(Confirm);
            cancelButton.onClick.AddListener(Cancel);
            window.SetActive(false);
        }

        private void OnEnable()
        {
            if (inputReaderSo != null)
            {
                inputReaderSo.OnCancelEvent += OnCancelInput;
            }
        }

        private void OnDisable()
        {
            if (inputReaderSo != null)
            {
                inputReaderSo.OnCancelEvent -= OnCancelInput;
            }
        }

        /// <summary>
        /// With confirmations turned off in the settings, onConfirm runs at once unless force is
        /// set. A new question replaces one that is still up; the replaced one gets no answer.
        /// </summary>
        public void Show(string message, Action onConfirm, Action onCancel = null, bool force = false)
        {
            if (!_confirmationsEnabled && !force)
            {
                onConfirm?.Invoke();
                return;
            }

            if (!IsConfirmationUp && EventSystem.current != null)
            {
                _lastSelected = EventSystem.current.currentSelectedGameObject;
            }

            _onConfirm = onConfirm;
            _onCancel = onCancel;
            _cancelRequested = false;
            messageText.text = message;
            window.SetActive(true);
            IsConfirmationUp = true;

            // No is selected first, so a stray submit does not confirm.
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(cancelButton.gameObject);
            }
        }

        public void ConfirmDropdown(bool confirmationsEnabled)
        {
            _confirmationsEnabled = confirmationsEnabled;
        }

        /// <summary>
        /// The window closes before the answer runs, so the answer may open a new question.
        /// </summary>
        public void Confirm()
        {
            if (!IsConfirmationUp)
            {
                return;
            }

            var onConfirm = _onConfirm;
            Close();
            onConfirm?.Invoke();
        }

        public void Cancel()
        {
            if (!IsConfirmationUp)
            {
                return;
            }

            var onCancel = _onCancel;
            Close();
            onCancel?.Invoke();
        }

        /// <summary>
        /// The cancel input is answered on the next Update, so the other cancel listeners of the
        /// same press still see the window up and leave their own windows open.
        /// </summary>
        private void OnCancelInput()
        {
            if (IsConfirmationUp)
            {
                _cancelRequested = true;
            }
        }

        private void Update()
        {
            if (!_cancelRequested)
            {
                return;
            }

            _cancelRequested = false;
            Cancel();
        }

        private void Close()
        {
            _onConfirm = null;
            _onCancel = null;
            _cancelRequested = false;
            IsConfirmationUp = false;
            window.SetActive(false);

            if (EventSystem.current != null && _lastSelected != null && _lastSelected.activeInHierarchy)
            {
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(_lastSelected);
            }

            _lastSelected = null;
        }
    }
}
