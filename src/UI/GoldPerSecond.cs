/*
 * Displays gold earned per second of run time, plus a tooltip with the run's peak rate, the wave
 * it occurred in and the time it was reached. The label refreshes whenever the gold or time value
 * changes. FormatText both computes the rate and updates the peak fields, so any call to it can
 * move the peak, including the tooltip rebuilds. While active, Update re-sends the tooltip every
 * frame; selecting shows the tooltip anchored at this object.
 */
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.Scriptable.Components;
using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    public class GoldPerSecond : MonoBehaviour
    {
        [SerializeField] protected FloatValueSo floatValueSoGold;
        [SerializeField] protected IntValueSo intValueSoWave;
        [SerializeField] protected FloatValueSo floatValueSoTime;
        [SerializeField] protected TextMeshProUGUI textComponent;

        /// <summary>
        /// Peak rate, plus the wave and the elapsed time plus one at which it was first reached;
        /// these are cleared on enable and whenever gold or time reads zero.
        /// </summary>
        private double peakGPS = 0;
        private int peakWave = 0;
        private double peakTime = 0;
        
        private MouseEnterExitEvents mouseEnterExitEvents;
        private bool _active;

        private void OnValueChanged()
        {
            textComponent.text = FormatText();
        }

        protected virtual string FormatText()
        {
            // A zero gold or zero time reading is treated as a new run, so the previous peak is
            // dropped before the comparison.
            if (floatValueSoGold.RuntimeValue == 0 || floatValueSoTime.RuntimeValue == 0)
            {
                peakWave = 0;
                peakGPS = 0;
                peakTime = 0;
            }
            
            // Adding one second to the divisor avoids dividing by zero at the start, e.g. 600 gold
            // at time 59 gives 600 / 60 = 10.
            var gps = floatValueSoGold.RuntimeValue / (floatValueSoTime.RuntimeValue + 1);
            
            // The peak is kept unrounded, so after 5.7 a later 5.2 does not overwrite the wave and
            // time.
            if (gps > peakGPS)
            {
                peakGPS = gps;
                peakWave = intValueSoWave.RuntimeValue;
                // Stores the same time plus one that was used as the divisor, so the reported peak
                // time matches the rate's denominator.
                peakTime = floatValueSoTime.RuntimeValue + 1;
            }
            
            return gps.ToString("n0");
        }

        private void OnEnable()
        {
            peakWave = 0;
            peakGPS = 0;
            peakTime = 0;
            
            floatValueSoGold.OnValueChanged += OnValueChanged;
            floatValueSoTime.OnValueChanged += OnValueChanged;
            
            if (mouseEnterExitEvents == null)
            {
                mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }
            mouseEnterExitEvents.OnMouseEnter += OnMouseEnter;
            mouseEnterExitEvents.OnMouseExit += OnMouseExit;
            mouseEnterExitEvents.OnSelectEvent += OnSelected;
        }

        private void OnDisable()
        {
            floatValueSoGold.OnValueChanged -= OnValueChanged;
            floatValueSoTime.OnValueChanged -= OnValueChanged;
            
            if (mouseEnterExitEvents == null)
            {
                mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }
            mouseEnterExitEvents.OnMouseEnter -= OnMouseEnter;
            mouseEnterExitEvents.OnMouseExit -= OnMouseExit;
            mouseEnterExitEvents.OnSelectEvent -= OnSelected;
        }

        private void Update()
        {
            // Enter and select both set _active, and only exit clears it, so after a select this
            // refresh uses the plain Show call.
            if (_active)
            {
                var infoText = "";
                infoText += "Gold per Second: " + FormatText();
                infoText += "\n\nTotal Gold earned this run: " + floatValueSoGold.RuntimeValue.ToString("n0");
                infoText += "\n\nPeak Gold per Second: " + peakGPS.ToString("n0");
                infoText += "\n\nPeak Gold per Second Wave: " + peakWave.ToString("n0");
                infoText += "\n\nPeak Gold per Second Time: " + TimeFormatText();
                TooltipUI.Instance?.Show(infoText, 0f, null, false);
            }
        }

        private void OnMouseEnter()
        {
            _active = true;
            var infoText = "";
            infoText += "Gold per Second: " + FormatText();
            infoText += "\n\nTotal Gold earned this run: " + floatValueSoGold.RuntimeValue.ToString("n0");
            infoText += "\n\nPeak Gold per Second: " + peakGPS.ToString("n0");
            infoText += "\n\nPeak Gold per Second Wave: " + peakWave.ToString("n0");
            infoText += "\n\nPeak Gold per Second Time: " + TimeFormatText();
            TooltipUI.Instance?.Show(infoText, 0f, null, false);
        }

        private string TimeFormatText()
        {
            float value = (float)peakTime;
            
            // Splits seconds into mm:ss with truncation, e.g. 125.7 gives 2 minutes and 5 seconds,
            // shown as 02:05; a count of minutes above 99 prints with more digits.
            int minutes = Mathf.FloorToInt(value / 60);
            int seconds = Mathf.FloorToInt(value - minutes * 60);
            return string.Format("{0:00}:{1:00}", minutes, seconds);
        }

        private void OnSelected(Vector3 position)
        {
            _active = true;
            var infoText = "";
            infoText += "Gold per Second: " + FormatText();
            infoText += "\n\nTotal Gold earned this run: " + floatValueSoGold.RuntimeValue.ToString("n0");
            infoText += "\n\nPeak Gold per Second: " + peakGPS.ToString("n0");
            infoText += "\n\nPeak Gold per Second Wave: " + peakWave.ToString("n0");
            infoText += "\n\nPeak Gold per Second Time: " + TimeFormatText();
            // ShowSelected places the tooltip at this object's position instead of the default
            // placement.
            TooltipUI.Instance?.ShowSelected(infoText, transform.position, gameObject, 0f, false);
        }
        
        private void OnMouseExit()
        {
            _active = false;
            TooltipUI.Instance?.Hide();
        }
    }
}
