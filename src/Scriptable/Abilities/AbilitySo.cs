using System;
using System.Collections.Generic;
using _ValsaDex.Scripts.Ability;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities
{
    [Serializable]
    public class StatSo
    {
        public string StatDescription;
        public string StatId;
        public float StatValue;

        /// <summary>
        /// Each # in StatId is replaced by the value rounded with thousands separators: 1234.5
        /// under "# damage" gives "1,235 damage" in an en-US culture.
        /// </summary>
        public string GetTooltipInfo()
        {
            if (StatId.Contains("#"))
            {
                return StatId.Replace("#", StatValue.ToString("n0"));
            }
            return StatId;
        }
    }
    
    /// <summary>
    /// Asset for an ability; subclasses decide which runtime Ability is built.
    /// </summary>
    public abstract class AbilitySo : ScriptableObject
    {
        [field: SerializeField] public string AbilityID { get; private set; }
        [field: SerializeField] public string AbilityName { get; private set; }
        [field: SerializeField, TextArea] public string AbilityDescription { get; private set; }
        [field: SerializeField] public Sprite Icon { get; private set; }
        [field: SerializeField] public AbilityAction AbilityPrefab { get; private set; }
        [field: SerializeField] public AbilityInfo AbilityInfo { get; private set; }
        [field: SerializeField] public string[] Tags { get; private set; }
        [field: SerializeField] public List<AbilityActionModifierSo> ActionModifierSos { get; private set; }
        [field: SerializeField] public Color Color { get; private set; } = Color.white;
        
        public virtual Ability.Ability GetAbility()
        {
            return CreateAbility(this);   
        }
        
        protected abstract Ability.Ability CreateAbility(AbilitySo abilitySo);
    }
}
