using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "DeactivateOnHitAbilityActionModifierSo", menuName = "Ability/Modifiers/DeactivateOnHitAbilityActionModifierSo")]
    public class DeactivateOnHitAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new DeactivateOnHitAbilityActionModifier(this, abilityAction);
        }
        
        private class DeactivateOnHitAbilityActionModifier : AbilityActionModifier
        {
            public DeactivateOnHitAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // The object is switched off on the first frame in which hasHit is true. Another
                // modifier that clears hasHit earlier in that frame would stop this from
                // happening.
                if (!AbilityAction.hasHit)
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
