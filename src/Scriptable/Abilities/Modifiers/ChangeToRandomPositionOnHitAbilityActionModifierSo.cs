using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "ChangeToRandomPositionOnHitAbilityActionModifierSo", menuName = "Ability/Modifiers/ChangeToRandomPositionOnHitAbilityActionModifierSo", order = 0)]
    public class ChangeToRandomPositionOnHitAbilityActionModifierSo : AbilityActionModifierSo
    {
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new ChangeToRandomPositionOnHitAbilityActionModifier(this, abilityAction);
        }

        private class ChangeToRandomPositionOnHitAbilityActionModifier : AbilityActionModifier
        {
            public ChangeToRandomPositionOnHitAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
                
            }
            
            public override void Update()
            {
                // Acts once for each hit: the flag is cleared before the new heading is set.
                if (!AbilityAction.hasHit) return;
                AbilityAction.hasHit = false;
                // normalized gives unit length, so destination below is 5 units along it; a zero
                // vector from insideUnitCircle stays zero.
                AbilityAction.direction = Random.insideUnitCircle.normalized;
                AbilityAction.MyTransform.rotation = RotateAction();
                AbilityAction.destination = (Vector2)AbilityAction.MyTransform.position + (Vector2)AbilityAction.direction * 5;
            }
            
            private Quaternion RotateAction()
            {
                // Turns the heading into a Z-axis angle plus the action's sprite offset: direction
                // (0, 1) with offset 0 gives 90 degrees.
                return Quaternion.AngleAxis(Mathf.Atan2(AbilityAction.direction.y, AbilityAction.direction.x) * Mathf.Rad2Deg + AbilityAction.rotationZOffset, Vector3.forward);
            }
            public override void Reset()
            {
                
            }
            
        }
    }
}
