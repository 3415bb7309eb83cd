/*
 * Builds the game-over stats panel from two stored strings, the best run and the last death, and
 * sizes its scrolling content to fit the rendered text.
 */
using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    public class GameOverWindowUI : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI statWindowText;
        [SerializeField] private RectTransform statWindowContent;
        [SerializeField] private GameObject gameOverWindow;
        [SerializeField] private GameObject deathLogWindow;
        [SerializeField] private GameObject[] hideInMenu;
        private string _deathStats = "";
        private string _bestRunStats = "";

        public void InMenu(bool inMenu)
        {
            // Entering or leaving the menu always closes both game-over windows first, then hides
            // the listed objects inside the menu and shows them outside it.
            ShowGameOver(false);
            foreach (var go in hideInMenu)
            {
                go.SetActive(!inMenu);
            }
        }
        
        public void AddDeathStat(string stat)
        {
            _deathStats = stat;
            UpdateWindow();
        }
        
        public void AddBestRunDeathStat(string stat)
        {
            _bestRunStats = stat;
            UpdateWindow();
        }

        public void UpdateWindow()
        {
            var statText = "\nBest Run\n" +  _bestRunStats + "\n\n-------------------------\n\nLast Death\n" + _deathStats;
            statWindowText.SetText(statText);
            // The mesh is rebuilt first so that GetRenderedValues measures the new text rather
            // than the previous text; the content height becomes that height plus 25 units of
            // padding.
            statWindowText.ForceMeshUpdate();
            var testDataSize = statWindowText.GetRenderedValues(false);
            statWindowContent.sizeDelta = new Vector2(0, testDataSize.y + 25);
        }

        public void ShowGameOver(bool show)
        {
            UpdateWindow();
            gameOverWindow.SetActive(show);
            deathLogWindow.SetActive(show);
        }
    }
}
