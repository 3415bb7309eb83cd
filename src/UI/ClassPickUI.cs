using System.Linq;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Scriptable;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// One card in the class picker: it shows a class's name and stats if the class is free or
    /// unlocked, and makes it the active class when clicked.
    /// </summary>
    public class ClassPickUI : MonoBehaviour
    {
        [SerializeField]
        private IconIdleUI iconIdleUI;
        [SerializeField]
        private IconIdleUIPicker iconIdleUIPicker;
        [SerializeField]
        private Image starIcon;
        [SerializeField]
        private TextMeshProUGUI className;
        [SerializeField]
        private TextMeshProUGUI[] classStats;
        private ClassUnit _classUnit;
        private UnitComponentManager _unitComponent;
        private LevelController _levelController;
        private UnlockManager _unlockManager;

        public void Init(LevelController levelController, ClassUnit classUnit, UnitComponentManager unitComponent, UnlockManager unlockManager)
        {
            _levelController = levelController;
            _classUnit = classUnit;
            _unitComponent = unitComponent;
            _unlockManager = unlockManager;
            
            // Everything is hidden first, so a locked class shows only the unlock hint.
            className.gameObject.SetActive(false);
            foreach (var cs in classStats)
            {
                cs.gameObject.SetActive(false);
            }
            
            // "free" classes need no unlock entry.
            if (classUnit.UnlockableId == "free")
            {
                className.text = _classUnit.ClassName;
                className.gameObject.SetActive(true);
                // classStats must have at least as many entries as StatSos, or this throws.
                for (int i = 0; i < _classUnit.StatSos.Length; i++)
                {
                    classStats[i].text = _classUnit.StatSos[i].StatDescription;
                    classStats[i].gameObject.SetActive(true);
                }
            }
            else
            {
                // With no matching unlock entry the card stays blank except for the star and
                // animation.
                var unlock = _unlockManager.Unlocks.FirstOrDefault(x => x.ID == classUnit.UnlockableId);
                if (unlock != null)
                {
                    if (unlock.Skip)
                    {
                        className.text = _classUnit.ClassName;
                        className.gameObject.SetActive(true);
                        for (int i = 0; i < _classUnit.StatSos.Length; i++)
                        {
                            classStats[i].text = _classUnit.StatSos[i].StatDescription;
                            classStats[i].gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        // The hint uses slot 1, so classStats needs at least two entries.
                        classStats[1].text = "Unlock " + unlock.Name;
                        classStats[1].gameObject.SetActive(true);
                    }
                }
            }

            SetStar();
            SetAnimation();
        }

        private void SetAnimation()
        {
            iconIdleUI.RefreshAnimation(_classUnit.AnimationSoIdle.CreateAnimation());
        }
        
        public void SetStar()
        {
            // A bright star marks the active class; the others are dark grey.
            starIcon.color = _classUnit.classId == _unitComponent.ActiveClassUnit.classId
                ? Color.white
                : new Color32(60, 60, 60, 255);
        }

        public void OnClick()
        {
            // Clicking the class that is already active does nothing.
            if (_unitComponent.ActiveClassUnit.classId == _classUnit.classId)
            {
                return;
            }
            
            if (_classUnit.UnlockableId == "free")
            {
                _levelController.SetActiveClass(_classUnit);
                _levelController.UpdateUI();
                SetIconPicker();
                return;
            }
            
            var unlock = _unlockManager.Unlocks.FirstOrDefault(x => x.ID == _classUnit.UnlockableId);
            // Locked classes cannot be picked; Skip is what marks an unlock as granted here.
            if (unlock != null && unlock.Skip)
            {
                _levelController.SetActiveClass(_classUnit);
                _levelController.UpdateUI();
                SetIconPicker();
            }
        }

        /// <summary>
        /// The picker index follows the unit's starting class (Assassin 0 through Mage 5) and
        /// refreshes that icon with the active class's idle animation and name. An unlisted
        /// starting class does nothing.
        /// </summary>
        public void SetIconPicker()
        {
            switch (_unitComponent.UnitSo.StartingClasses)
            {
                case StartingClasses.Assassin:
                    iconIdleUIPicker.PickIconIdle(0);
                    iconIdleUIPicker.RefreshIcons(0, _unitComponent.ActiveClassUnit.AnimationSoIdle, _unitComponent.ActiveClassUnit.ClassName);
                    break;
                case StartingClasses.Knight:
                    iconIdleUIPicker.PickIconIdle(1);
                    iconIdleUIPicker.RefreshIcons(1, _unitComponent.ActiveClassUnit.AnimationSoIdle, _unitComponent.ActiveClassUnit.ClassName);
                    break;
                case StartingClasses.Centaur:
                    iconIdleUIPicker.PickIconIdle(2);
                    iconIdleUIPicker.RefreshIcons(2, _unitComponent.ActiveClassUnit.AnimationSoIdle, _unitComponent.ActiveClassUnit.ClassName);
                    break;
                case StartingClasses.Warrior:
                    iconIdleUIPicker.PickIconIdle(3);
                    iconIdleUIPicker.RefreshIcons(3, _unitComponent.ActiveClassUnit.AnimationSoIdle, _unitComponent.ActiveClassUnit.ClassName);
                    break;
                case StartingClasses.Sorcerer:
                    iconIdleUIPicker.PickIconIdle(4);
                    iconIdleUIPicker.RefreshIcons(4, _unitComponent.ActiveClassUnit.AnimationSoIdle, _unitComponent.ActiveClassUnit.ClassName);
                    break;
                case StartingClasses.Mage:
                    iconIdleUIPicker.PickIconIdle(5);
                    iconIdleUIPicker.RefreshIcons(5, _unitComponent.ActiveClassUnit.AnimationSoIdle, _unitComponent.ActiveClassUnit.ClassName);
                    break;
            }
        }

        /// <summary>
        /// The same mapping as above, for a unit passed in rather than the stored one.
        /// </summary>
        public void SetIconPicker(UnitComponentManager unitComponent)
        {
            switch (unitComponent.UnitSo.StartingClasses)
            {
                case StartingClasses.Assassin:
                    iconIdleUIPicker.PickIconIdle(0);
                    iconIdleUIPicker.RefreshIcons(0, unitComponent.ActiveClassUnit.AnimationSoIdle, unitComponent.ActiveClassUnit.ClassName);
                    break;
                case StartingClasses.Knight:
                    iconIdleUIPicker.PickIconIdle(1);
                    iconIdleUIPicker.RefreshIcons(1, unitComponent.ActiveClassUnit.AnimationSoIdle, unitComponent.ActiveClassUnit.ClassName);                    break;
                case StartingClasses.Centaur:
                    iconIdleUIPicker.PickIconIdle(2);
                    iconIdleUIPicker.RefreshIcons(2, unitComponent.ActiveClassUnit.AnimationSoIdle, unitComponent.ActiveClassUnit.ClassName);
                    break;
                case StartingClasses.Warrior:
                    iconIdleUIPicker.PickIconIdle(3);
                    iconIdleUIPicker.RefreshIcons(3, unitComponent.ActiveClassUnit.AnimationSoIdle, unitComponent.ActiveClassUnit.ClassName);
                    break;
                case StartingClasses.Sorcerer:
                    iconIdleUIPicker.PickIconIdle(4);
                    iconIdleUIPicker.RefreshIcons(4, unitComponent.ActiveClassUnit.AnimationSoIdle, unitComponent.ActiveClassUnit.ClassName);
                    break;
                case StartingClasses.Mage:
                    iconIdleUIPicker.PickIconIdle(5);
                    iconIdleUIPicker.RefreshIcons(5, unitComponent.ActiveClassUnit.AnimationSoIdle, unitComponent.ActiveClassUnit.ClassName);
                    break;
            }
        }
    } 
}
