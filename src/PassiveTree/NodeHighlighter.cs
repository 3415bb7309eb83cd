using System;
using System.Collections.Generic;

namespace _ValsaDex.Scripts.PassiveTree
{
    /// <summary>
    /// Holds the highlight state of passive nodes. The tree path searches read NodeHighlights and
    /// treat every node marked Crossed as a wall.
    /// </summary>
    public class NodeHighlighter
    {
        [Flags]
        public enum HighlightState
        {
            Crossed = 1
        }

        private readonly Dictionary<PassiveNode, HighlightState> _nodeHighlights = new Dictionary<PassiveNode, HighlightState>();

        public IReadOnlyDictionary<PassiveNode, HighlightState> NodeHighlights => _nodeHighlights;
    }
}
