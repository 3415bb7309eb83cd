using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.LoadOut;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.UI;
using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.LoadOut
{
    /// <summary>
    /// Holds named skill, tree and run load-outs in three dictionaries keyed by the name typed by
    /// the player, and shows one page of up to ten of the current type on the pooled buttons.
    /// </summary>
    public class LoadOutManager : MonoBehaviour, ISaveable
    {
        [SerializeField] private TMP_InputField skillInputField;

        [SerializeField] private List<LoadOutButton> skillLoadOutButtons;

        private ConfigureClassUI _configureClassUI;
        private WorldController _worldController;
        private int _currentPageOpen;

        private AbilitySo[] _abilitySos;
        private UnlockManager _unlockManager;
        private UnitComponentManager[] _playerUnits;

        private Dictionary<string, SaveGameState.PlayerAssignedAbilities>
            _skillLoadOuts = new Dictionary<string, SaveGameState.PlayerAssignedAbilities>();

        private Dictionary<string, List<int>>
            _treeLoadOuts = new Dictionary<string, List<int>>();

        private Dictionary<string, SaveGameState.LoadOuts.RunLoadOut> _runLoadOuts =
            new Dictionary<string, SaveGameState.LoadOuts.RunLoadOut>();


        public PassiveTreeUI PassiveTreeUI { get; private set; }
        public LoadOutType LoadOutType { get; private set; }

        /// <summary>
        /// Components are fetched from this same GameObject, so ConfigureClassUI, PassiveTreeUI and
        /// WorldController must sit beside it. Load runs last and may replace the empty
        /// dictionaries with the saved ones.
        /// </summary>
        public void Init(SaveLoadManager saveLoadManager, AbilitySo[] abilitySos, UnlockManager unlockManager,
            UnitComponentManager[] playerUnits)
        {
            _configureClassUI = GetComponent<ConfigureClassUI>();
            PassiveTreeUI = GetComponent<PassiveTreeUI>();
            _worldController = GetComponent<WorldController>();

            _abilitySos = abilitySos;
            _unlockManager = unlockManager;
            _playerUnits = playerUnits;

            Load(saveLoadManager);
        }

        private void UpdateLoadOuts()
        {
            // Every button is hidden first so that the loops below can treat "inactive" as "free
            // to fill"; a button left active from the previous page would never be reused.
            foreach (var button in skillLoadOutButtons)
            {
                button.gameObject.SetActive(false);
            }

            // Page p shows entries p*10 through p*10+9, e.g. page 2 shows indexes 20 to 29. Only
            // as many entries as there are buttons can appear, so the list should hold at least
            // ten.
            var fromThis = _currentPageOpen * 10;
            var toThis = fromThis + 9;

            switch (LoadOutType)
            {
                case LoadOutType.Skills:
                    // ElementAt walks the dictionary on each call, and the page order follows the
                    // dictionary's enumeration order rather than the names.
                    for (var i = 0; i < _skillLoadOuts.Count; i++)
                    {
                        if (i < fromThis || i > toThis) continue;
                        {
                            foreach (var button in skillLoadOutButtons)
                            {
                                if (button.gameObject.activeSelf) continue;
                                button.InitSkills(this, _skillLoadOuts.ElementAt(i));
                                button.gameObject.SetActive(true);
                                break;
                            }
                        }
                    }

                    break;
                case LoadOutType.Tree:
                    for (var i = 0; i < _treeLoadOuts.Count; i++)
                    {
                        if (i < fromThis || i > toThis) continue;
                        {
                            foreach (var button in skillLoadOutButtons)
                            {
                                if (button.gameObject.activeSelf) continue;
                                button.InitTree(this, _treeLoadOuts.ElementAt(i));
                                button.gameObject.SetActive(true);
                                break;
                            }
                        }
                    }

                    break;
                case LoadOutType.Run:
                    for (var i = 0; i < _runLoadOuts.Count; i++)
                    {
                        if (i < fromThis || i > toThis) continue;
                        {
                            foreach (var button in skillLoadOutButtons)
                            {
                                if (button.gameObject.activeSelf) continue;
                                button.InitRun(this, _runLoadOuts.ElementAt(i));
                                button.gameObject.SetActive(true);
                                break;
                            }
                        }
                    }

                    break;
                // Equipment has no stored load-outs here, so that type leaves every button hidden.
                case LoadOutType.None:
                case LoadOutType.Equipment:
                default:
                    break;
            }
        }

        /// <summary>
        /// Removes by name from the dictionary of the current type only. An unknown name is
        /// ignored. The page is not moved back, so deleting the last entry on a page can leave that
        /// page empty.
        /// </summary>
        public void DeleteLoadOut(string loadOutId)
        {
            switch (LoadOutType)
            {
                case LoadOutType.Skills:
                    _skillLoadOuts.Remove(loadOutId);
                    break;
                case LoadOutType.Tree:
                    _treeLoadOuts.Remove(loadOutId);
                    break;
                case LoadOutType.Run:
                    _runLoadOuts.Remove(loadOutId);
                    break;
                case LoadOutType.None:
                    break;
            }

            UpdateLoadOuts();
        }

        /// <summary>
        /// Nothing changes until the player confirms. The lambda captures the given set, and the id
        /// is not used.
        /// </summary>
        public void LoadOutSkills(string loadOutId, SaveGameState.PlayerAssignedAbilities playerAssignedAbilities)
        {
            ConfirmationWindowUI.Instance.Show("Are you sure you want to load this setup?",
                () => { _configureClassUI.ForceLoadOut(playerAssignedAbilities); });
        }

        public void LoadOutTree(string loadOutId, List<int> treeLoad)
        {
            ConfirmationWindowUI.Instance.Show("Are you sure you want to load this setup?",
                () => { PassiveTreeUI.ForceLoadOut(treeLoad); });
        }

        public void LoadOutRun(string loadOutId, SaveGameState.LoadOuts.RunLoadOut runLoadOut)
        {
            ConfirmationWindowUI.Instance.Show("Are you sure you want to load this setup?",
                () => { LoadRunLoadOut(runLoadOut); });
        }

        /// <summary>
        /// Applies a run to the world first, then the tree, then the abilities.
        /// </summary>
        private void LoadRunLoadOut(SaveGameState.LoadOuts.RunLoadOut runLoad)
        {
            _worldController.ForceRunLoadOut(runLoad);
            PassiveTreeUI.ForceRunLoadOut(runLoad);
            _configureClassUI.ForceRunLoadOut(runLoad);
        }

        /// <summary>
        /// Runs for every type, not only skills. It rejects an empty name and a name that already
        /// exists for the current type, so Add in SaveLoadOutConfirmed cannot throw on a duplicate
        /// key at the time of the check.
        /// </summary>
        public void SaveSkillLoadOut()
        {
            var id = skillInputField.text;

            if (id.Length == 0)
            {
                InformationWindowUI.Instance.Show("Please add a valid name");
                return;
            }

            switch (LoadOutType)
            {
                case LoadOutType.Skills:
                    if (_skillLoadOuts.ContainsKey(id))
                    {
                        InformationWindowUI.Instance.Show("Please enter a different name");
                        return;
                    }

                    break;
                case LoadOutType.Tree:
                    if (_treeLoadOuts.ContainsKey(id))
                    {
                        InformationWindowUI.Instance.Show("Please enter a different name");
                        return;
                    }

                    break;
                case LoadOutType.Run:
                    if (_runLoadOuts.ContainsKey(id))
                    {
                        InformationWindowUI.Instance.Show("Please enter a different name");
                        return;
                    }

                    break;
                case LoadOutType.None:
                default:
                    break;
            }

            // The name is read now, so later edits to the field do not change what gets saved.
            ConfirmationWindowUI.Instance.Show("Are you sure you want to save this setup?",
                () => { SaveLoadOutConfirmed(id); });
        }

        /// <summary>
        /// Takes a snapshot of the current UI state for the active type. Equipment and other types
        /// add nothing and only refresh the list.
        /// </summary>
        private void SaveLoadOutConfirmed(string id)
        {
            switch (LoadOutType)
            {
                case LoadOutType.Skills:
                    _skillLoadOuts.Add(id, _configureClassUI.GetAssignedAbilities());
                    break;
                case LoadOutType.Tree:
                    _treeLoadOuts.Add(id, PassiveTreeUI.GetAllocatedNodes());
                    break;
                case LoadOutType.Run:
                    SaveRunLoadOut(id);
                    break;
                case LoadOutType.None:
                    break;
            }

            UpdateLoadOuts();
        }

        /// <summary>
        /// A run bundles world index, tree mode and class list, every allocated node, and every
        /// assigned ability under one name.
        /// </summary>
        private void SaveRunLoadOut(string id)
        {
            var runLoadOut = new SaveGameState.LoadOuts.RunLoadOut();

            runLoadOut.worldIndex = _worldController.WorldIndex;
            runLoadOut.currentMode = PassiveTreeUI.CurrentMode;
            runLoadOut.currentClassList = PassiveTreeUI.CurrentClassList;
            runLoadOut.nodesAllocated = PassiveTreeUI.GetAllAllocatedNodes();
            runLoadOut.playerAssignedAbilities = _configureClassUI.GetAllAssignedAbilities();

            _runLoadOuts.Add(id, runLoadOut);
        }

        /// <summary>
        /// Registers first so this manager is asked to save even in a new game. Otherwise the saved
        /// dictionaries are taken as they are, which means they are shared with the save state, so
        /// later edits change that object too.
        /// </summary>
        private void Load(SaveLoadManager saveLoadManager)
        {
            saveLoadManager.RegisterHandler(this);

            if (saveLoadManager.IsNewGame) return;

            _skillLoadOuts = saveLoadManager.SavedState.loadOuts.skillLoadOuts;
            _treeLoadOuts = saveLoadManager.SavedState.loadOuts.treeLoadOuts;
            _runLoadOuts = saveLoadManager.SavedState.loadOuts.runLoadOuts;
        }

        /// <summary>
        /// Hands over the live dictionaries, not copies.
        /// </summary>
        public void PrepareForSave(SaveGameState gameState)
        {
            gameState.loadOuts.skillLoadOuts = _skillLoadOuts;
            gameState.loadOuts.treeLoadOuts = _treeLoadOuts;
            gameState.loadOuts.runLoadOuts = _runLoadOuts;
        }

        public void OnLeft()
        {
            _currentPageOpen--;
            _currentPageOpen = Mathf.Max(0, _currentPageOpen);
            UpdateLoadOuts();
        }

        /// <summary>
        /// The last page index is (count-1)/10. For 25 entries that is 2, so pages 0 to 2. With ten
        /// or fewer entries, paging right does nothing.
        /// </summary>
        public void OnRight()
        {
            var sum = 0;
            switch (LoadOutType)
            {
                case LoadOutType.Skills:
                    sum = _skillLoadOuts.Count;
                    break;
                case LoadOutType.Tree:
                    sum = _treeLoadOuts.Count;
                    break;
                case LoadOutType.Run:
                    sum = _runLoadOuts.Count;
                    break;
                case LoadOutType.None:
                    break;
            }

            if (sum <= 10) return;

            var maxRanges = (sum - 1) / 10;

            _currentPageOpen++;
            _currentPageOpen = Mathf.Min(maxRanges, _currentPageOpen);
            UpdateLoadOuts();
        }

        public void SetLoadOutTypeToTree()
        {
            LoadOutType = LoadOutType.Tree;
            _currentPageOpen = 0;
            UpdateLoadOuts();
        }

        public void SetLoadOutTypeToSkills()
        {
            LoadOutType = LoadOutType.Skills;
            _currentPageOpen = 0;
            UpdateLoadOuts();
        }

        public void SetLoadOutTypeToEquipment()
        {
            LoadOutType = LoadOutType.Equipment;
            _currentPageOpen = 0;
            UpdateLoadOuts();
        }

        public void SetLoadOutTypeToRun()
        {
            LoadOutType = LoadOutType.Run;
            _currentPageOpen = 0;
            UpdateLoadOuts();
        }

        /// <summary>
        /// First throws if no AbilitySo has this ID.
        /// </summary>
        public string GetAbilityName(string abilityAbilityID)
        {
            return _abilitySos.First(x => x.AbilityID == abilityAbilityID).AbilityName;
        }

        public string GetAbilityStatName(string abilityStat)
        {
            return _configureClassUI.GetAbilityStatName(abilityStat);
        }

        /// <summary>
        /// True only if some player unit has both this root node ID and this starting class cast to
        /// int.
        /// </summary>
        public bool IsClassIDPlayerId(int classId, int abilityPlayerID)
        {
            foreach (var playerUnitManager in _playerUnits)
            {
                if (playerUnitManager.UnitSo.RootNodeID == abilityPlayerID &&
                    (int)playerUnitManager.UnitSo.StartingClasses == classId)
                    return true;
            }

            return false;
        }

        public string GetWorldName(int runLoadWorldIndex)
        {
            return _worldController.GetWorldName(runLoadWorldIndex);
        }
    }
}
