using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "DeactivateOnOutOfBoundsAbilityActionModifierSo", menuName = "Ability/Modifiers/DeactivateOnOutOfBoundsAbilityActionModifierSo")]
    public class DeactivateOnOutOfBoundsAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new DeactivateOnOutOfBoundsAbilityActionModifier(this, abilityAction);
        }
        
        private class DeactivateOnOutOfBoundsAbilityActionModifier : AbilityActionModifier
        {
            public DeactivateOnOutOfBoundsAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // Range is read every frame, so a change to the ability's range affects
                // projectiles that are already in flight.
                float maxRangeDistance = AbilityAction.Ability.GetRange();
                
                // Using >= means a range of zero switches the object off on its very first update.
                if (AbilityAction.distanceTraveled >= maxRangeDistance)
                {
                    AbilityAction.gameObject.SetActive(false);
                }
            }

            public override void Reset()
            {
            }
        }
    }
}
