using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities
{
    /// <summary>
    /// Creates a per-action runtime modifier from this asset.
    /// </summary>
    public abstract class AbilityActionModifierSo : ScriptableObject
    {
        public virtual AbilityActionModifier GetAbilityActionModifier(AbilityAction abilityAction)
        {
            return CreateAbilityActionModifier(abilityAction);
        }
        
        protected abstract AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction);
    }
}
