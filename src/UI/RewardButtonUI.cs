using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Reward button that shows a stat or item icon and, on hover or controller selection, a
    /// tooltip built once when the button is initialised.
    /// </summary>
    public class RewardButtonUI : MonoBehaviour
    {
        [SerializeField] private Image statIcon;

        private bool _hoverExit = true;

        private MouseEnterExitEvents _mouseEnterExitEvents;
        private bool _selected;

        private UnitComponentManager _unitSelf;
        private string _toolTipInfo;

        private AbilityStatManager.RewardResults _reward;

        /// <summary>
        /// Calls OnMouseExit first so a tooltip left from the previous reward is hidden and both
        /// hover flags reset before new data arrives.
        /// </summary>
        public void Init(AbilityStatManager.RewardResults reward)
        {
            OnMouseExit();
            _reward = reward;
            _unitSelf = reward.Player;
            _toolTipInfo = "";

            _toolTipInfo += reward.Mod.GetTooltipInfoSimple();

            statIcon.sprite = reward.Mod.jsonRuntimeStatReference.Json.spriteIcon;
        }

        /// <summary>
        /// Returns the tooltip text built by whichever Init method was last called, for every
        /// reward type.
        /// </summary>
        private string GetInfo()
        {
            return _toolTipInfo;
        }

        /// <summary>
        /// Re-sends the tooltip every frame while hovered or selected, so it follows changes
        /// without extra events. Hover takes priority over selection.
        /// </summary>
        private void Update()
        {
            if (!_hoverExit)
            {
                TooltipUI.Instance?.Show(GetInfo(), 0f, null, true);
                return;
            }

            if (_selected)
            {
                TooltipUI.Instance?.ShowSelected(GetInfo(), transform.position, gameObject, 0f, true);
            }
        }

        private void OnMouseEnter()
        {
            _hoverExit = false;
        }

        /// <summary>
        /// Exiting also clears selection, so one exit event ends both the hover and the
        /// controller-selected tooltip.
        /// </summary>
        private void OnMouseExit()
        {
            _hoverExit = true;
            _selected = false;
            TooltipUI.Instance?.Hide();
        }

        /// <summary>
        /// The component lookup is cached lazily because OnEnable can run before any other
        /// initialisation. A missing MouseEnterExitEvents throws here.
        /// </summary>
        private void OnEnable()
        {
            if (_mouseEnterExitEvents == null)
            {
                _mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }

            _mouseEnterExitEvents.OnMouseEnter += OnMouseEnter;
            _mouseEnterExitEvents.OnMouseExit += OnMouseExit;
            _mouseEnterExitEvents.OnSelectEvent += OnSelected;

            _hoverExit = true;
            _selected = false;
        }

        private void OnSelected(Vector3 obj)
        {
            _selected = true;
        }

        /// <summary>
        /// Unsubscribes the same three handlers added in OnEnable so repeated enable and disable
        /// never stack duplicate subscriptions.
        /// </summary>
        private void OnDisable()
        {
            if (_mouseEnterExitEvents == null)
            {
                _mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }

            _mouseEnterExitEvents.OnMouseEnter -= OnMouseEnter;
            _mouseEnterExitEvents.OnMouseExit -= OnMouseExit;
            _mouseEnterExitEvents.OnSelectEvent -= OnSelected;


            _hoverExit = true;
            _selected = false;
        }

        public void InitSurvivor(AbilityStatManager.RewardResults rewardResults)
        {
            _hoverExit = true;
            _reward = rewardResults;
            _toolTipInfo = "";

            _toolTipInfo += rewardResults.Mod.GetTooltipInfoSimple();

            statIcon.sprite = rewardResults.Mod.jsonRuntimeStatReference.Json.spriteIcon;
        }

        public void InitLevel(AbilityStatManager.RewardResults rewardResults)
        {
            _hoverExit = true;
            _reward = rewardResults;
            _toolTipInfo = "";

            _toolTipInfo += rewardResults.Mod.GetTooltipInfoSimple();

            statIcon.sprite = rewardResults.Mod.jsonRuntimeStatReference.Json.spriteIcon;
        }

        public void InitWave(AbilityStatManager.RewardResults rewardResults)
        {
            _hoverExit = true;
            _reward = rewardResults;
            _toolTipInfo = "";

            _toolTipInfo += rewardResults.Mod.GetTooltipInfoSimple();

            statIcon.sprite = rewardResults.Mod.jsonRuntimeStatReference.Json.spriteIcon;
        }

        public void InitKill(AbilityStatManager.RewardResults rewardResults)
        {
            _hoverExit = true;
            _reward = rewardResults;
            _toolTipInfo = "";

            _toolTipInfo += rewardResults.Mod.GetTooltipInfoSimple();

            statIcon.sprite = rewardResults.Mod.jsonRuntimeStatReference.Json.spriteIcon;
        }

        /// <summary>
        /// Unlike the other Init variants, items take their text and sprite from the reward itself
        /// rather than from the mod's stat reference.
        /// </summary>
        public void InitItem(AbilityStatManager.RewardResults rewardResults)
        {
            _hoverExit = true;
            _reward = rewardResults;
            _toolTipInfo = "";

            _toolTipInfo += rewardResults.GetItemInfo();

            statIcon.sprite = rewardResults.GetItemSprite();
        }
    }
}
