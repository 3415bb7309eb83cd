using System;

namespace _ValsaDex.Scripts.PassiveTree
{
    /// <summary>
    /// A passive tree node as read from the nodes JSON. Field names match the JSON keys.
    /// JsonScriptableObject filters these records and wraps the rest in PassiveNode, which builds
    /// its links from OutPassiveNodeIds and InPassiveNodeIds.
    /// </summary>
    [Serializable]
    public class JsonPassiveNode
    {
        public ushort Id;
        public ushort Skill;
        public string Name;
        public float posX;
        public float posY;
        public bool IsRootNode;
        public bool IsNotable;
        public bool IsKeystone;
        public bool IsJewelSocket;
        public bool IsMastery;
        public bool IsAscendancyNode;
        public bool IsAscendancyStart;
        public bool IsBlighted;
        public bool IsMasterRootNode;
        public string[] StatDescriptions;
        public ushort[] OutPassiveNodeIds;
        public ushort[] InPassiveNodeIds;
    }
}
