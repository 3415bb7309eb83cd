using System;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Shows the countdown to the next random event, or the time left on the active one, plus
    /// tooltips for the events currently running.
    /// </summary>
    public class RunEventUI : MonoBehaviour
    {
        [SerializeField] private GameStateSo gameStateSo;

        [SerializeField] private FloatValueSo runEventCooldownSo;
        [SerializeField] private FloatValueSo runEventActiveSo;

        [SerializeField] private TextMeshProUGUI timerText;
        [SerializeField] private TextMeshProUGUI eventStatsText;
        [SerializeField] private Image image;
        [SerializeField] private MouseEnterExitEvents mouseEnterExitEvents;

        private bool _onMouseEnter;
        private bool _onSelected;

        private void OnEnable()
        {
            runEventCooldownSo.OnValueChanged += UpdateUI;
            runEventActiveSo.OnValueChanged += UpdateUI;

            mouseEnterExitEvents.OnMouseEnter += OnMouseEnter;
            mouseEnterExitEvents.OnMouseExit += OnMouseExit;
            mouseEnterExitEvents.OnSelectEvent += OnSelected;

            eventStatsText.text = "";
        }

        private void OnSelected(Vector3 obj)
        {
            _onSelected = true;
        }

        /// <summary>
        /// OnSelectEvent is not removed here, so every enable adds one more subscription to
        /// OnSelected.
        /// </summary>
        private void OnDisable()
        {
            runEventCooldownSo.OnValueChanged -= UpdateUI;
            runEventActiveSo.OnValueChanged -= UpdateUI;


            mouseEnterExitEvents.OnMouseEnter -= OnMouseEnter;
            mouseEnterExitEvents.OnMouseExit -= OnMouseExit;

            eventStatsText.text = "";
        }


        /// <summary>
        /// When both timers are positive, the active-event text replaces the cooldown text because
        /// it is assigned second.
        /// </summary>
        private void Update()
        {
            if (_onMouseEnter)
            {
                var info = "Random Phenomenon Events alter specific stats for a set amount of time.\n\n";
                if (runEventCooldownSo.RuntimeValue > 0)
                {
                    info = $"Incoming Random Phenomenon in {gameStateSo.RunEventCooldown:n0} seconds!" + "\n\n";
                }

                if (runEventActiveSo.RuntimeValue > 0)
                {
                    info = $"Current random Phenomenon active for {gameStateSo.RunEventActive:n0} seconds!" + "\n\n";
                }

                foreach (var kvp in gameStateSo.CurrentEvents)
                {
                    info += kvp.ToolTip();
                }

                TooltipUI.Instance?.Show(info, 0f, null, false);
                return;
            }

            // Builds the same text as the hover branch but anchors the tooltip to this object for
            // controller selection.
            if (_onSelected)
            {
                var info = "Random Phenomenon Events alter specific stats for a set amount of time.\n\n";
                if (runEventCooldownSo.RuntimeValue > 0)
                {
                    info = $"Incoming Random Phenomenon in {gameStateSo.RunEventCooldown:n0} seconds!" + "\n\n";
                }

                if (runEventActiveSo.RuntimeValue > 0)
                {
                    info = $"Current random Phenomenon active for {gameStateSo.RunEventActive:n0} seconds!" + "\n\n";
                }

                foreach (var kvp in gameStateSo.CurrentEvents)
                {
                    info += kvp.ToolTip();
                }

                TooltipUI.Instance?.ShowSelected(info, transform.position, gameObject, 0f, false);
            }
        }

        private void OnMouseEnter()
        {
            _onMouseEnter = true;
        }

        private void OnMouseExit()
        {
            _onMouseEnter = false;
            _onSelected = false;
            TooltipUI.Instance?.Hide();
        }

        /// <summary>
        /// Runs on either value changing. The image shows during cooldown and hides while an event
        /// is active, and event stats are listed only while one is active.
        /// </summary>
        private void UpdateUI()
        {
            eventStatsText.text = "";
            if (runEventCooldownSo.RuntimeValue > 0)
            {
                timerText.text = runEventCooldownSo.RuntimeValue.ToString("n0");
                image.gameObject.SetActive(true);
            }

            if (runEventActiveSo.RuntimeValue > 0)
            {
                timerText.text = runEventActiveSo.RuntimeValue.ToString("n0");
                image.gameObject.SetActive(false);

                foreach (var kvp in gameStateSo.CurrentEvents)
                {
                    eventStatsText.text += kvp.ToolTip();
                }
            }
        }
    }
}
