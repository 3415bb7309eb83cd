// Stand-in for Unity's Input System package: PlayerInput sending action messages, pointer devices, input values.
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            public bool started { get; set; }
            public bool canceled { get; set; }
        }
    }

    public class InputControl<TValue>
    {
        internal TValue value;

        public TValue ReadValue() => value;
    }

    public class Vector2Control : InputControl<Vector2>
    {
    }

    public class InputValue
    {
        private readonly object _value;

        public InputValue(object value) => _value = value;

        public TValue Get<TValue>() => _value is TValue v ? v : default;
    }

    public class Pointer
    {
        public Vector2Control position { get; } = new();
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; } = new();
        public Vector2Control scroll { get; } = new();
    }

    public class Touchscreen : Pointer
    {
        public static Touchscreen current { get; } = new();
    }

    public class PlayerInput : MonoBehaviour
    {
        public string currentControlScheme { get; set; } = "Keyboard&Mouse";
        public string currentActionMap { get; private set; } = "Player";

        public void SwitchCurrentActionMap(string mapNameOrId) => currentActionMap = mapNameOrId;

        /// <summary>An action performed by the player: sends "On" + action to the scripts of this object, as the Send Messages behaviour does.</summary>
        public void Perform(string actionName, object value = null)
        {
            foreach (var script in gameObject.components.OfType<MonoBehaviour>().ToArray())
                if (script.isActiveAndEnabled) Engine.Call(script, "On" + actionName, new InputValue(value));
        }
    }
}
