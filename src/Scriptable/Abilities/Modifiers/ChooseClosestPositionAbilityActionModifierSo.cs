using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "ChooseClosestPositionAbilityActionModifierSo", menuName = "Ability/Modifiers/ChooseClosestPositionAbilityActionModifierSo")]
    public class ChooseClosestPositionAbilityActionModifierSo : AbilityActionModifierSo
    {
        [field: SerializeField] public bool FreezeRotation { get; private set; }

        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new ChooseClosestPositionAbilityActionModifier(this, abilityAction);
        }
        
        private class ChooseClosestPositionAbilityActionModifier : AbilityActionModifier
        {
            public ChooseClosestPositionAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // A zero direction means no aim has been set yet. The closest target is captured
                // once and then kept, so the projectile does not chase a different closest unit on
                // later frames.
                if (AbilityAction.direction == Vector3.zero)
                {
                    AbilityAction.direction = (AbilityAction.UnitSelf.ClosestTarget - AbilityAction.MyTransform.position).normalized;
                    AbilityAction.destination = AbilityAction.UnitSelf.ClosestTarget;
                    AbilityAction.targetUnit = AbilityAction.UnitSelf.ClosestTargetUnit;

                    // When FreezeRotation is set, the transform keeps its spawn rotation even
                    // though the direction and destination are still updated.
                    if (!((ChooseClosestPositionAbilityActionModifierSo)ActionModifierSo).FreezeRotation)
                    {
                        AbilityAction.MyTransform.rotation = RotateAction();
                    }
                }
            }

            public override void Reset()
            {
            }

            private Quaternion RotateAction()
            {
                // The heading in degrees plus rotationZOffset. For example, direction (-1,0) gives
                // 180 degrees plus the offset.
                return Quaternion.AngleAxis(Mathf.Atan2(AbilityAction.direction.y, AbilityAction.direction.x) * Mathf.Rad2Deg + AbilityAction.rotationZOffset, Vector3.forward);
            }
        }
    }
}
