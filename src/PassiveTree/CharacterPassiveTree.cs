using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.UI;
using ValsaDexUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.PassiveTree
{
    public partial class CharacterPassiveTree : MonoBehaviour, ISaveable
    {
        public InputReaderSo InputReaderSo { get; private set; }

        [field: SerializeField] public ZoomImage TreeContent { get; private set; }

        [SerializeField] private JsonScriptableObject jsonScriptableObject;

        [SerializeField] private TextMeshProUGUI allocationCount;
        [SerializeField] private TextMeshProUGUI treeStatNameText;
        [SerializeField] private RectTransform treeStatContent;
        [SerializeField] private ButtonOnClickAction inGameTreeButton;

        [SerializeField] private Transform nodeParent;
        [SerializeField] private Transform lineParent;
        [SerializeField] private Transform linesHighlightParent;
        [SerializeField] private Transform linesRefundPreviewParent;

        [SerializeField] private PassiveNodeUI passiveNodePrefab;
        [SerializeField] private PassiveNodeLine passiveNodeLinePrefab;
        [SerializeField] private PassiveNodeLine lineHighlightPrefab;
        [SerializeField] private PassiveNodeLine lineRefundPreviewPrefab;

        private List<PassiveNodeUI> _rootNodes = new();
        private List<PassiveNodeLine> _nodeLines = new();
        private List<PassiveNode> _passiveNodes = new();
        private List<PassiveNode> _passiveNodesSpawned = new();
        public List<PassiveNodeUI> Nodes { get; private set; } = new();

        private readonly NodeHighlighter _nodeHighlighter = new();
        private PassiveNode _selectedClassNodes;

        private Dictionary<int, HashSet<PassiveNode>> _allocatedPassiveNodesPerClass = new();

        // Used to store the tree between scenes
        private Dictionary<int, HashSet<int>> _allocatedPassiveNodesPerClassBackup = new();

        private IReadOnlyCollection<PassiveNode> _prePath;
        private IReadOnlyCollection<PassiveNode> _toRemove;

        private List<UnitComponentManager> _classUnitSo = new();
        private LevelController _levelController;

        /// <summary>
        /// Throws if the selected class's id has no entry. Init creates one entry per distinct
        /// RootNodeID, so _selectedClassNodes must always be one of those root nodes.
        /// </summary>
        private HashSet<PassiveNode> CurrentSelectedClass => _allocatedPassiveNodesPerClass[(int)_selectedClassNodes.Id];

        private int CurrentSelectedClassLevelPoints
        {
            get
            {
                // A class without a level entry reads as zero points. The setter has no such check
                // and needs the entry to exist.
                if (!_levelController.AttributesToUnitMap.ContainsKey((int)_selectedClassNodes.Id)) return 0;
                return _levelController.AttributesToUnitMap[(int)_selectedClassNodes.Id].LevelTreeAvailable;
            }
            set
            {
                // Every write also calls CheckIfUnallocatedPoints for the class, so a refund that
                // does ++ and then a clamp calls it twice per node.
                _levelController.AttributesToUnitMap[(int)_selectedClassNodes.Id].LevelTreeAvailable = value;
                _levelController.CheckIfUnallocatedPoints((int)_selectedClassNodes.Id);
            }
        }

        private int CurrentSelectedClassLevelPointsMax
        {
            get
            {
                // The cap is LevelMax plus the lifetime points. For example, LevelMax 10 and
                // LifeTimePoints 3 give a cap of 13. Without a level entry, only the lifetime
                // points count.
                if (!_levelController.AttributesToUnitMap.ContainsKey((int)_selectedClassNodes.Id))
                    return _passiveTreeUI.LifeTimePoints;
                return _levelController.AttributesToUnitMap[(int)_selectedClassNodes.Id].LevelMax +
                       _passiveTreeUI.LifeTimePoints;
            }
        }

        /// <summary>
        /// A zero cap means the class has never earned a point.
        /// </summary>
        public bool IsNewGame => CurrentSelectedClassLevelPointsMax == 0;

        //For the random tree's charges
        private PassiveNode _currentHoverNode;
        private RunMode _runMode = RunMode.Normal;

        /// <summary>
        /// These three lists run in parallel. Index i in _startingNodeIDs maps to _classUnitSo[i]
        /// in GetStartingClass, so the unit managers passed to Init must come in the same order.
        /// Index 3 is the class selected by default.
        /// </summary>
        private readonly List<int> _startingNodeIDs = new() {44683, 47175, 50459, 50986, 54447, 61525};
        /// <summary>
        /// The X and Y lists are indexed by the StartingClasses value, not by the order of the node
        /// ids.
        /// </summary>
        private readonly List<int> _startingNodePositionX = new() {83, 0, -83, 0, 0, 0};
        private readonly List<int> _startingNodePositionY = new() {193, 158, 193, 0, 37, -37};

        public event Action<int, PassiveNode> OnRefund;
        public event Action<int, PassiveNode> OnNodeAllocated;
        public event Action<int> OnClearTree;

        private PassiveTreeUI _passiveTreeUI;

        public void Init(UnitComponentManager[] unitComponentManagers, SaveLoadManager saveLoadManager,
            InputReaderSo inputReaderSo, LevelController levelController, PassiveTreeUI passiveTreeUI)
        {
            // A root id that repeats keeps only its first set. _classUnitSo still keeps every
            // manager, so the indexes in GetStartingClass stay aligned.
            foreach (var unitComponentManager in unitComponentManagers)
            {
                if (_allocatedPassiveNodesPerClass.ContainsKey((int)unitComponentManager.UnitSo.RootNodeID))
                    continue;
                _allocatedPassiveNodesPerClass.Add((int)unitComponentManager.UnitSo.RootNodeID,
                    new HashSet<PassiveNode>());
                _allocatedPassiveNodesPerClassBackup.Add((int)unitComponentManager.UnitSo.RootNodeID,
                    new HashSet<int>());
            }

            InputReaderSo = inputReaderSo;
            _levelController = levelController;
            _passiveTreeUI = passiveTreeUI;
            _classUnitSo = unitComponentManagers.ToList();

            // The order matters. InitializePassiveTree builds the graph, seeds the per-class sets
            // and picks the default class. GenerateAdjacentNodes reads CurrentSelectedClass. Load
            // needs _passiveNodes to resolve saved ids, so it must come last.
            InitializePassiveTree();
            GenerateAdjacentNodes();
            InstantiateTree();
            TreeContent.Init(this);
            Load(saveLoadManager);

        }

        /// <summary>
        /// Dictionary.Add throws if the state already holds a key for a class, so each save needs a
        /// fresh passiveTreeStatePerClass.
        /// </summary>
        public void PrepareForSave(SaveGameState gameState)
        {
            foreach (var pair in _allocatedPassiveNodesPerClass)
            {
                var passiveTreeState = new SaveGameState.PassiveTreeState();

                foreach (var node in pair.Value)
                    passiveTreeState.nodesAllocated.Add((int)node.Id);

                gameState.passiveTreeStatePerClass.Add(pair.Key, passiveTreeState);
            }
        }

        /// <summary>
        /// The handler is registered before the new-game return, so a new game still saves.
        /// </summary>
        private void Load(SaveLoadManager saveLoadManager)
        {
            saveLoadManager.RegisterHandler(this);
            if (saveLoadManager.IsNewGame)
                return;

            foreach (var pair in saveLoadManager.SavedState.passiveTreeStatePerClass)
            {
                var nodes = new HashSet<PassiveNode>();
                var nodesIds = new HashSet<int>();

                // Saved ids that no longer match a node are dropped without notice. Each match
                // raises OnNodeAllocated so listeners can rebuild their stats.
                foreach (var nodeID in pair.Value.nodesAllocated)
                {
                    foreach (var node in _passiveNodes)
                    {
                        if (node.Id != nodeID)
                            continue;

                        nodes.Add(node);
                        nodesIds.Add((int)node.Id);
                        OnNodeAllocated?.Invoke(pair.Key, node);
                    }
                }

                // The loaded set replaces the root-seeded set for that class. The backup is
                // refreshed here too, so LoadTreeAllocation later restores this saved state.
                _allocatedPassiveNodesPerClass[pair.Key] = nodes;
                _allocatedPassiveNodesPerClassBackup[pair.Key] = nodesIds;
            }
        }

        private void InitializePassiveTree()
        {
            //First Create A List For The Nodes So They Can All Be Connected
            var passiveNodeList = new List<PassiveNode>();

            foreach (var passiveNode in jsonScriptableObject.Nodes)
            {
                // Each node is copied into a new instance, so flags set at runtime do not land on
                // the nodes held by the scriptable object. List fields are copied by reference.
                passiveNodeList.Add(CreateNewNode(passiveNode));
            }

            foreach (var passiveNode in passiveNodeList)
            {
                // This id gets no starting flags at all.
                if (passiveNode.Id is 58833)
                    continue;

                if (passiveNode.Id == 1)
                {
                    passiveNode.IsAllocated = true;
                    passiveNode.IsCleared = true;
                    passiveNode.IsUnlockedForever = true;
                }

                // The node at index 3 starts visible, allocated and permanently unlocked, and
                // becomes the selected class.
                if (passiveNode.Id == _startingNodeIDs[3])
                {
                    passiveNode.IsVisible = true;
                    passiveNode.IsAllocated = true;
                    passiveNode.IsCleared = true;
                    passiveNode.IsUnlockedForever = true;

                    _selectedClassNodes = passiveNode;
                }

                if (passiveNode.IsRootNode)
                {
                    passiveNode.IsVisible = true;
                    passiveNode.IsClean = true;
                }
            }

            //We Need To Convert The Node Ids Into Their Actual Ushort Counterpart So We Can Make All The Nodes Reference Eachother
            var nodeMap = new Dictionary<int, PassiveNode>();

            foreach (var node in passiveNodeList)
            {
                // Add throws on a duplicate Id, so the node data must hold unique ids.
                nodeMap.Add((int)node.Id, node);
                node.NeighborPassiveNodes = new Dictionary<int, PassiveNode>();
            }

            // Links are stored in both directions, so each edge only needs listing on one side.
            // Ids that point to a missing node are skipped.
            foreach (var node in nodeMap.Values)
            {
                foreach (var nodeIn in node.OutPassiveNodeIds)
                {
                    if (!nodeMap.ContainsKey(nodeIn))
                        continue;

                    var nodeOut = nodeMap[nodeIn];
                    node.NeighborPassiveNodes[(int)nodeOut.Id] = nodeOut;
                    nodeOut.NeighborPassiveNodes[(int)node.Id] = node;
                }
            }

            _passiveNodes = passiveNodeList;
            InstantiateStartingClasses();
            InstantiateTreeInBlack();
            // Each class set is seeded with its own root node. Reachability and refunds start from
            // that root.
            foreach (var passiveNode in _allocatedPassiveNodesPerClass)
            {
                foreach (var node in _passiveNodes)
                {
                    if (node.Id != passiveNode.Key)
                        continue;

                    passiveNode.Value.Add(node);
                }
            }

            foreach (var passiveNode in _allocatedPassiveNodesPerClassBackup)
            {
                foreach (var node in _passiveNodes)
                {
                    if (node.Id != passiveNode.Key)
                        continue;

                    passiveNode.Value.Add((int)node.Id);
                }
            }
        }

        /// <summary>
        /// The copy keeps the source's NeighborPassiveNodes, but InitializePassiveTree replaces it
        /// with a fresh dictionary right after.
        /// </summary>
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
                JsonStatsRuntime = node.JsonStatsRuntime,
            };
        }

        private void InstantiateStartingClasses()
        {
            var nodesThatAreInstantiated = new HashSet<int>();

            foreach (var node in _passiveNodes)
            {
                if (node.Id == 1)
                    continue;

                if (node.Id is 58833)
                    continue;

                // Only visible root nodes are spawned here. The other nodes come from
                // InstantiateTreeInBlack and InstantiateTree.
                if (!node.IsRootNode || !node.IsVisible)
                    continue;

                if (_passiveNodesSpawned.Contains(node))
                {
                    //We need to update the already instantiated nodes
                    SetPassiveNodeUI(node);
                    continue;
                }

                _passiveNodesSpawned.Add(node);
                // The data's Y axis points the other way from the UI's, so Y is negated for every
                // node and line position.
                var position = new Vector3(node.posX, -node.posY, 0);
                var treeObject = Instantiate(passiveNodePrefab, nodeParent);
                treeObject.transform.localPosition = position;
                treeObject.name = node.nodeName;
                treeObject.Init(node, this);

                // This gets null for a root whose id is not in _startingNodeIDs.
                treeObject.SetClassSprite(GetStartingClass(node.Id));

                treeObject.onClick += OnPassiveNodeClick;
                treeObject.onHover += OnNodeHover;
                treeObject.onHoverExit += OnHoverExit;
                Nodes.Add(treeObject);

                _rootNodes.Add(treeObject);
                if (treeObject.PassiveNode.IsRootNode)
                    treeObject.SetRootNodeGraphic();
            }

            // The set of processed nodes and the CheckIfNodeLineExists check together mean each
            // edge gets a single line, whichever end is met first.
            foreach (var node in _passiveNodesSpawned)
            {
                nodesThatAreInstantiated.Add((int)node.Id);
                foreach (var neighbor in node.NeighborPassiveNodes)
                {
                    if (CheckIfNodeLineExists(node, neighbor.Value))
                        continue;

                    if (nodesThatAreInstantiated.Contains(neighbor.Key))
                        continue;

                    if (!_passiveNodes.Contains(neighbor.Value))
                        continue;

                    if (!neighbor.Value.IsVisible)
                        continue;

                    var line = Instantiate(passiveNodeLinePrefab, lineParent);
                    line.LineRenderer.m_points[0] = new Vector2(node.posX, -node.posY);
                    line.LineRenderer.m_points[1] = new Vector2(neighbor.Value.posX, -neighbor.Value.posY);
                    line.SetEnds(node, neighbor.Value);
                    line.SetColors();
                    _nodeLines.Add(line);
                }
            }

            UpdateTreeStats();
        }

        /// <summary>
        /// Every hidden non-root node is made visible and spawned, so the whole tree exists up
        /// front. Because nodes are marked visible before the line pass, the line pass skips them.
        /// </summary>
        private void InstantiateTreeInBlack()
        {
            var nodesThatAreInstantiated = new HashSet<int>();

            foreach (var node in _passiveNodes)
            {
                if (node.Id is 58833 or 1)
                    continue;

                if (node.IsRootNode)
                    continue;

                if (node.IsVisible)
                    continue;

                node.IsVisible = true;

                if (_passiveNodesSpawned.Contains(node))
                {
                    //We need to update the already instantiated nodes
                    SetPassiveNodeUI(node);
                    continue;
                }

                _passiveNodesSpawned.Add(node);
                var position = new Vector3(node.posX, -node.posY, 0);
                var treeObject = Instantiate(passiveNodePrefab, nodeParent);
                treeObject.transform.localPosition = position;
                treeObject.name = node.nodeName;
                treeObject.Init(node, this);

                treeObject.onClick += OnPassiveNodeClick;
                treeObject.onHover += OnNodeHover;
                treeObject.onHoverExit += OnHoverExit;
                Nodes.Add(treeObject);

                if (treeObject.PassiveNode.IsRootNode)
                    treeObject.SetRootNodeGraphic();
            }

            foreach (var node in _passiveNodesSpawned)
            {
                if (node.Id is 58833 or 1)
                    continue;

                nodesThatAreInstantiated.Add((int)node.Id);
                foreach (var neighbor in node.NeighborPassiveNodes)
                {
                    if (neighbor.Value.Id is 58833 or 1)
                        continue;

                    if (CheckIfNodeLineExists(node, neighbor.Value))
                        continue;

                    if (nodesThatAreInstantiated.Contains(neighbor.Key))
                        continue;

                    if (!_passiveNodes.Contains(neighbor.Value))
                        continue;

                    if (neighbor.Value.IsVisible)
                        continue;

                    var line = Instantiate(passiveNodeLinePrefab, lineParent);
                    line.LineRenderer.m_points[0] = new Vector2(node.posX, -node.posY);
                    line.LineRenderer.m_points[1] = new Vector2(neighbor.Value.posX, -neighbor.Value.posY);
                    line.SetEnds(node, neighbor.Value);
                    line.SetColors();
                    _nodeLines.Add(line);
                }
            }
        }

        /// <summary>
        /// Each node UI and each line refreshes against the given node. This runs once for every
        /// already spawned node, so a full refresh touches every node many times.
        /// </summary>
        private void SetPassiveNodeUI(PassiveNode activeNode)
        {
            foreach (var node in Nodes)
                node.SetActiveNode(activeNode);

            foreach (var line in _nodeLines)
                line.SetColors();
        }

        /// <summary>
        /// Returns null when the id is not a starting node.
        /// </summary>
        private UnitComponentManager GetStartingClass(ushort id)
        {
            for (var i = 0; i < _startingNodeIDs.Count; i++)
                if (id == _startingNodeIDs[i])
                    return _classUnitSo[i];

            return null;
        }

        /// <summary>
        /// Clicking an allocated node refunds it and everything that depends on it, then redraws
        /// the path preview from the new state. Clicking any other node allocates the path computed
        /// on hover.
        /// </summary>
        private void OnPassiveNodeClick(PassiveNode passiveNode)
        {
            // Random mode takes no manual allocation.
            if (_runMode == RunMode.Random)
                return;

            // The selected class's root can never be refunded.
            if (_selectedClassNodes == _currentHoverNode)
                return;

            // A click can arrive with no hover first, for example right after OnHoverExit. Running
            // the hover here fills _prePath and _currentHoverNode.
            if (_currentHoverNode == null)
                OnNodeHover(passiveNode);

            if (CurrentSelectedClass.Contains(_currentHoverNode))
            {
                ForceRefundNode(_currentHoverNode);
                _prePath = GetShortestPathTo(_currentHoverNode);
                DestroyRefunds();
                DrawHighlightPath(_prePath);
                InstantiateTree();
                return;
            }

            if (_prePath == null || !AllocateSkillNodes(_prePath, false))
                return;

            InstantiateTree();
            OnHoverExit();

            // After the allocation, the clicked node is now allocated, so the preview switches to
            // what refunding it would remove.
            _toRemove = ForceRefundNodePreview(_currentHoverNode);
            if (_toRemove != null)
                DrawRefundPreview(_toRemove);
        }

        private void OnNodeHover(PassiveNode node)
        {
            // The selected class's root shows no preview.
            if (_selectedClassNodes == node)
                return;

            _currentHoverNode = node;

            if (CurrentSelectedClass.Contains(_currentHoverNode))
            {
                _toRemove = ForceRefundNodePreview(_currentHoverNode);
                if (_toRemove != null)
                    DrawRefundPreview(_toRemove);
            }
            else
            {
                _prePath = GetShortestPathTo(_currentHoverNode);
                DrawHighlightPath(_prePath);
            }
        }

        /*
         * This shows all the nodes that will be taken away when forcefully refunding.
         */
        private IReadOnlyCollection<PassiveNode> ForceRefundNodePreview(PassiveNode node)
        {
            var nodes = GetNodesToRefundWhenRefunding(node);
            return nodes;
        }

        /*
         * This gets all the nodes that will be taken away when forcefully refunding.
         */
        private IReadOnlyCollection<PassiveNode> GetNodesToRefundWhenRefunding(PassiveNode node)
        {
            // The refund set is the allocated nodes that can no longer be reached from the start
            // once this node is gone. For example, with root–A–B–C allocated, refunding B removes
            // B and C, and A stays. Each call returns a new list.
            if (!CurrentSelectedClass.Contains(node))
                return Array.Empty<PassiveNode>();

            // This works on a copy, so the preview never changes the real allocation.
            var modified = CurrentSelectedClass.ToHashSet();
            modified.Remove(node);

            var reachable = SelectNodesReachableFromStart(modified);
            reachable.Remove(node);

            var toBeRemoved = CurrentSelectedClass.Except(reachable).ToList();
            return toBeRemoved;
        }

        private void DrawRefundPreview(IEnumerable<PassiveNode> nodes)
        {
            var nodesList = nodes as IList<PassiveNode> ?? nodes.ToList();

            foreach (var node in nodesList)
            foreach (var neighbor in node.NeighborPassiveNodes.Values)
            {
                if (!CurrentSelectedClass.Contains(neighbor))
                    continue;

                // Prevent rendering the same thing twice
                if (node.Id >= neighbor.Id && nodesList.Contains(neighbor))
                    continue;

                var line = Instantiate(lineRefundPreviewPrefab, linesRefundPreviewParent);
                line.LineRenderer.m_points[0] = new Vector2(node.posX, -node.posY);
                line.LineRenderer.m_points[1] = new Vector2(neighbor.posX, -neighbor.posY);
            }
        }

        /// <summary>
        /// This runs a breadth-first search from the frontier next to the reachable allocation. It
        /// returns nodes ordered from the frontier out to the target. It returns an empty list when
        /// the target is already allocated or cannot be reached.
        /// </summary>
        private IReadOnlyCollection<PassiveNode> GetShortestPathTo(PassiveNode targetNode)
        {
            if (CurrentSelectedClass.Contains(targetNode))
                return new List<PassiveNode>();

            var allocated = SelectNodesReachableFromStart(CurrentSelectedClass);
            // Id 1 is kept out of both the reachable and the frontier sets, so a path never starts
            // from it.
            allocated.RemoveWhere(x => x.Id == 1);

            var available = GetAvailableNodes(allocated);
            available.RemoveWhere(x => x.Id == 1);

            if (available.Contains(targetNode))
                return new List<PassiveNode> {targetNode};

            // The check happens we re-iterate on the same thing... Just to be faster
            var visited = new HashSet<PassiveNode>(allocated);
            var depths = new Dictionary<PassiveNode, int>();
            var prev = new Dictionary<PassiveNode, PassiveNode>();

            var queue = new Queue<PassiveNode>();
            // Nodes whose highlight is marked Crossed are excluded, both as seeds and during the
            // search.
            var eliminated = new HashSet<ushort>(_nodeHighlighter.NodeHighlights
                .Where(entry => entry.Value.HasFlag(NodeHighlighter.HighlightState.Crossed))
                .Select(entry => entry.Key.Id));

            foreach (var ava in available)
            {
                if (eliminated.Contains(ava.Id))
                    continue;

                // Frontier nodes start at depth 1, so a path's length equals the number of points
                // it costs.
                queue.Enqueue(ava);
                depths.Add(ava, 1);
            }

            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                var d = depths[node];

                visited.Add(node);

                foreach (var child in node.NeighborPassiveNodes)
                {
                    var childId = child.Key;
                    var childNode = child.Value;

                    // Skip nodes that have been eliminated from the search
                    // either because they are linked to the current class tree
                    // or because the node has specifically been set to be crossed out.
                    if (eliminated.Contains((ushort)childId))
                        continue;

                    // Skip for the following nodes
                    if (visited.Contains(childNode))
                        continue;

                    if (visited.Contains(childNode))
                        continue;

                    if (depths.ContainsKey(childNode))
                        continue;

                    //We want to make sure the path it takes goes through CURRENT nodes and not attempted nodes.
                    if (node.IsRootNode)
                        continue;

                    //We want to ignore the starting node to save that nodes connections
                    if ((int)childId == 1)
                        continue;

                    depths.Add(childNode, d + 1);
                    queue.Enqueue(childNode);
                    prev.Add(childNode, node);

                    // The search stops as soon as the target is found. Breadth-first order means
                    // this first path is one of the shortest.
                    if (childNode == targetNode)
                    {
                        queue.Clear();
                        break;
                    }
                }
            }

            if (!depths.ContainsKey(targetNode))
                return new List<PassiveNode>();

            var curr = targetNode;
            var path = new List<PassiveNode> {curr};

            // The path is walked back through prev. A frontier seed has no prev entry, which ends
            // the walk, and the reverse then puts the seed first.
            while (prev.ContainsKey(curr))
            {
                path.Add(prev[curr]);
                curr = prev[curr];
            }

            path.Reverse();
            return path;
        }

        private HashSet<PassiveNode> GetAvailableNodes(IEnumerable<PassiveNode> skilledNodes)
        {
            var availableNodes = new HashSet<PassiveNode>();

            foreach (var sn in skilledNodes)
            foreach (var neighbor in sn.NeighborPassiveNodes.Values)
            {
                if (neighbor.Id == 1)
                    continue;

                if (!CurrentSelectedClass.Contains(neighbor))
                    availableNodes.Add(neighbor);
            }

            return availableNodes;
        }

        /// <summary>
        /// Returns the nodes of the given set that link, through nodes of the set, to the selected
        /// class's root. A set without that root reaches nothing. For example, with root–A–B in the
        /// set and A taken out, only the root is returned.
        /// </summary>
        private HashSet<PassiveNode> SelectNodesReachableFromStart(HashSet<PassiveNode> nodes)
        {
            var reachable = new HashSet<PassiveNode>();
            if (!nodes.Contains(_selectedClassNodes))
                return reachable;

            var front = new Queue<PassiveNode>();
            reachable.Add(_selectedClassNodes);
            front.Enqueue(_selectedClassNodes);

            while (front.Count > 0)
            {
                var node = front.Dequeue();

                foreach (var neighbor in node.NeighborPassiveNodes.Values)
                {
                    if (!nodes.Contains(neighbor) || !reachable.Add(neighbor))
                        continue;

                    front.Enqueue(neighbor);
                }
            }

            return reachable;
        }

        private void DrawHighlightPath(IEnumerable<PassiveNode> path)
        {
            var first = new List<PassiveNode>();
            var pathList = path as IList<PassiveNode> ?? path.ToList();

            if (pathList.Any())
            {
                // This finds an allocated neighbor of the first path node to draw the link from
                // the current tree. If there are several, the first one found is used.
                first = pathList.First().NeighborPassiveNodes.Values
                    .Where(sn => CurrentSelectedClass.Contains(sn))
                    .ToList();
            }

            if (first.Any())
            {
                var line = Instantiate(lineHighlightPrefab, linesHighlightParent);
                line.LineRenderer.m_points[0] = new Vector2(first.First().posX, -first.First().posY);
                line.LineRenderer.m_points[1] = new Vector2(pathList.First().posX, -pathList.First().posY);
            }

            for (var i = 0; i < pathList.Count - 1; i++)
            {
                var current = pathList.ElementAt(i);
                var next = pathList.ElementAt(i + 1);

                // Consecutive nodes that are not linked get no segment.
                if (!current.NeighborPassiveNodes.Values.Contains(next))
                    continue;

                var line = Instantiate(lineHighlightPrefab, linesHighlightParent);
                line.LineRenderer.m_points[0] = new Vector2(current.posX, -current.posY);
                line.LineRenderer.m_points[1] = new Vector2(next.posX, -next.posY);
            }
        }

        /// <summary>
        /// The set is copied before removal so the removed nodes can be told apart afterwards.
        /// </summary>
        private void ForceRefundNode(PassiveNode node)
        {
            if (!CurrentSelectedClass.Contains(node))
                return;

            var originalAllocation = new HashSet<PassiveNode>();
            foreach (var alloc in CurrentSelectedClass)
                originalAllocation.Add(alloc);

            CurrentSelectedClass.ExceptWith(GetNodesToRefundWhenRefundingOnClick(node));

            foreach (var alloc in originalAllocation)
            {
                if (CurrentSelectedClass.Contains(alloc))
                    continue;

                alloc.IsAllocated = false;
                alloc.IsCleared = false;

                // Each removed node returns one point, clamped to the cap. For example, at 12 of
                // 13, refunding three nodes reaches 13, not 15.
                CurrentSelectedClassLevelPoints++;
                CurrentSelectedClassLevelPoints =
                    Mathf.Min(CurrentSelectedClassLevelPointsMax, CurrentSelectedClassLevelPoints);

                // OnRefund fires once for each removed node, with the class root id.
                OnRefund?.Invoke((int)_selectedClassNodes.Id, alloc);
            }
        }

        /// <summary>
        /// This uses the same reachability rule as GetNodesToRefundWhenRefunding.
        /// </summary>
        private IReadOnlyCollection<PassiveNode> GetNodesToRefundWhenRefundingOnClick(PassiveNode node)
        {
            if (!CurrentSelectedClass.Contains(node))
                return Array.Empty<PassiveNode>();

            var before = CurrentSelectedClass.ToHashSet();
            before.Remove(node);

            var reachable = SelectNodesReachableFromStart(before);
            reachable.Remove(node);

            var toBeRemoved = CurrentSelectedClass.Except(reachable).ToList();
            return toBeRemoved;
        }

        private void DestroyRefunds()
        {
            // Children are destroyed from last to first so the indexes stay valid. Destroy only
            // takes effect at the end of the frame.
            for (var i = linesRefundPreviewParent.childCount - 1; i >= 0; i--)
            {
                Destroy(linesRefundPreviewParent.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// This can run many times. Nodes already spawned are only refreshed, and lines are added
        /// only for edges that do not exist yet. The points label is updated first.
        /// </summary>
        private void InstantiateTree()
        {
            UpdateAllocationPoints();

            var nodesThatAreInstantiated = new HashSet<int>();

            foreach (var node in _passiveNodes)
            {
                if (node.Id is 58833 or 1)
                    continue;

                if (!node.IsVisible)
                    continue;

                if (_passiveNodesSpawned.Contains(node))
                {
                    //We need to update the already instantiated nodes
                    SetPassiveNodeUI(node);
                    continue;
                }

                _passiveNodesSpawned.Add(node);
                var position = new Vector3(node.posX, -node.posY, 0);
                var treeObject = Instantiate(passiveNodePrefab, nodeParent);
                treeObject.transform.localPosition = position;
                treeObject.name = node.nodeName;

                treeObject.Init(node, this);
                treeObject.onClick += OnPassiveNodeClick;
                treeObject.onHover += OnNodeHover;
                treeObject.onHoverExit += OnHoverExit;
                Nodes.Add(treeObject);

                if (treeObject.PassiveNode.IsRootNode)
                    treeObject.SetRootNodeGraphic();
            }

            foreach (var node in _passiveNodesSpawned)
            {
                if (node.Id is 58833 or 1)
                    continue;

                nodesThatAreInstantiated.Add((int)node.Id);
                foreach (var neighbor in node.NeighborPassiveNodes)
                {
                    if (neighbor.Value.Id is 58833 or 1)
                        continue;

                    if (CheckIfNodeLineExists(node, neighbor.Value))
                        continue;

                    if (nodesThatAreInstantiated.Contains(neighbor.Key))
                        continue;

                    if (!_passiveNodes.Contains(neighbor.Value))
                        continue;

                    if (!neighbor.Value.IsVisible)
                        continue;

                    var line = Instantiate(passiveNodeLinePrefab, lineParent);
                    line.LineRenderer.m_points[0] = new Vector2(node.posX, -node.posY);
                    line.LineRenderer.m_points[1] = new Vector2(neighbor.Value.posX, -neighbor.Value.posY);
                    line.SetEnds(node, neighbor.Value);

                    line.SetColors();
                    _nodeLines.Add(line);
                }
            }

            UpdateTreeStats();
        }

        private void UpdateAllocationPoints()
        {
            // "n0" adds group separators. For example, 1234 shows as "1,234" under a culture that
            // uses commas.
            allocationCount.text =
                "Level Points: " + CurrentSelectedClassLevelPoints.ToString("n0") + " / " +
                CurrentSelectedClassLevelPointsMax.ToString("n0");
        }

        private void OnHoverExit()
        {
            _currentHoverNode = null;
            _prePath = null;
            _toRemove = null;

            DestroyHighlights();
            DestroyRefunds();
        }

        private void DestroyHighlights()
        {
            for (var i = linesHighlightParent.childCount - 1; i >= 0; i--)
            {
                Destroy(linesHighlightParent.GetChild(i).gameObject);
            }
        }

        private bool CheckIfNodeLineExists(PassiveNode n1, PassiveNode n2)
        {
            foreach (var line in _nodeLines)
            {
                if (!line.Exists(n1, n2))
                    continue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Totals are summed per attribute name template. For example, "+# Strength" on two nodes
        /// worth 5 and 3 shows as "+8.0 Strength".
        /// </summary>
        private void UpdateTreeStats()
        {
            var text = "";
            var statDictionaryPairs = new Dictionary<string, float>();

            foreach (var node in _passiveNodes)
            {
                // This counts every allocated, visible node in the whole tree, not only the
                // current class set.
                if (!node.IsVisible || !node.IsAllocated)
                    continue;

                for (var i = 0; i < node.AttributeName.Count; i++)
                {
                    if (statDictionaryPairs.ContainsKey(node.AttributeName[i]))
                        statDictionaryPairs[node.AttributeName[i]] += node.GetFullValue(i);
                    else
                        statDictionaryPairs.Add(node.AttributeName[i], node.GetFullValue(i));
                }
            }

            text += "Allocated\n\n";

            foreach (var pair in statDictionaryPairs)
            {
                var formattedString = pair.Key.Replace("#", pair.Value.ToString("f1"));
                text += formattedString + "\n";
            }

            treeStatNameText.SetText(text);
            // The mesh is forced to update so GetRenderedValues measures the new text. The 25 adds
            // padding below it.
            treeStatNameText.ForceMeshUpdate();
            var size = treeStatNameText.GetRenderedValues(false);
            treeStatContent.sizeDelta = new Vector2(0, size.y + 25);
        }

        /// <summary>
        /// Nodes already allocated are filtered out first. Without ignoreWorldPoints, each node
        /// costs one point, and once the points run out the remaining nodes are skipped. The
        /// earlier nodes stay allocated. Because paths are ordered from the frontier outward, a
        /// partial allocation stays connected. Returns true if any node was added.
        /// </summary>
        private bool AllocateSkillNodes(IReadOnlyCollection<PassiveNode> toAdd, bool ignoreWorldPoints)
        {
            var changed = false;

            toAdd = toAdd.Where(n => !CurrentSelectedClass.Contains(n)).ToList();
            var toRemove = Enumerable.Empty<PassiveNode>();

            //This ensures we don't do 2 operations in one iteration
            var newlyAdded = new HashSet<PassiveNode>();
            var newlyRemoved = new HashSet<PassiveNode>();

            foreach (var n in toRemove)
            {
                if (!CurrentSelectedClass.Remove(n))
                    continue;

                newlyRemoved.Add(n);
            }

            // This branch allocates without spending or checking points.
            if (ignoreWorldPoints)
            {
                foreach (var n in toAdd)
                {
                    if (!CurrentSelectedClass.Add(n))
                        continue;

                    if (newlyRemoved.Remove(n))
                        continue;
                    n.IsAllocated = true;

                    newlyAdded.Add(n);
                    OnNodeAllocated?.Invoke((int)_selectedClassNodes.Id, n);
                    changed = true;
                }

                return changed;
            }

            foreach (var n in toAdd)
            {
                if (CurrentSelectedClassLevelPoints <= 0)
                    continue;

                if (!CurrentSelectedClass.Add(n))
                    continue;

                if (newlyRemoved.Remove(n))
                    continue;

                CurrentSelectedClassLevelPoints--;
                n.IsAllocated = true;

                newlyAdded.Add(n);
                OnNodeAllocated?.Invoke((int)_selectedClassNodes.Id, n);
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Nodes next to the reachable allocation are made visible, so they can be spawned and
        /// clicked.
        /// </summary>
        private void GenerateAdjacentNodes()
        {
            //We select all the Nodes that are connected to the starting node from the selected class
            var reachable = SelectNodesReachableFromStart(CurrentSelectedClass);

            //We want to get all the nodes that are connected to the allocated nodes but not allocated themselves
            var availableNodes = GetAvailableNodes(reachable);

            foreach (var node in availableNodes)
            {
                foreach (var pdNodesNode in _passiveNodes)
                    if (pdNodesNode.Id == node.Id)
                        pdNodesNode.IsVisible = true;
            }
        }

        /*
         * This will allow us to reset the tree fully.
         */
        private void CleanTree()
        {
            // The cap is applied before the sets are cleared, so the display shows full points
            // right away.
            CurrentSelectedClassLevelPoints = CurrentSelectedClassLevelPointsMax;
            UpdateAllocationPoints();

            foreach (var node in _passiveNodes)
            {
                if (node.IsRootNode)
                    continue;

                // Id 1 stays allocated through a reset.
                if (node.Id == 1)
                {
                    node.IsAllocated = true;
                    node.IsCleared = true;
                    continue;
                }

                // These flags are cleared on every non-root node, not only on the current class's
                // nodes.
                node.IsAllocated = false;
                node.IsCleared = false;
            }

            // The set is reseeded with the class root so reachability still has a start.
            CurrentSelectedClass.Clear();
            CurrentSelectedClass.Add(_selectedClassNodes);
            InstantiateTree();
            OnClearTree?.Invoke((int)_selectedClassNodes.Id);
        }

        public bool IsStartingClass(int nodeId)
        {
            return _selectedClassNodes.Id == nodeId;
        }

        public void SetClassNode(int classId)
        {
            //Update All Node Visual to show the current class
            foreach (var node in Nodes)
            {
                if (node.PassiveNode.Id == 1)
                    continue;

                // The chosen root is shown and marked allocated. Every other root is hidden.
                if (node.PassiveNode.Id == classId)
                {
                    node.PassiveNode.IsAllocated = true;
                    if (!node.PassiveNode.IsRootNode)
                        continue;

                    node.SetRootNodeGraphic();
                    node.gameObject.SetActive(true);
                    continue;
                }

                node.PassiveNode.IsAllocated = false;

                if (node.PassiveNode.IsRootNode)
                {
                    node.SetRootNodeGraphic();
                    node.gameObject.SetActive(false);
                }
            }

            //Update All Line visual to show the current class
            foreach (var node in _passiveNodes)
            {
                if (node.Id != classId)
                    continue;

                _selectedClassNodes = node;
                break;
            }

            // Only the flags of the new class's set are turned back on, after everything else was
            // cleared above.
            foreach (var allocated in CurrentSelectedClass)
            {
                allocated.IsAllocated = true;
            }

            //Center Node on the class, and zoom in slightly
            var curClass = _classUnitSo.First(x => x.UnitSo.RootNodeID == classId).UnitSo.StartingClasses;
            // The StartingClasses value must be a valid index into the position lists.
            var anchor = new Vector2(_startingNodePositionX[(int)curClass], _startingNodePositionY[(int)curClass]);
            TreeContent.SetZoom(-.4f);
            TreeContent.SetAnchorPosition(anchor);

            // Lines that touch another class's root are hidden. Lines that touch the selected root
            // are shown. Lines between two non-root nodes are left as they are.
            foreach (var line in _nodeLines)
            {
                //Node is the start
                //And the selected node isn't the start
                if (line.endOne.IsRootNode && line.endOne != _selectedClassNodes)
                    line.gameObject.SetActive(false);

                //Node is the end
                //And the selected node ins't the start
                if (line.endTwo.IsRootNode && line.endTwo != _selectedClassNodes)
                    line.gameObject.SetActive(false);

                //Node is the start
                //The selected node is the start
                if (line.endOne.IsRootNode && line.endOne == _selectedClassNodes)
                    line.gameObject.SetActive(true);

                //Node is the end
                //The selected node is the start
                if (line.endTwo.IsRootNode && line.endTwo == _selectedClassNodes)
                    line.gameObject.SetActive(true);
            }

            InstantiateTree();
        }

        public void OnClearTreeConfirmation()
        {
            ConfirmationWindowUI.Instance.Show("Are you sure you want to clear the allocated nodes?",
                CleanTree, null);
        }

        public void SearchTree(string search)
        {
            // Lowercasing with the invariant culture keeps matching the same on every system
            // locale.
            search = search.ToLowerInvariant();

            foreach (var node in Nodes)
                node.HighlightIfSearchMatch(search);
        }

        /// <summary>
        /// This restores the backup taken at Init and Load. It raises OnNodeAllocated for each
        /// node, but it neither changes points nor sets IsAllocated.
        /// </summary>
        public void LoadTreeAllocation()
        {
            if (_allocatedPassiveNodesPerClassBackup == null)
                return;

            foreach (var pair in _allocatedPassiveNodesPerClassBackup)
            {
                var nodes = new HashSet<PassiveNode>();

                foreach (var nodeID in pair.Value)
                {
                    foreach (var node in _passiveNodes)
                    {
                        if (node.Id != nodeID)
                            continue;

                        nodes.Add(node);
                        OnNodeAllocated?.Invoke(pair.Key, node);
                    }
                }

                _allocatedPassiveNodesPerClass[pair.Key] = nodes;
            }

            InstantiateTree();
        }
    }
}
