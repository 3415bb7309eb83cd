using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "DamageOverTimeAbilityActionModifierSo", menuName = "Ability/Modifiers/DamageOverTimeAbilityActionModifierSo")]
    public class DamageOverTimeAbilityActionModifierSo : AbilityActionModifierSo
    {
        [field: SerializeField] public bool DelayedStart { get; private set; }
        
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new DamageOverTimeAbilityActionModifier(this, abilityAction);
        }

        private class DamageOverTimeAbilityActionModifier : AbilityActionModifier
        {
            private float _minDelay;

            public DamageOverTimeAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                if (((DamageOverTimeAbilityActionModifierSo)ActionModifierSo).DelayedStart && !AbilityAction.canDamage)
                {
                    return;
                }
                
                // Reset sets the delay to zero, so the first tick lands at once. After that, ticks
                // come every 0.3 seconds whether or not they hit.
                _minDelay -= Time.deltaTime;
                if (_minDelay > 0)
                {
                    return;
                }

                // The timer is reset to 0.3 seconds instead of reduced by that amount, so any time
                // left over from a long frame is lost.
                _minDelay = 0.3f;
                AbilityAction.TryToDealDamage();
            }
            
            public override void Reset()
            {
                _minDelay = 0;
            }
        }
    }
}
