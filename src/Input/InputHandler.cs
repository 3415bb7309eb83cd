using _ValsaDex.Scripts.Scriptable;
using UnityEngine;
using UnityEngine.InputSystem;

namespace _ValsaDex.Scripts.Input
{
    /// <summary>
    /// Receives the Input System's message callbacks by action name and forwards them to the
    /// reader. Init must run before any input arrives, or these calls hit a null reader.
    /// </summary>
    public class InputHandler : MonoBehaviour
    {
        private InputReaderSo _inputReaderSo;

        public void Init(InputReaderSo inputReaderSo)
        {
            this._inputReaderSo = inputReaderSo;
        }

        public void OnMove(InputValue value)
        {
            _inputReaderSo.OnMove(value.Get<Vector2>());
        }

        public void OnNavigate(InputValue value)
        {
            _inputReaderSo.OnNavigate(value.Get<Vector2>());
        }

        public void OnEnter()
        {
            _inputReaderSo.OnEnter();
        }

        public void OnCancel()
        {
            _inputReaderSo.OnCancel();
        }

        public void OnGamepadRightClick()
        {
            _inputReaderSo.OnGamepadRightClick();
        }

        public void OnGamepadMiddleClick()
        {
            _inputReaderSo.OnGamepadMiddleClick();
        }
    }
}
