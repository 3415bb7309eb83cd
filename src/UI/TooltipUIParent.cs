using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// This holds references for one tooltip panel, all assigned in the Inspector.
    /// </summary>
    public class TooltipUIParent : MonoBehaviour
    {
        public TextMeshProUGUI text;
        public RectTransform background;
        public RectTransform thisRectTransform;
    }
}
