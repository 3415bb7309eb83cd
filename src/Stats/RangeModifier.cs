/*
 * Holds stat data. RangeModifier draws a random float between two stats looked up by name in a
 * StatController, and TempStat stores one stat's value, current value and modifier totals, with
 * derived views of them. AddRootStat must record the two stat names before Value can look them up.
 * Each Value call re-reads both bounds into MinValue and MaxValue.
 */
using System;
using System.Runtime.CompilerServices;
using _ValsaDex.Scripts.Managers;
using UnityEngine;

namespace _ValsaDex.Scripts.Stats
{
    [System.Serializable]
    public class RangeModifier
    {
        private float randomizedValue;
        /// <summary>
        /// Keys into controller.StatsDict, set only by AddRootStat and null until then.
        /// </summary>
        private string statMax;
        private string statMin;
        [field:SerializeField] public string statModifierNameMin { get; private set; }
        [field: SerializeField] public string statModifierNameMax { get; private set; }
        
        public double MinValue { get; private set; }
        public double MaxValue { get; private set; }
        
        /// <summary>
        /// Bounds are read fresh on each call, so stat changes apply on the next draw; with min 2
        /// and max 5 the float Range can return any value from 2 to 5.
        /// </summary>
        public float Value(StatController controller)
        {
            MinValue = controller.StatsDict[statMin].value;
            MaxValue = controller.StatsDict[statMax].value;
            randomizedValue = UnityEngine.Random.Range((float)MinValue, (float)MaxValue);
            return randomizedValue;
        }

        public RangeModifier(string statModifierNameMax, string statModifierNameMin)
        {
            this.statModifierNameMax = statModifierNameMax;
            this.statModifierNameMin = statModifierNameMin;
        }
        
        /// <summary>
        /// Keeps only each Stat's statName; the parameter order is max then min, as in the
        /// constructor.
        /// </summary>
        public void AddRootStat(Stat statMax, Stat statMin)
        {
            this.statMax = statMax.statName;
            this.statMin = statMin.statName;
        }
    }

    [Serializable]
    public struct TempStat
    {
        public string statName;
        public string displayName;
        public double value;            //Base value
        public double currentValue;     //Useful for player resource counters such as ammo and health.
        public double baseValue;        //Used to find the base value after modification.
        public double baseModifiersValue;           //Positive adjustment of the base value
        public double baseNegativeModifiersValue;     //Negative adjustment of the base value
        public double additiveModifiersValue;            //Positive percentage change
        public double additiveNegativeModifiersValue;      //Negative percentage change
        public double multiModifiersValue;         //Multiplier of the final value
        public double scaleValue;          //Position of the stat upgradeable.

        /// <summary>
        /// Positive over negative percentage factor: additive 50 and negative 25 give 1.5 / 1.25 =
        /// 1.2.
        /// </summary>
        public double valueWithoutBase => (1 + 0.01f * additiveModifiersValue) * (1 / (1 + 0.01f * additiveNegativeModifiersValue));

        /// <summary>
        /// Flat total before multipliers: base 10, scale 2, modifiers 5 and negative 3 give 14; the
        /// Positive variant drops the negative term and gives 17.
        /// </summary>
        public double valueWithoutMulti => baseValue + scaleValue + baseModifiersValue - baseNegativeModifiersValue;
        public double valueWithoutMultiPositive => baseValue + scaleValue + baseModifiersValue;
        
        /// <summary>
        /// True when currentValue is within 1 of a nonzero value, e.g. value 100 and current 99.5;
        /// LowValue below is true at current 50 or less for the same value.
        /// </summary>
        public bool MaxValue => value != 0 && Math.Abs(currentValue - value) < 1;

        public bool LowValue => value != 0 && currentValue <= value * 0.5f;

        /// <summary>
        /// Copies each argument into its field; displayName comes last, after scaleValue, not
        /// beside statName.
        /// </summary>
        public void Init(string statName, double value, double currentValue, double baseValue, double baseModifiersValue, double baseNegativeModifiersValue, double additiveModifiersValue, double additiveNegativeModifiersValue, double multiModifiersValue, double scaleValue, string displayName)
        {
            this.statName = statName;
            this.displayName = displayName;
            
            this.value = value;                                         //This is InitialValue
            this.currentValue = currentValue;
            this.baseValue = baseValue;
            this.baseModifiersValue = baseModifiersValue;
            this.baseNegativeModifiersValue = baseNegativeModifiersValue;
            this.additiveModifiersValue = additiveModifiersValue;
            this.additiveNegativeModifiersValue = additiveNegativeModifiersValue;
            this.multiModifiersValue = multiModifiersValue;
            this.scaleValue = scaleValue;
     
        }
    }
}
