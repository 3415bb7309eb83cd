using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    public class ButtonOnClickAction : MonoBehaviour
    {
        [SerializeField] private bool goBackToLastSelected;
        [SerializeField] private GameObject setSelectedToThisObj;
        [SerializeField] private GameObject[] setSelectedToThisObjFirst;
        [SerializeField] private GameObject[] toggleOnClick;
        [SerializeField] private GameObject[] setActiveOnClick;
        [SerializeField] private GameObject[] setInactiveOnClick;

        /// <summary>
        /// Order matters: toggles run first, then forced activations, then deactivations, so an
        /// object listed in both of the last two ends up inactive.
        /// </summary>
        public void OnClick()
        {
            foreach (var obj in toggleOnClick)
            {
                obj.SetActive(!obj.activeSelf);
            }
            
            foreach (var obj in setActiveOnClick)
            {
                obj.SetActive(true);
            }
            
            foreach (var obj in setInactiveOnClick)
            {
                obj.SetActive(false);
            }

            // The first object in the priority list that is active in the hierarchy gets focus. If
            // none is, the fallback object is used.
            if (setSelectedToThisObjFirst.Length != 0)
            {
                foreach (var obj in setSelectedToThisObjFirst)
                {
                    if (obj.activeSelf && obj.activeInHierarchy)
                    {
                        // Clearing the selection first makes the EventSystem send a fresh select
                        // event even when the same object is chosen again.
                        EventSystem.current.SetSelectedGameObject(null);
                        EventSystem.current.SetSelectedGameObject(obj);
                        return;
                    }
                }

                if (setSelectedToThisObj is not null)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                    EventSystem.current.SetSelectedGameObject(setSelectedToThisObj);
                }
            }
            else if (setSelectedToThisObj is not null)
            {
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(setSelectedToThisObj);
            }
        }

        public void SetSelectedToThisObj(GameObject setSelectedToThis)
        {
            setSelectedToThisObj = setSelectedToThis;
        }
    }
}
