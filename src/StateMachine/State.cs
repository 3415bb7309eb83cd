using System;
using System.Collections.Generic;
using _ValsaDex.Scripts.Scriptable.States;

namespace _ValsaDex.Scripts.StateMachine
{
    [Serializable]
    public class State
    {
        private StateSo _stateSo;

        private List<StateAction> _stateActionsSo;

        public State(StateSo stateSo, List<StateAction> stateActionsSo)
        {
            _stateSo = stateSo;
            _stateActionsSo = stateActionsSo;
        }

        public void OnEnter()
        {
        }

        public void OnUpdate()
        {
            foreach (StateAction stateAction in _stateActionsSo)
            {
                stateAction.OnUpdate();
            }
        }

        public void OnExit()
        {
        }
    }
}
