using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "MoveAroundSpawnAbilityActionModifierSo", menuName = "Ability/Modifiers/MoveAroundSpawnAbilityActionModifierSo")]
    public class MoveAroundSpawnAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new MoveAroundSpawnAbilityActionModifier(this, abilityAction);
        }
        
        private class MoveAroundSpawnAbilityActionModifier : AbilityActionModifier
        {
            public MoveAroundSpawnAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                float speed = AbilityAction.Ability.GetSpeed();
                // The angular speed is the ability speed times the projectile speed stat. For
                // example, 120 multiplied by 1.5 gives 180 degrees per second.
                speed *= (float)AbilityAction.Ability.DamageInstance.ProjectileSpeedStat.valueWithoutBase;

                float deltaAngle = Time.deltaTime * speed;

                Quaternion rotation = Quaternion.Euler(0f, 0f, deltaAngle);

                // Rotating offsetDirection around Z by the frame's angle advances the orbit.
                // Normalizing keeps its length at one.
                AbilityAction.offsetDirection = (rotation * AbilityAction.offsetDirection).normalized;
                
                AbilityAction.MyTransform.rotation = RotateAction();
            }

            public override void Reset()
            {
            }
            
            private Quaternion RotateAction()
            {
                // The facing follows offsetDirection, so the sprite always points away from the
                // centre of the orbit.
                return Quaternion.AngleAxis(Mathf.Atan2(AbilityAction.offsetDirection.y, AbilityAction.offsetDirection.x) * Mathf.Rad2Deg + AbilityAction.rotationZOffset, Vector3.forward);
            }
        }
    }
}
