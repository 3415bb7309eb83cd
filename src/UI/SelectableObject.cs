using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Node for keyboard or gamepad navigation, linked to neighbours by explicit up, down, left and
    /// right lists.
    /// </summary>
    public class SelectableObject : MonoBehaviour, IPointerEnterHandler
    {
        public bool isCancelable;
        [SerializeField] private GameObject selectImage;

        public List<SelectableObject> up;
        public List<SelectableObject> down;
        public List<SelectableObject> left;
        public List<SelectableObject> right;

        [Header("Editor Only")] public Transform parent;

        public int upQty;
        public int downQty;
        public int leftQty;
        public int rightQty;

        public Action OnMouseEnter;
        public Action OnMouseExit;

        private bool _selected;

        private GameObject _myGameObj;
        private TMP_DropdownCustom _dropdown;

        private MouseEnterExitEvents _mouseEnterExitEvents;

        private void Awake()
        {
            _myGameObj = gameObject;
            _dropdown = GetComponent<TMP_DropdownCustom>();
            _mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            if (_dropdown)
            {
                _dropdown.OnSubmitEvent += OnSubmitEvent;
                _dropdown.OnCancelEvent += OnCancelEvent;
                _dropdown.onValueChanged.AddListener(OnValueChanged);
            }
        }

        /// <summary>
        /// Hovering with the pointer also moves EventSystem selection, keeping mouse and controller
        /// focus in step. Inactive objects are ignored.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_myGameObj is null) return;
            if (!_myGameObj.activeSelf) return;
            if (!_myGameObj.activeInHierarchy) return;

            // Clearing the selection first makes the later set raise a selection change even when
            // this object was already selected.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(_myGameObj);
            OnMouseEnter?.Invoke();
        }

        /// <summary>
        /// A new dropdown value closes the list, so the option entries are deregistered the same
        /// way as on cancel.
        /// </summary>
        private void OnValueChanged(int arg0)
        {
            OnCancelEvent();
        }

        /// <summary>
        /// Deregisters the option entries under the dropdown but not the dropdown itself, which
        /// remains navigable.
        /// </summary>
        private void OnCancelEvent()
        {
            var ch = GetComponentsInChildren<SelectableObject>().ToList();
            for (var i = ch.Count - 1; i >= 0; i--)
            {
                if (ch[i].GetComponent<TMP_DropdownCustom>())
                {
                    ch.Remove(ch[i]);
                }
            }

            for (var index = 0; index < ch.Count; index++)
            {
                UIController.Instance.DeRegister(ch[index]);
            }
        }

        /// <summary>
        /// When the dropdown opens, Unity's built-in navigation is turned off on its options, and
        /// they are chained vertically in hierarchy order and registered with UIController.
        /// </summary>
        private void OnSubmitEvent()
        {
            var ch = GetComponentsInChildren<Selectable>();

            foreach (var t in ch)
            {
                var nav = new Navigation
                {
                    mode = Navigation.Mode.None
                };

                t.navigation = nav;
            }

            var ch2 = GetComponentsInChildren<SelectableObject>().ToList();
            for (var i = ch2.Count - 1; i >= 0; i--)
            {
                if (ch2[i].GetComponent<TMP_DropdownCustom>())
                {
                    ch2.Remove(ch2[i]);
                }
            }

            SelectableObject first = null;

            for (var index = 0; index < ch2.Count; index++)
            {
                if (first is null)
                {
                    first = ch2[index];
                }

                UIController.Instance.Register(ch2[index]);

                // The inner loop always breaks after one pass, so each entry links only to the
                // next one. For example, with entries A, B and C, A's down is B and B's down is C.
                for (var i = index + 1; i < ch2.Count; i++)
                {
                    if (ch2.Count <= i) break;
                    ch2[index].down.Add(ch2[i]);
                    ch2[i].up.Add(ch2[index]);
                    break;
                }
            }

            // Selects the first option so the controller has focus inside the open list.
            if (first)
            {
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(first.gameObject);
            }
        }

        /// <summary>
        /// Shows the highlight only when this object is the selected one. An inactive object
        /// returns false without touching its highlight.
        /// </summary>
        public bool OnSelectionChanged(GameObject selected)
        {
            if (!gameObject.activeSelf) return false;
            if (!gameObject.activeInHierarchy) return false;

            var val = selected == _myGameObj;
            selectImage.SetActive(val);

            return val;
        }

        /// <summary>
        /// Moves to the first active neighbour in the pressed direction and skips null or hidden
        /// entries. Horizontal input is checked before vertical.
        /// </summary>
        public void OnNavigateEvent(Vector2 value)
        {
            if (value.x > 0)
            {
                foreach (var t in right)
                {
                    if (t is null) continue;
                    if (t.gameObject is null) continue;
                    if (!t.gameObject.activeSelf) continue;
                    if (!t.gameObject.activeInHierarchy) continue;

                    EventSystem.current.SetSelectedGameObject(null);
                    EventSystem.current.SetSelectedGameObject(t.gameObject);

                    return;
                }
            }

            if (value.x < 0)
            {
                foreach (var t in left)
                {
                    if (t is null) continue;
                    if (t.gameObject is null) continue;
                    if (!t.gameObject.activeSelf) continue;
                    if (!t.gameObject.activeInHierarchy) continue;

                    EventSystem.current.SetSelectedGameObject(null);
                    EventSystem.current.SetSelectedGameObject(t.gameObject);
                    return;
                }
            }

            if (value.y > 0)
            {
                foreach (var t in up)
                {
                    if (t is null) continue;
                    if (t.gameObject is null) continue;
                    if (!t.gameObject.activeSelf) continue;
                    if (!t.gameObject.activeInHierarchy) continue;

                    EventSystem.current.SetSelectedGameObject(null);
                    EventSystem.current.SetSelectedGameObject(t.gameObject);
                    return;
                }
            }

            if (value.y < 0)
            {
                foreach (var t in down)
                {
                    if (t is null) continue;
                    if (t.gameObject is null) continue;
                    if (!t.gameObject.activeSelf) continue;
                    if (!t.gameObject.activeInHierarchy) continue;

                    EventSystem.current.SetSelectedGameObject(null);
                    EventSystem.current.SetSelectedGameObject(t.gameObject);
                    return;
                }
            }
        }

        /// <summary>
        /// Editor helper that fills each direction from sibling offsets under parent. For example,
        /// index 5 with upQty 3 links up to sibling 2. Out-of-range offsets leave that direction
        /// empty.
        /// </summary>
        [ContextMenu("Populate")]
        public void TryToPopulate()
        {
            if (parent is null) return;

            up = new List<SelectableObject>();
            down = new List<SelectableObject>();
            left = new List<SelectableObject>();
            right = new List<SelectableObject>();

            var indexInParent = transform.GetSiblingIndex();

            if (indexInParent - upQty >= 0)
            {
                up.Add(parent.GetChild(indexInParent - upQty).GetComponent<SelectableObject>());
            }

            if (indexInParent + downQty < parent.childCount)
            {
                down.Add(parent.GetChild(indexInParent + downQty).GetComponent<SelectableObject>());
            }

            if (indexInParent - leftQty >= 0)
            {
                left.Add(parent.GetChild(indexInParent - leftQty).GetComponent<SelectableObject>());
            }

            if (indexInParent + rightQty < parent.childCount)
            {
                right.Add(parent.GetChild(indexInParent + rightQty).GetComponent<SelectableObject>());
            }
        }
    }
}
