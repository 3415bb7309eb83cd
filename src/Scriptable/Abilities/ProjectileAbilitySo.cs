using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Managers;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Abilities
{
    [CreateAssetMenu(fileName = "ProjectileAbilitySo", menuName = "Ability/ProjectileAbilitySo", order = 0)]
    public class ProjectileAbilitySo : AbilitySo
    {
        [field: SerializeField] public float Range { get; private set; }
        [field: SerializeField] public float Speed { get; private set; }

        protected override Ability.Ability CreateAbility(AbilitySo abilitySo)
        {
            return new ProjectileAbility(abilitySo);
        }
    }
    
    /// <summary>
    /// Fires one projectile per trigger, plus the extra projectile stat when the ability is tagged
    /// projectile, and spaces the shots over several ticks.
    /// </summary>
    public class ProjectileAbility : Ability.Ability
    {
        /// <summary>
        /// Multiple Projectile
        /// </summary>
        private int _triggerAbilityCountToGo;
        private bool _triggerAbility;
        
        private Ability.Ability _ability;
        /// <summary>
        /// The first shot waits 0.3 seconds at most; later shots in a burst wait 0.2.
        /// </summary>
        private float _inBetweenTriggerCooldown = 0.3f;
        
        private int _triggerAbilityCount = 1;
        
        private bool _canRunAbility = true;
        
        List<AbilityAction> activeAbilityGameObjects = new();
        List<AbilityAction> inactiveAbilityGameObjects = new();

        public ProjectileAbility(AbilitySo abilitySo) : base(abilitySo)
        {
            _ability = this;
            AbilityGameObjects = new();
            
            foreach (var item in abilitySo.AbilityInfo.StatSos)
            {
                AbilityStat abilityStat = new()
                {
                    displayId = item.GetTooltipInfo(),
                    format = "#",
                    id = item.StatId,
                    value = item.StatValue
                };
                
                AbilityStats.Add(abilityStat);
            }
        }

        protected override void TriggerAbility(UnitComponentManager abilityManagerUnitSelf)
        {
            _sourceTransform = abilityManagerUnitSelf.MyTransform;
            
            // The first inactive pooled action is reused and the method returns, so a new action
            // is made only when none is free.
            inactiveAbilityGameObjects = AbilityGameObjects.Where(x => !x.gameObject.activeSelf).ToList();
            foreach (var item in inactiveAbilityGameObjects)
            {
                item.gameObject.layer = _sourceTransform.gameObject.layer;
                Ability.Ability reusedOwner = this;
                item.Init(abilityManagerUnitSelf, ref reusedOwner);
                // Unparenting lets the projectile move in world space, apart from the caster.
                item.transform.parent = null;
                UpdateDamage(abilityManagerUnitSelf);
                item.Reset(ref Damage);
                return;
            }
            
            AbilityAction action = InstantiateAbility();
            Ability.Ability owner = this;
            action.Init(abilityManagerUnitSelf, ref owner);
            action.transform.parent = null;
            UpdateDamage(abilityManagerUnitSelf);
            action.Reset(ref Damage);
            AbilityGameObjects.Add(action);
        }
        
        public override void Run(AbilityManager abilityManager)
        {
            // A new run is refused until every queued shot of the current burst has fired.
            if(!_canRunAbility) return;
            _canRunAbility = false;
            
            _triggerAbilityCount = 1;
            UpdateDamage(abilityManager.UnitSelf);
            base.Run(abilityManager);
            // The extra projectile value is cut to an int: 2.7 gives 2 more shots, 3 in all.
            if (Damage.AdditionalProjStat.value > 0 && Tags.Contains("projectile"))
            {
                _triggerAbilityCount += (int)Damage.AdditionalProjStat.value;
            }
            
            // The shot count is handed to Tick on the next tick.
            _triggerAbility = true;
        }

        public override void UpdateDamage(UnitComponentManager abilityManagerUnitSelf)
        {
            if (Damage == null)
            {
                // The first call creates the Damage; later calls update it in place, so actions
                // reset with ref Damage get the current instance.
                Damage = new Damage(abilityManagerUnitSelf, ref _ability);
            }
            else
            {
                Damage.Update(abilityManagerUnitSelf, ref _ability, 1);
            }
            
            ResetCooldown();
        }

        public override void DisableAbilities()
        {
            activeAbilityGameObjects = AbilityGameObjects.Where(x=> x.gameObject.activeSelf).ToList();
            foreach (var item in activeAbilityGameObjects)
            {
                item.gameObject.SetActive(false);
            }
        }

        public override void Tick(AbilityManager abilityManager)
        {
            activeAbilityGameObjects = AbilityGameObjects.Where(x=> x.gameObject.activeSelf).ToList();
            foreach (var item in activeAbilityGameObjects)
            {
                if(item.gameObject.activeSelf) item.Tick();
            }
            
            if (_triggerAbility)
            {
                _triggerAbility = false;
                _triggerAbilityCountToGo = _triggerAbilityCount;
            }

            // The cooldown keeps dropping while idle, so the first shot of a new burst can fire on
            // its first tick.
            _inBetweenTriggerCooldown -= Time.deltaTime;
            if (_triggerAbilityCountToGo > 0 && _inBetweenTriggerCooldown <= 0)
            {
                TriggerAbility(abilityManager.UnitSelf);
                _inBetweenTriggerCooldown = 0.2f;
                _triggerAbilityCountToGo -= 1;
            }

            // Frees Run only once the request has been taken and the queue is empty.
            if (!_canRunAbility && !_triggerAbility && _triggerAbilityCountToGo <= 0)
            {
                _canRunAbility = true;
            }
        }
        
        /// <summary>
        /// Unlike Run, this skips the _canRunAbility gate and never sets it.
        /// </summary>
        public override void ForceRun(AbilityManager abilityManager)
        {
            _triggerAbilityCount = 1;
            UpdateDamage(abilityManager.UnitSelf);
            base.Run(abilityManager);
            if (Damage.AdditionalProjStat.value > 0 && Tags.Contains("projectile"))
            {
                _triggerAbilityCount += (int)Damage.AdditionalProjStat.value;
            }
            
            _triggerAbility = true;
        }
        
        public override void ForceTick(AbilityManager abilityManager)
        {
            activeAbilityGameObjects = AbilityGameObjects.Where(x=> x.gameObject.activeSelf).ToList();
            foreach (var item in activeAbilityGameObjects)
            {
                item.Tick();
            }
            
            if (_triggerAbility)
            {
                _triggerAbility = false;
                _triggerAbilityCountToGo = _triggerAbilityCount;
            }
            
            // Fires every queued shot at once without using the cooldown; _triggerAbilityCountToGo
            // is then emptied.
            for (int i = 0; i < _triggerAbilityCountToGo; i++)
            {
                TriggerAbility(abilityManager.UnitSelf);
            }
            _triggerAbilityCountToGo = 0;
        }
    }
}
