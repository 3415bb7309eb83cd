using System;
using System.Collections.Generic;
using _ValsaDex.Scripts.Managers;
using UnityEngine;

namespace _ValsaDex.Scripts.Stats
{
    /// <summary>
    /// Holds one stat's total, its current (depletable) value and the base and percentage parts the
    /// total is built from; the parts are kept so the interface can show a breakdown.
    /// </summary>
    [Serializable]
    public class Stat
    {
        public Sprite icon;
        
        [field: SerializeField] public string statName { get; private set; }
        [field: SerializeField] public string displayName { get; set; }
        
        [field: SerializeField] public double value { get; private set; }
        [field: SerializeField] public double currentValue { get; private set; }
        
        [field: SerializeField] public double baseValue { get;  private set; }
        [field: SerializeField] public double baseModifiersValue { get; private set; }
        [field: SerializeField] public double baseNegativeModifiersValue { get; private set; }
        
        [field: SerializeField] public double additiveModifiersValue { get; private set; }
        [field: SerializeField] public double additiveNegativeModifiersValue { get; private set; }
        
        [field: SerializeField] public double multiModifiersValue { get; private set; }
        
        [field: SerializeField] public StatDefinition statDefinition { get; private set; }
        [field: SerializeField] public TagController tagController { get; private set; }
        [field: SerializeField] public double scaleValue { get; private set; }

        public event Action valueChanged;
        public event Action currentValueChanged; 
        
        public StatController statController { get; private set; }

        /// <summary>
        /// Only the percentage factor of the total. With +50 and -20 additive points it is 1.5 /
        /// 1.2 = 1.25.
        /// </summary>
        public double valueWithoutBase
        {
            get { return (1.0f + 0.01f * additiveModifiersValue) * (1.0f / (1.0f + 0.01f * additiveNegativeModifiersValue)); }
        }
        
        public double valueWithoutMulti
        {
            get { return baseValue + scaleValue + baseModifiersValue - baseNegativeModifiersValue; }
        }
        
        public double valueWithoutMultiPositive
        {
            get { return baseValue + scaleValue + baseModifiersValue; }
        }

        /// <summary>
        /// Counts as full when current is within 1 of the total, so fractional regeneration still
        /// reads as full.
        /// </summary>
        public bool MaxValue => Math.Abs(currentValue - value) < 1;

        public Stat(StatController statController, StatDefinition statDefinition, TagController tagController)
        {
            this.statController = statController;
            this.statDefinition = statDefinition;
            this.tagController = tagController;
            
            statName = statDefinition.statDefinitionName;
            displayName = statDefinition.displayName;
        }

        /// <summary>
        /// Copies only base and current values plus references; modifier sums and the total are
        /// rebuilt by Initialize against the same controller.
        /// </summary>
        public Stat(Stat statRef)
        {
            baseValue = statRef.baseValue;
            currentValue = statRef.currentValue;
            
            statController = statRef.statController;
            statDefinition = statRef.statDefinition;
            tagController = statRef.tagController;

            statName = statRef.statDefinition.statDefinitionName;
            displayName = statRef.statDefinition.displayName;
            
            Initialize();
        }
        
        /// <summary>
        /// Standalone stat with no controller. Its definition has empty modifier lists, so
        /// CalculateValue never reaches a modifier lookup that would need the controller.
        /// </summary>
        public Stat(string statName, string statDef, string displayName, string spriteName, string[] tags,
            float value)
        {
            this.statName = statName;
            this.displayName = displayName;
            this.value = value;

            baseValue = value;
            currentValue = value;
            
            statController = null;
            tagController = null;
            
            statDefinition = new StatDefinition(statName, statDef, displayName, spriteName, tags, new List<StatModifier>(), 
                new List<StatModifier>()
                );
        }

        /// <summary>
        /// Returns a value snapshot of every part, so later changes to this stat do not alter it.
        /// </summary>
        public TempStat GetTemptStat()
        {
            var tempStat = default(TempStat);
            tempStat.Init(statName, value, currentValue, baseValue, baseModifiersValue, baseNegativeModifiersValue,
                additiveModifiersValue, additiveNegativeModifiersValue, multiModifiersValue, scaleValue, displayName);
            return tempStat;
        }

        // Should be called on all newly instantiated copies of stat
        public void Initialize()
        {
            CalculateValue();
        }

        /// <summary>
        /// Recomputes the total from base, scale and every modifier, and raises valueChanged only
        /// when the result differs.
        /// </summary>
        public void CalculateValue()
        {
            // Calculate base modifiers

            baseModifiersValue = 0.0f;
            baseNegativeModifiersValue = 0.0f;

            // Positive results add to the bonus sum and the rest to the penalty sum, which is
            // stored as a positive number; a zero result lands in the penalty sum and changes
            // nothing.
            foreach (var modifier in statDefinition.baseModifiers)
            {
                double value = modifier.Value(statController);

                if (value > 0.0f)
                {
                    baseModifiersValue += value;
                }
                else
                {
                    baseNegativeModifiersValue += -1.0f * value;
                }
            }

            additiveModifiersValue = 0.0f;
            additiveNegativeModifiersValue = 0.0f;

            // Calculate additive modifiers
            foreach (var modifier in statDefinition.additiveModifiers)
            {
                double value = modifier.Value(statController);

                if (value > 0.0f)
                {
                    additiveModifiersValue += value;
                }
                else
                {
                    additiveNegativeModifiersValue += -1.0f * value;
                }
            }

            // Final calculation
            double tempValue =
                (((baseValue + scaleValue + baseModifiersValue) * (1.0f + 0.01f * additiveModifiersValue))
                 - baseNegativeModifiersValue)
                * (1.0f / (1.0f + 0.01f * additiveNegativeModifiersValue));

            if (value != tempValue)
            {
                value = tempValue;
                valueChanged?.Invoke();
            }
        }

        public void OverrideBaseValue(float amount)
        {
            baseValue = amount;
            CalculateValue();
        }

        public void ModifyBaseValue(float amount)
        {
            baseValue += amount;
            CalculateValue();
        }

        /// <summary>
        /// Replaces the scale part rather than adding to it, so calling this repeatedly with the
        /// same amount is stable.
        /// </summary>
        public void ScaleValue(double amount)
        {
            scaleValue = amount;
            CalculateValue();
        }

        /// <summary>
        /// Refills current to the freshly computed total, for example on spawn or level up.
        /// </summary>
        public void ResetCurrentValue()
        {
            CalculateValue();
            
            currentValue = value;
            currentValueChanged?.Invoke();
        }

        /// <summary>
        /// Clamped to [0, total], so overflow past the total is dropped and damage never takes
        /// current below zero. The total is recomputed first so the upper bound is up to date.
        /// </summary>
        public void ModifyCurrentValue(double amount)
        {
            CalculateValue();
            
            currentValue += amount;
            currentValue = Math.Clamp(currentValue, 0.0f, value);
            currentValueChanged?.Invoke();
        }

        public void OverrideCurrentValue(double amount)
        {
            CalculateValue();
            
            currentValue = amount;
            currentValue = Math.Clamp(currentValue, 0.0f, value);
            currentValueChanged?.Invoke();
        }

        /// <summary>
        /// Clears the total and the parts but leaves currentValue and baseNegativeModifiersValue
        /// untouched, and raises no events.
        /// </summary>
        public void ResetStat()
        {
            value = 0;
            baseValue = 0;
            scaleValue = 0;
            baseModifiersValue = 0;
            additiveModifiersValue = 0;
            additiveNegativeModifiersValue = 0;
            multiModifiersValue = 0;
        }

        /// <summary>
        /// Builds a rich-text tooltip. It reads tags[0], so every definition needs at least one
        /// tag.
        /// </summary>
        public string GetStatInfo()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(ColorString(displayName, Color.cyan)).AppendLine();
            sb.Append("Tag: " + statDefinition.tags[0]).AppendLine();
            sb.Append(ColorString(statDefinition.statDefinition, Color.grey)).AppendLine().AppendLine();

            // Stats with base modifiers show the flat total; stats without them show the summed
            // percentage instead. The per-second and level stats are special-cased by display
            // name.
            sb.Append(displayName == "Life Per Second"
                ? ColorString($"Total: {statController.LifePerSecond:f2}", Color.white)
                : displayName == "Mana Per Second"
                ? ColorString($"Total: {statController.ManaPerSecond:f2}", Color.white)
                : displayName == "Level"
                    ? ColorString($"Total: {value:n0}", Color.white)
                    : statDefinition.baseModifiers.Count > 0
                        ? ColorString($"Total: {value:n0}", Color.white)
                        : ColorString($"Total: {GetMultiplierSum()}%", Color.white)).AppendLine();

            if (statDefinition.baseModifiers.Count > 0)
            {
                sb.Append(ColorString($" Bases: ", Color.grey)).AppendLine();
                
                // This starting value is fixed text and is not read from baseValue.
                if(displayName == "Mana Per Second") sb.Append(ColorString($"   Starting value: 2", Color.grey)).AppendLine();
                if (baseValue > 0)
                {
                    sb.Append(displayName == "Life Per Second"
                            ? ColorString($"   Starting value: {baseValue:f2}%", Color.grey)
                            : ColorString($"   Starting value: {baseValue:n0}", Color.grey))
                        .AppendLine();
                }

                foreach (var modifier in statDefinition.baseModifiers)
                {
                    switch (displayName)
                    {
                        case "Life Per Second":
                        case "Mana Per Second":
                            sb.Append(ColorString($"   {modifier.Name(statController)}: {modifier.Value(statController):f2}%", Color.grey)).AppendLine();
                            break;
                        default:
                            sb.Append(ColorString($"   {modifier.Name(statController)}: {modifier.Value(statController):n0}", Color.grey)).AppendLine();
                            break;
                    }
                }
            }

            if (statDefinition.additiveModifiers.Count > 0)
            {
                sb.Append(ColorString($" Multipliers: ", Color.grey)).AppendLine();

                foreach (var modifier in statDefinition.additiveModifiers)
                {
                    switch (displayName)
                    {
                        case "Life Per Second":
                        case "Mana Per Second":
                            sb.Append(ColorString($"   {modifier.Name(statController)}: {modifier.Value(statController):f2}%", Color.grey)).AppendLine();
                            break;
                        default:
                            sb.Append(ColorString($"   {modifier.Name(statController)}: {modifier.Value(statController):n0}%", Color.grey)).AppendLine();
                            break;
                    }
                }
            }

            return sb.ToString();
        }

        string ColorString(string text, Color color)
        {
            return $"<color=#{ColorUtility.ToHtmlStringRGBA(color)}>{text}</color>";
        }

        /// <summary>
        /// Sums the raw additive percentages, positive and negative together. The colour follows
        /// the sign: green above zero, red below, white at zero.
        /// </summary>
        public string GetMultiplierSum()
        {
            if(displayName == "Level") return value.ToString("n0");
            
            double multipliersValue = 0;
            
            foreach (var modifier in statDefinition.additiveModifiers)
            {
                multipliersValue += modifier.Value(statController);
            }

            var color = Color.white;

            if (multipliersValue > 0)
            {
                color = Color.green;
            }
            else if (multipliersValue < 0)
            {
                color = Color.red;
            }

            return ColorString(multipliersValue.ToString("n0"), color);
        }
    }

    [Serializable]
    public class StatScaling
    {
        /// <summary>
        /// Scaling data: starting level, step in levels, and amount per step.
        /// </summary>
        public int minimumLevel;
        public int intervalLevel = 1;
        public float scaling = 1.0f;
    }

    [Serializable]
    public class StatDefinition
    {
        [field:SerializeField] public string statDefinitionName { get; private set; }
        
        [field:SerializeField] public string statDefinition { get; private set; }

        [field: SerializeField] public string displayName { get; private set; }

        [field: SerializeField] public string spriteName { get; private set; }

        [field: SerializeField] public string[] tags { get; private set; }

        [field: SerializeField] public List<StatModifier> baseModifiers { get; private set; }
        [field: SerializeField] public List<StatModifier> additiveModifiers { get; private set; }
        
        public StatDefinition(string statDefinitionName, string statDefinition, string displayName, string spriteName, string[] tags, List<StatModifier> baseModifiers, List<StatModifier> additiveModifiers)
        {
            this.statDefinitionName = statDefinitionName;
            this.statDefinition = statDefinition;
            this.displayName = displayName;
            this.spriteName = spriteName;
            this.tags = tags;
            this.baseModifiers = baseModifiers;
            this.additiveModifiers = additiveModifiers;
        }
    }
    
    [Serializable]
    public class StatModifier
    {
        [field: SerializeField] public string statModifierName { get; private set; }
        [field: SerializeField] public float modifier { get; private set; }

        private string stat;

        public double Value(StatController controller)
        {
            return controller.StatsDict[stat].value * modifier;
        }

        public string Name(StatController controller)
        {
            return controller.StatsDict[stat].displayName;
        }

        /// <summary>
        /// The required stat and tag lists are accepted but not stored.
        /// </summary>
        public StatModifier(string statModifierName, float modifier = 1, List<string> requiredStat = null,
            List<string> requiredTag = null, List<string> requiredAnyTag = null)
        {
            this.statModifierName = statModifierName;
            this.modifier = modifier;
        }

        public void AddRootStat(Stat stat)
        {
            this.stat = stat.statName;
        }
    }
}
