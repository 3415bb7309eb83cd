using UnityEngine;
using UnityEngine.UI;
using _ValsaDex.Scripts.Interfaces;

namespace _ValsaDex.Scripts.Components
{
    /// <summary>
    /// Slider showing health as a ratio.
    /// </summary>
    public class UnitHealthBar : MonoBehaviour
    {
        [SerializeField] private Slider slider;

        public void Init(Damageable damageable)
        {
        }

        private void OnHealthModified(float ratio)
        {
            // Ratio is expected in the slider's range.
            slider.value = ratio;
        }
    }
}
