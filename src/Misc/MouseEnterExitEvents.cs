using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace _ValsaDex.Scripts.Misc
{
    /// <summary>
    /// Turns the pointer and selection callbacks of this object into plain events. Left clicks
    /// are not raised here; they come through the object's Button.
    /// </summary>
    public class MouseEnterExitEvents : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {
        public event Action OnMouseEnter;
        public event Action OnMouseExit;
        public event Action OnRightClick;
        public event Action OnMiddleClick;
        /// <summary>
        /// Carries this object's world position, for tooltips placed next to a selected object.
        /// </summary>
        public event Action<Vector3> OnSelectEvent;

        private bool _pointerOver;
        // Entered or selected, and not yet told to leave.
        private bool _engaged;

        public void OnPointerEnter(PointerEventData eventData)
        {
            _pointerOver = true;
            _engaged = true;
            OnMouseEnter?.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _pointerOver = false;
            _engaged = false;
            OnMouseExit?.Invoke();
        }

        public void OnSelect(BaseEventData eventData)
        {
            _engaged = true;
            OnSelectEvent?.Invoke(transform.position);
        }

        /// <summary>
        /// Losing the selection counts as leaving, so listeners drop their selected state and
        /// tooltip when a gamepad moves on. It is skipped while the pointer is still over this
        /// object, and when the pointer has already left, so one exit is raised, not two.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            if (!_engaged || _pointerOver)
            {
                return;
            }

            _engaged = false;
            OnMouseExit?.Invoke();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                RightClick();
            }
            else if (eventData.button == PointerEventData.InputButton.Middle)
            {
                MiddleClick();
            }
        }

        public void RightClick()
        {
            OnRightClick?.Invoke();
        }

        public void MiddleClick()
        {
            OnMiddleClick?.Invoke();
        }

        private void OnDisable()
        {
            _pointerOver = false;
            _engaged = false;
        }
    }
}
