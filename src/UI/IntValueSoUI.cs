/*
 * Mirrors an IntValueSo's runtime value into a text label, updating it when a change event arrives
 * while enabled; subclasses can override FormatText to change the format.
 */
using _ValsaDex.Scripts.Scriptable.Components;
using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    public class IntValueSoUI : MonoBehaviour
    {
        [SerializeField] protected IntValueSo intValueSo;
        [SerializeField] protected TextMeshProUGUI textComponent;

        private void OnValueChanged()
        {
            textComponent.text = FormatText();
        }

        protected virtual string FormatText()
        {
            // "n0" adds group separators, e.g. 12500 shows as 12,500.
            return intValueSo.RuntimeValue.ToString("n0");
        }

        private void OnEnable()
        {
            intValueSo.OnValueChanged += OnValueChanged;
        }

        private void OnDisable()
        {
            intValueSo.OnValueChanged -= OnValueChanged;
        }
    }
}
