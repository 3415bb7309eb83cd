using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.Components
{
    public class UnitDamageText : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI text;

        [SerializeField] private Animator animator;

        public void Init(string textToDisplay, Color color, float size = 1)
        {
            text.text = textToDisplay;
            text.color = color;
            // Multiplies the current font size, so repeated Init calls compound: size 2 twice
            // gives four times.
            text.fontSize *= size;
            animator.Play("DamageText");
        }

        public void SetInactive()
        {
            gameObject.SetActive(false);
        }
    }
}
