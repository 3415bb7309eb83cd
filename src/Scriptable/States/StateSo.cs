using System.Collections.Generic;
using _ValsaDex.Scripts.StateMachine;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.States
{
    [CreateAssetMenu(fileName = "StateSo", menuName = "StateMachine/StateSo", order = 0)]
    public class StateSo : ScriptableObject
    {
        /// <summary>
        /// Order here is the order actions are created and handed to the State.
        /// </summary>
        [SerializeField] private List<StateActionSo> stateActionsSo;

        /// <summary>
        /// Builds a fresh State with newly created actions on every call; nothing is cached.
        /// </summary>
        public State GetState(StateMachineMono stateMachineMono) =>
            new(this,
                GetActions(stateMachineMono)
            );

        /// <summary>
        /// Empty list gives a state with no actions; a null entry throws.
        /// </summary>
        public List<StateAction> GetActions(StateMachineMono stateMachineMono)
        {
            List<StateAction> stateActions = new ();

            foreach (var sasSo in stateActionsSo)
            {
                stateActions.Add(
                    sasSo.GetAction(stateMachineMono)
                );
            }

            return stateActions;
        }
    }
}
