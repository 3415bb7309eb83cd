using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "DeactivateOnTimeAbilityActionModifierSo", menuName = "Ability/Modifiers/DeactivateOnTimeAbilityActionModifierSo")]
    public class DeactivateOnTimeAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new DeactivateOnTimeAbilityActionModifier(this, abilityAction);
        }
        
        private class DeactivateOnTimeAbilityActionModifier : AbilityActionModifier
        {
            public DeactivateOnTimeAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // Time alive is counted here, so timeAlive only advances while this modifier is
                // attached.
                AbilityAction.timeAlive += Time.deltaTime;
                double maxTimeAlive = AbilityAction.Ability.GetMaxTimeAlive();
                
                // For example, with a maximum of 2 seconds at 60 frames per second, the object
                // switches off after about 120 updates.
                if (AbilityAction.timeAlive >= maxTimeAlive)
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
