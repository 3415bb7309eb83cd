using _ValsaDex.Scripts.Scriptable.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Keeps a text label and a bar in step with a value asset; it only updates when the asset
    /// raises its change event.
    /// </summary>
    public class AttributeValueSoUI : MonoBehaviour
    {
        [SerializeField] 
        protected bool showMaxValueText;
        [SerializeField] 
        protected AttributeValueSo valueSo;
        [SerializeField] 
        protected TextMeshProUGUI textComponent;
        [SerializeField] 
        protected Image barComponent;

        private void OnValueChanged()
        {
            textComponent.text = FormatText();
            // The bar fills by scaling X by Ratio, so the bar image should pivot on its left edge.
            barComponent.transform.localScale = new Vector3((float)valueSo.Ratio, 1f, 1f);
        }
        
        protected virtual string FormatText()
        {
            if (showMaxValueText)
            {
                return valueSo.RuntimeCurrentValue.ToString("n0") + " / " + valueSo.RuntimeMaxValue.ToString("n0");
            }
            return valueSo.RuntimeCurrentValue.ToString("n0");
        }

        private void OnEnable()
        {
            valueSo.OnValueChanged += OnValueChanged;
        }

        private void OnDisable()
        {
            valueSo.OnValueChanged -= OnValueChanged;
        }
    }
}
