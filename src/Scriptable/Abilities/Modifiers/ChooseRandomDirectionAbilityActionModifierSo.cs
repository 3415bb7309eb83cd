using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "ChooseRandomDirectionAbilityActionModifierSo", menuName = "Ability/Modifiers/ChooseRandomDirectionAbilityActionModifierSo")]
    public class ChooseRandomDirectionAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new ChooseRandomDirectionAbilityActionModifier(this, abilityAction);
        }
        
        private class ChooseRandomDirectionAbilityActionModifier : AbilityActionModifier
        {
            public ChooseRandomDirectionAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // The direction is only chosen while it is still zero, so one random heading is
                // picked and kept for the life of the action.
                if (AbilityAction.direction == Vector3.zero)
                {
                    // insideUnitCircle can return a very short vector. Normalizing it gives the
                    // direction unit length, so every heading moves at the same speed.
                    AbilityAction.direction = Random.insideUnitCircle.normalized;
                    AbilityAction.MyTransform.rotation = RotateAction();
                    // The destination is five units along the direction measured from the
                    // projectile's current position. For example, direction (0.6,0.8) gives an
                    // offset of (3,4).
                    AbilityAction.destination = AbilityAction.MyTransform.position + AbilityAction.direction * 5;
                }
            }

            public override void Reset()
            {
            }

            private Quaternion RotateAction()
            {
                return Quaternion.AngleAxis(Mathf.Atan2(AbilityAction.direction.y, AbilityAction.direction.x) * Mathf.Rad2Deg + AbilityAction.rotationZOffset, Vector3.forward);
            }
        }
    }
}
