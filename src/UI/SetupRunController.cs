using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.PassiveTree;
using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Tracks which classes are playable for the run. Slot i holds i when class i is selected and 6
    /// when it is not.
    /// </summary>
    public class SetupRunController : MonoBehaviour
    {
        [SerializeField] private GameObject[] classSelectButtons;

        private int[] _selectedClasses = {6, 6, 6, 3, 6, 6};

        private PassiveTreeUI _passiveTreeUI;

        /// <summary>
        /// Toggles the class at index on or off and then pushes the new list to the passive tree.
        /// </summary>
        public void SetClassAsPlayable(int index)
        {
            if (_selectedClasses[index] == index)
            {
                _selectedClasses[index] = 6;
            }
            else
            {
                _selectedClasses[index] = index;
            }

            UpdateActiveButtons();
            _passiveTreeUI?.ClassSelection(_selectedClasses.ToList());
        }

        /// <summary>
        /// Child 3 of each button is shown for unselected classes and hidden for selected ones.
        /// </summary>
        private void UpdateActiveButtons()
        {
            foreach (var t in classSelectButtons)
            {
                t.transform.GetChild(3).gameObject.SetActive(true);
            }

            for (var i = 0; i < classSelectButtons.Length; i++)
            {
                if (_selectedClasses[i] == i)
                {
                    classSelectButtons[i].transform.GetChild(3).gameObject.SetActive(false);
                }
            }
        }

        public List<int> GetSelectedClasses()
        {
            return _selectedClasses.ToList();
        }

        public void NewGame(int startingClass)
        {
            _selectedClasses[startingClass] = startingClass;
            UpdateActiveButtons();
        }

        /// <summary>
        /// An empty list clears every slot. A non-empty list overwrites only as many slots as it
        /// holds, so later slots keep their old values.
        /// </summary>
        public void Load(List<int> currentClassList)
        {
            if (currentClassList.Count == 0)
            {
                _selectedClasses = new int[] {6, 6, 6, 6, 6, 6};
            }
            else
            {
                for (var i = 0; i < currentClassList.Count; i++)
                {
                    _selectedClasses[i] = currentClassList[i];
                }
            }

            UpdateActiveButtons();
        }

        /// <summary>
        /// Resets the selection to the default in which only slot 3 is set.
        /// </summary>
        public void Init(PassiveTreeUI passiveTreeUI)
        {
            _passiveTreeUI = passiveTreeUI;
            _selectedClasses = new int[] {6, 6, 6, 3, 6, 6};
        }
    }
}
