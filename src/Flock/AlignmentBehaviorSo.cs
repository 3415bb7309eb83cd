using System.Collections.Generic;
using UnityEngine;

namespace _ValsaDex.Scripts.Flock
{
    [CreateAssetMenu(fileName = "AlignmentBehaviorSo", menuName = "AI/AlignmentBehaviorSo")]
    public class AlignmentBehaviorSo : FlockBehaviorSo
    {
        /// <summary>
        /// Returns the average of the neighbours' up vectors without normalising it, so opposite
        /// headings cancel out toward zero. For example, (0,1) and (0,-1) give (0,0).
        /// </summary>
        public override Vector2 CalculateMove(FlockAgent agent, List<Transform> context, Flock flock)
        {
            // If no neighbours, maintain current alignment
            if (context.Count == 0) return agent.transform.up;

            // Add all points together and average
            var alignmentMove = Vector2.zero;

            foreach (var item in context)
                alignmentMove += (Vector2)item.up;

            alignmentMove /= context.Count;

            return alignmentMove;
        }
    }
}
