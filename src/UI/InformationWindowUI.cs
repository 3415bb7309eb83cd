using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// A window with a message and one close button. Messages that arrive while one is up wait
    /// their turn and show, in order, as each is closed.
    /// </summary>
    public class InformationWindowUI : MonoBehaviour
    {
        /// <summary>
        /// Last Awake wins; only one instance is expected.
        /// </summary>
        public static InformationWindowUI Instance { get; private set; }

        [SerializeField] private GameObject window;
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI messageText;
        [SerializeField] private Button closeButton;
        [SerializeField] private string informationTitle = "Information";
        [SerializeField] private string errorTitle = "Error";

        private readonly Queue<(string message, bool isError)> _pending = new Queue<(string message, bool isError)>();
        private GameObject _lastSelected;
        private bool _isUp;

        private void Awake()
        {
            Instance = this;
            if (window == null)
            {
                // Without a window set, this object itself is shown and hidden.
                window = gameObject;
            }

            closeButton.onClick.AddListener(Close);
            window.SetActive(false);
        }

        public void Show(string message)
        {
            Debug.Log(message);
            Enqueue(message, false);
        }

        public void ShowError(string message)
        {
            Enqueue(message, true);
        }

        /// <summary>
        /// Closes the current message and shows the next waiting one, if any.
        /// </summary>
        public void Close()
        {
            if (!_isUp)
            {
                return;
            }

            if (_pending.Count > 0)
            {
                // The next message replaces the text without hiding the window, so selection stays
                // on the close button.
                Display(_pending.Dequeue());
                return;
            }

            _isUp = false;
            window.SetActive(false);
            // Selection returns to what was selected before the first queued message, if that
            // object is still active.
            if (EventSystem.current != null && _lastSelected != null && _lastSelected.activeInHierarchy)
            {
                // Clearing first makes Unity send select events even when the restored object is
                // already the selected one.
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(_lastSelected);
            }

            _lastSelected = null;
        }

        private void Enqueue(string message, bool isError)
        {
            if (_isUp)
            {
                // _lastSelected is kept from the first message, so a queue of messages restores
                // the selection from before all of them.
                _pending.Enqueue((message, isError));
                return;
            }

            if (EventSystem.current != null)
            {
                _lastSelected = EventSystem.current.currentSelectedGameObject;
            }

            _isUp = true;
            Display((message, isError));
        }

        private void Display((string message, bool isError) entry)
        {
            titleText.text = entry.isError ? errorTitle : informationTitle;
            messageText.text = entry.message;
            window.SetActive(true);
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(closeButton.gameObject);
            }
        }
    }
}
