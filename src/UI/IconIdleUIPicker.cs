/*
 * Switches which class icon is visible and refreshes class icons and names by option index, an
 * index shared by three icon lists and one name list.
 */
using System.Collections.Generic;
using _ValsaDex.Scripts.Scriptable.Animations;
using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    public class IconIdleUIPicker : MonoBehaviour
    {
        public List<IconIdleUI> iconIdleUIs;
        public List<IconIdleUI> iconIdleUIsCharWindow;
        public List<IconIdleUI> iconIdleUIsMainWindow;
        public List<TextMeshProUGUI> classNames;

        public void PickIconIdle(int option)
        {
            // All icons in the first two lists are hidden before the chosen one is shown, so one
            // per list stays active; the main-window list is not toggled here.
            foreach (var icon in iconIdleUIs)
            {
                icon.gameObject.SetActive(false);
            }
            
            foreach (var icon in iconIdleUIsCharWindow)
            {
                icon.gameObject.SetActive(false);
            }

            iconIdleUIs[option].gameObject.SetActive(true);
            iconIdleUIsCharWindow[option].gameObject.SetActive(true);
        }

        public void RefreshIcons(int option, CustomAnimationSo createAnimation, string className)
        {
            // Each UI gets its own CreateAnimation result so that frame state is not shared; an
            // index outside any list throws ArgumentOutOfRangeException.
            iconIdleUIs[option].RefreshAnimation(createAnimation.CreateAnimation());
            iconIdleUIsCharWindow[option].RefreshAnimation(createAnimation.CreateAnimation());
            iconIdleUIsMainWindow[option].RefreshAnimation(createAnimation.CreateAnimation());
            classNames[option].text = className;
        }
    }
}
