/*
 * Unity view for one passive node. Init binds it to a node and to either a PassiveTreeUI or a
 * CharacterPassiveTree, and whichever owner is set decides the new-game and starting-class checks.
 * Init also picks the sprite and scale and paints the node's state. Mouse and selection callbacks,
 * subscribed in OnEnable and removed in OnDisable, raise onHover and show the node's TooltipInfo.
 * Clicks pass through a confirmation window before onClick, plus OnMenuClick for root nodes, fire.
 * Root nodes can show a class idle animation that Tick advances once SetClassSprite has created
 * it.
 */
using System;
using System.Collections.Generic;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Animations;
using _ValsaDex.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.PassiveTree
{
    public class PassiveNodeUI : MonoBehaviour
    {
        public SelectableObject selectableObject;
        public Button button;
        public bool isRootNode;

        [SerializeField] private Image node;
        [SerializeField] private Image nodeHighlight;
        [SerializeField] private Image searchHighlight;

        /// <summary>
        /// Indices used by Init are 0 Strength, 1 Dexterity, 2 Intelligence, 3 notable and 4
        /// keystone, so the list needs at least five entries.
        /// </summary>
        [SerializeField] private List<Sprite> treeSprites;

        //Select graph stuff
        private UnitSo _unitSo;
        private MouseEnterExitEvents mouseEnterExitEvents;

        //Root Node
        private CustomAnimation _idleAnimation;
        /// <summary>
        /// Time gathered since the last animation frame, carried over between Tick calls.
        /// </summary>
        private float _currentAnimationTime;

        public PassiveNode PassiveNode { get; private set; }
        private PassiveTreeUI _passiveTreeUI;
        private CharacterPassiveTree _characterPassiveTree;

        public event Action<PassiveNode> onHover;
        public event Action<PassiveNode> onClick;
        public event Action<PassiveNode> OnMenuClick;
        public event Action onHoverExit;

        /// <summary>
        /// Set on mouse enter and cleared on exit. While it is set, OnSelected does nothing, which
        /// keeps a hover and a selection from each raising onHover and showing the tooltip.
        /// </summary>
        private bool _isHover;

        /// <summary>
        /// Notable is checked before keystone, so a node flagged as both looks notable at scale
        /// 1.5. A single-stat node whose template is exactly one of the three attribute strings
        /// gets that attribute's sprite. Every other node keeps the prefab sprite at scale 1.
        /// StatDescriptions must be non-null and AttributeName must not be empty for single-stat
        /// nodes.
        /// </summary>
        public void Init(PassiveNode passiveNode, PassiveTreeUI passiveTreeUI)
        {
            PassiveNode = passiveNode;
            _passiveTreeUI = passiveTreeUI;
            float scale = 1f;
            if (passiveNode.IsNotable)
            {
                node.sprite = treeSprites[3];
                scale = 1.5f;
            }
            else if (passiveNode.IsKeystone)
            {
                node.sprite = treeSprites[4];
                scale = 2f;
            }
            else if (passiveNode.StatDescriptions.Length == 1)
            {
                if (passiveNode.AttributeName[0] == "+# to Strength")
                {
                    node.sprite = treeSprites[0];
                }
                else if (passiveNode.AttributeName[0] == "+# to Dexterity")
                {
                    node.sprite = treeSprites[1];
                }
                else if (passiveNode.AttributeName[0] == "+# to Intelligence")
                {
                    node.sprite = treeSprites[2];
                }
            }

            transform.localScale = new Vector3(scale, scale, 1);
            SetColor();
        }

        /// <summary>
        /// Does the same as the other Init, but binds to a CharacterPassiveTree and registers
        /// selectableObject with UIController. OnDestroy removes that registration.
        /// </summary>
        public void Init(PassiveNode passiveNode, CharacterPassiveTree characterPassiveTree)
        {
            PassiveNode = passiveNode;
            _characterPassiveTree = characterPassiveTree;
            UIController.Instance?.Register(selectableObject);

            float scale = 1f;
            if (passiveNode.IsNotable)
            {
                node.sprite = treeSprites[3];
                scale = 1.5f;
            }
            else if (passiveNode.IsKeystone)
            {
                node.sprite = treeSprites[4];
                scale = 2f;
            }
            else if (passiveNode.StatDescriptions.Length == 1)
            {
                if (passiveNode.AttributeName[0] == "+# to Strength")
                {
                    node.sprite = treeSprites[0];
                }
                else if (passiveNode.AttributeName[0] == "+# to Dexterity")
                {
                    node.sprite = treeSprites[1];
                }
                else if (passiveNode.AttributeName[0] == "+# to Intelligence")
                {
                    node.sprite = treeSprites[2];
                }
            }

            transform.localScale = new Vector3(scale, scale, 1);
            SetColor();
        }

        /// <summary>
        /// Compares by reference, so only the view holding this exact node instance repaints.
        /// </summary>
        public void SetActiveNode(PassiveNode activeNode)
        {
            if (PassiveNode != activeNode)
            {
                return;
            }

            SetColor();
        }

        /// <summary>
        /// Root nodes only turn white once unlocked forever. Otherwise their color and highlight
        /// are left untouched. For other nodes, cleared takes precedence over allocated when
        /// choosing the highlight.
        /// </summary>
        private void SetColor()
        {
            //Root Node
            if (PassiveNode.IsRootNode)
            {
                if (PassiveNode.IsUnlockedForever)
                {
                    node.color = Color.white;
                }

                return;
            }

            if (!PassiveNode.IsVisible)
            {
                node.color = Color.black;
            }
            else
            {
                node.color = Color.white;
            }

            if (PassiveNode.IsCleared)
            {
                nodeHighlight.color = Color.green;
                nodeHighlight.gameObject.SetActive(true);
                return;
            }

            if (PassiveNode.IsAllocated)
            {
                nodeHighlight.color = Color.cyan;
                nodeHighlight.gameObject.SetActive(true);
                return;
            }

            nodeHighlight.gameObject.SetActive(false);
        }

        //Root Node
        public void SetClassSprite(UnitComponentManager unitSo)
        {
            _unitSo = unitSo.UnitSo;
            _idleAnimation = unitSo.GetAnimationSoIdle().CreateAnimation();
        }
        
        /// <summary>
        /// Shows the first idle frame, dark until allocated. Scale 5 overrides whatever scale Init
        /// set.
        /// </summary>
        public void SetRootNodeGraphic()
        {
            node.sprite = _unitSo.AnimationSoIdle.FrameArray[0];

            if (PassiveNode.IsAllocated)
            {
                node.color = Color.white;
            }
            else
            {
                node.color = Color.black;
            }

            this.transform.localScale = new Vector3(5, 5, 1);
        }

        /// <summary>
        /// Refuses during a new game and on the starting-class node. With a PassiveTreeUI owner it
        /// also refuses the node with Id 1. Otherwise it opens a confirmation window with
        /// OnClickConfirmed as the callback.
        /// </summary>
        public void OnClick()
        {
            if (_passiveTreeUI != null)
            {
                if (_passiveTreeUI.IsNewGame)
                {
                    TooltipUI.Instance.Show("No level points earned yet", 3f, null, false);
                    return;
                }

                if (_passiveTreeUI.IsStartingClass(PassiveNode.Id))
                {
                    TooltipUI.Instance.Show("Cannot remove!", 3f, null, false);
                    return;
                }

                //start
                if (PassiveNode.Id == 1)
                {
                    TooltipUI.Instance.Show("Cannot remove!", 3f, null, false);
                    return;
                }
            }

            if (_characterPassiveTree != null)
            {
                if (_characterPassiveTree.IsNewGame)
                {
                    TooltipUI.Instance.Show("No level points earned yet", 3f, null, false);
                    return;
                }

                if (_characterPassiveTree.IsStartingClass(PassiveNode.Id))
                {
                    TooltipUI.Instance.Show("Cannot remove!", 3f, null, false);
                    return;
                }
            }

            ConfirmationWindowUI.Instance.Show("Please confirm allocation", OnClickConfirmed, null, false);
        }

        /// <summary>
        /// Root nodes raise OnMenuClick first, and onClick fires for every node afterward.
        /// </summary>
        private void OnClickConfirmed()
        {
            if (PassiveNode.IsRootNode)
            {
                OnMenuClick?.Invoke(PassiveNode);
            }

            onClick?.Invoke(PassiveNode);
        }

        /// <summary>
        /// The node with Id 1 shows a fixed three-second message and returns before _isHover or any
        /// event is set. During a new game onHover is skipped, but the tooltip still shows.
        /// </summary>
        private void OnMouseEnter()
        {
            if (PassiveNode.Id == 1)
            {
                TooltipUI.Instance.Show("Shared Tree Starting Node", 3f, null, false);
                return;
            }
            
            _isHover = true;
            if (_passiveTreeUI != null)
            {
                if (!_passiveTreeUI.IsNewGame)
                {
                    onHover?.Invoke(PassiveNode);
                }
            }

            if (_characterPassiveTree != null)
            {
                if (!_characterPassiveTree.IsNewGame)
                {
                    onHover?.Invoke(PassiveNode);
                }
            }

            GetAndShowToolTipInfo();
        }

        private void GetAndShowToolTipInfo()
        {
            TooltipUI.Instance?.Show(PassiveNode.TooltipInfo(), 0f, null, false);
        }

        public void OnMouseExit()
        {
            _isHover = false;
            onHoverExit?.Invoke();
            TooltipUI.Instance?.Hide();
        }

        /// <summary>
        /// The component is looked up lazily. Every handler added here is removed in OnDisable, so
        /// repeated enable and disable cycles never stack subscriptions.
        /// </summary>
        private void OnEnable()
        {
            if (mouseEnterExitEvents == null)
            {
                mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }

            mouseEnterExitEvents.OnMouseEnter += OnMouseEnter;
            mouseEnterExitEvents.OnMouseExit += OnMouseExit;
            mouseEnterExitEvents.OnSelectEvent += OnSelected;

            // Selection-system hover routes to the same handler as pointer hover.
            selectableObject.OnMouseEnter += OnMouseEnter;
        }

        /// <summary>
        /// The tooltip is placed at the selection position. For any control scheme other than
        /// "Keyboard&amp;Mouse", the tree content is re-anchored on the node with x negated, so a
        /// node at (200, 50) moves the anchor to (-200, 50).
        /// </summary>
        private void OnSelected(Vector3 position)
        {
            if (PassiveNode.Id == 1)
            {
                TooltipUI.Instance.Show("Shared Tree Starting Node", 3f, null, false);
                return;
            }

            if (_isHover)
            {
                return;
            }

            if (_passiveTreeUI != null)
            {
                if (!_passiveTreeUI.IsNewGame)
                {
                    onHover?.Invoke(PassiveNode);
                }
            }

            if (_characterPassiveTree != null)
            {
                if (!_characterPassiveTree.IsNewGame)
                {
                    onHover?.Invoke(PassiveNode);
                }
            }

            TooltipUI.Instance?.ShowSelected(PassiveNode.TooltipInfo(), position, gameObject, 0f, false);

            if (_passiveTreeUI != null)
            {
                if (_passiveTreeUI.InputReaderSo.playerInput.currentControlScheme == "Keyboard&Mouse")
                {
                    return;
                }

                _passiveTreeUI.TreeContent.SetAnchorPosition(new Vector2(-PassiveNode.posX, PassiveNode.posY));
            }

            if (_characterPassiveTree != null)
            {
                if (_characterPassiveTree.InputReaderSo.playerInput.currentControlScheme == "Keyboard&Mouse")
                {
                    return;
                }

                _characterPassiveTree.TreeContent.SetAnchorPosition(new Vector2(-PassiveNode.posX, PassiveNode.posY));
            }
        }

        private void OnDisable()
        {
            if (mouseEnterExitEvents == null)
            {
                mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }

            mouseEnterExitEvents.OnMouseEnter -= OnMouseEnter;
            mouseEnterExitEvents.OnMouseExit -= OnMouseExit;
            mouseEnterExitEvents.OnSelectEvent -= OnSelected;

            selectableObject.OnMouseEnter -= OnMouseEnter;
        }

        /// <summary>
        /// The owner must call this every frame for root-node animation, and only after
        /// SetClassSprite.
        /// </summary>
        public void Tick()
        {
            RunAnimation();
        }
    
        /// <summary>
        /// Subtracting the frame time keeps the leftover, so timing does not drift and at most one
        /// frame advances per call. With a frame time of 0.1 and 0.25 gathered, one frame advances
        /// and 0.15 carries over.
        /// </summary>
        private void RunAnimation()
        {
            _currentAnimationTime += Time.deltaTime;

            if (_currentAnimationTime < _idleAnimation.PerFrameTime)
            {
                return;
            }

            _currentAnimationTime -= _idleAnimation.PerFrameTime;

            node.sprite = _idleAnimation.GetNextSprite();
        }

        /// <summary>
        /// An empty search clears the highlight. Any other search text is matched, exactly as
        /// passed in, against the lowercased tooltip text.
        /// </summary>
        public void HighlightIfSearchMatch(string search)
        {
            if (search.Length == 0)
            {
                searchHighlight.gameObject.SetActive(false);
                return;
            }

            var searchResult = PassiveNode.TooltipInfo().ToLowerInvariant().Contains(search);

            searchHighlight.gameObject.SetActive(searchResult);
        }

        /// <summary>
        /// Undoes the UIController registration made by the CharacterPassiveTree Init.
        /// </summary>
        private void OnDestroy()
        {
            UIController.Instance?.DeRegister(selectableObject);
        }
    }
}
