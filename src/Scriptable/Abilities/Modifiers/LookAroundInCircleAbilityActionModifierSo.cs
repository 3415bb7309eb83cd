using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "LookAroundInCircleAbilityActionModifierSo", menuName = "Ability/Modifiers/LookAroundInCircleAbilityActionModifierSo")]
    public class LookAroundInCircleAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new LookAroundInCircleAbilityActionModifier(this, abilityAction);
        }
        
        private class LookAroundInCircleAbilityActionModifier : AbilityActionModifier
        {
            public LookAroundInCircleAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                float speed = AbilityAction.Ability.GetSpeed();
                // The angular speed is the ability speed multiplied by the projectile speed stat,
                // in degrees per second. For example, 90 multiplied by 2 gives 180 degrees per
                // second.
                speed *= (float)AbilityAction.Ability.DamageInstance.ProjectileSpeedStat.valueWithoutBase;

                float deltaAngle = Time.deltaTime * speed;

                Quaternion rotation = Quaternion.Euler(0f, 0f, deltaAngle);

                // Normalizing after each step keeps floating-point drift from slowly changing the
                // length of offsetDirection.
                AbilityAction.offsetDirection = (rotation * AbilityAction.offsetDirection).normalized;
                
                AbilityAction.MyTransform.rotation = RotateAction();
            }

            public override void Reset()
            {
            }
            
            private Quaternion RotateAction()
            {
                // The facing follows offsetDirection rather than direction, so the sprite points
                // outward from the centre it circles.
                return Quaternion.AngleAxis(Mathf.Atan2(AbilityAction.offsetDirection.y, AbilityAction.offsetDirection.x) * Mathf.Rad2Deg + AbilityAction.rotationZOffset, Vector3.forward);
            }
        }
    }
}
