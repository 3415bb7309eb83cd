using System;
using _ValsaDex.Scripts.Scriptable.States;

namespace _ValsaDex.Scripts.StateMachine
{
    [Serializable]
    public abstract class StateAction
    {
        private StateActionSo _stateSo;
        protected StateMachineMono _stateMachine;
        
        protected StateAction(StateActionSo stateSo, StateMachineMono stateMachine)
        {
            _stateSo = stateSo;
            _stateMachine = stateMachine;
        }

        public virtual void Awake(StateMachineMono stateMachine)
        {
            
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnExit()
        {
        }
    }
}
