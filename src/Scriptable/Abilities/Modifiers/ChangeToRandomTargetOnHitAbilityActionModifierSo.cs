using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "ChangeToRandomTargetOnHitAbilityActionModifierSo", menuName = "Ability/Modifiers/ChangeToRandomTargetOnHitAbilityActionModifierSo")]
    public class ChangeToRandomTargetOnHitAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new ChangeToRandomTargetOnHitAbilityActionModifier(this, abilityAction);
        }
        
        private class ChangeToRandomTargetOnHitAbilityActionModifier : AbilityActionModifier
        {
            public ChangeToRandomTargetOnHitAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                if (!AbilityAction.hasHit)
                {
                    return;
                }
                
                // Clearing the hit flag stops the next frame from retargeting again. It also lets
                // a later hit trigger a fresh switch.
                AbilityAction.hasHit = false;
                int randomIndex = AbilityAction.UnitSelf.GetRandomTargetIndex();

                // Both the direction and the destination use the same random index, so the
                // projectile turns toward exactly the target it will then travel to.
                AbilityAction.direction = (AbilityAction.UnitSelf.RandomTargetAt(randomIndex) - AbilityAction.MyTransform.position).normalized;
                AbilityAction.MyTransform.rotation = RotateAction();
                AbilityAction.destination = AbilityAction.UnitSelf.RandomTargetAt(randomIndex);
            }

            private Quaternion RotateAction()
            {
                // Atan2 gives the heading in radians. Converted to degrees and shifted by
                // rotationZOffset, it lines the sprite's art up with its travel direction. For
                // example, direction (0,1) gives 90 degrees plus the offset.
                return Quaternion.AngleAxis(Mathf.Atan2(AbilityAction.direction.y, AbilityAction.direction.x) * Mathf.Rad2Deg + AbilityAction.rotationZOffset, Vector3.forward);
            }

            public override void Reset()
            {
            }
        }
    }
}
