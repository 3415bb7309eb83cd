using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Save;
using static _ValsaDex.Scripts.Save.SaveGameState;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace _ValsaDex.Scripts.UI
{
    public class ConfigureClassUI : MonoBehaviour , ISaveable
    {
        [SerializeField] private GameObject[] worldTwoRewards;
        [SerializeField] private GameObject[] worldThreeRewards;
        [SerializeField] private GameObject[] worldFourRewards;
        [SerializeField] private GameObject[] worldFiveRewards;
        [SerializeField] private GameObject[] worldSixRewards;

        private UnitComponentManager[] _players;
        public UnitComponentManager CurrentSelectedPlayer { get; private set; }
        private AbilitySo[] _abilitySos;
        private UnlockManager _unlockManager;

        private int _currentSelectedSlotIndex;
        private int _currentSelectedPlayerIndex;
        
        private List<AbilityStatPerLevel> _abilityStatPerLevel;
        private List<SaveGameState.PlayerAssignedAbilities.AssignedAbilityStats> _playerAssignedAbilityStatLoad;

        private PassiveTreeUI _passiveTreeUI;

        public void Init(ref UnitComponentManager[] players, AbilitySo[] abilitySos, List<AbilityStatPerLevel> abilityStatPerLevels)
        {
            // PassiveTreeUI and UnlockManager are looked up on this same GameObject. If either is
            // missing, GetComponent returns null, and UpdateSkillRows fails on _unlockManager
            // below.
            _passiveTreeUI = GetComponent<PassiveTreeUI>();
            _unlockManager = GetComponent<UnlockManager>();
            
            // Only the array reference is kept. Because it is shared with the caller, later
            // changes to the array's elements show up here.
            _players = players;
            _abilitySos = abilitySos;
            _abilityStatPerLevel = abilityStatPerLevels;

            // Reward rows depend on the unlock state, so they are set once here and again on every
            // refresh.
            UpdateSkillRows();
        }

        private void UpdateSkillRows()
        {
            // Only the rows for worlds four to six are toggled. The world two and three arrays
            // keep whatever active state the scene gave them.
            bool showWorldFourRewards = _unlockManager.WorldRewarded.Contains(4);
            foreach (GameObject reward in worldFourRewards)
            {
                reward.SetActive(showWorldFourRewards);
            }
            
            bool showWorldFiveRewards = _unlockManager.WorldRewarded.Contains(5);
            foreach (GameObject reward in worldFiveRewards)
            {
                reward.SetActive(showWorldFiveRewards);
            }
            
            bool showWorldSixRewards = _unlockManager.WorldRewarded.Contains(6);
            foreach (GameObject reward in worldSixRewards)
            {
                reward.SetActive(showWorldSixRewards);
            }
        }

        public void InRunRefreshConfiguration(int index)
        {
            // The index is cast straight to StartingClasses, so callers must pass the enum's
            // numeric value, not a position in _players.
            StartingClasses startingClass = (StartingClasses)index;

            // Every player whose class matches is refreshed. The last match becomes
            // CurrentSelectedPlayer. If nothing matches, the previous selection and index stay as
            // they were.
            foreach (UnitComponentManager player in _players)
            {
                if (player.UnitSo.StartingClasses == startingClass)
                {
                    player.AbilityManager.InMenuStatsUpdate();
                    CurrentSelectedPlayer = player;
                    _currentSelectedPlayerIndex = index;
                }
            }
            
            UpdateSkillRows();
        }

        /// <summary>
        /// Builds a loadout for CurrentSelectedPlayer only. It must not be called before a player
        /// has been selected.
        /// </summary>
        public PlayerAssignedAbilities GetAssignedAbilities()
        {
            PlayerAssignedAbilities playerAssignedAbilities = new PlayerAssignedAbilities();
            List<PlayerAssignedAbilities.AssignedAbilities> assignedAbilities = new List<PlayerAssignedAbilities.AssignedAbilities>();

            foreach (var abilitySo in CurrentSelectedPlayer.AbilityManager.PreRunAbilitiesSos)
            {
                assignedAbilities.Add(new PlayerAssignedAbilities.AssignedAbilities {PlayerID = CurrentSelectedPlayer.UnitSo.RootNodeID, AbilityIndex = abilitySo.Key, AbilityID = abilitySo.Value.AbilityID});
            }

            playerAssignedAbilities.AssignedAbilitiesList = assignedAbilities;
            
            List<PlayerAssignedAbilities.AssignedAbilityStats> assignedAbilityStats = new List<PlayerAssignedAbilities.AssignedAbilityStats>();
            
            foreach (var abilityStat in CurrentSelectedPlayer.AbilityManager.PreRunAbilitiesStats)
            {
                // Stat keys share a block of 100 with their ability's key, and integer division
                // drops the remainder. For example, 203 / 100 * 100 = 200. PreRunAbilitiesSos must
                // therefore hold an ability at the rounded key for every stat key, and
                // PreRunAbilitiesStatsReq must hold the same stat key.
                assignedAbilityStats.Add(new PlayerAssignedAbilities.AssignedAbilityStats{ PlayerID = CurrentSelectedPlayer.UnitSo.RootNodeID, AbilityID = CurrentSelectedPlayer.AbilityManager.PreRunAbilitiesSos[abilityStat.Key / 100 * 100].AbilityID, AbilityIndex = abilityStat.Key, AbilityStatID = abilityStat.Value.id, AbilityReqLevel = CurrentSelectedPlayer.AbilityManager.PreRunAbilitiesStatsReq[abilityStat.Key].requiredLevel, AbilityReqValue = CurrentSelectedPlayer.AbilityManager.PreRunAbilitiesStatsReq[abilityStat.Key].value });
            }
            
            playerAssignedAbilities.AssignedAbilityStatsList = assignedAbilityStats;
            
            return playerAssignedAbilities;
        }

        public void ForceLoadOut(PlayerAssignedAbilities loadOutAbilities)
        {
            // Only the selected player's pre-run ability choices are cleared; the abilities of its
            // equipped items stay. Other characters keep theirs.
            CurrentSelectedPlayer.AbilityManager.ClearAllAbilities(); 
            
            foreach (PlayerAssignedAbilities.AssignedAbilities playerAssignedAbility in loadOutAbilities
                .AssignedAbilitiesList)
            {
                // available abilities
                if (_abilitySos.FirstOrDefault(x => x.AbilityID == playerAssignedAbility.AbilityID) == null)
                {
                    continue;
                }
            }

            // Kept so that LoadAbilityStats can apply the stats later.
            _playerAssignedAbilityStatLoad = loadOutAbilities.AssignedAbilityStatsList;
            foreach (PlayerAssignedAbilities.AssignedAbilityStats
                         playerAssignedAbility2 in _playerAssignedAbilityStatLoad)
            {
                var ability = _abilitySos.FirstOrDefault(x => x.AbilityID == playerAssignedAbility2.AbilityID);
                if (ability == null)
                {
                    continue;
                }
                
                // A saved stat needs its ability, its stat entry and a requirement whose value and
                // level both match. If any of the three is missing, the entry is skipped.
                var stat = _abilityStatPerLevel.FirstOrDefault(x => x.id == playerAssignedAbility2.AbilityStatID);
                if (stat == null)
                {
                    continue;
                }
                
                var requirement = stat.abilityStatRequirements.FirstOrDefault(x => x.value == playerAssignedAbility2.AbilityReqValue && x.requiredLevel == playerAssignedAbility2.AbilityReqLevel);
                if (requirement == null)
                {
                    continue;
                }
            }
            
            // Refreshes with the stored selection index, so the same character stays selected
            // after the loadout.
            InRunRefreshConfiguration(_currentSelectedPlayerIndex);
        }

        public void PrepareForSave(SaveGameState gameState)
        {
        }
        
        // saving 
        void Load(SaveLoadManager saveLoadManager)
        {
            // Registration happens before the new-game early return, so this handler is registered
            // for new games too.
            saveLoadManager.RegisterHandler(this);
            
            if (saveLoadManager.IsNewGame)
            {
                foreach (UnitComponentManager player in _players)
                {
                    // This requires every UnitSo to list at least one ability. An empty AbilitySo
                    // array throws here.
                    AbilitySo firstAbility = player.UnitSo.AbilitySo[0];
                }
                
                return;
            }

            // Saved entries are matched to characters by RootNodeID, not by their position in
            // _players.
            foreach (PlayerAssignedAbilities.AssignedAbilities playerAssignedAbility in saveLoadManager.SavedState
                .playerAssignedAbilities.AssignedAbilitiesList)
            {
                // available abilities
                foreach (UnitComponentManager player in _players)
                {
                    if (player.UnitSo.RootNodeID == playerAssignedAbility.PlayerID)
                    {
                        if (_abilitySos.FirstOrDefault(x => x.AbilityID == playerAssignedAbility.AbilityID) == null)
                        {
                            continue;
                        }
                    }
                }
            }
            
            // The saved stat list is kept for LoadAbilityStats, which runs separately from this
            // method.
            _playerAssignedAbilityStatLoad = saveLoadManager.SavedState
                .playerAssignedAbilities.AssignedAbilityStatsList;

            foreach (PlayerAssignedAbilities.AssignedAbilityStats playerAssignedAbility in _playerAssignedAbilityStatLoad)
            {
                // available abilities
                foreach (UnitComponentManager player in _players)
                {
                    if (player.UnitSo.RootNodeID == playerAssignedAbility.PlayerID)
                    {
                        var _ability = _abilitySos.FirstOrDefault(x => x.AbilityID == playerAssignedAbility.AbilityID);
                        if (_ability == null)
                        {
                            continue;
                        }
                        
                        var _stat = _abilityStatPerLevel.FirstOrDefault(x => x.id == playerAssignedAbility.AbilityStatID);
                        if (_stat == null)
                        {
                            continue;
                        }
                        
                        var _requirement = _stat.abilityStatRequirements.FirstOrDefault(x => x.value == playerAssignedAbility.AbilityReqValue && x.requiredLevel == playerAssignedAbility.AbilityReqLevel);
                        if (_requirement == null)
                        {
                            continue;
                        }
                    }
                }
            }
            
            foreach (UnitComponentManager player in _players)
            {
                // Only characters that come out of loading with no pre-run abilities reach the
                // first-ability lookup.
                if (player.AbilityManager.PreRunAbilitiesSos.Count == 0)
                {
                    AbilitySo firstAbility = player.UnitSo.AbilitySo[0];
                }    
            }
        }
        
        /// <summary>
        /// This does nothing until Load, ForceLoadOut or ForceRunLoadOut has stored a stat list.
        /// </summary>
        public void LoadAbilityStats()
        {
            if (_playerAssignedAbilityStatLoad == null) return;
            
            foreach (SaveGameState.PlayerAssignedAbilities.AssignedAbilityStats playerAssignedAbility in _playerAssignedAbilityStatLoad)
            {
                // available abilities
                UnitComponentManager currentPlayer = null;
                // currentPlayer ends up as the character whose RootNodeID matches the entry. It
                // stays null when none matches.
                foreach (UnitComponentManager player in _players)
                {
                    if (player.UnitSo.RootNodeID == playerAssignedAbility.PlayerID)
                    {
                        currentPlayer = player;
                    
                        var ability = _abilitySos.FirstOrDefault(x => x.AbilityID == playerAssignedAbility.AbilityID);
                        if (ability == null)
                        {
                            continue;
                        }
                    
                        var stat = _abilityStatPerLevel.FirstOrDefault(x => x.id == playerAssignedAbility.AbilityStatID);
                        if (stat == null)
                        {
                            continue;
                        }
                    
                        var requirement = stat.abilityStatRequirements.FirstOrDefault(x => x.value == playerAssignedAbility.AbilityReqValue && x.requiredLevel == playerAssignedAbility.AbilityReqLevel);
                        if (requirement == null)
                        {
                           continue;
                        }

                        // ContainsValue looks for the same stat among the values, whatever slot
                        // key it is stored under. A stat already assigned is not taken again.
                        if (requirement != null && currentPlayer.AbilityManager.PreRunAbilitiesStats.ContainsValue(stat))
                        {
                            // check if already contained
                            continue;
                        }
                    }
                }
            }
           
        }
        
        /// <summary>
        /// Unlike GetAssignedAbilities, this collects every character, so a run loadout covers the
        /// whole party.
        /// </summary>
        public PlayerAssignedAbilities GetAllAssignedAbilities()
        {
            PlayerAssignedAbilities playerAssignedAbilities = new PlayerAssignedAbilities();
            List<PlayerAssignedAbilities.AssignedAbilities> assignedAbilities = new List<PlayerAssignedAbilities.AssignedAbilities>();

            foreach (UnitComponentManager player in _players)
            {
                foreach (var abilitySo in player.AbilityManager.PreRunAbilitiesSos)
                {
                    assignedAbilities.Add(new PlayerAssignedAbilities.AssignedAbilities {PlayerID = player.UnitSo.RootNodeID, AbilityIndex = abilitySo.Key, AbilityID = abilitySo.Value.AbilityID});
                }
            }
            
            playerAssignedAbilities.AssignedAbilitiesList = assignedAbilities;
            
            List<PlayerAssignedAbilities.AssignedAbilityStats> assignedAbilityStats = new List<PlayerAssignedAbilities.AssignedAbilityStats>();
            
            foreach (UnitComponentManager player in _players)
            {
                foreach (var abilityStat in player.AbilityManager.PreRunAbilitiesStats)
                {
                    // The same key rule as the single-player version applies. A stat at key 305
                    // reads the ability at 300, and each character needs a matching ability key
                    // and requirement key for every stat.
                    assignedAbilityStats.Add(new PlayerAssignedAbilities.AssignedAbilityStats { PlayerID = player.UnitSo.RootNodeID, AbilityID = player.AbilityManager.PreRunAbilitiesSos[abilityStat.Key / 100 * 100].AbilityID, AbilityIndex = abilityStat.Key, AbilityStatID = abilityStat.Value.id, AbilityReqLevel = player.AbilityManager.PreRunAbilitiesStatsReq[abilityStat.Key].requiredLevel, AbilityReqValue = player.AbilityManager.PreRunAbilitiesStatsReq[abilityStat.Key].value });
                }
            }
            
            playerAssignedAbilities.AssignedAbilityStatsList = assignedAbilityStats;
            
            return playerAssignedAbilities;
        }

        /// <summary>
        /// Every character's pre-run ability choices are cleared first, so nothing from the previous
        /// setup survives into the run loadout; the abilities of equipped items stay.
        /// </summary>
        public void ForceRunLoadOut(SaveGameState.LoadOuts.RunLoadOut runLoad)
        {
            foreach (UnitComponentManager player in _players)
            {
                player.AbilityManager.ClearAllAbilities();
            }
            
            foreach (PlayerAssignedAbilities.AssignedAbilities playerAssignedAbility in runLoad.playerAssignedAbilities.AssignedAbilitiesList)
            {
                foreach (UnitComponentManager player in _players)
                {
                    if (player.UnitSo.RootNodeID == playerAssignedAbility.PlayerID)
                    {
                        // available abilities
                        if (_abilitySos.FirstOrDefault(x => x.AbilityID == playerAssignedAbility.AbilityID) == null)
                        {
                            continue;
                        }

                        // When several entries match, the last one processed decides the slot
                        // index and the selected player.
                        _currentSelectedSlotIndex = playerAssignedAbility.AbilityIndex;
                        CurrentSelectedPlayer = player;
                    }
                }
            }
            
            _playerAssignedAbilityStatLoad = runLoad.playerAssignedAbilities.AssignedAbilityStatsList;
            foreach (PlayerAssignedAbilities.AssignedAbilityStats playerAssignedAbility2 in _playerAssignedAbilityStatLoad)
            {
                var ability = _abilitySos.FirstOrDefault(x => x.AbilityID == playerAssignedAbility2.AbilityID);
                if (ability == null)
                {
                    continue;
                }
                
                var stat = _abilityStatPerLevel.FirstOrDefault(x => x.id == playerAssignedAbility2.AbilityStatID);
                if (stat == null)
                {
                    continue;
                }
                
                var requirement = stat.abilityStatRequirements.FirstOrDefault(x => x.value == playerAssignedAbility2.AbilityReqValue && x.requiredLevel == playerAssignedAbility2.AbilityReqLevel);
                if (requirement == null)
                {
                    continue;
                }
                
                foreach (UnitComponentManager player in _players)
                {
                    if (player.UnitSo.RootNodeID == playerAssignedAbility2.PlayerID)
                    {
                        // Stat entries are processed after ability entries, so a valid stat entry
                        // overrides the slot and player chosen above.
                        _currentSelectedSlotIndex = playerAssignedAbility2.AbilityIndex;
                        CurrentSelectedPlayer = player;
                    }
                }
            }
            
            // Refreshes class indexes 0 through 5 in turn. The loop always ends with
            // _currentSelectedPlayerIndex at 5. CurrentSelectedPlayer ends as the character of
            // class 5 if one exists; otherwise it is the last match from earlier indexes or from
            // the loops above.
            for (int i = 0; i < 6; i++)
            {
                _currentSelectedPlayerIndex = i;
                InRunRefreshConfiguration(_currentSelectedPlayerIndex);
            }
        }

        public string GetAbilityStatName(string abilityStat)
        {
            // First throws when no stat has this ID, so callers must pass an ID that exists in the
            // list given to Init.
            return _abilityStatPerLevel.First(x => x.id == abilityStat).name;
        }
    }

}
