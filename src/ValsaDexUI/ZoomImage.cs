/*
 * Pans and zooms a passive-tree view by moving and scaling its own RectTransform. Mouse scroll and
 * SetZoom change the scale. Gamepad movement is accepted only after InTree and while no
 * confirmation window is up; it slides the view each frame and snaps it onto a node of the tree UI
 * given to Init, which makes that node the EventSystem selection. A node's position is its tree
 * coordinates times the current scale, with x negated, so panning and snapping match at every zoom
 * level. Cancel leaves the tree and gives focus back to the in-game tree button.
 */
using System.Collections;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ValsaDexUI
{
    public class ZoomImage : MonoBehaviour
    {
        [SerializeField]
        private Canvas canvas;
        [SerializeField]
        private RectTransform canvasRect;
        [SerializeField]
        private float minimumScale = 0.1f;
        [SerializeField]
        private float initialScale = 1f;
        [SerializeField]
        private float maximumScale = 3f;
        [SerializeField]
        private float scaleIncrement = 0.1f;
        [SerializeField]
        private float moveSpeed = 500f;
        [SerializeField]
        private InputReaderSo inputReaderSo;
        [SerializeField]
        private GameObject selected;
        [SerializeField] private GameObject inGameTreeButton;
        private Vector2 _move;
        private Camera _uiCamera;
        private Vector3 _scale;
        private RectTransform _thisTransform;
        private Coroutine _zoomRoutine;
        private bool _inTree;
        private PassiveTreeUI _passiveTreeUI;
        private CharacterPassiveTree _characterPassiveTreeUI;
        /// <summary>
        /// Seconds left during which movement is held after a snap; it keeps counting below zero
        /// while idle.
        /// </summary>
        private float _selectionCooldown;
        /// <summary>
        /// The node the view last snapped to. The snap search skips it so that movement can carry
        /// the view away.
        /// </summary>
        private PassiveNodeUI _lastSelectedNode;

        /// <summary>
        /// Input events are subscribed for the object's whole lifetime, not only while it is
        /// enabled, and released in OnDestroy.
        /// </summary>
        private void Awake()
        {
            _thisTransform = transform as RectTransform;
            inputReaderSo.OnMoveEvent += OnMoveEventEvent;
            inputReaderSo.OnCancelEvent += OnCancel;
            Reset();
        }
        
        private void OnDestroy()
        {
            inputReaderSo.OnMoveEvent -= OnMoveEventEvent;
            inputReaderSo.OnCancelEvent -= OnCancel;
        }
        private void OnCancel()
        {
            if (_inTree)
            {
                _inTree = false;
                _move = Vector2.zero;
                _lastSelectedNode = null;
                selected.SetActive(false);
                // Clearing first makes the EventSystem raise selection events for the button even
                // if it was already selected.
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(inGameTreeButton);
            }
        }

        public void InTree()
        {
            _inTree = true;
            selected.SetActive(true);
        }
        /// <summary>
        /// Drops movement outside the tree or while a confirmation window is open, so the stick
        /// cannot pan the view behind a dialog.
        /// </summary>
        private void OnMoveEventEvent(Vector2 move)
        {
            if (!_inTree)
            {
                return;
            }
            if (ConfirmationWindowUI.Instance.IsConfirmationUp)
            {
                return;
            }
            _move = move;
        }

        /// <summary>
        /// Stops panning so a re-enabled view does not drift on stale input.
        /// </summary>
        private void OnDisable()
        {
            _move = Vector2.zero;
        }
        
        /// <summary>
        /// Unity also calls a method named Reset in the editor when the component is added or
        /// reset, before Awake, so the transform is looked up here if needed.
        /// </summary>
        public void Reset()
        {
            if (_thisTransform == null)
            {
                _thisTransform = transform as RectTransform;
            }
            _scale.Set(initialScale, initialScale, 1f);
            if (_thisTransform != null)
            {
                _thisTransform.localScale = _scale;
            }
        }

        private void Update()
        {
            // Unscaled time keeps panning and the cooldown running while Time.timeScale is zero.
            _selectionCooldown -= Time.unscaledDeltaTime;
            if (_move.sqrMagnitude != 0 && _selectionCooldown  <= 0)
            {
                // The content moves against the input. With _move (1,0), moveSpeed 500 and a 0.02
                // s frame, the view shifts 10 units left.
                _thisTransform.anchoredPosition -= Time.unscaledDeltaTime * moveSpeed * _move;
            
                if (_passiveTreeUI != null)
                {
                    foreach (var passive in _passiveTreeUI.Nodes)
                    {
                        if (_lastSelectedNode == passive)
                        {
                            continue;
                        }
                        // The snap radius grows with zoom: at scale 2, a node within 100 units is
                        // picked. The loop does not stop at a hit, so a later node within range of
                        // the new position can take the selection in the same frame.
                        Vector2 p = new Vector2(-passive.PassiveNode.posX * _thisTransform.localScale.x, passive.PassiveNode.posY * _thisTransform.localScale.y);
                        if (Vector2.Distance(p, _thisTransform.anchoredPosition) <= 50 * _thisTransform.localScale.x)
                        {
                            _lastSelectedNode = passive;
                            _move = Vector2.zero;
                            _thisTransform.anchoredPosition = p;
                            // Holds the view on the node for a quarter second before movement
                            // applies again.
                            _selectionCooldown = 0.25f;
                            EventSystem.current.SetSelectedGameObject(null);
                            EventSystem.current.SetSelectedGameObject(passive.gameObject);
                        }
                    }
                }
                
                // Runs the same snap search when a character tree was given through Init.
                if (_characterPassiveTreeUI != null)
                    {
                        foreach (var passive in _characterPassiveTreeUI.Nodes)
                        {
                            if (_lastSelectedNode == passive)
                            {
                                continue;
                            }
                            Vector2 p = new Vector2(-passive.PassiveNode.posX * _thisTransform.localScale.x, passive.PassiveNode.posY * _thisTransform.localScale.y);
                            if (Vector2.Distance(p, _thisTransform.anchoredPosition) <= 50 * _thisTransform.localScale.x)
                            {
                                _lastSelectedNode = passive;
                                _move = Vector2.zero;
                                _thisTransform.anchoredPosition = p;
                                _selectionCooldown = 0.25f;
                                EventSystem.current.SetSelectedGameObject(null);
                                EventSystem.current.SetSelectedGameObject(passive.gameObject);
                            }
                        }
                }
            }

            // Once the view is farther than the snap radius from the last node, that node gets its
            // exit callback and can be snapped to again.
            if (_lastSelectedNode != null)
            {
                Vector2 pos = new Vector2(-_lastSelectedNode.PassiveNode.posX * _thisTransform.localScale.x, _lastSelectedNode.PassiveNode.posY * _thisTransform.localScale.y);
                float distance = Vector2.Distance(pos, _thisTransform.anchoredPosition);

                if (distance > 50 * _thisTransform.localScale.x)
                {
                    _lastSelectedNode.OnMouseExit();
                    _lastSelectedNode = null;
                }
            }

            float scrollY = Mouse.current != null ? Mouse.current.scroll.ReadValue().y : 0f;
            if(scrollY == 0)
            {
                return;
            }

            OnScroll(scrollY);
        }
        /// <summary>
        /// Scrolling up zooms in and scrolling down zooms out, one step per call whatever the
        /// scroll amount. The limit is checked before stepping, so with maximumScale 3 and
        /// increment 0.1, a scale of 2.95 still grows to 3.05.
        /// </summary>
        public void OnScroll(float scrollY)
        {
            float scroll = scrollY;
            if (scroll > 0 && _scale.x < maximumScale)
            {
                _scale.Set(_scale.x + scaleIncrement, _scale.y + scaleIncrement, 1);
                _thisTransform.localScale = _scale;
            }
            else if (scroll < 0 && _scale.x > minimumScale)
            {
                _scale.Set(_scale.x - scaleIncrement, _scale.y - scaleIncrement, 1);
                _thisTransform.localScale = _scale;
            }
        }

        public void OnPrimaryTouchPosition(InputAction.CallbackContext context)
        {
        }
        
        public void OnSecondaryTouchPosition(InputAction.CallbackContext context)
        {
        }

        /// <summary>
        /// When a second touch starts, the zoom coroutine starts; when it is cancelled, any
        /// coroutine still tracked is stopped.
        /// </summary>
        public void OnSecondaryTouchContact(InputAction.CallbackContext context)
        {
            if (context.started)
            {
                PinchStart();
            }
            else if (context.canceled)
            {
                PinchEnd();
            }
        }

        private void PinchEnd()
        {
            if (_zoomRoutine == null)
            {
                return;
            }
            StopCoroutine(_zoomRoutine);
        }

        private void PinchStart()
        {
            _zoomRoutine = StartCoroutine(ZoomRoutine());
        }

        private IEnumerator ZoomRoutine()
        {
            _zoomRoutine = null;
             yield return null;
        }
        
        public void OnNavigate(Vector2 value)
        {
            Debug.Log(value);
        }

        public void Init(PassiveTreeUI passiveTreeUI)
        {
            _passiveTreeUI = passiveTreeUI;
        }

        public void Init(CharacterPassiveTree passiveTreeUI)
        {
            _characterPassiveTreeUI = passiveTreeUI;
        }

        /// <summary>
        /// Multiplies the given coordinate by the current zoom on each axis before applying it.
        /// </summary>
        public void SetAnchorPosition(Vector2 anchoredPosition)
        {
            if (_thisTransform == null)
            {
                _thisTransform = transform as RectTransform;
            }
            Vector2 p = new Vector2(anchoredPosition.x * _thisTransform.localScale.x, anchoredPosition.y * _thisTransform.localScale.y);
            _thisTransform.anchoredPosition = p;
        }

        /// <summary>
        /// Sets the scale to initialScale plus increment and discards any earlier zoom;
        /// minimumScale and maximumScale are not applied. With initialScale 1 and increment 0.5,
        /// the result is 1.5.
        /// </summary>
        public void SetZoom(float increment)
        {
            _scale.Set(initialScale, initialScale, 1f);
            _thisTransform.localScale = _scale;
            _scale.Set(_scale.x +increment, _scale.y + increment, 1);
            _thisTransform.localScale = _scale;
        }
    }
}
