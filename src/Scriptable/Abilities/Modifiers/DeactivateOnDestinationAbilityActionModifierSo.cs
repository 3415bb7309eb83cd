using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "DeactivateOnDestinationAbilityActionModifierSo", menuName = "Ability/Modifiers/DeactivateOnDestinationAbilityActionModifierSo")]
    public class DeactivateOnDestinationAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new DeactivateOnDestinationAbilityActionModifier(this, abilityAction);
        }
        
        private class DeactivateOnDestinationAbilityActionModifier : AbilityActionModifier
        {
            public DeactivateOnDestinationAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // Deactivation waits for the hasReachedDestination flag. Any damage modifiers run
                // in the same frame may act before this one or after it.
                if (!AbilityAction.hasReachedDestination)
                {
                    return;
                }
                
                AbilityAction.gameObject.SetActive(false);
            }

            public override void Reset()
            {
            }
        }
    }
}
