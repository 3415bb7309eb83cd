using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "LookAtTargetAbilityActionModifierSo", menuName = "Ability/Modifiers/LookAtTargetAbilityActionModifierSo")]
    public class LookAtTargetAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new LookAtTargetAbilityActionModifier(this, abilityAction);
        }
        
        private class LookAtTargetAbilityActionModifier : AbilityActionModifier
        {
            public LookAtTargetAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // The direction is recalculated from destination every frame. When the projectile
                // sits exactly on its destination, normalizing gives a zero vector and the angle
                // becomes 0 plus the offset.
                AbilityAction.direction = (AbilityAction.destination - AbilityAction.MyTransform.position).normalized;
                AbilityAction.MyTransform.rotation = RotateAction();
            }

            public override void Reset()
            {
            }
            
            private Quaternion RotateAction()
            {
                // The heading in degrees plus rotationZOffset gives the sprite's Z rotation.
                return Quaternion.AngleAxis(Mathf.Atan2(AbilityAction.direction.y, AbilityAction.direction.x) * Mathf.Rad2Deg + AbilityAction.rotationZOffset, Vector3.forward);
            }
        }
    }
}
