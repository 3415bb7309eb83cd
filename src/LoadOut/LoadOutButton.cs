using System;
using System.Collections.Generic;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace _ValsaDex.Scripts.LoadOut
{
    /// <summary>
    /// One entry in the saved setup list; the Init method used must match the manager's
    /// LoadOutType, or LoadOut passes a null payload.
    /// </summary>
    public class LoadOutButton : MonoBehaviour
    {
        [SerializeField] private GameObject setSelectedToThisObj;
        [SerializeField] private TextMeshProUGUI loadOutText;
        private LoadOutManager _loadOutManager;
        private string _id;
        private SaveGameState.PlayerAssignedAbilities _playerAssignedAbilities;
        private List<int> _treeLoad;
        private SaveGameState.LoadOuts.RunLoadOut _runLoad;
        private MouseEnterExitEvents mouseEnterExitEvents;

        public void LoadOut()
        {
            switch (_loadOutManager.LoadOutType)
            {
                case LoadOutType.Skills:
                    _loadOutManager.LoadOutSkills(_id, _playerAssignedAbilities);
                    break;
                case LoadOutType.Tree:
                    _loadOutManager.LoadOutTree(_id, _treeLoad);
                    break;
                case LoadOutType.Run:
                    _loadOutManager.LoadOutRun(_id, _runLoad);
                    break;
            }
        }

        public void DeleteLoadOut()
        {
            // Deletion runs only after the player confirms in the dialog.
            ConfirmationWindowUI.Instance.Show("Are you sure you want to delete this setup?",()=>
            {
                _loadOutManager.DeleteLoadOut(_id);
                // Clearing the selection first makes the following select register as a change, so
                // focus lands on setSelectedToThisObj.
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(setSelectedToThisObj);
            });
        }

        public void InitSkills(LoadOutManager loadOutManager,
            KeyValuePair<string, SaveGameState.PlayerAssignedAbilities> loadOutInfo)
        {
            _id = loadOutInfo.Key;
            _playerAssignedAbilities = loadOutInfo.Value;
            _loadOutManager = loadOutManager;
            loadOutText.text = _id;
        }

        public void InitTree(LoadOutManager loadOutManager, KeyValuePair<string, List<int>> treeLoad)
        {
            _id = treeLoad.Key;
            _loadOutManager = loadOutManager;
            _treeLoad = treeLoad.Value;
            loadOutText.text = _id;
        }

        public void InitRun(LoadOutManager loadOutManager, KeyValuePair<string, SaveGameState.LoadOuts.RunLoadOut> runLoad)
        {
            _id = runLoad.Key;
            _loadOutManager = loadOutManager;
            _runLoad = runLoad.Value;
            loadOutText.text = _id;
        }

        private string GetInfo()
        {
            // Falls back to the setup's name when the type matches no case.
            var info = _id;
            switch (_loadOutManager.LoadOutType)
            {
                case LoadOutType.Skills:
                    info = GetSkillStats(_playerAssignedAbilities);
                    break;
                case LoadOutType.Tree:
                    info = GetTreeStats(_treeLoad);
                    break;
                case LoadOutType.Run:
                    info = $"Run Mode: {(RunMode)_runLoad.currentMode}";
                    // The stored worldIndex is zero-based, while GetWorldName looks up by worldId,
                    // hence the +1.
                    info += $"\n\nWorld: {_loadOutManager.GetWorldName(_runLoad.worldIndex+1)}";
                    info += GetRunSkillStats(_runLoad);
                    info += GetTreeStats(_runLoad.nodesAllocated);
                    break;
            }
            return info;
        }

        private string GetRunSkillStats(SaveGameState.LoadOuts.RunLoadOut runLoad)
        {
            var skillStats = "\n\nClasses & Abilities\n";
            var classIndex = 0;
            foreach (var currentClass in runLoad.currentClassList)
            {
                // Lists at most worldIndex + 1 non-empty classes; classIndex only advances past
                // classes that are not none.
                if (classIndex > runLoad.worldIndex)
                {
                    break;
                }

                if (currentClass == (int)StartingClasses.None)
                {
                    continue;
                }
                // The enum name is the class label shown in the tooltip.
                skillStats = $"{skillStats} {(StartingClasses)currentClass}\n";
                foreach (var abilityInfo in runLoad.playerAssignedAbilities.AssignedAbilitiesList)
                {
                    // Shows only the abilities owned by the player who maps to this class.
                    if (!_loadOutManager.IsClassIDPlayerId(currentClass, abilityInfo.PlayerID))
                    {
                        continue;
                    }

                    skillStats = $"{skillStats}  {_loadOutManager.GetAbilityName(abilityInfo.AbilityID)}\n";
                    foreach (var abilityStatInfo in runLoad.playerAssignedAbilities.AssignedAbilityStatsList)
                    {
                        // Stat indices are grouped in blocks of 100 under their ability index;
                        // integer division rounds down, so stat 205 belongs to ability 200.
                        if (abilityInfo.PlayerID == abilityStatInfo.PlayerID && abilityStatInfo.AbilityIndex/100*100 == abilityInfo.AbilityIndex)
                        {
                            skillStats = $"{skillStats}     {_loadOutManager.GetAbilityStatName(abilityStatInfo.AbilityStatID)}\n";
                        }
                    }
                }
                classIndex++;
            }
            return skillStats;
        }
        
        private string GetSkillStats(SaveGameState.PlayerAssignedAbilities playerAssignedAbilities)
        {
            var info = "\nAbilities\n";
            foreach (var abilityInfo in playerAssignedAbilities.AssignedAbilitiesList)
            {
                info = $"{info}  {_loadOutManager.GetAbilityName(abilityInfo.AbilityID)}\n";
                foreach (var abilityStatInfo in playerAssignedAbilities.AssignedAbilityStatsList)
                {
                    // Unlike the run summary, this skips the player check, so abilities with the
                    // same index from different players share stats.
                    if (abilityStatInfo.AbilityIndex/100*100 == abilityInfo.AbilityIndex)
                    {
                        info = $"{info}     {_loadOutManager.GetAbilityStatName(abilityStatInfo.AbilityStatID)}\n";
                    }
                }
            }
            return info;
        }

        private string GetTreeStats(List<int> treeLoad)
        {
            var localInfo = "\n";
            var statsDict = new Dictionary<string, float>();
            foreach (var node in _loadOutManager.PassiveTreeUI.PassiveNodes)
            {
                // Hidden nodes are skipped even when allocated.
                if (!node.IsVisible || !treeLoad.Contains((int)node.Id))
                {
                    continue;
                }
                for (var i = 0; i < node.AttributeName.Count; i++)
                {
                    var hasKey = statsDict.ContainsKey(node.AttributeName[i]);
                    if (hasKey)
                    {
                        // Values for the same attribute name from several nodes are summed into
                        // one line.
                        statsDict[node.AttributeName[i]] += node.GetFullValue(i);
                    }
                    else
                    {
                        statsDict.Add(node.AttributeName[i], node.GetFullValue(i));
                    }
                }
            }
            localInfo += "Allocated Tree Stats\n";
            foreach (var stats in statsDict)
            {
                // "#" in the attribute name is the slot for the total, shown to one decimal: "+#
                // Damage" with 12.25 becomes "+12.3 Damage".
                var localStats = stats.Key.Replace("#", $"{stats.Value:f1}");
                localInfo += $"  {localStats}\n";
            }
            return localInfo;
        }

        private void OnMouseEnter()
        {
            TooltipUI.Instance?.Show(GetInfo());
        }

        private void OnMouseExit()
        {
            TooltipUI.Instance?.Hide();
        }

        private void OnSelected(Vector3 position)
        {
            TooltipUI.Instance?.ShowSelected(GetInfo(), transform.position, gameObject);
        }

        private void OnEnable()
        {
            // Fetched lazily because OnEnable can run before any other setup on this object.
            if (mouseEnterExitEvents == null)
            {
                mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }
            mouseEnterExitEvents.OnMouseEnter += OnMouseEnter;
            mouseEnterExitEvents.OnMouseExit += OnMouseExit;
            mouseEnterExitEvents.OnSelectEvent += OnSelected;
        }

        private void OnDisable()
        {
            // Unsubscribes the same handlers added in OnEnable, so a re-enabled button does not
            // stack duplicate tooltip callbacks.
            if (mouseEnterExitEvents == null)
            {
                mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }
            mouseEnterExitEvents.OnMouseEnter -= OnMouseEnter;
            mouseEnterExitEvents.OnMouseExit -= OnMouseExit;
            mouseEnterExitEvents.OnSelectEvent -= OnSelected;
        }
    }
}
