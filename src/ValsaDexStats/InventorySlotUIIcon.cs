using _ValsaDex.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace ValsaDexStats
{
    /// <summary>
    /// The picture of a slot's item: its icon (tinted with the ability colour for abilities), a
    /// lock mark for locked items, and a mark when the unit does not meet the item's requirements.
    /// An empty slot hides all three.
    /// </summary>
    public class InventorySlotUIIcon : MonoBehaviour
    {
        [SerializeField] private Image iconImage;
        [SerializeField] private GameObject lockedIndicator;
        [SerializeField] private GameObject requirementsNotMetIndicator;

        /// <summary>
        /// For slots that do not check requirements; the requirement mark stays hidden.
        /// </summary>
        public void SetItem(Item item)
        {
            SetItem(item, true);
        }

        /// <summary>
        /// requirementsMet false shows the requirement mark on the item.
        /// </summary>
        public void SetItem(Item item, bool requirementsMet)
        {
            if (item == null)
            {
                iconImage.enabled = false;
                lockedIndicator.SetActive(false);
                requirementsNotMetIndicator.SetActive(false);
                return;
            }

            iconImage.enabled = true;
            iconImage.sprite = item.GetIcon();
            iconImage.color = item is AbilityItem abilityItem ? abilityItem.GetColor() : Color.white;
            lockedIndicator.SetActive(item.locked);
            Requirements(item, requirementsMet);
        }

        public void Requirements(Item item, bool requirementsMet)
        {
            requirementsNotMetIndicator.SetActive(item != null && !requirementsMet);
        }
    }
}
