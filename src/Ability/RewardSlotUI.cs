using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.UI;

namespace _ValsaDex.Scripts.Ability
{
    /// <summary>
    /// Shows one set of three reward choices and raises OnClick with the picked result and this
    /// slot; the caller decides what happens next.
    /// </summary>
    public class RewardSlotUI : MonoBehaviour
    {
        /// <summary>
        /// buttonsUI is indexed in step with the reward array, so it must not hold more entries
        /// than the array passed to Init.
        /// </summary>
        [SerializeField] private RewardButtonUI[] buttonsUI;
        [SerializeField] private Button[]         buttons;
        [SerializeField] private Button           reRollButton;
        [SerializeField] private Image[]          player;
        [SerializeField] private Image[]          icon;

        /// <summary>
        /// Exactly three choice buttons are assumed; fewer than three in the inspector throws here
        /// and in Awake.
        /// </summary>
        public Button FirstButton => buttons[0];
        public Button SecondButton => buttons[1];
        public Button ThirdButton => buttons[2];
        public Button ReRollButton => reRollButton;

        private AbilityStatManager.RewardResults[] _rewardResultsArray;
        private AbilityStatManager                _abilityStatManager;

        public event Action<AbilityStatManager.RewardResults, RewardSlotUI> OnClick;

        private void Awake()
        {
            buttons[0].onClick.AddListener(PickOne);
            buttons[1].onClick.AddListener(PickTwo);
            buttons[2].onClick.AddListener(PickThree);
            // Registering with UIController lets keyboard or pad navigation reach the children;
            // OnDestroy removes the same set so none stay registered after the panel goes.
            var selectable = GetComponentsInChildren<SelectableObject>();
            foreach (var selectableObject in selectable)
                UIController.Instance?.Register(selectableObject);
        }

        private void OnDestroy()
        {
            var selectable = GetComponentsInChildren<SelectableObject>();
            foreach (var selectableObject in selectable)
                UIController.Instance?.DeRegister(selectableObject);
        }

        /// <summary>
        /// rewardResultsArray needs at least three entries, and every entry is treated as the type
        /// of the first one.
        /// </summary>
        public void Init(AbilityStatManager.RewardResults[] rewardResultsArray, AbilityStatManager abilityStatManager)
        {
            _abilityStatManager = abilityStatManager;
            _rewardResultsArray = rewardResultsArray;
            buttons[0].GetComponentInChildren<TextMeshProUGUI>(true).SetText(GetInfo(_rewardResultsArray[0], 1));
            buttons[1].GetComponentInChildren<TextMeshProUGUI>(true).SetText(GetInfo(_rewardResultsArray[1], 2));
            buttons[2].GetComponentInChildren<TextMeshProUGUI>(true).SetText(GetInfo(_rewardResultsArray[2], 3));

            // A type not listed leaves the button visuals as they were while the labels still
            // update.
            switch (_rewardResultsArray[0].RewardType)
            {
                case AbilityStatManager.RewardType.Boss:
                    for (int i = 0; i < buttonsUI.Length; i++)
                        buttonsUI[i].Init(_rewardResultsArray[i]);
                    break;
                case AbilityStatManager.RewardType.Survivor:
                    for (int i = 0; i < buttonsUI.Length; i++)
                        buttonsUI[i].InitSurvivor(_rewardResultsArray[i]);
                    break;
                case AbilityStatManager.RewardType.Level:
                    for (int i = 0; i < buttonsUI.Length; i++)
                        buttonsUI[i].InitLevel(_rewardResultsArray[i]);
                    break;
                case AbilityStatManager.RewardType.Wave:
                    for (int i = 0; i < buttonsUI.Length; i++)
                        buttonsUI[i].InitWave(_rewardResultsArray[i]);
                    break;
                case AbilityStatManager.RewardType.Kill:
                    for (int i = 0; i < buttonsUI.Length; i++)
                        buttonsUI[i].InitKill(_rewardResultsArray[i]);
                    break;
                case AbilityStatManager.RewardType.Item:
                    for (int i = 0; i < buttonsUI.Length; i++)
                        buttonsUI[i].InitItem(_rewardResultsArray[i]);
                    break;
            }

            // Clearing first makes the next call register as a real change, so the first button is
            // highlighted even if it was already the selected object.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(buttons[0].gameObject);
        }

        /// <summary>
        /// option is 1-based and picks the matching player image, so 1 fills player[0].
        /// </summary>
        private string GetInfo(AbilityStatManager.RewardResults rewardResults, int option)
        {
            string result = "";

            // Switches on the first entry's type rather than rewardResults, keeping all three
            // labels in one format.
            switch (_rewardResultsArray[0].RewardType)
            {
                case AbilityStatManager.RewardType.Boss:
                    // Only boss rewards change the player portrait, using the first frame of the
                    // idle animation.
                    player[option - 1].sprite = rewardResults.Player.GetAnimationSoIdle().FrameArray[0];
                    result                    += ColorString("All " + rewardResults.Player.UnitSo.UnitName + "'s Abilities Gain: ", Color.grey);
                    result                    =  result + "\n" + rewardResults.Mod.GetTooltipInfoSimple();
                    result                    =  result + "\n" + ColorString(rewardResults.Mod.jsonRuntimeStatReference.Json.statDefinition, Color.grey);
                    break;
                case AbilityStatManager.RewardType.Survivor:
                    result += ColorString("All Classes Gain:", Color.grey);
                    result =  result + "\n" + rewardResults.Mod.GetTooltipInfoSimple();
                    result =  result + "\n" + ColorString(rewardResults.Mod.jsonRuntimeStatReference.Json.statDefinition, Color.grey);
                    break;
                case AbilityStatManager.RewardType.Level:
                    result += ColorString("All Classes Gain:", Color.grey);
                    result =  result + "\n" + rewardResults.Mod.GetTooltipInfoSimple();
                    result =  result + "\n" + ColorString(rewardResults.Mod.jsonRuntimeStatReference.Json.statDefinition, Color.grey);
                    break;
                case AbilityStatManager.RewardType.Wave:
                    result += ColorString("All Classes Gain:", Color.grey);
                    result =  result + "\n" + rewardResults.Mod.GetTooltipInfoSimple();
                    result =  result + "\n" + ColorString(rewardResults.Mod.jsonRuntimeStatReference.Json.statDefinition, Color.grey);
                    break;

                case AbilityStatManager.RewardType.Kill:
                    result += ColorString("All Classes Gain:", Color.grey);
                    result =  result + "\n" + rewardResults.Mod.GetTooltipInfoSimple();
                    result =  result + "\n" + ColorString(rewardResults.Mod.jsonRuntimeStatReference.Json.statDefinition, Color.grey);
                    break;
                case AbilityStatManager.RewardType.Item:
                    // Item rewards carry their own text, so no grey heading or stat definition is
                    // added.
                    result += rewardResults.GetSimpleItemInfo();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Wraps text in a TextMeshPro rich-text colour tag; grey becomes a hex string such as
        /// 7F7F7FFF.
        /// </summary>
        private string ColorString(string text, Color color)
        {
            return "<color=#" + ColorUtility.ToHtmlStringRGBA(color) + ">" + text + "</color>";
        }

        private void PickOne()
        {
            OnClick?.Invoke(_rewardResultsArray[0], this);
        }

        private void PickTwo()
        {
            OnClick?.Invoke(_rewardResultsArray[1], this);
        }

        private void PickThree()
        {
            OnClick?.Invoke(_rewardResultsArray[2], this);
        }

        /// <summary>
        /// The reroll happens only after the player confirms in the shared window; the null
        /// argument means nothing runs on cancel.
        /// </summary>
        public void ReRoll()
        {
            ConfirmationWindowUI.Instance.Show("Please confirm the reRoll action", ReRollConfirmed, null, false);
        }

        private void ReRollConfirmed()
        {
            // Wave has no case here, so confirming a reroll on wave rewards does nothing.
            switch (_rewardResultsArray[0].RewardType)
            {
                case AbilityStatManager.RewardType.Boss:
                    _abilityStatManager.ReRollBoss(this, _rewardResultsArray);
                    break;
                case AbilityStatManager.RewardType.Survivor:
                    _abilityStatManager.ReRollSurvivor(this, _rewardResultsArray);
                    break;
                case AbilityStatManager.RewardType.Level:
                    _abilityStatManager.ReRollLevel(this, _rewardResultsArray);
                    break;
                case AbilityStatManager.RewardType.Kill:
                    _abilityStatManager.ReRollKill(this, _rewardResultsArray);
                    break;
                case AbilityStatManager.RewardType.Item:
                    _abilityStatManager.ReRollItem(this, _rewardResultsArray);
                    break;
            }
        }
    }
}
