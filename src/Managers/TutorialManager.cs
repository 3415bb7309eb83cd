using System.Collections.Generic;
using _ValsaDex.Scripts.Save;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Hides each tutorial panel whose id is in the saved read list and shows the rest.
    /// </summary>
    public class TutorialManager : MonoBehaviour, ISaveable
    {
        [SerializeField] private GameObject[] newGameEnableObjs;
        [SerializeField] private GameObject newGameMessage;

        [SerializeField] private GameObject sharedTree;
        [SerializeField] private GameObject statPowerUps;
        [SerializeField] private GameObject unlockables;
        [SerializeField] private GameObject equipment;
        [SerializeField] private GameObject abilities;
        [SerializeField] private GameObject classTree;
        [SerializeField] private GameObject craftItem;
        [SerializeField] private GameObject craftAbility;
        [SerializeField] private GameObject consumables;
        [SerializeField] private GameObject bestiary;
        
        private List<int> _readTutorials = new();

        public void Init(SaveLoadManager saveLoadManager)
        {
            Load(saveLoadManager);
        }

        public void ReadTutorial(int tutorialsId)
        {
            // Repeat reads add duplicate ids. Panels already shown are not hidden until the next
            // load.
            _readTutorials.Add(tutorialsId);
        }

        public void PrepareForSave(SaveGameState gameState)
        {
            // Saves the same list instance, not a copy.
            gameState.ReadTutorials = _readTutorials;
        }

        private void Load(SaveLoadManager saveLoadManager)
        {
            saveLoadManager.RegisterHandler(this);

            // A new game shows the welcome objects and every tutorial, since the read list starts
            // empty.
            if (saveLoadManager.IsNewGame)
            {
                newGameMessage.SetActive(true);

                foreach (var go in newGameEnableObjs)
                    go.SetActive(true);

                // These ids are what gets saved, so renumbering them changes which tutorials count
                // as read in existing saves.
                EnableTutorials(0, sharedTree);
                EnableTutorials(1, statPowerUps);
                EnableTutorials(2, unlockables);
                EnableTutorials(3, equipment);
                EnableTutorials(4, abilities);
                EnableTutorials(5, classTree);
                EnableTutorials(6, craftItem);
                EnableTutorials(7, craftAbility);
                EnableTutorials(8, consumables);
                EnableTutorials(9, bestiary);
                return;
            }

            // The loaded list replaces the empty one, so a null in the save would throw in
            // EnableTutorials.
            _readTutorials = saveLoadManager.SavedState.ReadTutorials;

            EnableTutorials(0, sharedTree);
            EnableTutorials(1, statPowerUps);
            EnableTutorials(2, unlockables);
            EnableTutorials(3, equipment);
            EnableTutorials(4, abilities);
            EnableTutorials(5, classTree);
            EnableTutorials(6, craftItem);
            EnableTutorials(7, craftAbility);
            EnableTutorials(8, consumables);
            EnableTutorials(9, bestiary);
        }

        private void EnableTutorials(int tutId, GameObject obj)
        {
            obj.gameObject.SetActive(!_readTutorials.Contains(tutId));
        }
    }
}
