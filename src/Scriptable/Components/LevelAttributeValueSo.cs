using System;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Components
{
    /// <summary>
    /// Stores a value and a level, each with a current and a maximum, restored from the serialized
    /// initial values.
    /// </summary>
    [CreateAssetMenu(fileName = "LevelAttributeValueSo", menuName = "SOComponents/LevelAttributeValueSo", order = 0)]
    public class LevelAttributeValueSo : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField] private float initialMaxValue;
        
        [SerializeField] private int initialMaxLevel;

        [NonSerialized] private int _runtimeCurrentLevel;

        [NonSerialized] private int _runtimeMaxLevel;
        
        [NonSerialized] private float _runtimeMaxValue;

        [NonSerialized] private float _runtimeCurrentValue;

        public event Action OnValueChanged;

        public event Action OnLevelChanged;

        /// <summary>
        /// Every setter raises its change event, even when the value is unchanged.
        /// </summary>
        public float RuntimeMaxValue
        {
            get => _runtimeMaxValue;
            set
            {
                _runtimeMaxValue = value;
                OnValueChanged?.Invoke();
            }
        }

        public float RuntimeCurrentValue
        {
            get => _runtimeCurrentValue;
            set
            {
                _runtimeCurrentValue = value;
                OnValueChanged?.Invoke();
            }
        }

        public int RuntimeCurrentLevel
        {
            get => _runtimeCurrentLevel;
            set
            {
                _runtimeCurrentLevel = value;
                OnLevelChanged?.Invoke();
            }
        }

        public int RuntimeMaxLevel
        {
            get => _runtimeMaxLevel;
            set
            {
                _runtimeMaxLevel = value;
                OnLevelChanged?.Invoke();
            }
        }

        

        public void UpdateUI()
        {
            OnLevelChanged?.Invoke();
            OnValueChanged?.Invoke();
        }

        public float Ratio
        {
            get
            {
                // A maximum of zero or less gives a ratio of 0, so the division below never uses a
                // zero maximum.
                if (_runtimeMaxValue <= 0) return 0;
                
                return _runtimeCurrentValue / _runtimeMaxValue;
            }
        }

        /// <summary>
        /// All four setters raise events, so subscribers receive two OnValueChanged and two
        /// OnLevelChanged calls.
        /// </summary>
        public void ResetValue()
        {
            RuntimeMaxValue = RuntimeCurrentValue = initialMaxValue;
            RuntimeMaxLevel = RuntimeCurrentLevel = initialMaxLevel;
        }

        /// <summary>
        /// Restores the current value and level; the maxima keep any runtime changes.
        /// </summary>
        public void RunReset()
        {
            RuntimeCurrentLevel = initialMaxLevel;
            RuntimeCurrentValue = initialMaxValue;
        }

        /// <summary>
        /// Runtime fields are NonSerialized, so they are refilled from the initial values every
        /// time the asset is deserialized.
        /// </summary>
        public void OnAfterDeserialize()
        {
            ResetValue();
        }

        public void OnBeforeSerialize()
        {
        }
    }
}
