using System;
using TMPro;
using UnityEngine.EventSystems;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Dropdown that raises plain events when its list opens on submit or click, and when it closes
    /// on cancel or reselection.
    /// </summary>
    public class TMP_DropdownCustom : TMP_Dropdown
    {
        public event Action OnSubmitEvent;
        public event Action OnCancelEvent;

        public override void OnSubmit(BaseEventData eventData)
        {
            base.OnSubmit(eventData);

            OnSubmitEvent?.Invoke();
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            OnSubmitEvent?.Invoke();
        }

        public override void OnCancel(BaseEventData eventData)
        {
            OnCancelEvent?.Invoke();

            base.OnCancel(eventData);
        }

        /// <summary>
        /// Selecting the dropdown again is treated as a cancel, which clears registrations left
        /// from a previously opened list.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
            OnCancelEvent?.Invoke();
            base.OnSelect(eventData);
        }
    }
}
