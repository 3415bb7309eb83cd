using System;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Components;
using _ValsaDex.Scripts.Interfaces;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Animations;
using Unity.Collections;
using Unity.Mathematics;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Owns one unit, player or pooled enemy: it adds the unit's components, ticks them each frame
    /// and revives the unit for reuse.
    /// </summary>
    public class UnitComponentManager : MonoBehaviour, ITick
    {
        public event Action OnRunSetup;
        public event Action OnRefreshPlayerData;
        
        public ClassUnit ActiveClassUnit { get; private set; }
        public GameManager GameManager { get; private set; }

        public float AiType
        {
            get
            {
                return _aiType;
            }
        }

        public RunTracker RunTracker { get; private set; }
        public AbilityController AbilityController { get; private set; }
        public ChallengeController ChallengeController { get; private set; }
        public EquipmentManager EquipmentManager { get; private set; }
        public AbilityManager AbilityManager { get; private set; }
        public StatController StatController { get; private set; }
        public TagController TagController { get; private set; }
        public GameStateSo GameStateSo { get; private set; }
        public Visualisation Visualisation { get; private set; }
        public UnitSo UnitSo { get; private set; }
        public Movement Movement { get; private set; }
        public Damageable Damageable { get; private set; }
        public AbilityAction AbilityAction { get; private set; }
        public Transform MyTransform { get; private set; }
        public Vector3 ClosestTarget { get; private set; }
        public UnitComponentManager ClosestTargetUnit { get; private set; }

        public bool PlayedThisRun { get; private set; }

        public int UnitIndex { get; private set; }

        public bool Challenge { get; private set; }

        public Vector3 AboveUnitPosition
        {
            get { return MyTransform.position + UnitSo.ColliderCenter + UnitSo.ColliderCenter; }
        }

        public Vector3 CenterUnitPosition
        {
            get { return MyTransform.position + UnitSo.ColliderCenter; }
        }

        public bool ImmuneToPhysicalBleed
        {
            get { return UnitSo.EnemyType.HasFlag(EnemyType.Physical) && Challenge; }
        }

        public bool ImmuneToFireIgnite
        {
            get { return UnitSo.EnemyType.HasFlag(EnemyType.Fire) && Challenge; }
        }

        public bool ImmuneToColdChillFreeze
        {
            get { return UnitSo.EnemyType.HasFlag(EnemyType.Cold) && Challenge; }
        }

        public bool ImmuneToLightningShock
        {
            get { return UnitSo.EnemyType.HasFlag(EnemyType.Lightning) && Challenge; }
        }

        public bool ImmuneToChaosPoison
        {
            get { return UnitSo.EnemyType.HasFlag(EnemyType.Chaos) && Challenge; }
        }

        public bool Targeted { get; set; }

        private UnitComponentManager[] _targetUnits;
        private int _aiType = 1;
        private SpriteRenderer _spriteRenderer;
        private SpriteRenderer _shadowRenderer;
        private Collider2D _collider2D;
        private ITick[] _ticks;
        public bool isUnlockedForever;
        public bool skip;
        public bool dead;
        public bool skipOnce;
        public bool isPlayer;
        public bool isBoss;
        public bool isEventBoss;
        private PassiveTreeUI _passiveTreeUI;
        private ItemController _itemController;
        private Unity.Mathematics.float3[] _enemyPositions;
        private UnitComponentManager[] _enemies;
        private Camera _camera;

        /// <summary>
        /// Enemies initialise their components here. The player only adds them, and its
        /// InitComponents runs later from SecondStart, after the passive tree is read.
        /// </summary>
        public void Init(int index, GameManager gameManager, UnitSo unitSo, ref UnitComponentManager[] targetUnits,
            PassiveTreeUI passiveTreeUI, ChallengeController challengeController, AbilityController abilityController, GameStateSo gameStateSo, 
            ItemController itemController = null, bool isPlayer = false)
        {
            this.isPlayer = isPlayer;
            UnitIndex = index;
            
            MyTransform = transform;
            _ticks = new ITick[5];

            UnitSo = unitSo;
            this.GameManager = gameManager;
            // Keeps the caller's array reference, so a later reassignment of the caller's variable
            // is not seen here.
            _targetUnits = targetUnits;
            _passiveTreeUI = passiveTreeUI;
            _itemController = itemController;
            this.ChallengeController = challengeController;
            this.AbilityController = abilityController;
            this.GameStateSo = gameStateSo;

            _camera = Camera.main;
            _aiType = 1;

            AddComponents();

            if (isPlayer == false)
            {
                InitComponents();
            }
        }

        public void SecondStart()
        {
            foreach (var pn in _passiveTreeUI.PassiveNodes)
            {
                if (pn.Id == (UnitSo.RootNodeID))
                {
                    isUnlockedForever = pn.IsUnlockedForever;
                }
            }

            InitComponents();
        }

        private void AddComponents()
        {
            // This runs before the SpriteRenderer is added to this object, so it finds the shadow
            // renderer. Moving it below the AddComponent call could return the unit's own renderer
            // instead.
            _shadowRenderer = GetComponentInChildren<SpriteRenderer>();
            // The shadow is stretched five times on x and twice on y. For a scale of (1,1,1) it
            // becomes (5,2,1).
            _shadowRenderer.transform.localScale = new Vector3(UnitSo.ShadowScale.x * 5, UnitSo.ShadowScale.y * 2, UnitSo.ShadowScale.z);

            _spriteRenderer = transform.AddComponent<SpriteRenderer>();
            _spriteRenderer.sortingOrder = 10;

            EquipmentManager = transform.AddComponent<EquipmentManager>();
            Movement = transform.AddComponent<Movement>();
            Visualisation = transform.AddComponent<Visualisation>();
            Damageable = transform.AddComponent<Damageable>();
            StatController = transform.AddComponent<StatController>();
            TagController = transform.AddComponent<TagController>();
            RunTracker = transform.AddComponent<RunTracker>();
            AbilityManager = transform.AddComponent<AbilityManager>();

            _collider2D = transform.AddComponent<CircleCollider2D>();
            ((CircleCollider2D)_collider2D).offset = UnitSo.ColliderCenter;
            ((CircleCollider2D)_collider2D).radius = UnitSo.UnitRadius;

            if (isPlayer)
            {
                _collider2D.isTrigger = true;
                gameObject.layer = LayerMask.NameToLayer("Player");
                // The player stores positions for up to 1100 enemies. SetClosestTarget copies into
                // this buffer by index and throws if more positions are passed in.
                _enemyPositions = new Unity.Mathematics.float3[1100];

                // The player starts on the first class. ClassUnits must be non-empty, and
                // SetActiveClassUnit relies on this being set.
                ActiveClassUnit = UnitSo.ClassUnits[0];
            }
            else
            {
                // Only enemies get an AbilityAction. The revive methods call it without a null
                // check, so they are for enemies only.
                AbilityAction = transform.AddComponent<AbilityAction>();
                gameObject.layer = LayerMask.NameToLayer("Enemy");

                _enemyPositions = new Unity.Mathematics.float3[6];
            }

            // This fixes the per-frame update order: visuals, movement, abilities, stats, then
            // damage.
            _ticks[0] = Visualisation;
            _ticks[1] = Movement;
            _ticks[2] = AbilityManager;
            _ticks[3] = StatController;
            _ticks[4] = Damageable;

            // Uses the class idle animation for the player when ActiveClassUnit is set, so that
            // assignment has to come first.
            _spriteRenderer.sprite = GetAnimationSoIdle().FrameArray[0];
        }

        private void InitComponents()
        {
            EquipmentManager.Init(this, _itemController);
            StatController.Init(this, TagController, _passiveTreeUI);
            AbilityManager.Init(UnitSo, this, ref _targetUnits, StatController);
            Movement.Init(this, StatController);
            Visualisation.Init(_spriteRenderer, UnitSo, Damageable, this);
            Damageable.Init(this, StatController, RunTracker);
            
            // RunTracker is passed to Damageable.Init before its own Init call.
            RunTracker.Init(this);

            if (AbilityAction != null)
            {
                AbilityAction.Init(this);
            }
        }

        /// <summary>
        /// Skipped or dead units run none of their component ticks.
        /// </summary>
        public void Tick()
        {
            if (skip)
            {
                return;
            }

            if (dead)
            {
                return;
            }

            foreach (var tick in _ticks)
            {
                tick.Tick();
            }
        }

        public AgentData GetData()
        {
            return new AgentData()
            {
                Skip = skip,
                RadiusSq = GetRadius(),
                AttackRadiusSq = GetAttackRadius(),
                IsBoss = isBoss,
                IsEventBoss = isEventBoss,
                Dead = dead,
                UnitCenter = UnitSo.ColliderCenter,
                AiType = _aiType
            };
        }

        /// <summary>
        /// Squared radius times the x scale. Radius 2 at scale 1.5 gives 2*2*1.5 = 6. Only the x
        /// scale is used.
        /// </summary>
        private float GetAttackRadius()
        {
            return UnitSo.UnitAttackRadius * UnitSo.UnitAttackRadius * MyTransform.localScale.x;
        }

        private float GetRadius()
        {
            return UnitSo.UnitRadius * UnitSo.UnitRadius * MyTransform.localScale.x;
        }

        /// <summary>
        /// Reuses a pooled enemy with a new UnitSo. The UnitSo is set before the stat and visual
        /// revives, and the collider is resized afterward to match the new unit.
        /// </summary>
        public void ReviveEnemy(UnitSo enemyUnitSoRandom, int waveCount, bool boss, int worldId,
            int maxWaveSpawnCount = 1)
        {
            // The target points at the unit itself until the next SetClosestTarget, so a stale
            // target from the last life is not kept.
            ClosestTargetUnit = this;
            ClosestTarget = MyTransform.position;

            dead = false;
            isBoss = boss;
            isEventBoss = false;

            UnitSo = enemyUnitSoRandom;

            StatController.ReviveEnemy(boss, worldId, waveCount, maxWaveSpawnCount);
            Damageable.Revive();
            Visualisation.Revive(enemyUnitSoRandom);
            AbilityManager.Revive();
            AbilityAction.UpdateDamage(worldId);

            // Runs after the UnitSo swap, since the challenge check may read the new unit's data.
            Movement.ChallengeCheck();

            ((CircleCollider2D)_collider2D).offset = UnitSo.ColliderCenter;
            ((CircleCollider2D)_collider2D).radius = UnitSo.UnitRadius;
        }

        /// <summary>
        /// Works like ReviveEnemy, but marks the unit as an event boss and never as a normal boss.
        /// </summary>
        public void ReviveEventEnemy(UnitSo enemyUnitSoRandom, int waveCount, int worldId, int maxWaveSpawnCount = 1)
        {
            ClosestTargetUnit = this;
            ClosestTarget = MyTransform.position;

            dead = false;
            isBoss = false;
            isEventBoss = true;

            UnitSo = enemyUnitSoRandom;

            StatController.ReviveEventEnemy(worldId, waveCount, maxWaveSpawnCount);
            Damageable.Revive();
            Visualisation.Revive(enemyUnitSoRandom);
            AbilityManager.Revive();
            AbilityAction.UpdateDamage(worldId);

            Movement.ChallengeCheck();

            ((CircleCollider2D)_collider2D).offset = UnitSo.ColliderCenter;
            ((CircleCollider2D)_collider2D).radius = UnitSo.UnitRadius;
        }

        public void RunSetup(bool playedThisRun)
        {
            PlayedThisRun = playedThisRun;
            OnRunSetup?.Invoke();
        }

        /// <summary>
        /// Stats are only changed when entering a challenge. Passing false clears the flag but does
        /// not undo InChallenge.
        /// </summary>
        public void IsChallenge(bool isChallenge)
        {
            Challenge = isChallenge;

            if (isChallenge)
            {
                StatController.InChallenge();
            }
        }

        /// <summary>
        /// The player is never scaled. Enemies take their damage, speed and health scales from the
        /// shared game state.
        /// </summary>
        public double DamageScale()
        {
            if (isPlayer)
            {
                return 1d;
            }

            return GameStateSo.DamageScale;
        }

        public float MovementScale()
        {
            if (isPlayer)
            {
                return 1;
            }

            return GameStateSo.SpeedScale;
        }

        public double LifeScale()
        {
            if (isPlayer)
            {
                return 1;
            }

            return GameStateSo.HealthScale;
        }

        public void UpdateAiType(int option)
        {
            _aiType = option;
            OnRefreshPlayerData?.Invoke();
        }

        public void SetClosestTarget(Vector3 closestTarget, UnitComponentManager closestTargetUnit, Vector3 randomTarget, UnitComponentManager randomTargetUnit)
        {
            ClosestTarget = closestTarget;
            ClosestTargetUnit = closestTargetUnit;
        }

        /// <summary>
        /// Copies every given position into the fixed buffer. The enemies array is kept by
        /// reference, and its indices must match the positions.
        /// </summary>
        public void SetClosestTarget(float3 closestTarget, UnitComponentManager closestTargetUnit, NativeArray<float3> enemyPositions, UnitComponentManager[] enemies)
        {
            ClosestTarget = closestTarget;
            ClosestTargetUnit = closestTargetUnit;
            
            for (var i = 0; i < enemyPositions.Length; i++)
            {
                _enemyPositions[i] = enemyPositions[i];
            }

            _enemies = enemies;
        }

        /// <summary>
        /// Makes at most two rounds of random tries, each as many draws as there are enemies. The
        /// first round prefers untargeted enemies on screen, the second accepts targeted ones.
        /// Returns -1 when no hit is drawn, which can happen even when a valid enemy exists.
        /// </summary>
        public int GetRandomTargetIndex()
        {
            if (_enemies == null)
            {
                return -1;
            }

            for (var i = 0; i < _enemies.Length; i++)
            {
                var random = Random.Range(0, _enemies.Length);

                var unit = _enemies[random];
                if (unit == null)
                {
                    continue;
                }

                if (unit.skip)
                {
                    continue;
                }

                if (unit.Targeted)
                {
                    continue;
                }
                
                // Reads the copied position for the same index as the unit, so both arrays must
                // hold the same enemy order.
                var random2 = _enemyPositions[random];
                var results = _camera.WorldToViewportPoint(random2);
                
                if (EnemyWithinCameraBounds(results) == false)
                {
                    continue;
                }

                return random;
            }
            
            for (var i = 0; i < _enemies.Length; i++)
            {
                var random = Random.Range(0, _enemies.Length);

                var unit = _enemies[random];
                if (unit == null)
                {
                    continue;
                }

                if (unit.skip)
                {
                    continue;
                }
                
                var random2 = _enemyPositions[random];
                var results = _camera.WorldToViewportPoint(random2);

                if (EnemyWithinCameraBounds(results) == false)
                {
                    continue;
                }

                return random;
            }

            return -1;
        }

        /// <summary>
        /// Falls back to the unit's own position for -1 or an index past the buffer.
        /// </summary>
        public Vector3 RandomTargetAt(int randomTargetIndex)
        {
            if (randomTargetIndex == -1)
            {
                return MyTransform.position;
            }

            if (randomTargetIndex >= _enemyPositions.Length)
            {
                return MyTransform.position;
            }

            return _enemyPositions[randomTargetIndex];
        }

        /// <summary>
        /// Has no bounds or -1 check, unlike RandomTargetAt. Callers must pass an index already
        /// known to be valid.
        /// </summary>
        public UnitComponentManager RandomTargetUnitAt(int randomTargetIndex)
        {
            return _enemies[randomTargetIndex];
        }

        /// <summary>
        /// An enemy counts as on screen only inside the middle 90% of the viewport. For example, x
        /// = 0.04 is rejected as too close to the left edge.
        /// </summary>
        private bool EnemyWithinCameraBounds(Vector3 results)
        {
            var resultsX = results.x;
            
            if (resultsX < 0.05f)
            {
                return false;
            }
            
            if (resultsX > 0.95f)
            {
                return false;
            }
            
            var resultsY = results.y;
            
            if (resultsY < 0.05f)
            {
                return false;
            }

            if (resultsY > 0.95f)
            {
                return false;
            }
            
            return true;
        }

        public CustomAnimationSo GetAnimationSoRun()
        {
            if (ActiveClassUnit != null)
            {
                return ActiveClassUnit.AnimationSoRun;
            }

            return UnitSo.AnimationSoRun;
        }

        public CustomAnimationSo GetAnimationSoIdle()
        {
            if (ActiveClassUnit != null)
            {
                return ActiveClassUnit.AnimationSoIdle;
            }

            return UnitSo.AnimationSoIdle;
        }

        /// <summary>
        /// Removes the old class stats before swapping, so ActiveClassUnit must already be set. The
        /// visual and tree updates read the new class.
        /// </summary>
        public void SetActiveClassUnit(ClassUnit classUnit)
        {
            StatController.RemoveClassStats(ActiveClassUnit.StatSos);
            
            ActiveClassUnit = classUnit;
            
            Visualisation.UpdateUnitVisual();
            _passiveTreeUI.UpdateTreeNodeVisual(this);
            
            StatController.AddWorldStats(ActiveClassUnit.StatSos);
        }

        /// <summary>
        /// An unknown class id changes nothing.
        /// </summary>
        public void LoadActiveClassUnit(string valueClassId)
        {
            foreach (var classUnit in UnitSo.ClassUnits)
            {
                if (classUnit.classId == valueClassId)
                {
                    SetActiveClassUnit(classUnit);
                    return;
                }
            }
        }
    }
}
