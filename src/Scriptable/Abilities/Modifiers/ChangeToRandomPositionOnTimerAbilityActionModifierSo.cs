using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "ChangeToRandomPositionOnTimerAbilityActionModifierSo", menuName = "Ability/Modifiers/ChangeToRandomPositionOnTimerAbilityActionModifierSo", order = 0)]
    public class ChangeToRandomPositionOnTimerAbilityActionModifierSo : AbilityActionModifierSo
    {
        [field: SerializeField] public float Timer { get; private set; }
        
        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new ChangeToRandomPositionOnTimerAbilityActionModifier(this, abilityAction);
        }

        private class ChangeToRandomPositionOnTimerAbilityActionModifier : AbilityActionModifier
        {
            private float _timer;
            private float _timerCooldown;
            
            
            public ChangeToRandomPositionOnTimerAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
                // The period is read once from the asset, so editing Timer later does not change
                // modifiers already made.
                _timerCooldown = _timer = ((ChangeToRandomPositionOnTimerAbilityActionModifierSo)actionModifierSo).Timer;
            }
            
            public override void Update()
            {
                // The first change comes a full Timer period after creation.
                _timerCooldown -= Time.deltaTime;
                if (_timerCooldown > 0) return;
                // Reset to the full period instead of carrying the overshoot, so a 0.5 second
                // timer drifts later by up to a frame each cycle.
                _timerCooldown = _timer;
                // A new unit heading in a random direction; destination is 5 units along it from the current position.
                AbilityAction.direction = Random.insideUnitCircle.normalized;
                AbilityAction.MyTransform.rotation = RotateAction();
                AbilityAction.destination = (Vector2)AbilityAction.MyTransform.position + (Vector2)AbilityAction.direction * 5;
            }
            
            private Quaternion RotateAction()
            {
                return Quaternion.AngleAxis(Mathf.Atan2(AbilityAction.direction.y, AbilityAction.direction.x) * Mathf.Rad2Deg + AbilityAction.rotationZOffset, Vector3.forward);
            }
            public override void Reset()
            {
                
            }
        }
    }
}
