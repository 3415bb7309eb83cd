using System;
using System.Text;
using UnityEngine;

namespace _ValsaDex.Scripts.Components
{
    /// <summary>
    /// A random run modifier that rolls either a negative or a positive value, with equal odds, for
    /// one stat.
    /// </summary>
    public class RunEvent
    {
        public string StatID { get; }
        private string DisplayID { get; }
        public int MinRequiredWorld { get; }

        // negative range
        private readonly int _negMin;
        private readonly int _negMax;

        // positive range
        private readonly int _posMin;
        private readonly int _posMax;

        public int EventRoll { get; private set; }

        public RunEvent(string statID, string displayID, int negMin, int negMax, int posMin, int posMax, int minRequiredWorld)
        {
            StatID = statID;
            DisplayID = displayID;
            MinRequiredWorld = minRequiredWorld;
            _negMin = negMin;
            _negMax = negMax;
            _posMin = posMin;
            _posMax = posMax;
        }

        private void RollNegative()
        {
            // Ranges are inclusive of both ends; the negative range is given as positive numbers
            // and then negated.
            EventRoll = -UnityEngine.Random.Range(_negMin, _negMax + 1);
        }

        private void RollPositive()
        {
            EventRoll = UnityEngine.Random.Range(_posMin, _posMax + 1);
        }

        public void RandomRoll()
        {
            if (UnityEngine.Random.Range(0, 2) == 0)
                RollNegative();
            else
                RollPositive();
        }

        public string ToolTip()
        {
            StringBuilder sb = new();

            string plus = "";
            string percent = "";

            // The format marker is read from the stat id itself; "+#%" is tested first because it
            // also contains "+#" and "#%".
            if (StatID.Contains("+#%"))
            {
                plus = "+";
                percent = "%";
            }
            else if (StatID.Contains("+#"))
            {
                plus = "+";
                percent = "";
            }
            else if (StatID.Contains("#%"))
            {
                plus = "";
                percent = "%";
            }

            // Negative rolls already carry their minus sign, so only positive rolls get the plus
            // prefix.
            if (EventRoll < 0)
                sb.Append($"{DisplayID}: {ColorString(EventRoll.ToString("n0") + percent, Color.red)}").AppendLine();
            else
                sb.Append($"{DisplayID}: {ColorString(plus + EventRoll.ToString("n0") + percent, Color.green)}").AppendLine();

            return sb.ToString();
        }

        private string ColorString(string text, Color color)
        {
            // Wraps text in a TextMeshPro rich-text colour tag.
            return $"<color=#{ColorUtility.ToHtmlStringRGBA(color)}>{text}</color>";
        }
    }
}
