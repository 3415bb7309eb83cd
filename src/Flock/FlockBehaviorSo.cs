using System.Collections.Generic;
using UnityEngine;

namespace _ValsaDex.Scripts.Flock
{
    /// <summary>
    /// One flocking rule. Given an agent and the transforms of its neighbours, it returns the move
    /// that the rule wants for that agent.
    /// </summary>
    public abstract class FlockBehaviorSo : ScriptableObject
    {
        public abstract Vector2 CalculateMove(FlockAgent agent, List<Transform> context, Flock flock);
    }
}
