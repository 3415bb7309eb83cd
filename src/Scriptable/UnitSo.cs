using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Animations;
using _ValsaDex.Scripts.Scriptable.Components;
using System.Collections.Generic;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable
{
    [CreateAssetMenu(fileName = "UnitSo", menuName = "UnitSo", order = 0)]
    public class UnitSo : ScriptableObject
    {
        [field: SerializeField] public StartingClasses StartingClasses { get; private set; }
        [field: SerializeField] public EnemyType EnemyType { get; private set; }

        [field: SerializeField] public ushort RootNodeID { get; private set; }
        
        [field: SerializeField] public string UnitName { get; private set; }
        [field: SerializeField] public Material FlashMaterial { get; private set; }
        [field: SerializeField] public CustomAnimationSo AnimationSoIdle { get; private set; }
        [field: SerializeField] public CustomAnimationSo AnimationSoRun { get; private set; }

        [field: SerializeField] public AttributeValueSo PlayerLife { get; private set; }
        [field: SerializeField] public AttributeValueSo PlayerES { get; private set; }
        [field: SerializeField] public AttributeValueSo PlayerMana { get; private set; }
        [field: SerializeField] public AttributeValueSo PlayerExp { get; private set; }

        [field: SerializeField] public LootTableSo LootTableSo { get; private set; }

        [field: SerializeField] public List<AbilitySo> AbilitySo { get; private set; }

        [field: SerializeField] public List<ClassUnit> ClassUnits { get; private set; }

        [field: SerializeField] public float UnitRadius { get; private set; } = 0.1f;
        [field: SerializeField] public float UnitAttackRadius { get; private set; } = 0.1f;

        [field: SerializeField] public Vector3 ShadowScale { get; private set; } = Vector3.one;
        /// <summary>
        /// Defaults to one on every axis, not the origin, until SetCollider assigns a center.
        /// </summary>
        [field: SerializeField] public Vector3 ColliderCenter { get; private set; } = Vector3.one;


        /// <summary>
        /// Restores life, mana and energy shield to their initial maxima; experience is left
        /// untouched, so it carries across resets.
        /// </summary>
        public void Reset()
        {
            // Throws if any of these three pool assets is unassigned in the inspector.
            PlayerLife.ResetValue();
            PlayerMana.ResetValue();
            PlayerES.ResetValue();
        }

        /// <summary>
        /// Setters change the asset itself, so the new value is seen by every unit sharing this
        /// asset.
        /// </summary>
        public void SetShadowScale(Vector3 vector3)
        {
            ShadowScale = vector3;
        }

        public void SetCollider(Vector3 center)
        {
            ColliderCenter = center;
        }

        public void SetAttackRadius(float attackRadius) => UnitAttackRadius = attackRadius;

        public void SetUnitRadius(float unitRadius) => UnitRadius = unitRadius;
    }
}
