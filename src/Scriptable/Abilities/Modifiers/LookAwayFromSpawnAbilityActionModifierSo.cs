using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "LookAwayFromSpawnAbilityActionModifierSo", menuName = "Ability/Modifiers/LookAwayFromSpawnAbilityActionModifierSo")]
    public class LookAwayFromSpawnAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new LookAwayFromSpawnAbilityActionModifier(this, abilityAction);
        }
        
        private class LookAwayFromSpawnAbilityActionModifier : AbilityActionModifier
        {
            public LookAwayFromSpawnAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // The vector goes from the caster toward its projectile, and it is recalculated
                // every frame as either one moves.
                AbilityAction.direction = (AbilityAction.MyTransform.position - AbilityAction.UnitSelf.MyTransform.position).normalized;
                AbilityAction.MyTransform.rotation = RotateAction();
            }

            public override void Reset()
            {
            }
            
            private Quaternion RotateAction()
            {
                // The facing angle in degrees plus rotationZOffset.
                return Quaternion.AngleAxis(Mathf.Atan2(AbilityAction.direction.y, AbilityAction.direction.x) * Mathf.Rad2Deg + AbilityAction.rotationZOffset, Vector3.forward);
            }
        }
    }
}
