using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Unlocks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Detail panel beside the buttons: the icon, the current-state text, and the cost or
    /// requirement and reward texts.
    /// </summary>
    public class UnlockableInfo : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private Image currentIcon;
        [SerializeField] private TextMeshProUGUI description;
        [SerializeField] private TextMeshProUGUI requirements;
        [SerializeField] private TextMeshProUGUI rewards;

        public void UpdateInfo(Unlock unlock)
        {
            icon.enabled = true;
            icon.gameObject.SetActive(true);
            icon.sprite = unlock.Icon;
            // A locked unlock is drawn in the same dark grey the buttons use for level zero.
            icon.color = unlock.Skip ? Color.white : (Color)new Color32(60,60,60, 255);
            description.text = unlock.GetDescription();
            requirements.text = unlock.GetRequirements();
            rewards.text = unlock.GetRewards();
        }

        /// <summary>
        /// With no unlock the current icon is left as it is; this is the path all the UpdateInfo
        /// overloads take.
        /// </summary>
        public void UpdateCurrentStatInfo(string currentInfo, JsonStatUnlock unlock = null)
        {
            description.text = currentInfo;
            if (unlock == null)
            {
                return;
            }
            // The literal "Empty" hides the current icon, so the text must match exactly.
            if (currentInfo == "Empty")
            {
                currentIcon.gameObject.SetActive(false);
                return;
            }

            if (unlock.Json.Json.spriteIcon is not null)
            {
                currentIcon.sprite = unlock.Json.Json.spriteIcon;
                currentIcon.gameObject.SetActive(true);
            }
            else
            {
                currentIcon.gameObject.SetActive(false);
            }
        }

        public void ResetOnOpen()
        {
            icon.gameObject.SetActive(false);
            requirements.text = "";
            rewards.text = "";
        }

        /// <summary>
        /// The requirements box holds the cost and the rewards box holds the next stat preview.
        /// </summary>
        public void UpdateInfo(JsonStatUnlock unlock)
        {
            UpdateCurrentStatInfo(unlock.CurrentStatInfo());
            requirements.text = unlock.Cost();
            rewards.text = unlock.SelectedStatInfo();

            if (unlock.Json.Json.spriteIcon is not null)
            {
                icon.sprite = unlock.Json.Json.spriteIcon;
                icon.gameObject.SetActive(true);
            }
            else
            {
                icon.gameObject.SetActive(false);
            }
        }

        public void UpdateInfo(JsonItemUnlock unlock)
        {
            UpdateCurrentStatInfo(unlock.CurrentStatInfo());
            requirements.text = unlock.Cost();
            rewards.text = unlock.SelectedStatInfo();

            if (unlock.Json.spriteIcon is not null)
            {
                icon.sprite = unlock.Json.spriteIcon;
                icon.gameObject.SetActive(true);
            }
            else
            {
                icon.gameObject.SetActive(false);
            }
        }

        public void UpdateInfo(JsonAbilityUnlock unlock)
        {
            UpdateCurrentStatInfo(unlock.CurrentStatInfo());
            requirements.text = unlock.Cost();
            rewards.text = unlock.SelectedStatInfo();
            icon.sprite = unlock.Json.Icon;
            icon.gameObject.SetActive(true);
        }

        public void UpdateInfo(JsonStatRuntime unlock)
        {
            UpdateCurrentStatInfo(unlock.CurrentStatInfo());
            requirements.text = unlock.Cost();
            rewards.text = unlock.SelectedStatInfo();

            if (unlock.Json.spriteIcon is not null)
            {
                icon.sprite = unlock.Json.spriteIcon;
                icon.gameObject.SetActive(true);
            }
            else
            {
                icon.gameObject.SetActive(false);
            }
        }

        public void UpdateCurrentEquipmentIcon(EquipmentItem lastSelectedParentItem)
        {
            // Hidden first, so a null item or an item with no icon leaves the slot blank.
            currentIcon.gameObject.SetActive(false);
            if (lastSelectedParentItem?.jsonItem.spriteIcon is not null)
            {
                currentIcon.sprite = lastSelectedParentItem.jsonItem.spriteIcon;
                currentIcon.gameObject.SetActive(true);
            }
        }

        public void UpdateCurrentAbilityIcon(AbilityItem lastSelectedParentItem)
        {
            currentIcon.gameObject.SetActive(false);
            if (lastSelectedParentItem == null)
            {
                return;
            }
            currentIcon.sprite = lastSelectedParentItem.jsonItem.Icon;
            currentIcon.gameObject.SetActive(true);
        }

        /// <summary>
        /// The requirement and reward texts are left as they are.
        /// </summary>
        public void UpdateInfo(JsonStatRuntime unlock, int level, int allocated)
        {
            UpdateCurrentStatInfo(unlock.CurrentAttributeInfo(level, allocated));

            if (unlock.Json.spriteIcon is not null)
            {
                icon.sprite = unlock.Json.spriteIcon;
                icon.gameObject.SetActive(true);
            }
            else
            {
                icon.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The rewards text is not changed, and an idle animation is required here because it is
        /// not null-checked.
        /// </summary>
        public void UpdateInfo(BeastStatRuntime beastRuntime)
        {
            UpdateCurrentStatInfo(beastRuntime.CurrentStatInfo());
            requirements.text = beastRuntime.Challenge();
            // Uses the first idle frame, the same as the bestiary button.
            icon.sprite = beastRuntime.Json.AnimationSoIdle.FrameArray[0];
            icon.gameObject.SetActive(true);
        }
    }
}
