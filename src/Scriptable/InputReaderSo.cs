using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace _ValsaDex.Scripts.Scriptable
{
    [CreateAssetMenu(fileName = "InputReaderSo", menuName = "InputReaderSo", order = 0)]
    public class InputReaderSo : ScriptableObject
    {
        public PlayerInput playerInput;

        /// <summary>
        /// Movement events reach units only through StateMachineMono.SelectUnit.
        /// </summary>
        public event Action<Vector2> OnMoveEvent;
        public event Action<Vector2> OnNavigateEvent;
        public event Action OnEnterEvent;
        public event Action OnCancelEvent;
        public event Action OnGamepadRightClickEvent;
        public event Action OnGamepadMiddleClickEvent;

        public void OnMove(Vector2 value)
        {
            OnMoveEvent?.Invoke(value);
        }

        public void OnEnter()
        {
            OnEnterEvent?.Invoke();
        }

        public void OnCancel()
        {
            OnCancelEvent?.Invoke();
        }

        public void OnGamepadRightClick()
        {
            OnGamepadRightClickEvent?.Invoke();
        }

        public void OnGamepadMiddleClick()
        {
            OnGamepadMiddleClickEvent?.Invoke();
        }

        public void OnNavigate(Vector2 value)
        {
            OnNavigateEvent?.Invoke(value);
        }
    }
}
