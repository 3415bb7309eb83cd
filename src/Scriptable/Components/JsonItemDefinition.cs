using System;
using _ValsaDex.Scripts.Stats;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Components
{
    /// <summary>
    /// An item definition record as read from JSON; stats and uniquestats hold stat ids as strings.
    /// </summary>
    [Serializable]
    public class JsonItemDefinition
    {
        public string itemDefinitionName;
        public string itemType;
        public string itemSlot;
        public string displayName;
        public string spriteName;
        public bool isUnique;
        public double goldCost;
        public StatScaling scaling;
        public ItemStatRequirements requirements;
        public string[] stats;
        public string[] uniquestats;
        public Sprite spriteIcon;
    }
}
