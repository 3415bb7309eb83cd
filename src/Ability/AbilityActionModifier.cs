using _ValsaDex.Scripts.Scriptable.Abilities;

namespace _ValsaDex.Scripts.Ability
{
    /// <summary>
    /// Per-instance behaviour add-on created from its scriptable object. It is updated on every
    /// AbilityAction tick and reset on every Reset.
    /// </summary>
    public abstract class AbilityActionModifier
    {
        protected AbilityActionModifierSo ActionModifierSo;
        protected AbilityAction AbilityAction;

        protected AbilityActionModifier(AbilityActionModifierSo actionModifierSo, AbilityAction abilityAction)
        {
            ActionModifierSo = actionModifierSo;
            this.AbilityAction = abilityAction;
        }

        public abstract void Update();

        public abstract void Reset();
    }
}
