using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "DamageSingleInstanceAbilityActionModifierSo", menuName = "Ability/Modifiers/DamageSingleInstanceAbilityActionModifierSo")]
    public class DamageSingleInstanceAbilityActionModifierSo : AbilityActionModifierSo
    {
        [field: SerializeField] public bool DelayedStart { get; private set; }
        
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new DamageSingleInstanceAbilityActionModifier(this, abilityAction);
        }

        private class DamageSingleInstanceAbilityActionModifier : AbilityActionModifier
        {
            public DamageSingleInstanceAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // Once hasHit is set, no more attempts are made. Damage keeps being tried every
                // frame until a hit succeeds.
                if (AbilityAction.hasHit)
                {
                    return;
                }
                
                // With DelayedStart set, no attempt is made until canDamage becomes true.
                if (((DamageSingleInstanceAbilityActionModifierSo)ActionModifierSo).DelayedStart && !AbilityAction.canDamage)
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
