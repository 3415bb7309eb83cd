using System;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Scriptable;
using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// The in-run HUD: one UnitInfoUI per player unit (unitInfoUIs[i] shows player unit i), the
    /// game-over window, and the pause, end-run and camera buttons. The buttons only raise
    /// events; GameManager decides what they do. The wave, gold, event and value labels of the
    /// HUD follow their own values.
    /// </summary>
    public class HudManager : MonoBehaviour
    {
        [SerializeField] private UnitInfoUI[] unitInfoUIs;
        [SerializeField] private GameOverWindowUI gameOverWindowUI;

        public event Action OnPause;
        public event Action OnPauseRunWindow;
        public event Action OnUnPauseWindow;
        /// <summary>
        /// The bool is the isNewGame flag of PassiveTreeUI.GoToMenu, false when a run is ended.
        /// </summary>
        public event Action<bool> OnEndRun;
        /// <summary>
        /// Carries the root node id of the unit the camera should follow.
        /// </summary>
        public event Action<int> OnCameraSwitch;

        private GameManager _gameManager;
        private UnitComponentManager[] _playerUnits = Array.Empty<UnitComponentManager>();

        public void Init(GameManager gameManager, ref UnitComponentManager[] playerUnits, InputReaderSo inputReaderSo)
        {
            if (_gameManager != null)
            {
                _gameManager.OnUpdateHud -= OnUpdateHud;
            }

            _gameManager = gameManager;
            _playerUnits = playerUnits;
            _gameManager.OnUpdateHud += OnUpdateHud;

            for (var i = 0; i < unitInfoUIs.Length; i++)
            {
                // Infos without a unit stay hidden.
                if (i >= _playerUnits.Length)
                {
                    unitInfoUIs[i].gameObject.SetActive(false);
                    continue;
                }

                unitInfoUIs[i].Init(_playerUnits[i], this);
            }
        }

        private void OnDestroy()
        {
            if (_gameManager != null)
            {
                _gameManager.OnUpdateHud -= OnUpdateHud;
            }
        }

        /// <summary>
        /// Marks the unit as the one the camera follows; GameManager moves the camera.
        /// </summary>
        public void CameraSwitch(ushort rootNodeId)
        {
            OnCameraSwitch?.Invoke(rootNodeId);
        }

        /// <summary>
        /// In a run, each unit info shows its details only if its unit plays this run.
        /// </summary>
        public void UpdateActiveClasses()
        {
            RefreshUnitInfos(false);
            gameOverWindowUI.InMenu(false);
        }

        public void UpdateActiveClassesInMenu()
        {
            RefreshUnitInfos(true);
            gameOverWindowUI.InMenu(true);
        }

        /// <summary>
        /// Brings the unit infos up to date with the units, in the menu or in a run.
        /// </summary>
        public void OnUpdateHud()
        {
            if (_gameManager == null)
            {
                return;
            }

            RefreshUnitInfos(_gameManager.InMenu);
        }

        // ===================================================== buttons

        public void Pause()
        {
            OnPause?.Invoke();
        }

        /// <summary>
        /// For a window opened during a run; GameManager pauses for it in DIY mode.
        /// </summary>
        public void RunWindowOpened()
        {
            OnPauseRunWindow?.Invoke();
        }

        public void RunWindowClosed()
        {
            OnUnPauseWindow?.Invoke();
        }

        /// <summary>
        /// Asks first, then ends the run (its result is counted and saved as when it is lost) and
        /// goes back to the menu.
        /// </summary>
        public void EndRun()
        {
            if (_gameManager == null || _gameManager.InMenu)
            {
                return;
            }

            ConfirmationWindowUI.Instance.Show("Are you sure you want to end the run?", EndRunConfirmed);
        }

        /// <summary>
        /// Follows player unit index with the camera. A unit that is dead or not in the run keeps
        /// the camera where it is.
        /// </summary>
        public void SwitchCamera(int unitIndex)
        {
            if (unitIndex < 0 || unitIndex >= _playerUnits.Length)
            {
                return;
            }

            CameraSwitch(_playerUnits[unitIndex].UnitSo.RootNodeID);
        }

        private void EndRunConfirmed()
        {
            if (_gameManager.InMenu)
            {
                return;
            }

            _gameManager.ForceEndRun();
            OnEndRun?.Invoke(false);
        }

        private void RefreshUnitInfos(bool inMenu)
        {
            for (var i = 0; i < unitInfoUIs.Length && i < _playerUnits.Length; i++)
            {
                if (inMenu)
                {
                    unitInfoUIs[i].ShowActiveUIComponentsInMenu();
                }
                else
                {
                    unitInfoUIs[i].ShowActiveUIComponents();
                }
            }
        }
    }
}
