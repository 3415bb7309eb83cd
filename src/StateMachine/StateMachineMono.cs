using System;
using System.Collections.Generic;
using _ValsaDex.Scripts.Interfaces;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Scriptable;
using UnityEngine;

namespace _ValsaDex.Scripts.StateMachine
{
    /// <summary>
    /// Runs a unit's current state. Player movement input pauses the state, and it resumes half a
    /// second after the stick is released.
    /// </summary>
    public class StateMachineMono : MonoBehaviour, ITick
    {
        private UnitSo _unitSo;
        private InputReaderSo _inputReaderSo;

        public event Action<Vector2> OnAiMoveEvent;
        
        public Transform MyTransform { get; private set; }
        public UnitComponentManager[] TargetUnits { get; private set; }
        public AbilityManager AbilityManager { get; private set; }

        private List<State> _states;

        private State _currentState;

        public void Init(UnitSo unitSo, ref UnitComponentManager[] targetUnits,
            AbilityManager abilityManager, InputReaderSo inputReaderSo = null)
        {
            MyTransform = transform;
            _unitSo = unitSo;
            TargetUnits = targetUnits;
            AbilityManager = abilityManager;
            _inputReaderSo = inputReaderSo;
            InitialStates();
        }

        private void OnDisable()
        {
            // The handler is detached on disable, so a disabled unit does not keep receiving
            // moves.
            if (_inputReaderSo is not null) _inputReaderSo.OnMoveEvent -= OnPlayerInput;
        }

        /// <summary>
        /// Needs an input reader passed to Init, and calls must alternate select and deselect, or
        /// the handler gets added twice.
        /// </summary>
        public void SelectUnit(bool select)
        {
            if (select)
            {
                _inputReaderSo.OnMoveEvent += OnPlayerInput;
            }
            else
            {
                _inputReaderSo.OnMoveEvent -= OnPlayerInput;
            }
        }

        private float _aiInputCooldown = 1f;

        /// <summary>
        /// Held input sets an infinite cooldown, which pauses the AI. Release starts a 0.5-second
        /// countdown before the AI runs again.
        /// </summary>
        private void OnPlayerInput(Vector2 value)
        {
            if (value == Vector2.zero)
            {
                _aiInputCooldown = 0.5f;
            }
            else
            {
                _aiInputCooldown = float.PositiveInfinity;
            }
        }

        public void Tick()
        {
            if (_currentState == null) return;

            _aiInputCooldown -= Time.deltaTime;

            if (_aiInputCooldown > 0f)
            {
                return;
            }

            // Set back to zero so the countdown cannot go increasingly negative while the AI runs.
            _aiInputCooldown = 0f;

            _currentState.OnUpdate();
        }

        private void InitialStates()
        {
            _states = new();
            if (_states.Count == 0) return;
            _currentState = _states[0];
            _currentState.OnEnter();
        }

        public void MoveTowards(Vector2 value)
        {
            OnAiMoveEvent?.Invoke(value);
        }
    }
}
