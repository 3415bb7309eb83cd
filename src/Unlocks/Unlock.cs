using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Scriptable.Abilities;
using UnityEngine;

namespace _ValsaDex.Scripts.Unlocks
{
    [Serializable]
    public class Unlock
    {
        private AbilitySo _abilitySo;
        public UnlockManager UnlockManager { get; private set; }
        public List<PassiveNode> PassiveNodes { get; private set; }

        public string ID { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string SpriteName { get; private set; }
        public bool Skip => IsUnlocked && IsRewarded;
        public bool IsUnlocked { get; private set; }
        public bool IsRewarded { get; private set; }
        public UnlockRequirement[] Requirements { get; private set; }
        public UnlockReward[] Rewards { get; private set; }
        public Sprite Icon { get; private set; }
        public double Cost { get; private set; }

        public Unlock(string id, UnlockRequirement[] requirements, UnlockReward[] rewards, bool isUnlocked, bool isRewarded)
        {
            ID = id;
            Requirements = requirements;
            Rewards = rewards;
            IsUnlocked = isUnlocked;
            IsRewarded = isRewarded;
        }

        public Unlock(UnlockJson unlockJson)
        {
            ID = unlockJson.id;
            Name = unlockJson.name;
            Description = unlockJson.description;
            SpriteName = unlockJson.spriteName;
            Requirements = unlockJson.requirements;
            Rewards = unlockJson.rewards;
        }

        public void Init(UnlockManager unlockManager, List<PassiveNode> passiveNodes, List<Sprite> unlockableSprites, AbilitySo[] abilitySos)
        {
            UnlockManager = unlockManager;
            PassiveNodes = passiveNodes;

            // Cost is the largest gold amount among the requirements, not their sum; requirements
            // {gold 500} and {gold 2000} give a Cost of 2000. With no gold requirement, or an
            // empty array, Cost stays 0.
            double gold = 0;
            foreach (UnlockRequirement requirement in Requirements)
            {
                if (requirement.gold > gold)
                {
                    gold = requirement.gold;
                }
            }

            Cost = gold;

            // The loop doesn't stop at the first match, so if several sprites share SpriteName the
            // last one wins. With no match, Icon stays null.
            foreach (Sprite sprite in unlockableSprites)
            {
                if (sprite.name != SpriteName) continue;

                Icon = sprite;
            }

            // This matches on the unlock's own ID against AbilityID. When nothing matches,
            // _abilitySo stays null, and GetColor and GetDescription fall back to plain colour and
            // text.
            _abilitySo = abilitySos.FirstOrDefault(x => x.AbilityID == this.ID);
        }

        public Color GetColor()
        {
            return _abilitySo is null ? Color.white : _abilitySo.Color;
        }

        /// <summary>
        /// This also writes IsUnlocked, so a call can move an unlocked entry back to locked if a
        /// requirement flag was reset, such as through ResetGold. All over an empty Requirements
        /// array is true.
        /// </summary>
        public bool IsAllCleared()
        {
            bool isAllCleared = Requirements.All(x => x.IsAllCleared());

            IsUnlocked = isAllCleared;

            return isAllCleared;
        }

        /// <summary>
        /// Each reward marks the whole unlock as rewarded. If Rewards is empty, IsRewarded is never
        /// set, so Skip stays false.
        /// </summary>
        public void GiveReward()
        {
            foreach (UnlockReward reward in Rewards)
            {
                reward.GiveReward(this);
            }
        }

        public void SetAllRewarded()
        {
            IsRewarded = true;
        }

        public void SetCleared()
        {
            IsUnlocked = true;
        }

        /// <summary>
        /// This clears only the unlock state and the requirement flags. Rewards already handed out
        /// through UnlockManager are not taken back here.
        /// </summary>
        public void Reset()
        {
            IsUnlocked = false;
            IsRewarded = false;

            foreach (UnlockRequirement requirement in Requirements)
            {
                requirement.Reset();
            }
        }

        public string GetRequirements()
        {
            // Skip needs both flags, so an unlock that is cleared but not yet rewarded still lists
            // its requirements.
            if (Skip) return "UNLOCKED!";

            string info = "";

            foreach (UnlockRequirement requirement in Requirements)
            {
                info += requirement.GetInfo(this);
            }

            return info;
        }

        public string GetRewards()
        {
            string info = "";

            foreach (UnlockReward reward in Rewards)
            {
                info += reward.GetInfo(this);
            }

            return info;
        }

        public string GetDescription()
        {
            StringBuilder info = new StringBuilder();

            // Without a matching ability, the text comes from the JSON Description. With one, the
            // ability's own description and stat lines are shown instead.
            if (_abilitySo is null)
            {
                return info.Append(ColorString(Name, Color.cyan)).Append(ColorString("\n" + Description, Color.gray)).ToString();
            }

            info.Append(ColorString(Name, Color.cyan)).Append(ColorString("\n" + _abilitySo.AbilityDescription, Color.gray));

            foreach (var VARIABLE in _abilitySo.AbilityInfo.StatSos)
            {
                info.Append(ColorString("\n" + VARIABLE.GetTooltipInfo(), Color.white));
            }

            return info.ToString();
        }


        /// <summary>
        /// This produces a TextMeshPro rich-text colour tag. ToHtmlStringRGBA gives eight hex
        /// digits, so alpha is included; Color.cyan becomes "00FFFFFF".
        /// </summary>
        public string ColorString(string text, Color color)
        {
            return "<color=#" + ColorUtility.ToHtmlStringRGBA(color) + ">" + text + "</color>";
        }
    }

    [Serializable]
    public class UnlockJson
    {
        public string id;
        public string name;
        public string description;
        public string spriteName;
        public UnlockRequirement[] requirements;
        public UnlockReward[] rewards;

        public UnlockJson(string id, string name, string description, string spriteName, UnlockRequirement[] requirements,
            UnlockReward[] rewards)
        {
            this.id = id;
            this.name = name;
            this.description = description;
            this.spriteName = spriteName;
            this.requirements = requirements;
            this.rewards = rewards;
        }
    }

    /// <summary>
    /// Every numeric field uses 0 to mean "not required". The JsonIgnore flags hold progress that
    /// is set at runtime and not read from the unlock JSON.
    /// </summary>
    [Serializable]
    public class UnlockRequirement
    {
        public int specificTreeNode;
        public int timeAlive;
        public int timeAliveWithUnit;
        public int levelReached;
        public int minClassesUnlocked;
        public int worldId;
        public int worldCleared;
        public double gold;

        [Newtonsoft.Json.JsonIgnore] public bool specificTreeNodeCleared;
        [Newtonsoft.Json.JsonIgnore] public bool timeAliveCleared;
        [Newtonsoft.Json.JsonIgnore] public bool levelCleared;
        [Newtonsoft.Json.JsonIgnore] public bool minClassesCleared;
        [Newtonsoft.Json.JsonIgnore] public bool worldIdCleared;
        [Newtonsoft.Json.JsonIgnore] public bool worldIdClearedOnce;
        [Newtonsoft.Json.JsonIgnore] public bool goldCleared;

        public void ClearSpecificNode()
        {
            specificTreeNodeCleared = true;
        }

        public void ClearTimeAlive()
        {
            timeAliveCleared = true;
        }

        public void ClearLevelReached()
        {
            levelCleared = true;
        }

        public void ClearMinClassesReached()
        {
            minClassesCleared = true;
        }

        public void ClearWorldId()
        {
            worldIdCleared = true;
        }

        public void ClearWorldIdOnce()
        {
            worldIdClearedOnce = true;
        }

        public void ClearGold()
        {
            goldCleared = true;
        }

        /// <summary>
        /// A requirement counts only when its target is non-zero. A requirement with every field at
        /// 0 is always cleared. timeAliveWithUnit has no flag of its own and is covered by
        /// timeAliveCleared.
        /// </summary>
        public bool IsAllCleared()
        {
            bool isAllCleared = true;

            if (specificTreeNode != 0 && !specificTreeNodeCleared) isAllCleared = false;
            if (timeAlive != 0 && !timeAliveCleared) isAllCleared = false;
            if (levelReached != 0 && !levelCleared) isAllCleared = false;
            if (minClassesUnlocked != 0 && !minClassesCleared) isAllCleared = false;
            if (worldId != 0 && !worldIdCleared) isAllCleared = false;
            if (worldCleared != 0 && !worldIdClearedOnce) isAllCleared = false;
            if (gold != 0 && !goldCleared) isAllCleared = false;

            return isAllCleared;
        }

        public void Reset()
        {
            specificTreeNodeCleared = false;
            timeAliveCleared = false;
            levelCleared = false;
            minClassesCleared = false;
            worldIdCleared = false;
            worldIdClearedOnce = false;
            goldCleared = false;
        }

        public string GetInfo(Unlock unlock)
        {
            string info = "";

            if (specificTreeNode != 0)
            {
                info += "\nClear this node in the passive tree.";
            }

            // The four branches cover every combination of the class condition and the world
            // condition. timeAlive is in seconds, and integer division truncates it, so 90 seconds
            // shows as "1 minutes" and anything under 60 shows as 0.
            if (timeAlive != 0 && timeAliveWithUnit == 0 && worldId == 0)
            {
                info += "\nStay alive for " + (timeAlive / 60) + " minutes with any class";
            }
            else if (timeAlive != 0 && timeAliveWithUnit != 0 && worldId == 0)
            {
                info += "\nStay alive for " + (timeAlive / 60) + " minute(s) with the " +
                        unlock.UnlockManager.GetClassName(timeAliveWithUnit) + " as a starting class";
            }
            else if (timeAlive != 0 && timeAliveWithUnit == 0 && worldId != 0)
            {
                info += "\nStay alive for " + (timeAlive / 60) + " minutes with any class in world " + worldId;
            }
            else if (timeAlive != 0 && timeAliveWithUnit != 0 && worldId != 0)
            {
                info += "\nStay alive for " + (timeAlive / 60) + " minute(s) with the " +
                        unlock.UnlockManager.GetClassName(timeAliveWithUnit) + " as a starting class" + " in world " + worldId;
            }

            if (levelReached != 0)
            {
                info += "\n" + $"Reach level {levelReached}";
            }

            // Only these four lines are coloured by their cleared flag. The node, time and level
            // lines stay uncoloured whatever their state.
            if (minClassesUnlocked != 0)
            {
                info += ColorString("\n" + $"Have a minimum of {minClassesUnlocked} classes unlocked",
                    minClassesCleared ? Color.green : Color.red);
            }

            if (gold != 0)
            {
                // The "n0" format adds group separators and rounds to a whole number, so 1500.7
                // shows as "1,501" in an en-US culture.
                info += ColorString("\n" + $"Cost {gold:n0} Gold", goldCleared ? Color.green : Color.red);
            }

            if (worldId != 0)
            {
                info += ColorString("\n" + $"World {worldId} must be unlocked", worldIdCleared ? Color.green : Color.red);
            }

            if (worldCleared != 0)
            {
                // This line prints worldId, not worldCleared, so it shows 0 when only worldCleared
                // is set.
                info += ColorString("\n" + $"World {worldId} must be cleared once", worldIdClearedOnce ? Color.green : Color.red);
            }

            return info;
        }

        public string ColorString(string text, Color color)
        {
            return "<color=#" + ColorUtility.ToHtmlStringRGBA(color) + ">" + text + "</color>";
        }

        /// <summary>
        /// This clears only the gold flag. The next IsAllCleared then reports the unlock as locked
        /// again unless gold is cleared once more.
        /// </summary>
        public void ResetGold()
        {
            goldCleared = false;
        }
    }

    [Serializable]
    public class UnlockReward
    {
        public int specificTreeNode;
        public int worldId;
        public string abilitySo;
        public string abilityStat;

        public UnlockReward(int specificTreeNode, string abilitySo, string abilityStat, int worldId)
        {
            this.specificTreeNode = specificTreeNode;
            this.abilitySo = abilitySo;
            this.abilityStat = abilityStat;
            this.worldId = worldId;
        }

        public void GiveReward(Unlock unlock)
        {
            // Set before the reward is handed out, so the achievement check that each reward runs
            // counts this unlock as earned. Setting it once per reward has no further effect.
            unlock.SetAllRewarded();

            if (specificTreeNode != 0)
            {
                // First throws if no passive node has this Id, so the reward's node id must exist
                // in the list passed to Init.
                var passiveNode = unlock.PassiveNodes.First(x => x.Id == this.specificTreeNode);
                passiveNode.IsUnlockedForever = true;

                unlock.UnlockManager.RewardThisClass(passiveNode.nodeName, true);
            }

            // The comparison is with "" only. A null abilitySo or abilityStat, such as one missing
            // from the JSON, passes this check and is sent on to UnlockManager.
            if (abilitySo != "")
            {
                unlock.UnlockManager.RewardThisAbility(abilitySo, true);
            }

            if (abilityStat != "")
            {
                unlock.UnlockManager.RewardThisAbilityStat(abilityStat, true);
            }

            if (worldId != 0)
            {
                unlock.UnlockManager.RewardThisWorld(worldId, true);
            }
        }

        public string GetInfo(Unlock unlock)
        {
            string info = "";

            if (specificTreeNode != 0)
            {
                info += "\nThis class will be playable.";
            }

            if (abilitySo != "")
            {
                info += "\n" + unlock.UnlockManager.GetAbilityName(abilitySo) + " ability will be playable.";
            }

            if (abilityStat != "")
            {
                info += "\nUnlocks this ability stat to show during boss rewards.";
            }

            if (worldId != 0)
            {
                info += "\nThis world will be playable.";
            }

            return info;
        }
    }
}
