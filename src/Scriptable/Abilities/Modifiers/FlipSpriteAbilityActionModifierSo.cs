using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities.Modifiers
{
    [CreateAssetMenu(fileName = "FlipSpriteAbilityActionModifierSo", menuName = "Ability/Modifiers/FlipSpriteAbilityActionModifierSo")]
    public class FlipSpriteAbilityActionModifierSo : AbilityActionModifierSo
    {
        public Vector3 offset;

        protected override AbilityActionModifier CreateAbilityActionModifier(AbilityAction abilityAction)
        {
            return new FlipSpriteAbilityActionModifier(this, abilityAction);
        }
        
        private class FlipSpriteAbilityActionModifier : AbilityActionModifier
        {
            private bool _flipped;

            public FlipSpriteAbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction) : base(actionModifierSo, abilityAction)
            {
            }

            public override void Update()
            {
                // _flipped makes FlipSprites run once per activation. Reset clears the flag so a
                // reused object flips again.
                if (_flipped)
                {
                    return;
                }

                _flipped = true;
                AbilityAction.FlipSprites();
            }

            public override void Reset()
            {
                _flipped = false;
            }
        }
    }
}
