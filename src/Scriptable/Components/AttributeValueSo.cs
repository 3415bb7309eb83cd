using System;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Components
{
    [CreateAssetMenu(fileName = "AttributeValueSo", menuName = "SOComponents/AttributeValueSo", order = 0)]
    public class AttributeValueSo : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField] private float initialMaxValue;

        /// <summary>
        /// Runtime values are not saved, so play-mode changes never persist into the asset.
        /// </summary>
        [NonSerialized] private double _runtimeMaxValue;
        public double RuntimeMaxValue
        {
            get => _runtimeMaxValue;
            set
            {
                _runtimeMaxValue = value;
                OnValueChanged?.Invoke();
            }
        }

        [NonSerialized] private double _runtimeCurrentValue;

        public double RuntimeCurrentValue
        {
            get => _runtimeCurrentValue;
            set
            {
                _runtimeCurrentValue = value;
                OnValueChanged?.Invoke();
            }
        }

        public double Ratio
        {
            get
            {
                // Guards against division by zero; a zero maximum reports an empty pool.
                if (_runtimeMaxValue == 0) return 0;
                return _runtimeCurrentValue / _runtimeMaxValue;
            }
        }

        public void ResetValue()
        {
            // Sets current first, then max, so listeners fire twice, e.g. initial 100 gives
            // 100/100.
            RuntimeMaxValue = RuntimeCurrentValue = initialMaxValue;
        }

        public event Action OnValueChanged;

        public void ForceOnValueChanged()
        {
            OnValueChanged?.Invoke();
        }

        /// <summary>
        /// Unity calls this after loading, so each load starts the pool full.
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
