using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Formats seconds as MM:SS. For example, 125.7 gives 2 minutes and 5 seconds, shown as
    /// "02:05". Values of 6000 or more show three-digit minutes.
    /// </summary>
    public class TimeFloatValueSoUI : FloatValueSoUI
    {
        protected override string FormatText()
        {
            var time = (float)floatValueSo.RuntimeValue;
            var minutes = Mathf.FloorToInt(time / 60);
            var seconds = Mathf.FloorToInt(time - (minutes * 60));

            return $"{minutes:00}:{seconds:00}";
        }
    }
}
