/*
 * Shows a damage label: Init sets the text, color and a scaled font size, then plays the
 * "DamageText" animation, and SetInactive hides the object.
 */
using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.Components
{
    public class UnitDamageText : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI text;

        [SerializeField] private Animator animator;

        private float _baseFontSize;
        /// <summary>
        /// Marks that _baseFontSize holds the font size read on the first Init call.
        /// </summary>
        private bool _baseFontSizeSet;

        public void Init(string textToDisplay, Color color, float size = 1)
        {
            text.text = textToDisplay;
            text.color = color;
            // Scales the original font size, so repeated Init calls do not compound.
            if (!_baseFontSizeSet)
            {
                _baseFontSize = text.fontSize;
                _baseFontSizeSet = true;
            }
            // Example: a base of 24 with size 1.5 gives 36.
            text.fontSize = _baseFontSize * size;
            animator.Play("DamageText");
        }

        public void SetInactive()
        {
            gameObject.SetActive(false);
        }
    }
}
