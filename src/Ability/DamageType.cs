using System;

namespace _ValsaDex.Scripts.Ability
{
    [Serializable]
    public class DamageType
    {
        public double baseValue;
        public double multiValue = 1;

        /// <summary>
        /// Damage equals base times multiplier; multiValue defaults to 1, so a base of 10 gives 10
        /// until the multiplier is changed.
        /// </summary>
        public double finalValue => baseValue * multiValue;
        public double baseWithoutMulti => baseValue;
        public double multiWithoutBase => multiValue;
        public double finalValueDisplay => (baseValue * multiValue);
    }
}
