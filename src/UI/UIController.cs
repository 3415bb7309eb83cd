using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using UnityEngine;
using UnityEngine.EventSystems;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// This is a group of selectable objects that remembers which one was selected last.
    /// </summary>
    [Serializable]
    public class UIPlane
    {
        public List<SelectableObject> selectableObjects;
        public SelectableObject lastSelectedObject;
    }

    public class UIController : MonoBehaviour
    {
        public static UIController Instance;

        [SerializeField] private GameObject newGameInMenuSelectableObjectDefault;
        [SerializeField] private GameObject inMenuSelectableObjectDefault;
        [SerializeField] private GameObject inGameSelectableObjectDefault;

        //add objects that pasted into LastSelectedHistory array in Awake
        [SerializeField] private List<GameObject> objectsToKeepInHistory = new List<GameObject>();
        /// <summary>
        /// This is a ring of selection history, with a fixed size of 10000. The first slots hold
        /// objectsToKeepInHistory permanently, and wrap-around restarts after them so those slots
        /// are never overwritten.
        /// </summary>
        public GameObject[] LastSelectedHistory { get; } = new GameObject[10000];
        private List<SelectableObject> _selectableObjects = new List<SelectableObject>();


        private GameObject _lastSelected;
        private int _lastSelectedCounter;
        private EventSystem _eventSystem;
        public InputReaderSo _inputReaderSo;

        private SelectableObject _lastSelectableObject;

        public bool ManualInput { get; private set; }


        private void Awake()
        {
            Instance = this;
            _selectableObjects = GetComponentsInChildren<SelectableObject>(true).ToList();
            _eventSystem = EventSystem.current;
            _lastSelectedCounter = objectsToKeepInHistory.Count;
            for (int i = 0; i < objectsToKeepInHistory.Count; i++)
            {
                LastSelectedHistory[i] = objectsToKeepInHistory[i];
            }
        }

        public void OnGameFullyLoaded(SaveLoadManager saveLoadManager)
        {
            _eventSystem.SetSelectedGameObject(null);
            if (saveLoadManager.IsNewGame)
            {
                _eventSystem.SetSelectedGameObject(newGameInMenuSelectableObjectDefault);
                return;
            }

            _eventSystem.SetSelectedGameObject(inMenuSelectableObjectDefault);
        }

        /// <summary>
        /// Selection is reapplied a few times over four seconds so the pause button stays selected
        /// while the run's UI is still coming up.
        /// </summary>
        public void OnRunStart()
        {
            Invoke(nameof(PauseButton), 1f);
            Invoke(nameof(PauseButton), 2f);
            Invoke(nameof(PauseButton), 3f);
            Invoke(nameof(PauseButton), 4f);
        }

        private void PauseButton()
        {
            // Clearing to null first makes the EventSystem send deselect and select events even
            // when the same object is set again.
            _eventSystem.SetSelectedGameObject(null);
            _eventSystem.SetSelectedGameObject(inGameSelectableObjectDefault);
        }

        public void Register(SelectableObject obj)
        {
            if (_selectableObjects.Contains(obj))
            {
                return;
            }

            _selectableObjects.Add(obj);
        }

        public void DeRegister(SelectableObject obj)
        {
            if (!_selectableObjects.Contains(obj))
            {
                return;
            }

            _selectableObjects.Remove(obj);
        }

        /// <summary>
        /// When selection is lost or points to a hidden object, this falls back to the most recent
        /// history entry that is still active. The scan goes down from the highest index, so a
        /// wrapped counter can favor stale high entries.
        /// </summary>
        private void Update()
        {
            if (_eventSystem.currentSelectedGameObject == null)
            {
                for (int i = LastSelectedHistory.Length - 1; i >= 0; i--)
                {
                    if (LastSelectedHistory[i] != null &&
                        LastSelectedHistory[i].activeSelf && LastSelectedHistory[i].activeInHierarchy)
                    {
                        ManualInput = false;
                        _eventSystem.SetSelectedGameObject(null);
                        _eventSystem.SetSelectedGameObject(LastSelectedHistory[i]);
                        // Clearing _lastSelected makes the restored object count as a change, so
                        // it is recorded and broadcast below.
                        _lastSelected = null;
                        break;
                    }
                }
            }

            if (_eventSystem.currentSelectedGameObject != null)
            {
                if (!_eventSystem.currentSelectedGameObject.activeSelf
                    || !_eventSystem.currentSelectedGameObject.activeInHierarchy)
                {
                    for (int i = LastSelectedHistory.Length - 1; i >= 0; i--)
                    {
                        if (LastSelectedHistory[i] != null &&
                            LastSelectedHistory[i].activeSelf && LastSelectedHistory[i].activeInHierarchy)
                        {
                            ManualInput = false;
                            _eventSystem.SetSelectedGameObject(null);
                            _eventSystem.SetSelectedGameObject(LastSelectedHistory[i]);
                            _lastSelected = null;
                            break;
                        }
                    }
                }
            }

            if (_eventSystem.currentSelectedGameObject == _lastSelected)
            {
                return;
            }

            _lastSelected = _eventSystem.currentSelectedGameObject;
            LastSelectedHistory[_lastSelectedCounter] = _lastSelected;
            _lastSelectedCounter++;
            // This wraps past the reserved slots and keeps them fixed.
            if (_lastSelectedCounter >= 10000)
            {
                _lastSelectedCounter = objectsToKeepInHistory.Count;
            }

            // Each registered object is told about the change. The last one that claims the
            // selection receives navigation input.
            foreach (SelectableObject obj in _selectableObjects)
            {
                if (obj != null && obj.gameObject != null && obj.OnSelectionChanged(_lastSelected))
                {
                    _lastSelectableObject = obj;
                }
            }
        }

        private void OnEnable()
        {
            _inputReaderSo.OnNavigateEvent += OnNavigateEvent;
        }

        private void OnDisable()
        {
            _inputReaderSo.OnNavigateEvent -= OnNavigateEvent;
        }

        private void OnNavigateEvent(Vector2 value)
        {
            ManualInput = true;
            // _lastSelectableObject stays null until an object claims the selection, so navigating
            // before that is not forwarded.
            if (_lastSelectableObject != null)
            {
                _lastSelectableObject.OnNavigateEvent(value);
            }
        }

        public void OnGoToMenu()
        {
            _eventSystem.SetSelectedGameObject(null);
            _eventSystem.SetSelectedGameObject(inMenuSelectableObjectDefault);
        }
    }
}
