using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Interfaces;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Components;
using UnityEngine;

namespace _ValsaDex.Scripts.Ability
{
    /// <summary>
    /// Pooled hit zone for one ability: tracks opposing units inside its trigger and hits each of
    /// them HitCount times per activation.
    /// </summary>
    public class AbilityAction : MonoBehaviour, ITick
    {
        public UnitComponentManager UnitSelf { get; private set; }
        public Ability Ability => _ability;
        public Transform MyTransform { get; private set; }
        public Vector3 UnitCenter => MyTransform.position + UnitSelf.UnitSo.ColliderCenter;

        [SerializeField] private bool ignoreFlip;

        [SerializeField] private bool flipOrientation;

        public float rotationZOffset = 0;


        [HideInInspector] public float distanceTraveled = 0;
        [HideInInspector] public float timeAlive;

        /// The original spawn transform that created this gameobject
        [HideInInspector] public Transform spawnTransform;
        [HideInInspector] public Vector3 offsetDirection;
        [HideInInspector] public List<UnitComponentManager> alreadyHitUnits = new List<UnitComponentManager>();
        [HideInInspector] public List<UnitComponentManager> insideCollider = new List<UnitComponentManager>();
        [HideInInspector] public List<UnitComponentManager> unitsAlive = new List<UnitComponentManager>();
        [HideInInspector] public List<UnitComponentManager> unitDead = new List<UnitComponentManager>();
        [HideInInspector] public List<UnitComponentManager> deadUnits = new List<UnitComponentManager>();

        [HideInInspector] public float distance;
        [HideInInspector] public Vector3 direction;

        [HideInInspector] public Vector3 destination;
        [HideInInspector] public bool hasReachedDestination;
        [HideInInspector] public bool isActive;
        [HideInInspector] public bool hasHit;
        [HideInInspector] public bool animationHasEnded;
        [HideInInspector] public bool canDamage;

        [HideInInspector] public UnitComponentManager targetUnit;

        private SpriteRenderer _spriteRenderer;
        private Ability _ability;
        private Damage _damage;
        private List<AbilityActionModifier> _abilityActionModifiers = new List<AbilityActionModifier>();
        private bool _lastPlayerFlipX;

        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            MyTransform = transform;
        }

        public void Tick()
        {
            foreach (var abilityActionModifier in _abilityActionModifiers)
            {
                abilityActionModifier.Update();
            }
        }

        private void OnDisable()
        {
            // ReferenceEquals skips Unity's overloaded null check, so this only tests whether Init
            // was ever called.
            if (!ReferenceEquals(UnitSelf, null))
                UnitSelf.AbilityManager.TrackAbility(this, toAdd: false);
        }

        private void OnTriggerEnter2D(Collider2D col)
        {
            if (!OpposingTeamTag(col))
                return;

            if (!col.TryGetComponent(out UnitComponentManager unitComponentManager))
                return;

            if (unitComponentManager.skip)
                return;

            // Unity can raise a trigger enter more than once for the same unit, for example when
            // it has several colliders. The check stops a unit from being hit twice per pass.
            if (insideCollider.Contains(unitComponentManager))
                return;

            insideCollider.Add(unitComponentManager);
        }

        private void OnUnitDeath(UnitComponentManager unit)
        {
            unitDead.Add(unit);
        }

        private void OnTriggerExit2D(Collider2D col)
        {
            if (!col.transform.gameObject.TryGetComponent(out UnitComponentManager unitComponentManager))
                return;

            insideCollider.Remove(unitComponentManager);
        }

        private bool OpposingTeamTag(Collider2D other)
        {
            // Any caster tagged neither TeamA nor TeamB treats every collider as friendly and
            // never tracks anyone.
            if (UnitSelf.CompareTag("TeamA"))
            {
                if (other.CompareTag("TeamB"))
                {
                    return true;
                }
            }
            else if (UnitSelf.CompareTag("TeamB"))
            {
                if (other.CompareTag("TeamA"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a new modifier for each entry in the ability's list; Clear stops them piling up
        /// when the object is initialised again.
        /// </summary>
        public void Init(UnitComponentManager unitSelf, ref Ability ability)
        {
            UnitSelf = unitSelf;
            _ability = ability;

            _abilityActionModifiers.Clear();

            foreach (var actionModifierSo in Ability.AbilityActionModifierSo)
            {
                _abilityActionModifiers.Add(actionModifierSo.GetAbilityActionModifier(this));
            }
        }

        public void Init(UnitComponentManager unitSelf)
        {
            UnitSelf = unitSelf;
            _damage = new Damage(UnitSelf, ref _ability);
        }

        public void UpdateDamage(int worldId)
        {
            _damage.Update(UnitSelf, ref _ability, worldId);
        }

        public void Reset(ref Damage damage)
        {
            UnitSelf.AbilityManager.TrackAbility(this, toAdd: true);

            _spriteRenderer.enabled = UnitSelf.AbilityManager.Show;
            var color = _spriteRenderer.color;
            _spriteRenderer.color = new Color(color.r, color.g, color.b, UnitSelf.AbilityManager.AbilityAlpha);

            // The scale goes back to 1 before the multipliers are applied, so they never stack
            // across reuses of this pooled object.
            MyTransform.position = UnitSelf.transform.position;
            MyTransform.localScale = new Vector3(1, 1, 1);
            spawnTransform = UnitSelf.MyTransform;
            distanceTraveled = 0;
            timeAlive = 0;
            direction = Vector3.zero;
            destination = new Vector3(0f, 100f, 0f);
            hasReachedDestination = false;
            hasHit = false;
            animationHasEnded = false;
            alreadyHitUnits.Clear();
            insideCollider.Clear();
            isActive = false;
            canDamage = false;

            foreach (var actionModifier in _abilityActionModifiers)
            {
                actionModifier.Reset();
            }

            // The damage passed in replaces the one made by Init(unitSelf), and the area stat is
            // read from it.
            _damage = damage;

            // Apply size modifier
            var area = (float)_damage.AreaEffectStat.valueWithoutBase;
            // Area is capped at 2, and a zero area keeps scale 1 instead of shrinking the zone to
            // nothing. The formula reduces to area itself: 1.4 gives 1.4, and 3 is capped to 2.
            area = Mathf.Min(2f, area);
            if (area != 0)
            {
                var baseScale = 1f;
                float newScale = baseScale * (1 + (area - 1));
                MyTransform.localScale = new Vector3(newScale, newScale,1);
            }

            // Scale based on rarity
            float rarityModifier = 1f;
            switch (_ability.AbilityItem.rarity)
            {
                case Rarity.Magic:
                    rarityModifier = 1.1f;
                    break;
                case Rarity.Rare:
                    rarityModifier = 1.3f;
                    break;
                case Rarity.Epic:
                    rarityModifier = 1.5f;
                    break;
                case Rarity.Legendary:
                    rarityModifier = 1.7f;
                    break;
                case Rarity.Unique:
                    rarityModifier = 2f;
                    break;
            }

            // Rarity multiplies whatever the area step left, so area 1.5 on an Epic item gives 1.5
            // × 1.5 = 2.25.
            if (rarityModifier > 1f)
            {
                // Apply the rarity scale multiplier
                float finalX = MyTransform.localScale.x * rarityModifier;
                float finalY = MyTransform.localScale.y * rarityModifier;
                MyTransform.localScale = new Vector3(finalX, finalY, 1);
            }

            // Apply unit scale if larger than 1
            if (UnitSelf.MyTransform.localScale.x > 1f)
            {
                float unitScale = UnitSelf.MyTransform.localScale.x;
                float finalX = MyTransform.localScale.x * unitScale;
                float finalY = MyTransform.localScale.y * unitScale;
                MyTransform.localScale = new Vector3(finalX, finalY, 1);
            }

            // Flipping has to come last: it sets the sign of x on the scale built above, and the
            // steps above read x without taking its absolute value.
            FlipSprites();
            gameObject.SetActive(true);
        }

        public void FlipSprites()
        {
            if (ignoreFlip)
                return;

            // A flipped caster sprite gives positive x and an unflipped one gives negative x. Only
            // the sign changes, so the size is kept.
            if (UnitSelf.Visualisation.SpriteRenderer.flipX)
            {
                var mtlocalScale = MyTransform.localScale;
                var x = mtlocalScale.x;
                var y = mtlocalScale.y;
                var z = mtlocalScale.z;
                mtlocalScale = new Vector3(Math.Abs(x), y, z);
                MyTransform.localScale = mtlocalScale;
            }
            else
            {
                var mtlocalScale = MyTransform.localScale;
                var x = mtlocalScale.x;
                var y = mtlocalScale.y;
                var z = mtlocalScale.z;
                mtlocalScale = new Vector3(-Math.Abs(x), y, z);
                MyTransform.localScale = mtlocalScale;
            }
        }

        public void OnAbilityActivation()
        {
            TryToDealDamage();
        }

        public void OnAbilityEnd()
        {
            animationHasEnded = true;
        }

        public void OnDelayDamageStart()
        {
            canDamage = true;
        }

        public void OnDelayDamageEnd()
        {
            canDamage = false;
        }

        public void TryToDealDamageToPlayer(UnitComponentManager playerUnit, float gameTime)
        {
            // GameTime is taken from the gameTime argument.
            _damage.GameTime = gameTime;
            _damage.IsBoss = UnitSelf.isBoss;
            for (var i = 0; i < _damage.HitCount; i++)
            {
                playerUnit.Damageable.TryToDealDamage(_damage);
            }
        }

        public void TryToDealDamage()
        {
            // Units killed earlier through OnUnitDeath are dropped before hitting, so a dead unit
            // that never raised a trigger exit is not hit again.
            deadUnits.Clear();
            foreach (var unit in unitDead)
            {
                insideCollider.Remove(unit);
            }

            unitDead.Clear();
            // Iterate a copy, because dealing damage can raise trigger or death callbacks that
            // change insideCollider during the loop.
            unitsAlive = insideCollider.ToList();

            foreach (var unit in unitsAlive)
            {
                if (unit.skip)
                    continue;

                for (var i = 0; i < _damage.HitCount; i++)
                {
                    var unitDied = unit.Damageable.TryToDealDamage(_damage);
                    hasHit = true;

                    if (unitDied)
                    {
                        // A unit can report death on several of its HitCount hits; it is listed
                        // only once, though the remaining hits are still attempted.
                        if (deadUnits.Contains(unit))
                            continue;

                        deadUnits.Add(unit);
                    }
                }
            }

            // Units killed in this pass leave the zone here, after the loop, so the list being
            // iterated is never changed mid-loop.
            foreach (var unit in deadUnits)
            {
                insideCollider.Remove(unit);
            }
        }
    }
}
