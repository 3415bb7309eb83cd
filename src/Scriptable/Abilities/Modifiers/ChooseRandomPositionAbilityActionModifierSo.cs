using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "ChooseRandomPositionAbilityActionModifierSo", menuName = "Ability/Modifiers/ChooseRandomPositionAbilityActionModifierSo")]
    public class ChooseRandomPositionAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new ChooseRandomPositionAbilityActionModifier(this, abilityAction);
        }
        
        private class ChooseRandomPositionAbilityActionModifier : AbilityActionModifier
        {
            public ChooseRandomPositionAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // The target is picked only once, while the direction is still unset. Later frames
                // keep that choice.
                if (AbilityAction.direction == Vector3.zero)
                {
                    int randomIndex = AbilityAction.UnitSelf.GetRandomTargetIndex();

                    // A single random index feeds both the direction and the destination, so they
                    // point at the same target.
                    AbilityAction.direction = (AbilityAction.UnitSelf.RandomTargetAt(randomIndex) - AbilityAction.MyTransform.position).normalized;
                    AbilityAction.MyTransform.rotation = RotateAction();
                    AbilityAction.destination = AbilityAction.UnitSelf.RandomTargetAt(randomIndex);
                }
            }

            public override void Reset()
            {
            }
            
            private Quaternion RotateAction()
            {
                // The heading angle in degrees plus rotationZOffset sets the sprite's facing on
                // the Z axis.
                return Quaternion.AngleAxis(Mathf.Atan2(AbilityAction.direction.y, AbilityAction.direction.x) * Mathf.Rad2Deg + AbilityAction.rotationZOffset, Vector3.forward);
            }
        }
    }
}
