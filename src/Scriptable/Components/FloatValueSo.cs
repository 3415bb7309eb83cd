using System;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Components
{
    [CreateAssetMenu(fileName = "FloatValueSo", menuName = "SOComponents/FloatValueSo", order = 0)]
    public class FloatValueSo : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField] private float initialValue;

        [NonSerialized] private double _runtimeValue;

        public double RuntimeValue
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

        public void OnAfterDeserialize()
        {
            ResetValue();
        }

        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Raises the change event without modifying the value.
        /// </summary>
        public void UpdateUI()
        {
            OnValueChanged?.Invoke();
        }

        public event Action OnValueChanged;
    }
}
