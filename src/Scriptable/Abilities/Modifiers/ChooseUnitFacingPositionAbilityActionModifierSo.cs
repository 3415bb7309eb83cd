using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "ChooseUnitFacingPositionAbilityActionModifierSo", menuName = "Ability/Modifiers/ChooseUnitFacingPositionAbilityActionModifierSo")]
    public class ChooseUnitFacingPositionAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new ChooseUnitFacingPositionAbilityActionModifier(this, abilityAction);
        }
        
        private class ChooseUnitFacingPositionAbilityActionModifier : AbilityActionModifier
        {
            public ChooseUnitFacingPositionAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // The horizontal direction is taken from the caster's sprite flip only once, while
                // the direction is unset. It never changes the rotation or the destination.
                if (AbilityAction.direction == Vector3.zero)
                {
                    // With flipX set, the caster faces left, so the projectile travels along
                    // negative X. Otherwise it travels along positive X.
                    if (AbilityAction.UnitSelf.Visualisation.SpriteRenderer.flipX)
                    {
                        AbilityAction.direction = new Vector3(-1, 0, 0);
                    }
                    else
                    {
                        AbilityAction.direction = new Vector3(1, 0, 0);
                    }
                }
            }

            public override void Reset()
            {
            }
        }
    }
}
