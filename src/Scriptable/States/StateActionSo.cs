using _ValsaDex.Scripts.StateMachine;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.States
{
    public abstract class StateActionSo : ScriptableObject
    {
        /// <summary>
        /// Passes itself to the subclass factory so each action can read this asset's settings.
        /// </summary>
        public StateAction GetAction(StateMachineMono stateMachineMono) => CreateAction(this, stateMachineMono);

        /// <summary>
        /// Subclasses build a new runtime action bound to the given state machine.
        /// </summary>
        protected abstract StateAction CreateAction(StateActionSo stateActionSo, StateMachineMono stateMachineMono);
    }
}
