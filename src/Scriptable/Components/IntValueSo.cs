using System;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Components
{
    [CreateAssetMenu(fileName = "IntValueSo", menuName = "SOComponents/IntValueSo", order = 0)]
    public class IntValueSo : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField] private int initialValue;

        /// <summary>
        /// Not serialized; restored from initialValue after each deserialization.
        /// </summary>
        [NonSerialized] private int _runtimeValue;

        public int RuntimeValue
        {
            get => _runtimeValue;
            set
            {
                _runtimeValue = value;
                OnValueChanged?.Invoke();
            }
        }

        public void ResetValue()
        {
            RuntimeValue = initialValue;
        }

        /// <summary>
        /// Invoked by Unity after loading the asset, resetting the runtime value.
        /// </summary>
        public void OnAfterDeserialize()
        {
            ResetValue();
        }

        public void OnBeforeSerialize()
        {
        }

        public event Action OnValueChanged;
    }
}
