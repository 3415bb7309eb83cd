using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// One label, value and icon row for a single run statistic.
    /// </summary>
    public class RunStatUI : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI statName;
        [SerializeField] private TextMeshProUGUI value;
        [SerializeField] private Image icon;

        public void UpdateValue(string valueText)
        {
            value.text = valueText;
        }

        public void UpdateNameAndValue(string runStatName, string valueText)
        {
            statName.text = runStatName;
            value.text = valueText;
        }

        public void UpdateNameIconAndValue(string runStatName, Sprite abilitySoIcon, string valueText)
        {
            icon.sprite = abilitySoIcon;
            statName.text = runStatName;
            value.text = valueText;
        }
    }
}
