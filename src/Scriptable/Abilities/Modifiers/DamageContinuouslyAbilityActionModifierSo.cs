using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "DamageContinuouslyAbilityActionModifierSo", menuName = "Ability/Modifiers/DamageContinuouslyAbilityActionModifierSo")]
    public class DamageContinuouslyAbilityActionModifierSo : AbilityActionModifierSo
    {
        [field: SerializeField] public bool DelayedStart { get; private set; }
        
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new DamageContinuouslyAbilityActionModifier(this, abilityAction);
        }

        private class DamageContinuouslyAbilityActionModifier : AbilityActionModifier
        {
            /// <summary>
            /// The field starts at 0.1 seconds, so the first damage attempt waits at least that
            /// long after the action starts.
            /// </summary>
            private float _minDelay = 0.1f;

            public DamageContinuouslyAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // With DelayedStart set, the countdown does not run until canDamage becomes true.
                if (((DamageContinuouslyAbilityActionModifierSo)ActionModifierSo).DelayedStart && !AbilityAction.canDamage)
                {
                    return;
                }
                
                _minDelay -= Time.deltaTime;
                if (_minDelay > 0)
                {
                    return;
                }
                
                AbilityAction.TryToDealDamage();

                // A failed attempt leaves the delay at zero or below, so damage is tried again
                // every frame until something is hit.
                if (!AbilityAction.hasHit)
                {
                    return;
                }

                // After a hit, the 0.1 second gap is restored and the hit flag is cleared so the
                // next hit can be detected.
                _minDelay = 0.1f;
                AbilityAction.hasHit = false;
            }

            public override void Reset()
            {
                _minDelay = 0.1f;
            }
        }
    }
}
