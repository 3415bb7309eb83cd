using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.UI;
using ValsaDexUI;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace _ValsaDex.Scripts.PassiveTree
{
    public partial class PassiveTreeUI : MonoBehaviour, Save.ISaveable
    {
        [SerializeField]
        private StartingClasses startingClass = StartingClasses.Warrior;
        [SerializeField]
        private Scriptable.Components.JsonScriptableObject jsonScriptableObject;
        [field:SerializeField]
        public ZoomImage TreeContent { get; private set; }
        [SerializeField]
        private PassiveNodeUI passiveNodePrefab;
        [SerializeField]
        private PassiveNodeLine passiveNodeLinePrefab;
        [SerializeField]
        private PassiveNodeLine lineHighlightPrefab;
        [SerializeField]
        private PassiveNodeLine lineRefundPreviewPrefab;
        [SerializeField]
        private Transform nodeParent;
        [SerializeField]
        private Transform lineParent;
        [SerializeField]
        private Transform linesHighlightParent;
        [SerializeField]
        private Transform linesRefundPreviewParent;
        [SerializeField]
        private RectTransform treeStatContent;
        [SerializeField]
        private TextMeshProUGUI treeStatNameText;
        [SerializeField]
        private TextMeshProUGUI treeStatNameValue;
        [SerializeField]
        private TextMeshProUGUI allocationCount;
        [SerializeField]
        private Button startRunButton;
        [SerializeField] private UI.ButtonOnClickAction inGameTreeButton;
        [SerializeField]
        private GameObject[] showInGame;
        [SerializeField]
        private GameObject[] showInMenu;
        [SerializeField]
        private GameObject[] hideOnNewGame;
        [SerializeField]
        private Button[] runModeButtons;
        [SerializeField] private GameObject onLevelUpNotice;
        [SerializeField] private Button sharedTree;
        
        public List<PassiveNodeUI> Nodes { get; private set; }
        public int LifeTimePoints { get; private set; }
        public int LifeTimePointsMax => LifeTimePoints + _levelController.LevelPointsMax();
        public event Action<PassiveNode> OnNodeAllocated;
        public event Action OnStartRun;
        public event Action OnStartChallengeRun;
        public event Action OnGoToMenu;
        public event Action OnClearTree;
        public event Action<PassiveNode> OnRefund;
        public event Action<RunMode> OnRunModeChanged;

        public Dictionary<string, Stats.StatDefinition> StatDefinitions => jsonScriptableObject.StatDefinitions;
        public Dictionary<string, Scriptable.Components.JsonItemDefinition> ItemDefinitions => jsonScriptableObject.ItemDefinitions;
        public Dictionary<string, Scriptable.Components.JsonStatDefinition> JsonStats => jsonScriptableObject.JsonStatsDef;
        public Dictionary<string, Unlocks.UnlockJson> UnlockDefinitions => jsonScriptableObject.Unlocks;
        public List<Scriptable.Components.AbilityStatPerLevel> AbilityStats =>  jsonScriptableObject.AbilityStatPerLevel;
        public List<PassiveNode> PassiveNodes => _passiveNodes;
        public int StartingClassID => _startingNodeIDs[(int)startingClass];
        public bool IsNewGame => LifeTimePoints == 0;
        public Scriptable.InputReaderSo InputReaderSo { get; private set; }

        public int CurrentMode => (int)_runMode;
        public RunMode CurrentRunMode => _runMode;
        public List<int> CurrentClassList => _setupRunController.GetSelectedClasses();
        public UI.UIController UiController { get; private set; }

        public List<int> ActiveClasses => _setupRunController.GetSelectedClasses();

        private List<StartingClasses> _runSetupClasses = new List<StartingClasses>();
        private List<Managers.UnitComponentManager> _classUnitSo;
        private List<PassiveNodeUI> _rootNodes;
        private List<PassiveNodeLine> _nodeLines;
        private List<PassiveNode> _passiveNodes;
        private List<PassiveNode> _passiveNodesSpawned;
        private HashSet<PassiveNode> _allocatedPassiveNodes = new HashSet<PassiveNode>();
        private IReadOnlyCollection<PassiveNode> _prePath;
        private IReadOnlyCollection<PassiveNode> _toRemove;
        private readonly NodeHighlighter _nodeHighlighter = new NodeHighlighter();
        private PassiveNode _rootNode;
        private PassiveNode _rootNodeMultiClass;
        private List<PassiveNode> _selectedClassNodes = new List<PassiveNode>();
        private int _levelPoints;
        private PassiveNode _currentHoverNode;
        private RunMode _runMode = RunMode.DIY;
        private readonly List<int> _startingNodeIDs = new List<int>
        {
            44683,
            47175,
            50459,
            50986,
            54447,
            61525,
            58833
        };

        private readonly List<int> _startingNodePositionX = new List<int>
        {
            -1100,
            1100,
            -1100,
            0,
            0,
            1100,
            0
        }; 
        
        private readonly List<int> _startingNodePositionY = new List<int>
        {
            -630,
            630,
            630,
            1200,
            -1200,
            -630,
            0
        };
        private bool _pendingConfirmation;
        private bool _isLoading;
        private SetupRunController _setupRunController;
        private List<int> _loadedTreeAllocation;
        private LevelController _levelController;

        public void GoToMenu(bool isNewGame)
        {
            foreach (var go in showInGame)
            {
                go.SetActive(false);
            }
            
            foreach (var go in showInMenu)
            {
                go.SetActive(true);
            }

            foreach (var go in hideOnNewGame)
            {
                go.SetActive(!isNewGame);
            }
            
            // Every non-root node apart from node 1 has its cleared flag reset when returning to
            // the menu. Selected class starts keep theirs.
            foreach (var s in _passiveNodes.Where(s => !s.IsRootNode || !_selectedClassNodes.Contains(s)))
            {
                if (s.Id == 1)
                    continue;
                s.IsCleared = false;
            }
            
            
            InstantiateTree();
            OnGoToMenu?.Invoke();
            
            UiController.OnGoToMenu();
        }

        // ReSharper disable once UnusedMember.Global
        public void PrepareRun()
        {
            PrepareRunConfirmed();
            UiController.OnRunStart();
        }

        private void PrepareRunConfirmed()
        {
            foreach (var go in hideOnNewGame)
            {
                go.SetActive(true);
            }
            
            foreach (var go in showInGame)
            {
                go.SetActive(true);
            }
            
            foreach (var go in showInMenu)
            {
                go.SetActive(false);
            }

            // Class starts are only forced to cleared and allocated when the run starts, which
            // lets the menu show them unowned.
            foreach (var n in _selectedClassNodes)
            {
                n.IsCleared = true;
                n.IsAllocated = true;
            }
            
            OnStartRun?.Invoke();
            _pendingConfirmation = false;
        }
        
        public void PrepareChallengeRun()
        {
            foreach (var go in hideOnNewGame)
            {
                go.SetActive(true);
            }
            
            foreach (var go in showInGame)
            {
                go.SetActive(true);
            }
            
            foreach (var go in showInMenu)
            {
                go.SetActive(false);
            }
            
            foreach (var n in _selectedClassNodes)
            {
                n.IsCleared = true;
                n.IsAllocated = true;
            }
            
            OnStartChallengeRun?.Invoke();
            _pendingConfirmation = false;
            UiController.OnRunStart();
        }

        public void RandomChallengeStart()
        {
            CleanTree();
            RandomChallengeNodePick();
        }

        /// <summary>
        /// Spends every remaining level point by picking a random unallocated neighbour of the tree
        /// and buying the shortest path to it, then recursing until points run out or nothing is
        /// left to buy. The recursion goes one level deeper for each pick.
        /// </summary>
        public void RandomChallengeNodePick()
        {
            if (_levelPoints <= 0) return;
            
            GenerateAdjacentNodes();
            var adjacentNodes = new List<PassiveNode>();
            foreach (var n in _passiveNodes)
            {
                // Only neighbours of nodes that are both clean and allocated count as candidates,
                // so the random pick always extends the tree the player already has.
                if(!n.IsClean || !n.IsAllocated) continue;
                foreach (var neighbor in n.NeighborPassiveNodes.Values)
                {
                    if (neighbor.IsClean && !neighbor.IsAllocated)
                    {
                        adjacentNodes.Add(neighbor);
                    }
                }
            }

            if (adjacentNodes.Count == 0) return;
            
            var randomNode =  adjacentNodes[Random.Range(0, adjacentNodes.Count)];
            _currentHoverNode = randomNode;
            _prePath = GetShortestPathTo(_currentHoverNode);
            // An empty path, for example when the pick is walled off by Crossed nodes, ends the
            // random fill instead of looping on it.
            if (_prePath == null || _prePath.Count == 0)
            {
                OnHoverExit();
                return;
            }
            
            if (AllocateSkillNodes(_prePath))
            {
                InstantiateTree();
            }
            OnHoverExit();
            // When AllocateSkillNodes adds nothing and points remain, the recursion keeps going
            // with a fresh random pick, so it ends only once points are gone or no candidates are
            // left.
            if (_levelPoints > 0)
            {
                RandomChallengeNodePick();
            }
        }

        public List<PassiveNode> AllocatedAndClearedRootNodes() => _selectedClassNodes;

        private void UpdateTreeStats()
        {
            var nameText = "";
            var valueText = "";

            var allocatedStats = new Dictionary<string, float>();
            
            foreach (var n in _passiveNodes)
            {
                if (!n.IsVisible || !n.IsAllocated) continue;
                
                for (var i = 0; i < n.AttributeName.Count; i++)
                {
                    if (allocatedStats.ContainsKey(n.AttributeName[i]))
                    {
                        allocatedStats[n.AttributeName[i]] += n.GetFullValue(i);
                    }
                    else
                    {
                        allocatedStats.Add(n.AttributeName[i], n.GetFullValue(i));
                    }
                }
            }
            
            nameText += "Allocated\n\n";
            foreach (var stat in allocatedStats)
            {
                // A "#" in a stat name is replaced by the summed value to one decimal place, for
                // example "# to Life" with 10 and 5.5 becomes "15.5 to Life".
                var allocStatName = stat.Key.Replace("#", stat.Value.ToString("f1"));
                nameText += allocStatName + "\n";
            }
            
            treeStatNameText.SetText(nameText);
            treeStatNameText.ForceMeshUpdate();
            treeStatNameValue.SetText(valueText);
            treeStatNameValue.ForceMeshUpdate();
            
            var statsTextBounds = treeStatNameText.GetRenderedValues();
            // The panel height follows the rendered text height plus 25 pixels of padding, so
            // every stat line fits.
            treeStatContent.sizeDelta = new Vector2(0, statsTextBounds.y + 25);
        }

        /// <summary>
        /// A global level-up adds to both the spendable points and the lifetime total. A character
        /// level-up adds only spendable points.
        /// </summary>
        public void OnLevelUp()
        {
            _levelPoints++;
            LifeTimePoints++;
            UpdateAllocationPoints();
            if (sharedTree.interactable)
            {
                onLevelUpNotice.SetActive(true);
            }
            
            _levelController.OnGlobalLevelUp();
        }

        public void OnCharacterLevelUp()
        {
            _levelPoints++;
            UpdateAllocationPoints();
            if (sharedTree.interactable)
            {
                onLevelUpNotice.SetActive(true);
            }
        }

        public void OnNodeCleared(PassiveNode nodeToAward)
        {
            GenerateAdjacentNodes();
            InstantiateTree();
        }

        public void OnClearTreeConfirmation()
        {
            ConfirmationWindowUI.Instance.Show("Are you sure you want to clear the allocated nodes?", CleanTree, null, false);
        }

        /// <summary>
        /// Resets points to the lifetime maximum and unallocates everything except root nodes and
        /// node 1. The allocated set is rebuilt as only the main root.
        /// </summary>
        public void CleanTree()
        {
            _levelPoints = LifeTimePointsMax;
            UpdateAllocationPoints();
            foreach (var n in _passiveNodes)
            {
                // Root nodes are skipped here because class starts are managed by ClassSelection
                // and GoToMenu, not by a tree reset.
                if(n.IsRootNode)continue;
                if (n.Id == 1)
                {
                    n.IsAllocated = true;
                    n.IsCleared = true;
                    continue;
                }

                n.IsAllocated = false;
                n.IsCleared = false;
            }
            _allocatedPassiveNodes.Clear();
            _allocatedPassiveNodes.Add(_rootNode);
            InstantiateTree();
            OnClearTree?.Invoke(); 
        }

        public void RunModeSelection(int mode)
        {
            _runMode = (RunMode)mode;
            
            foreach (var b in runModeButtons)
            {
                // Child index 3 of each mode button is shown on every button and hidden on the
                // selected one, so the prefab layout must keep that child at index 3.
                b.transform.GetChild(3).gameObject.SetActive(true);
            }
            
            runModeButtons[mode].transform.GetChild(3).gameObject.SetActive(false);
            OnRunModeChanged?.Invoke(_runMode);

            if (_runMode == RunMode.Random && !_isLoading)
            {
                RandomChallengeStart();
            }
        }

        /// <summary>
        /// StartingClasses.None means "no class" here. The start button is enabled only when at least
        /// one real class is picked, and the first real class becomes startingClass.
        /// </summary>
        public void ClassSelection(List<int> selectedClasses)
        {
            startRunButton.interactable = selectedClasses.Any(x => x != (int)StartingClasses.None);
            if (!startRunButton.interactable) return;
            startingClass = (StartingClasses)selectedClasses.First(x => x != (int)StartingClasses.None);
            
            _runSetupClasses.Clear();
            for (var i = 0; i < selectedClasses.Count; i++)
            {
                if(selectedClasses[i] == (int)StartingClasses.None) continue;
                _runSetupClasses.Add((StartingClasses)selectedClasses[i]);
            }
            
            _selectedClassNodes.Clear();
            foreach (var n in _passiveNodes)
            {
                foreach (var nodeSelection in _runSetupClasses)
                {
                    if(nodeSelection == StartingClasses.None) continue;
                    var node = _startingNodeIDs[(int)nodeSelection];
                    if (n.Id != node) continue;
                    // A class start is pre-allocated only when it is unlocked forever; otherwise
                    // it stays off until the run begins.
                    n.IsCleared = n.IsUnlockedForever;
                    n.IsAllocated = n.IsUnlockedForever;
                    _selectedClassNodes.Add(n);
                    if(n.IsUnlockedForever)
                        _allocatedPassiveNodes.Add(n);
                }
            }
            
            // Root nodes of classes that were not chosen are turned off so paths and visuals do
            // not start from them.
            foreach (var n in _passiveNodes.Where(n => n.Id != 1 && n.IsRootNode && !_selectedClassNodes.Contains(n)))
            {
                n.IsCleared = false;
                n.IsAllocated = false;
                _allocatedPassiveNodes.Remove(n);
            }
            
            // This runs after the unlock check, so every chosen class start ends up cleared and
            // allocated whatever its unlock state.
            foreach (var n in _selectedClassNodes)
            {
                n.IsCleared = true;
                n.IsAllocated = true;
            }
        }

        /// <summary>
        /// Setup order matters. The graph must exist before the root is allocated, adjacency must
        /// be generated before the first draw, and CleanTree runs before Load so saved state is
        /// applied to a reset tree.
        /// </summary>
        public void Init(Managers.UnitComponentManager[] classUnitSo, Save.SaveLoadManager saveLoadManager, Scriptable.InputReaderSo inputReaderSo)
        {
            startingClass = StartingClasses.Warrior;
            _setupRunController = GetComponent<SetupRunController>();
            _setupRunController.Init(this);
            
            _levelController = GetComponent<LevelController>();
            UiController = GetComponent<UIController>();
            InputReaderSo = inputReaderSo;
            _classUnitSo = classUnitSo.ToList();
           
            Nodes = new List<PassiveNodeUI>();
            _rootNodes = new List<PassiveNodeUI>();
            _nodeLines = new List<PassiveNodeLine>();
            _passiveNodes = new List<PassiveNode>();
            _passiveNodesSpawned = new List<PassiveNode>();
            
            _selectedClassNodes = new List<PassiveNode>();
            
            InitializePassiveTree();
            
            var rootNodeList = new List<PassiveNode>();
            rootNodeList.Add(_rootNode);
            // The main root is allocated without spending points because it is the free starting
            // anchor of every path.
            AllocateSkillNodes(rootNodeList, ignoreWorldPoints: true);
            
            
            GenerateAdjacentNodes();
            InstantiateTree();
            TreeContent.Init(this);
            CleanTree();
            
            // Load registers this screen with the save system and then either starts fresh or
            // restores the saved state.
            Load(saveLoadManager);
            
            CheckIfUnallocatedPoints();
        }

        [ContextMenu("PopulateTreeFully")]
        // ReSharper disable once UnusedMember.Local
        private void PopulateTreeFully()
        {
            StartCoroutine(PopulateTree());
        }

        private IEnumerator PopulateTree()
        {
            var keepGoing = true;
            var totalNodesAllocated = 0;
            while (keepGoing)
            {
                yield return new WaitForSeconds(0.001f);
                GenerateAdjacentNodes();
                var adjacentNodes = new List<PassiveNode>();
                foreach (var n in _passiveNodes)
                {
                    if(!n.IsClean || !n.IsVisible || !n.IsAllocated || !n.IsCleared) continue;
                    foreach (var neighbor in n.NeighborPassiveNodes.Values)
                    {
                        if (neighbor.IsClean && neighbor.IsVisible && !neighbor.IsAllocated)
                        {
                            adjacentNodes.Add(neighbor);
                        }
                    }
                }
                
                if (adjacentNodes.Count == 0)
                {
                    keepGoing = false;
                    break;
                }
                
                var randomNode = adjacentNodes[Random.Range(0, adjacentNodes.Count)];
                _currentHoverNode = randomNode;
                _prePath = GetShortestPathTo(_currentHoverNode);
                totalNodesAllocated += _prePath.Count;
                if (AllocateSkillNodes(_prePath, ignoreWorldPoints: true))
                {
                    foreach (var n in _prePath)
                    {
                        n.IsCleared = true;
                    }
                    InstantiateTree();
                }
                OnHoverExit();
            }

            Debug.Log("totalNodes " + _passiveNodes.Count);
            Debug.Log("totalNodesAllocated " + totalNodesAllocated);
            foreach (var n in _passiveNodes)
            {
                if (_allocatedPassiveNodes.Contains(n) == false)
                {
                    Debug.Log(": " + n.Id);
                }
            }
        }
        
        /// <summary>
        /// Copies the JSON node definitions into runtime nodes, marks the shared root, and builds
        /// neighbour links in both directions from the out ids.
        /// </summary>
        private void InitializePassiveTree()
        {
            var nodeModels = new List<PassiveNode>();
            
            foreach (var node in jsonScriptableObject.Nodes)
            {
                nodeModels.Add(CreateNewNode(node));
            }
            
            foreach (var n in nodeModels)
            {
                // Node 58833 (the seventh class start entry) gets no root or visibility setup here
                // and is skipped by every spawn loop.
                if (n.Id == 58833)continue;
                
                if (n.Id == 1)
                {
                    _rootNode = n;
                    _rootNodeMultiClass = n;
                    n.IsAllocated = true;
                    n.IsCleared = true;
                    n.IsUnlockedForever = true;
                    _allocatedPassiveNodes.Add(n);
                }

                if (n.Id == _startingNodeIDs[(int)startingClass])
                {
                    n.IsUnlockedForever = true;
                }
                
                if (n.IsRootNode)
                {
                    n.IsVisible = true;
                    n.IsClean = true;
                }
            }

            var nodeDictionary = new Dictionary<int, PassiveNode>();
            foreach (var n in nodeModels)
            {
                nodeDictionary.Add(n.Id, n);
                n.NeighborPassiveNodes = new Dictionary<int, PassiveNode>();
            }
            
            foreach (var n in nodeDictionary.Values)
            {
                foreach (var outNode in n.OutPassiveNodeIds)
                {
                    // Out ids that point to nodes not in the data are ignored, so a dangling link
                    // never creates a neighbour.
                    if (nodeDictionary.ContainsKey(outNode))
                    {
                        var toNode = nodeDictionary[outNode];
                        // Links are stored on both ends, so the graph is undirected for path
                        // search and refund reachability.
                        n.NeighborPassiveNodes[toNode.Id]  = toNode;
                        toNode.NeighborPassiveNodes[n.Id] = n;
                    }
                }
            }
            
            _passiveNodes = nodeModels;

            InstantiateStartingClasses();
            InstantiateTreeInBlack();
        }

        /// <summary>
        /// Spawns a UI object for every hidden, non-root node and marks it visible, so the whole
        /// tree exists on screen in its unowned state.
        /// </summary>
        private void InstantiateTreeInBlack()
        {
            var spawnedEdges = new HashSet<int>();
            foreach (var n in _passiveNodes)
            {
                if (n.Id == 58833 || n.IsRootNode || n.IsVisible) continue;
                n.IsVisible = true;
                if (_passiveNodesSpawned.Contains(n))
                {
                    SetPassiveNodeUI(n);
                }
                else
                {
                    _passiveNodesSpawned.Add(n);
                    var nodePosition = new Vector3(n.posX, -n.posY, 0);
                    var newNode = Instantiate(passiveNodePrefab, nodeParent);
                    newNode.transform.localPosition = nodePosition;
                    newNode.name = n.nodeName;
                    newNode.Init(n, this);
                    newNode.onClick += OnPassiveNodeClick;
                    newNode.onHover += OnNodeHover;
                    newNode.onHoverExit += OnHoverExit;
                    Nodes.Add(newNode);
                    if (newNode.PassiveNode.IsRootNode)
                    {
                        newNode.SetRootNodeGraphic();
                    }
                }
            }

            foreach (var n in _passiveNodesSpawned)
            {
                if (n.Id == 58833) continue;
                spawnedEdges.Add(n.Id);
                foreach (var (key, value) in n.NeighborPassiveNodes)
                {
                    if (value.Id == 58833) continue;
                    if (CheckIfNodeLineExists(n, value)) continue;
                    if (spawnedEdges.Contains(key)) continue;
                    if (!_passiveNodes.Contains(value)) continue;
                    // Lines here are only drawn when the far end was still hidden, which at this
                    // point means nodes this pass never made visible.
                    if (value.IsVisible) continue;
                    
                    var newLine = Instantiate(passiveNodeLinePrefab, lineParent);
                    newLine.LineRenderer.m_points[0] = new Vector2(n.posX, -n.posY);
                    newLine.LineRenderer.m_points[1] = new Vector2(value.posX, -value.posY);
                    newLine.SetEnds(n, value);
                    newLine.SetColors();
                    _nodeLines.Add(newLine);
                }
            }
        }

        private PassiveNode CreateNewNode(PassiveNode node)
        {
            return new PassiveNode
            {
                nodeName = node.nodeName,
                Skill = node.Skill,
                Id = node.Id,
                posX = node.posX,
                posY = node.posY,
                IsRootNode = node.IsRootNode,
                IsNotable = node.IsNotable,
                IsKeystone = node.IsKeystone,
                IsJewelSocket = node.IsJewelSocket,
                StatDescriptions = node.StatDescriptions,
                AttributeName = node.AttributeName,
                AttributeValue = node.AttributeValue,
                OutPassiveNodeIds = node.OutPassiveNodeIds,
                InPassiveNodeIds = node.InPassiveNodeIds,
                NeighborPassiveNodes = node.NeighborPassiveNodes,
                IsClean = node.IsClean,
                IsVisible = node.IsVisible,
                IsAllocated = node.IsAllocated,
                JsonStatsRuntime = node.JsonStatsRuntime
            };
        }

        /// <summary>
        /// Redraws the tree. Class start nodes are hidden and reset first, then every visible node
        /// is spawned or refreshed and any missing lines are added.
        /// </summary>
        private void InstantiateTree()
        {
            foreach (var n in Nodes)
            {
                if (n.PassiveNode.Id == 1 || !n.PassiveNode.IsRootNode) continue;
                // Class start roots lose their allocated flag here; PrepareRunConfirmed and
                // PrepareChallengeRun set it again when a run starts.
                n.PassiveNode.IsAllocated = false;
                n.SetRootNodeGraphic();
                n.gameObject.SetActive(false);
            }
            
            foreach (var l in _nodeLines)
            {
                if (l.endOne.IsRootNode && l.endOne.Id != 1)
                {
                    l.gameObject.SetActive(false);
                }
                
                if (l.endTwo.IsRootNode && l.endTwo.Id != 1)
                {
                    l.gameObject.SetActive(false);
                }
                
                // Lines touching root node 1 are turned back on after the root-line hiding above,
                // so a line between node 1 and a class start ends up visible.
                if (l.endOne.IsRootNode && l.endOne.Id == 1)
                {
                    l.gameObject.SetActive(true);
                }
                
                if (l.endTwo.IsRootNode && l.endTwo.Id == 1)
                {
                    l.gameObject.SetActive(true);
                }
            }
            UpdateAllocationPoints();
            var spawnedEdges = new HashSet<int>();
            foreach (var n in _passiveNodes)
            {
                if (n.Id == 58833 || !n.IsVisible) continue;
                if (_passiveNodesSpawned.Contains(n))
                {
                    SetPassiveNodeUI(n);
                }
                else
                {
                    _passiveNodesSpawned.Add(n);
                    var nodePosition = new Vector3(n.posX, -n.posY, 0);
                    var newNode = Instantiate(passiveNodePrefab, nodeParent);
                    newNode.transform.localPosition = nodePosition;
                    newNode.name = n.nodeName;
                    newNode.Init(n, this);
                    newNode.onClick += OnPassiveNodeClick;
                    newNode.onHover += OnNodeHover;
                    newNode.onHoverExit += OnHoverExit;
                    Nodes.Add(newNode);
                    if (newNode.PassiveNode.IsRootNode)
                    {
                        newNode.SetRootNodeGraphic();
                    }
                }
                
                
            }
            
            foreach (var node in Nodes)
            {
                // Only the first node that matches a selected class becomes the in-game tree
                // button target.
                if (_selectedClassNodes.Any(x => x.Id == node.PassiveNode.Id))
                {
                    inGameTreeButton.SetSelectedToThisObj(node.gameObject);
                    break;
                }
            }

            foreach (var n in _passiveNodesSpawned)
            {
                if (n.Id == 58833) continue;
                spawnedEdges.Add(n.Id);
                foreach (var (key, value) in n.NeighborPassiveNodes)
                {
                    if (value.Id == 58833) continue;
                    if (CheckIfNodeLineExists(n, value)) continue;
                    // Each node's Id is added to spawnedEdges before its neighbours are scanned,
                    // so an edge is only drawn from whichever end comes first.
                    if (spawnedEdges.Contains(key)) continue;
                    if (!_passiveNodes.Contains(value)) continue;
                    if (value.IsVisible == false) continue;
                    
                    var newLine = Instantiate(passiveNodeLinePrefab, lineParent);
                    newLine.LineRenderer.m_points[0] = new Vector2(n.posX, -n.posY);
                    newLine.LineRenderer.m_points[1] = new Vector2(value.posX, -value.posY);
                    newLine.SetEnds(n, value);
                    newLine.SetColors();
                    _nodeLines.Add(newLine);
                }
            }
            
            UpdateTreeStats();
        }

        private void UpdateAllocationPoints()
        {
            allocationCount.text = $"Level Points: {_levelPoints:n0} / {LifeTimePointsMax:n0}";
        }

        private void InstantiateStartingClasses()
        {
            var spawnedEdges = new HashSet<int>();
            foreach (var n in _passiveNodes)
            {
                if (n.Id == 58833 || !n.IsRootNode || !n.IsVisible) continue;
                
                if (_passiveNodesSpawned.Contains(n))
                {
                    SetPassiveNodeUI(n);
                }
                else
                {
                    _passiveNodesSpawned.Add(n);
                    var nodePosition = new Vector3(n.posX, -n.posY, 0);
                    var newNode = Instantiate(passiveNodePrefab, nodeParent);
                    newNode.transform.localPosition = nodePosition;
                    newNode.name = n.nodeName;
                    newNode.Init(n, this);
                    newNode.SetClassSprite(GetStartingClass(n.Id));
                    newNode.onClick += OnPassiveNodeClick;
                    newNode.onHover += OnNodeHover;
                    newNode.onHoverExit += OnHoverExit;
                    Nodes.Add(newNode);
                    _rootNodes.Add(newNode);
                    if (newNode.PassiveNode.IsRootNode)
                    {
                        newNode.SetRootNodeGraphic();
                    }
                }
                
            }

            foreach (var n in _passiveNodesSpawned)
            {
                spawnedEdges.Add(n.Id);
                foreach (var (key, value) in n.NeighborPassiveNodes)
                {
                    if (CheckIfNodeLineExists(n, value)) continue;
                    if (spawnedEdges.Contains(key)) continue;
                    if (!_passiveNodes.Contains(value)) continue;
                    if (value.IsVisible == false) continue;
                    
                    
                    var newLine = Instantiate(passiveNodeLinePrefab, lineParent);
                    newLine.LineRenderer.m_points[0] = new Vector2(n.posX, -n.posY);
                    newLine.LineRenderer.m_points[1] = new Vector2(value.posX, -value.posY);
                    newLine.SetEnds(n, value);
                    newLine.SetColors();
                    _nodeLines.Add(newLine);
                }
            }

            UpdateTreeStats();
        }

        private Managers.UnitComponentManager GetStartingClass(ushort id)
        {
            for (var i = 0; i < _startingNodeIDs.Count; i ++)
            {
                if (id == _startingNodeIDs[i])
                {
                    return _classUnitSo[i];
                }
            }

            return null;
        }

        private void SetPassiveNodeUI(PassiveNode activeNode)
        {
            foreach (var n in Nodes)
            {
                n.SetActiveNode(activeNode);
            }

            foreach (var l in _nodeLines)
            {
                l.SetColors();
            }
        }
        
        private bool CheckIfNodeLineExists(PassiveNode n1, PassiveNode n2)
        {
            return _nodeLines.Any(l => l.Exists(n1, n2));
        }
        
        /// <summary>
        /// Adds each node in toAdd that is not already allocated, in order, and returns true when
        /// at least one was added. Without ignoreWorldPoints each new node costs one level point,
        /// and adding stops taking nodes once the points reach zero, so a path can be allocated
        /// only in part.
        /// </summary>
        private bool AllocateSkillNodes(IReadOnlyCollection<PassiveNode> toAdd, bool ignoreWorldPoints = false)
        {
            var anyChanges = false;

            // Nodes already owned are dropped first so they are never charged a point twice.
            toAdd = toAdd.Where(n => !_allocatedPassiveNodes.Contains(n)).ToList();
            IEnumerable<PassiveNode> toRemove = Array.Empty<PassiveNode>();
            var removed = new HashSet<PassiveNode>();
            var added = new HashSet<PassiveNode>();

            foreach (var n in toRemove)
            {
                if (!_allocatedPassiveNodes.Remove(n)) continue;
                removed.Add(n);
            }
            
            if (ignoreWorldPoints)
            {
                // try adding / removing no matter if you got the points or the node visible
                foreach (var n in toAdd)
                {
                    if(_allocatedPassiveNodes.Add(n) && !removed.Remove(n))
                    {
                        n.IsAllocated = true;
                        added.Add(n);
                        OnNodeAllocated?.Invoke(n);
                        anyChanges = true;
                    }
                }
            }
            else
            {
                foreach (var n in toAdd)
                {
                    // A node is only charged after the set accepts it; when points run out partway
                    // through, the rest of the path stays unallocated.
                    if (_levelPoints <= 0 || !_allocatedPassiveNodes.Add(n) || removed.Remove(n)) continue;
                    _levelPoints--;
                    n.IsAllocated = true;
                    added.Add(n);
                    OnNodeAllocated?.Invoke(n);
                    anyChanges = true;
                }
            }

            return anyChanges;
        }

        /// <summary>
        /// Reveals every unowned neighbour of the nodes reachable from the start, so newly
        /// bordering nodes become visible.
        /// </summary>
        private void GenerateAdjacentNodes()
        {
            var reachable = SelectNodesReachableFromStart(_allocatedPassiveNodes);

            foreach (var n in GetAvailableNodes(reachable))
            {
                foreach (var node in _passiveNodes)
                {
                    if (node.Id == n.Id)
                    {
                        node.IsVisible = true;
                    }
                }
            }
        }
        
        private HashSet<PassiveNode> GetAvailableNodes(IEnumerable<PassiveNode> skilledNodes)
        {
            var result = new HashSet<PassiveNode>();
            foreach (var n in skilledNodes.SelectMany(n => n.NeighborPassiveNodes.Values.Where(n => !_allocatedPassiveNodes.Contains(n))))
            {
                result.Add(n);
            }
            return result;
        }

        /// <summary>
        /// Returns the nodes of the given set that link, through nodes of the set, to a start: the
        /// shared start node 1 or a class start (root node) held in the set. A node cut off from
        /// every start is left out, which is what the refunds take away.
        /// </summary>
        private HashSet<PassiveNode> SelectNodesReachableFromStart(HashSet<PassiveNode> nodes)
        {
            var reachable = new HashSet<PassiveNode>();
            var front = new Queue<PassiveNode>();
            foreach (var n in nodes.Where(n => n.Id == 1 || n.IsRootNode))
            {
                reachable.Add(n);
                front.Enqueue(n);
            }

            while (front.Count > 0)
            {
                var node = front.Dequeue();
                foreach (var neighbor in node.NeighborPassiveNodes.Values)
                {
                    if (!nodes.Contains(neighbor) || !reachable.Add(neighbor)) continue;
                    front.Enqueue(neighbor);
                }
            }
            return reachable;
        }
       
        /// <summary>
        /// In Random mode clicks are ignored because the tree is filled by RandomChallengeNodePick.
        /// Class start nodes can never be toggled by a click.
        /// </summary>
        private void OnPassiveNodeClick(PassiveNode passiveNode)
        {
            if (_runMode == RunMode.Random) return;
            
            if (_selectedClassNodes.Contains(_currentHoverNode)) return;
            
            // When no hover came first, for example on a direct click, the hover step runs now so
            // _currentHoverNode and _prePath are set.
            if(_currentHoverNode == null)
                OnNodeHover(passiveNode);
            
            if (_allocatedPassiveNodes.Contains(_currentHoverNode))
            {
                ForceRefundNode(_currentHoverNode);
                // After the refund the same node is now unallocated, so its path is recomputed and
                // drawn as if it were being hovered again.
                _prePath = GetShortestPathTo(_currentHoverNode);
                DestroyRefunds();
                DrawHighlightPath(_prePath);
                InstantiateTree();
            }
            else
            {
                if (_prePath != null && AllocateSkillNodes(_prePath))
                {
                    InstantiateTree();
                    OnHoverExit();
                    // After buying a node the cursor is still over it, so the refund preview is
                    // shown right away for the node that is now owned.
                    _toRemove = ForceRefundNodePreview(_currentHoverNode);
                    if (_toRemove != null)
                    {
                        DrawRefundPreview(_toRemove);
                    }
                }
            }
        }
        
        /// <summary>
        /// Refunds the clicked node and everything that depends on it. Each lost node gives one
        /// point back, capped at LifeTimePointsMax, and raises OnRefund.
        /// </summary>
        private void ForceRefundNode(PassiveNode node)
        {
            if (!_allocatedPassiveNodes.Contains(node)) return;

            // A snapshot is taken before ExceptWith because the live set is shrunk in place, and
            // the snapshot is what reveals which nodes were lost.
            var allocated = new HashSet<PassiveNode>();
            foreach (var n in _allocatedPassiveNodes)
            {
                allocated.Add(n);
            }
            
            _allocatedPassiveNodes.ExceptWith(GetNodesToRefundWhenRefundingOnClick(node));
            
            foreach (var n in allocated)
            {
                if (_allocatedPassiveNodes.Contains(n)) continue;
                
                n.IsAllocated = false;
                n.IsCleared = false;
                _levelPoints++;
                // The cap keeps a refund from ever pushing spendable points above the lifetime
                // maximum.
                _levelPoints = Mathf.Min(LifeTimePointsMax, _levelPoints);
                OnRefund?.Invoke(n);
            }

        }
        
        /// <summary>
        /// Returns every allocated node that would lose its connection to the start if the node
        /// were removed, including the node itself, because it is taken out of the reachable set
        /// before the difference is computed.
        /// </summary>
        private IReadOnlyCollection<PassiveNode> GetNodesToRefundWhenRefundingOnClick(PassiveNode node)
        {
            if (!_allocatedPassiveNodes.Contains(node)) return Array.Empty<PassiveNode>();
            
            var remainingNodes = _allocatedPassiveNodes.ToHashSet();
            remainingNodes.Remove(node);
            var reachable = SelectNodesReachableFromStart(remainingNodes);
            reachable.Remove(node);
            
            return _allocatedPassiveNodes.Except(reachable).ToList();
        }
        
        private void OnHoverExit()
        {
            _currentHoverNode = null;
            _prePath = null;
            _toRemove = null;
            DestroyHighlights();
            DestroyRefunds();
        }
        
        /// <summary>
        /// Hovering an owned node previews what a refund would remove, and hovering an unowned node
        /// previews the path it would cost.
        /// </summary>
        private void OnNodeHover(PassiveNode node)
        {
            if (_selectedClassNodes.Contains(node)) return;
            _currentHoverNode = node;
            if (_allocatedPassiveNodes.Contains(_currentHoverNode))
            {
                _toRemove = ForceRefundNodePreview(_currentHoverNode);
                if (_toRemove != null)
                {
                    DrawRefundPreview(_toRemove);
                }
            }
            else
            {
                _prePath = GetShortestPathTo(_currentHoverNode);
                DrawHighlightPath(_prePath);
            }
        }
        
        private IReadOnlyCollection<PassiveNode> ForceRefundNodePreview(PassiveNode node)
        {
            return GetNodesToRefundWhenRefunding(node);
        }

        /// <summary>
        /// Same rule as the click refund, but used for the hover preview so the lines can be drawn
        /// without changing any state.
        /// </summary>
        private IReadOnlyCollection<PassiveNode> GetNodesToRefundWhenRefunding(PassiveNode node)
        {
            if (!_allocatedPassiveNodes.Contains(node)) return Array.Empty<PassiveNode>();
            
            var remainingNodes = _allocatedPassiveNodes.ToHashSet();
            remainingNodes.Remove(node);
            var reachable = SelectNodesReachableFromStart(remainingNodes);
            reachable.Remove(node);
            
            return _allocatedPassiveNodes.Except(reachable).ToList();
        }

        private void DrawRefundPreview(IEnumerable<PassiveNode> nodes)
        {
            var allocatedNodesToRefund = nodes as IList<PassiveNode> ?? nodes.ToList();
            foreach (var nodeToRefund in allocatedNodesToRefund)
            {
                foreach (var refundLink in nodeToRefund.NeighborPassiveNodes.Values)
                {
                    if (_allocatedPassiveNodes.Contains(refundLink))
                    {
                        // When both ends of a link are being refunded, only the side with the
                        // lower Id draws it, so each shared link gets one preview line instead of
                        // two.
                        if (nodeToRefund.Id >= refundLink.Id &&
                            allocatedNodesToRefund.Contains(refundLink)) continue;
                        
                        var newLine = Instantiate(lineRefundPreviewPrefab, linesRefundPreviewParent);
                        newLine.LineRenderer.m_points[0] = new Vector2(nodeToRefund.posX, -nodeToRefund.posY);
                        newLine.LineRenderer.m_points[1] = new Vector2(refundLink.posX, -refundLink.posY);
                    }
                }
            }
        }

        /// <summary>
        /// Breadth-first search outward from the allocated set; returns the path ordered from the
        /// node touching the allocated set to the target, or an empty list when the target is
        /// already allocated or cannot be reached.
        /// </summary>
        private IReadOnlyCollection<PassiveNode> GetShortestPathTo(PassiveNode targetNode)
        {
            if (_allocatedPassiveNodes.Contains(targetNode))
            {
                return new List<PassiveNode>();
            }
            
            var reachable = SelectNodesReachableFromStart(_allocatedPassiveNodes);
            var available = GetAvailableNodes(reachable);
            
            // A node directly next to the allocated set needs only itself, so the search is
            // skipped and the path has one node.
            if (available.Contains(targetNode))
            {
                return new List<PassiveNode> { targetNode };
            }

            // Seeding processed with everything reachable keeps the search from walking back
            // through nodes the player already owns.
            var processed = new HashSet<PassiveNode>(reachable);
            var distances = new Dictionary<PassiveNode, int>();
            var previous = new Dictionary<PassiveNode, PassiveNode>();
            var queue = new Queue<PassiveNode>();
            
            // Nodes the highlighter marks as Crossed are treated as walls, so no path may pass
            // through or end on them.
            var ignoredNodes = new HashSet<ushort>(_nodeHighlighter.NodeHighlights
                .Where(entry => entry.Value.HasFlag(NodeHighlighter.HighlightState.Crossed))
                .Select(entry => entry.Key.Id));

            foreach (var node in available)
            {
                if (!ignoredNodes.Contains(node.Id))
                {
                    queue.Enqueue(node);
                    // Every frontier node starts at distance 1 because each one costs a single
                    // point on its own.
                    distances.Add(node, 1);
                }
            }
            

            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                var distance = distances[node];

                processed.Add(node);
                foreach (var (pointId, neighbor) in node.NeighborPassiveNodes)
                {
                    if (ignoredNodes.Contains((ushort)pointId)) continue;
                    if (processed.Contains(neighbor)) continue;
                    if (processed.Contains(neighbor)) continue;
                    if (distances.ContainsKey(neighbor)) continue;
                    // Paths never continue out of a root node or into node 1, so a route cannot
                    // pass through another class start or the shared start.
                    if (node.IsRootNode || pointId == 1) continue;
                    distances.Add(neighbor, distance + 1);
                    queue.Enqueue(neighbor);
                    previous.Add(neighbor, node);
                    
                    // The first time the target is reached is its shortest distance, because the
                    // search is breadth-first, so clearing the queue stops the outer loop as well.
                    if (neighbor != targetNode) continue;
                    {
                        queue.Clear();
                        break;
                    }
                }
            }
            
            // The target was never reached, either because it is walled off by Crossed nodes or
            // because the only route runs through a root node.
            if(!distances.ContainsKey(targetNode))
            {
                return new List<PassiveNode>();
            }

            var current = targetNode;
            var result = new List<PassiveNode> { current };

            // Walks back through previous until it reaches a frontier node, which has no
            // predecessor. For a target two steps past the frontier A→B→T, the list is built as
            // T,B,A and then reversed to A,B,T.
            while (previous.ContainsKey(current))
            {
                result.Add(previous[current]);
                current = previous[current];
            }
            
            result.Reverse();
            return result;
        }
        
        private void DrawHighlightPath(IEnumerable<PassiveNode> path)
        {
            var firstInList = new List<PassiveNode>();
            var passiveNodes = path as IList<PassiveNode> ?? path.ToList();
            if (passiveNodes.Any())
            {
                firstInList = passiveNodes.First().NeighborPassiveNodes.Values.Where(sn => _allocatedPassiveNodes.Contains(sn)).ToList();
            }
            if (firstInList.Any())
            {
                var newLine = Instantiate(lineHighlightPrefab, linesHighlightParent);
                newLine.LineRenderer.m_points[0] = new Vector2(firstInList.First().posX, -firstInList.First().posY);
                newLine.LineRenderer.m_points[1] = new Vector2(passiveNodes.First().posX, -passiveNodes.First().posY);
            }

            for (var i = 0; i < passiveNodes.Count() - 1; i++)
            {
                var n = passiveNodes.ElementAt(i);
                var nextNode = passiveNodes.ElementAt(i + 1);
                if (!n.NeighborPassiveNodes.Values.Contains(nextNode)) continue;
                var newLine = Instantiate(lineHighlightPrefab, linesHighlightParent);
                newLine.LineRenderer.m_points[0] = new Vector2(n.posX, -n.posY);
                newLine.LineRenderer.m_points[1] = new Vector2(nextNode.posX, -nextNode.posY);
            }
        }
        
        private void DestroyHighlights()
        {
            for (var i = linesHighlightParent.childCount - 1; i >= 0; i--)
            {
                Destroy(linesHighlightParent.GetChild(i).gameObject);
            }
        }
        
        private void DestroyRefunds()
        {
            for (int i = linesRefundPreviewParent.childCount - 1; i >= 0; i--)
            {
                Destroy(linesRefundPreviewParent.GetChild(i).gameObject);
            }
        }

        #region Save

        // ReSharper disable Unity.PerformanceAnalysis
        public List<int> GetAllocatedNodes()
        {
            var allocatedNodes = new List<int>();
            // Root nodes are left out so the list holds only points the player spent;
            // GetAllAllocatedNodes includes them.
            foreach (var node in _allocatedPassiveNodes.Where(node => !node.IsRootNode))
            {
                allocatedNodes.Add(node.Id);
            }

            return allocatedNodes;
        }
        public List<int> GetAllAllocatedNodes()
        {
            var allocatedNodes = new List<int>();
            foreach (var node in _allocatedPassiveNodes)
            {
                allocatedNodes.Add(node.Id);
            }

            return allocatedNodes;
        }

        /// <summary>
        /// Rebuilds a saved loadout by repeatedly buying the cheapest path to a not-yet-placed id
        /// until every id has been tried once.
        /// </summary>
        public void ForceLoadOut(List<int> treeLoad)
        {
            CleanTree();
            if(treeLoad.Count == 0) return;
            _loadedTreeAllocation = treeLoad;
            var targetPathNodes = new List<PassiveNode>();
            

            var countShortestPath = 0;
            var keptIds = new List<int>();
            do
            {
                targetPathNodes = new List<PassiveNode>();
                foreach (var id in _loadedTreeAllocation)
                {
                    if (keptIds.Contains(id)) continue;
                    foreach (var n in _passiveNodes)
                    {
                        if (n.Id != id) continue;
                        var shortestPath = GetShortestPathTo(n);
                        if (targetPathNodes.Count == 0)
                        {
                            targetPathNodes = shortestPath.ToList();
                            countShortestPath = id;
                        }
                        else if (targetPathNodes.Count >= shortestPath.Count)
                        {
                            targetPathNodes = shortestPath.ToList();
                            countShortestPath = id;
                        }
                    }
                }
                // After each pass one id is marked as placed even if its path could not be fully
                // paid for, so the loop always finishes after as many passes as there are ids.
                keptIds.Add(countShortestPath);
                GenerateAdjacentNodes();
                AllocateSkillNodes(targetPathNodes);
                
            } while (keptIds.Count < _loadedTreeAllocation.Count);
            
            InstantiateTree();
        }
        
        public void PrepareForSave(Save.SaveGameState gameState)
        {
            gameState.passiveTreeState.currentClassList = _setupRunController.GetSelectedClasses();
            gameState.passiveTreeState.currentMode = (int)_runMode;
            gameState.passiveTreeState.levelPoints = _levelPoints;
            gameState.passiveTreeState.lifeTimePoints = LifeTimePoints;
            
            foreach (var n in _passiveNodes)
            {
                if (n.IsVisible) gameState.passiveTreeState.nodesVisible.Add(n.Id);

                if (n.IsUnlockedForever) gameState.passiveTreeState.nodesUnlockedForever.Add(n.Id);
            }

            foreach (var n in _allocatedPassiveNodes)
            {
                gameState.passiveTreeState.nodesAllocated.Add(n.Id);
            }
        }
        
        /// <summary>
        /// On a new game the points reset to zero and the default class is chosen. Otherwise
        /// points, unlocks, visibility, mode, classes and allocation are restored, in that order.
        /// </summary>
        private void Load(Save.SaveLoadManager saveLoadManager)
        {
            saveLoadManager.RegisterHandler(this);
            
            if (saveLoadManager.IsNewGame)
            {
                _levelPoints = 0;
                LifeTimePoints = 0;
                RunModeSelection((int)RunMode.DIY);
                _setupRunController.NewGame((int)startingClass);
                ClassSelection(_setupRunController.GetSelectedClasses());
                return;
            }

            _levelPoints = saveLoadManager.SavedState.passiveTreeState.levelPoints;
            LifeTimePoints = saveLoadManager.SavedState.passiveTreeState.lifeTimePoints;
            
            foreach (var n in saveLoadManager.SavedState.passiveTreeState.nodesUnlockedForever)
            {
                foreach (var node in _passiveNodes)
                {
                    if (node.Id != n) continue;
                    node.IsUnlockedForever = true;
                }
            }
            
            foreach (var n in saveLoadManager.SavedState.passiveTreeState.nodesVisible)
            {
                foreach (var node in _passiveNodes)
                {
                    if (node.Id != n) continue;
                    node.IsVisible = true;
                }
            }

            _isLoading = true;
            RunModeSelection(saveLoadManager.SavedState.passiveTreeState.currentMode);
            _isLoading = false;

            // Saves with a build number below 7 get a fixed class list and lose their allocation,
            // so an old layout never loads into this tree.
            if (saveLoadManager.SavedState.header.BuildNumber < 7)
            {
                saveLoadManager.SavedState.passiveTreeState.currentClassList = new List<int> { 6, 6, 6, 3, 6, 6 };
                saveLoadManager.SavedState.passiveTreeState.nodesAllocated = new List<int>(); 
            }
            
            _setupRunController.Load(saveLoadManager.SavedState.passiveTreeState.currentClassList);
            
            ClassSelection(_setupRunController.GetSelectedClasses());
            _loadedTreeAllocation = saveLoadManager.SavedState.passiveTreeState.nodesAllocated;
            foreach (var n in saveLoadManager.SavedState.passiveTreeState.nodesAllocated)
            {
                foreach (var node in _passiveNodes)
                {
                    if (node.Id != n) continue;
                    GenerateAdjacentNodes();
                    var nodeToAdd = new List<PassiveNode>();
                    nodeToAdd.Add(node);
                    // Saved nodes are added one at a time for free, in saved order, with adjacency
                    // regenerated before each one.
                    AllocateSkillNodes(nodeToAdd, ignoreWorldPoints: true);
                }
            }
            InstantiateTree();
        }
        
        #endregion

        private void Update()
        {
            foreach (var r in _rootNodes)
            {
                r.Tick();
            }
        }

        public void StatRun()
        {
            InstantiateTree();
        }

        public bool IsStartingClass(int nodeId)
        {
            return _selectedClassNodes.Any(node => node.Id == nodeId);
        }

        /// <summary>
        /// Does nothing until a saved or loadout allocation has been set.
        /// </summary>
        public void LoadTreeAllocation()
        {
            if (_loadedTreeAllocation == null) return;
            
            foreach (var n in _loadedTreeAllocation)
            {
                foreach (var node in _passiveNodes)
                {
                    if (node.Id != n) continue;
                    GenerateAdjacentNodes();
                    var nodeToAdd = new List<PassiveNode>();
                    nodeToAdd.Add(node);
                    // Unlike the save load, this pass charges points, so with too few points the
                    // later ids stay unallocated.
                    AllocateSkillNodes(nodeToAdd);
                }
            }
            InstantiateTree();
        }

        public void SearchTree(string search) 
        {
            search = search.ToLowerInvariant();

            foreach (var t in Nodes)
            {
                t.HighlightIfSearchMatch(search);
            }
        }

        public void ForceRunLoadOut(Save.SaveGameState.LoadOuts.RunLoadOut runLoad)
        {
            CleanTree();
            RunModeSelection(runLoad.currentMode);
            _setupRunController.Load(runLoad.currentClassList);
            ClassSelection(_setupRunController.GetSelectedClasses());
            
            _loadedTreeAllocation = runLoad.nodesAllocated;
            foreach (var n in _loadedTreeAllocation)
            {
                foreach (var node in _passiveNodes)
                {
                    if (node.Id != n) continue;
                    GenerateAdjacentNodes();
                    var nodeToAdd = new List<PassiveNode>();
                    nodeToAdd.Add(node);
                    AllocateSkillNodes(nodeToAdd);
                }
            }
            InstantiateTree();
        }

        public void CheckIfUnallocatedPoints()
        {
            if (sharedTree.interactable)
            {
                onLevelUpNotice.gameObject.SetActive(_levelPoints > 0);
            }
        }

        public void IntegrateJsonRuntimeStatsToNodes(Dictionary<string, JsonStatRuntime> jsonStatsRuntime)
        {
            var statNotInJson = new List<string>();
            foreach (var passiveNode in _passiveNodes)
            {
                foreach (var attributeName in passiveNode.AttributeName)
                {
                    if (jsonStatsRuntime.ContainsKey(attributeName))
                    {
                        passiveNode.AddJsonRuntimeStat(jsonStatsRuntime[attributeName]);
                    }
                    else
                    {
                        if(!statNotInJson.Contains(attributeName))
                            statNotInJson.Add(attributeName);
                    }
                }
            }
        }

        public void UpdateTreeNodeVisual(Managers.UnitComponentManager unitComponentManager)
        {
        }
    }
}
