using System.Collections.Generic;
using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Shows short messages as a stack of GlobalMessageUI windows. The window in the prefab is the
    /// template: it is reused when free, and copies of it are made beside it when several messages
    /// are up at once. Every message is also written to the console.
    /// </summary>
    public class GlobalMessageManager : MonoBehaviour
    {
        /// <summary>
        /// Last Awake wins; only one instance is expected.
        /// </summary>
        public static GlobalMessageManager Instance { get; private set; }

        [SerializeField] private GlobalMessageUI globalMessageUI;
        [SerializeField] private int maxWindows = 5;

        // Oldest shown first; a window moves to the end each time it shows a message.
        private readonly List<GlobalMessageUI> _windows = new List<GlobalMessageUI>();
        private bool _showMessages = true;

        private void Awake()
        {
            Instance = this;
            if (globalMessageUI == null)
            {
                globalMessageUI = GetComponentInChildren<GlobalMessageUI>(true);
            }

            _windows.Add(globalMessageUI);
            // A window on this object itself cannot be hidden or copied without taking the
            // manager with it, so it is then the only window.
            if (globalMessageUI.gameObject != gameObject)
            {
                globalMessageUI.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A duration of 0 or less keeps the message up until it is closed.
        /// </summary>
        public void Show(string message, float duration = 0)
        {
            Debug.Log(message);
            if (!_showMessages)
            {
                return;
            }

            var window = GetWindow();
            _windows.Remove(window);
            _windows.Add(window);
            window.transform.SetAsLastSibling();
            window.Show(message, duration);
        }

        /// <summary>
        /// The settings toggle. Turning messages off also hides the ones on screen; they are
        /// still logged.
        /// </summary>
        public void OnDropdown(bool showMessages)
        {
            _showMessages = showMessages;
            if (showMessages)
            {
                return;
            }

            foreach (var window in _windows)
            {
                window.Hide();
            }
        }

        private GlobalMessageUI GetWindow()
        {
            foreach (var window in _windows)
            {
                if (!window.gameObject.activeSelf)
                {
                    return window;
                }
            }

            if (_windows.Count < maxWindows && globalMessageUI.gameObject != gameObject)
            {
                var parent = globalMessageUI.transform.parent;
                var copy = parent != null ? Instantiate(globalMessageUI, parent) : Instantiate(globalMessageUI);
                copy.gameObject.SetActive(false);
                return copy;
            }

            // Every window is busy: the oldest one takes the new message. Deactivating it first
            // stops its timer, so the old timeout cannot close the new message early.
            var oldest = _windows[0];
            if (oldest.gameObject != gameObject)
            {
                oldest.gameObject.SetActive(false);
            }

            return oldest;
        }
    }
}
