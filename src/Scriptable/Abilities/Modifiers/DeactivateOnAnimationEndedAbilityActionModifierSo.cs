using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "DeactivateOnAnimationEndedAbilityActionModifierSo", menuName = "Ability/Modifiers/DeactivateOnAnimationEndedAbilityActionModifierSo")]
    public class DeactivateOnAnimationEndedAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new DeactivateOnAnimationEndedAbilityActionModifier(this, abilityAction);
        }
        
        private class DeactivateOnAnimationEndedAbilityActionModifier : AbilityActionModifier
        {
            public DeactivateOnAnimationEndedAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // The object is deactivated, not destroyed, so it can be reused. animationHasEnded
                // must be cleared elsewhere before the object is active again.
                if (!AbilityAction.animationHasEnded)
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
