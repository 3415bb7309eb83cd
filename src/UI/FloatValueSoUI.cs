/*
 * Mirrors a FloatValueSo's runtime value into a text label, rewriting it on each change event
 * received while enabled; subclasses can change the format by overriding FormatText.
 */
using _ValsaDex.Scripts.Scriptable.Components;
using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    public class FloatValueSoUI : MonoBehaviour
    {
        [SerializeField] protected FloatValueSo floatValueSo;
        [SerializeField] protected TextMeshProUGUI textComponent;

        private void OnValueChanged()
        {
            textComponent.text = FormatText();
        }
        
        /// <summary>
        /// The default "n0" format rounds and groups digits, e.g. 1234.6 shows as 1,235.
        /// </summary>
        protected virtual string FormatText()
        {
            return floatValueSo.RuntimeValue.ToString("n0");
        }
        
        private void OnEnable()
        {
            floatValueSo.OnValueChanged += OnValueChanged;
        }
        
        private void OnDisable()
        {
            floatValueSo.OnValueChanged -= OnValueChanged;
        }
    }
}
