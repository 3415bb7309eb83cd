using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "DamageOnDestinationAbilityActionModifierSo", menuName = "Ability/Modifiers/DamageOnDestinationAbilityActionModifierSo")]
    public class DamageOnDestinationAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new DamageOnDestinationAbilityActionModifier(this, abilityAction);
        }
        
        private class DamageOnDestinationAbilityActionModifier : AbilityActionModifier
        {
            public DamageOnDestinationAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // Damage is attempted on every frame once the destination has been reached, not
                // just on the first one.
                if (!AbilityAction.hasReachedDestination)
                {
                    return;
                }
                
                AbilityAction.TryToDealDamage();
            }

            public override void Reset()
            {
            }
        }
    }
}
