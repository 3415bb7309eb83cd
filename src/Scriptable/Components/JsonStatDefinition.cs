using System;
using System.Collections.Generic;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Components
{
    /// <summary>
    /// A stat definition record as read from JSON; the minimumLevel, intervalLevel, multiplier and
    /// gold cost defaults apply when a field is absent.
    /// </summary>
    [Serializable]
    public class JsonStatDefinition
    {
        public string statDefId;
        public string statDefinition;
        public string displayName;
        public int minMedian;
        public int maxMedian;
        public int multiplierType;
        public Sprite spriteIcon;

        public string GetToolTipInfo()
        {
            return statDefId;
        }

        public int minimumLevel = -1;
        
        public int intervalLevel = 1;
        
        public float minMulti = 1f;
        
        public float maxMulti = 2f;
        
        public double goldCost = 10000;
        
        public List<string> tags = new();

        public List<string> spawnWeights = new();
    }
}
