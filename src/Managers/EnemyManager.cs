/*
 * Runs the enemy side of a run. A fixed pool of enemy units is built once, and spawner coroutines
 * revive free pool slots just outside the camera edges until the shared WaveDamageRequired value
 * drops to zero or below, which advances the wave. Tick drives the run clock, the sanity
 * countdown, end-of-run event bosses, death animations and per-unit ticks, and every tickRate
 * seconds it runs Unity jobs that compute avoidance, facing and nearest targets for both teams.
 * Deaths pass through OnDeathAnimation for kill counts and effects, and through OnDeath for gold,
 * experience and boss rewards. Init must run before StartRun or GoBack, and EndRun stops the
 * spawner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Components;
using _ValsaDex.Scripts.Interfaces;
using _ValsaDex.Scripts.Jobs;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.UI;
using _ValsaDex.Scripts.Scriptable.World;
using _ValsaDex.Scripts.Misc;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Jobs;
using Random = UnityEngine.Random;

namespace _ValsaDex.Scripts.Managers
{
	/// <summary>
	/// Implements ITick, so an outside caller drives Tick every frame.
	/// </summary>
	public class EnemyManager : MonoBehaviour, ITick
	{
		/// <summary>
		/// Seconds between movement job batches. Tick counts _currentTickTime down from this, so
		/// 0.15 gives roughly six to seven batches per second.
		/// </summary>
		[SerializeField] private float tickRate = 0.15f;
		/// <summary>
		/// Entries share indexes with _enemyUnits, so job output slot i belongs to enemy i.
		/// </summary>
		private TransformAccessArray _enemyTransforms;
		private TransformAccessArray _playerTransforms;
		/// <summary>
		/// Persistent per-unit snapshots fed to the avoidance job. They only change when GetData is
		/// copied in again after a unit is revived, killed or refreshed.
		/// </summary>
		private NativeArray<AgentData> _enemiesData;
		private NativeArray<AgentData> _playersData;
		private GameStateSo _gameStateSo;

		private UnitSo[] _enemyUnitSo;

		private UnitComponentManager _unitPrefab;
		/// <summary>
		/// Fixed pool of _maxEnemyCount units. Slots below _maxRegularRunCount take regular and
		/// mini-boss spawns, and the slots above it are reserved for event bosses.
		/// </summary>
		private UnitComponentManager[] _enemyUnits;

		private List<UnitComponentManager> _enemyUnitsSpawned;
		private int _maxEnemySpawn;

		private int _spawnMultiplier = 1;

		private WaitForSeconds _spawnDelay;
		private WaitForSeconds _fastSpawnDelay;
		private WaitForSeconds _challengeSpawnDelay;
		private WaitForSeconds _waveResetDelay;

		private Coroutine _spawnRoutine;

		private Camera _camera;

		/// <summary>
		/// Returns the field by reference, so a caller can read or replace the pool array itself.
		/// </summary>
		public ref UnitComponentManager[] EnemyUnits => ref _enemyUnits;

		/// <summary>
		/// Chooses the unit type from the wave number. With 5 entries, wave 3 uses index 2 and wave
		/// 4 uses index 3. From wave 5 on (index 4 &gt;= 4), a random index from 0 to 3 is used,
		/// because the integer Random.Range excludes its upper bound. The last entry is never
		/// picked here and is kept for the mini boss.
		/// </summary>
		private UnitSo EnemyUnitSoRandom
		{
			get
			{
				int waveCountMinusOne = _gameStateSo.WaveCount - 1;
				return waveCountMinusOne >= _enemyUnitSo.Length - 1
					? _enemyUnitSo[Random.Range(0, _enemyUnitSo.Length - 1)]
					: _enemyUnitSo[waveCountMinusOne];
			}
		}

		private UnitComponentManager[] _playerUnits;

		private ITick[] _ticks;

		public int agentPerJob = 50;

		private float _currentTickTime;

		private bool _runInProgress;

		private bool _spawnBoss;
		private bool _bossAlive;
		private PassiveNode _nodeToAward;
		private List<PassiveNode> _nodesToAward;

		private int _waveCountDoubles = 1;

		public int WorldId { get; private set; } = 1;

		public bool Show { get; private set; } = false;

		/// <summary>
		/// Read from the current world each time, unlike _maxEnemySpawn, which is copied in Init
		/// and RefreshWorld.
		/// </summary>
		private int _maxWaveSpawnCount => _world.maxEnemySpawn;

		/// <summary>
		/// Kill threshold that fires OnKillCount. OnDeathAnimation raises it each time it is
		/// reached.
		/// </summary>
		public int CurrentRunKillCountGoal { get; set; } = 500;

		public bool InChallenge => _challenge;

		private World _world;
		
		private List<DeathAnimation> _deathAnimations;
		
		private PassiveTreeUI _passiveTreeUI;
		private DamagePopupManager _damagePopupManager;
		private int _currentWaveDeathCount;

		private int _currentWaveSpawnedCount;

		private LevelController _levelController;

		/// <summary>
		/// The unit most recently revived as a boss, event boss or single challenge unit. Its
		/// centre position is passed to the avoidance job.
		/// </summary>
		UnitComponentManager _bossUnit;

		/// <summary>
		/// 1100 slots in total. Indexes 0 to 999 are for spawner use and 1000 to 1099 for event
		/// bosses, so at most 100 event bosses can be alive at once.
		/// </summary>
		private int _maxEnemyCount = 1100;
		private int _maxRegularRunCount = 1000;

		private Action<bool> _forceEndRun;
		private ChallengeController _challengeController;

		private float _goldMultiplier;
		private AbilityController _abilityController;
		private RunStatController _runStatController;
		public event Action OnLevelUp;
		public event Action OnLevelUpPerRun;
		public event Action OnBossDefeated;
		public event Action OnWaveCompleted;
		public event Action OnKillCount;
		public event Action<PassiveNode> OnBossSpawned;
		private bool _bossEventAlive;
		private AbilityStatManager _abilityStatManager;
		private CraftOptionManager _craftOptionManager;

		/// <summary>
		/// Counter value that the latest event boss was spawned with. OnDeath uses it for the
		/// consumable drop tier.
		/// </summary>
		private int _activeEventCount;
		private BestiaryManager _bestiaryManager;
		private bool _challenge;
		private BeastStatRuntime _beastStatRuntime;
		private WorldController _worldController;
		/// <summary>
		/// Countdown between event-boss spawns once the run time limit has passed.
		/// </summary>
		private float _endRunTimer = 3f;
		private int _endRunCounter;

		public GameManager GameManager { get; private set; }

		/// <summary>
		/// Wires every collaborator, then builds the enemy pool, the job arrays and the
		/// death-animation pool. Everything else in the class assumes this has run.
		/// </summary>
		public void Init(GameManager gameManager,World world, UnitComponentManager unitPrefab,
			ref UnitComponentManager[] playerUnits, GameStateSo gameStateSo, PassiveTreeUI passiveTreeUI,
			DamagePopupManager damagePopupManager, LevelController levelController, Action<bool> forceEndRun,
			ChallengeController challengeController, AbilityController abilityController,
			RunStatController runStatController, AbilityStatManager abilityStatManager,
			CraftOptionManager craftOptionManager, BestiaryManager bestiaryManager, WorldController worldController)
		{
			GameManager = gameManager;
			_world = world;
			WorldId = world.worldId;
			_spawnMultiplier=  world.spawnMultiplier;
			_maxEnemySpawn = world.maxEnemySpawn;
			_enemyUnitSo = world.enemyUnitSo;
			_unitPrefab = unitPrefab;
			_playerUnits = playerUnits;
			_gameStateSo = gameStateSo;
			_passiveTreeUI = passiveTreeUI;
			_damagePopupManager = damagePopupManager;
			_levelController = levelController;
			_challengeController = challengeController;
			_abilityController = abilityController;
			_runStatController = runStatController;
			_abilityStatManager = abilityStatManager;
			_craftOptionManager = craftOptionManager;
			_bestiaryManager = bestiaryManager;
			_worldController = worldController;

			_camera = Camera.main;
			_forceEndRun = forceEndRun;

			// Sized to the pool, since every pooled enemy is ticked.
			_ticks = new ITick[_maxEnemyCount];

			_spawnDelay = new WaitForSeconds(0.2f);
			_challengeSpawnDelay = new WaitForSeconds(0.001f);
			_fastSpawnDelay = new WaitForSeconds(0.02f);
			_waveResetDelay = new WaitForSeconds(1.0f);

			_enemyUnits = new UnitComponentManager[_maxEnemyCount];
			_enemyUnitsSpawned = new List<UnitComponentManager>();

			// Each new unit receives _enemyUnitsSpawned.Count before it is added, which is the
			// slot index it will occupy in _enemyUnits. OnDeath relies on this when it writes
			// _enemiesData[UnitIndex].
			var ii = 0;
			do
			{
				var newUnit = Instantiate(_unitPrefab, transform);
				newUnit.gameObject.name = "Enemy_" + ii;
				newUnit.Init(_enemyUnitsSpawned.Count, GameManager, _enemyUnitSo[0], ref _playerUnits, passiveTreeUI,
					_challengeController, _abilityController, _gameStateSo);
				// Starts skipped and dead, which is how the spawners recognise a free slot.
				newUnit.skip = true;
				newUnit.Damageable.SetDead();
				newUnit.Damageable.OnLifeModified += damagePopupManager.OnLifeModified;
				newUnit.Damageable.OnDisplayUnitMessage += damagePopupManager.OnDisplayUnitMessage;
				// Tags every pooled enemy as the opposing team.
				newUnit.gameObject.tag = "TeamB";
				newUnit.gameObject.SetActive(false);
				_enemyUnitsSpawned.Add(newUnit);
				ii++;
			} while (_enemyUnitsSpawned.Count < _maxEnemyCount);

			// Copies the pool into the array and the tick list in the same order, keeping every
			// index aligned.
			for (int i = 0; i < _enemyUnits.Length; i++)
			{
				_enemyUnits[i] = _enemyUnitsSpawned[i];
				_ticks[i] = _enemyUnitsSpawned[i];
			}

			// Transforms and data are filled in pool order, so job index i always maps to
			// _enemyUnits[i].
			_enemyTransforms = new TransformAccessArray(_enemyUnits.Length);
			_playerTransforms = new TransformAccessArray(_playerUnits.Length);
			_enemiesData = new NativeArray<AgentData>(_enemyUnits.Length, Allocator.Persistent);
			_playersData = new NativeArray<AgentData>(_playerUnits.Length, Allocator.Persistent);

			for (int i = 0; i < _enemyUnits.Length; i++)
			{
				_enemyTransforms.Add(_enemyUnits[i].MyTransform);
				_enemiesData[i] = _enemyUnits[i].GetData();
			}

			for (int i = 0; i < _playerUnits.Length; i++)
			{
				// Players re-sync their job snapshots through this event whenever they raise it.
				_playerUnits[i].OnRefreshPlayerData += RefreshPlayerData;
				_playerTransforms.Add(_playerUnits[i].MyTransform);
				_playersData[i] = _playerUnits[i].GetData();
			}

			_deathAnimations = new List<DeathAnimation>();

			// Prewarms 50 death animations. OnDeathAnimation adds more if all of them are busy.
			for (int i = 0; i < 50; i++)
			{
				var spawnedManager =
					Instantiate<DeathAnimation>(gameStateSo.DeathAnimationPrefab, this.gameObject.transform);
				spawnedManager.Init(
					_playerUnits, this);
				spawnedManager.gameObject.SetActive(false);
				_deathAnimations.Add(spawnedManager);
			}
		}

		/// <summary>
		/// Switches world settings and rebuilds the enemy transform and data arrays from the
		/// existing pool. The units themselves are reused.
		/// </summary>
		public void RefreshWorld(World world)
		{
			_world = world;
			WorldId = world.worldId;
			_spawnMultiplier=  world.spawnMultiplier;
			_maxEnemySpawn = world.maxEnemySpawn;
			_enemyUnitSo = world.enemyUnitSo;
			_enemyTransforms = new TransformAccessArray(_enemyUnits.Length);
			_enemiesData = new NativeArray<AgentData>(_enemyUnits.Length, Allocator.Persistent);

			for (int i = 0; i < _enemyUnits.Length; i++)
			{
				_enemyTransforms.Add(_enemyUnits[i].MyTransform);
				_enemiesData[i] = _enemyUnits[i].GetData();
			}
		}

		/// <summary>
		/// Starts a fresh run by resetting wave, time, kills goal and sanity, returning every slot
		/// to the free state, and launching the spawner that matches the challenge flag.
		/// </summary>
		public void StartRun(ref List<PassiveNode> nodesToAward)
		{
			_runInProgress = true;
			_bossAlive = false;
			_spawnBoss = false;
			_nodesToAward = nodesToAward;

			_gameStateSo.EnemyAlive = 0;
			_gameStateSo.GameTime = 0;
			_gameStateSo.WaveCount = 1;
			_waveCountDoubles = 1;
			_endRunTimer = 1f;
			_endRunCounter = 0;

			_currentWaveDeathCount = 0;
			_currentWaveSpawnedCount = 0;
			CurrentRunKillCountGoal = 500;

			// Run-level experience cap. For run level 0 it is (100 + 2^2.5) * 1 ≈ 105.7, and for
			// level 1 it is (100 + 4^2.5) * 2 = 264. AddExp uses the same formula.
			_gameStateSo.ExperienceMaxPerRun =
				(100 + Mathf.Pow((_gameStateSo.LevelCurrentPerRun + 1) * 2, 2.5f)) * (_gameStateSo.LevelCurrentPerRun + 1);

			_gameStateSo.SanityTime = BaseSanityTime();

			// Clears the boss flags and marks every slot as skipped and dead, so the spawners can
			// reuse it.
			foreach (var unit in _enemyUnits)
			{
				unit.skip = true;
				unit.skipOnce = false;
				unit.isBoss = false;
				unit.isEventBoss = false;
				unit.Damageable.SetDead();

				unit.gameObject.SetActive(false);
			}

			foreach (var unit in _enemyUnits)
			{
				unit.StatController.ResetStats();
				// World stats are stacked onto the freshly reset stats, here and in GoBack.
				unit.StatController.AddWorldStats(_world.StatSos);
			}

			// Re-syncs the job snapshots after the stat reset.
			for (int i = 0; i < _enemyUnits.Length; i++)
			{
				_enemiesData[i] = _enemyUnits[i].GetData();
			}

			RefreshPlayerData();

			// Queues a mini boss for the first wave.
			CheckForUnclearedNodes();

			GlobalMessageManager.Instance.Show("New Wave Incoming!");
			// Challenge runs get twice the base sanity time.
			if (_challenge)
			{
				_gameStateSo.SanityTime = BaseSanityTime() * 2;
				_spawnRoutine = StartCoroutine(ChallengeInfiniteSpawner());
			}
			else
			{
				_spawnRoutine = StartCoroutine(InfiniteSpawner());
			}
		}
		/// <summary>
		/// Restarts spawning in the same way as StartRun but leaves wave count, game time, kill
		/// goal, experience cap and sanity time untouched, so the run continues where it was. The
		/// challenge path here does not double sanity time.
		/// </summary>
		public void GoBack(ref List<PassiveNode> nodesToAward)
		{
			_runInProgress = true;
			_bossAlive = false;
			_spawnBoss = false;
			_nodesToAward = nodesToAward;

			_gameStateSo.EnemyAlive = 0;
		    _endRunTimer = 1f;
		    _endRunCounter = 0;

			_currentWaveDeathCount = 0;
			_currentWaveSpawnedCount = 0;
			
			foreach (var unit in _enemyUnits)
			{
				unit.skip = true;
				unit.skipOnce = false;
				unit.isBoss = false;
				unit.isEventBoss = false;
				unit.Damageable.SetDead();

				unit.gameObject.SetActive(false);
			}

			foreach (var unit in _enemyUnits)
			{
				unit.StatController.ResetStats();
				unit.StatController.AddWorldStats(_world.StatSos);
			}

			for (int i = 0; i < _enemyUnits.Length; i++)
			{
				_enemiesData[i] = _enemyUnits[i].GetData();
			}

			RefreshPlayerData();

			CheckForUnclearedNodes();

			GlobalMessageManager.Instance.Show("New Wave Incoming!");
			if (_challenge)
			{
				_spawnRoutine = StartCoroutine(ChallengeInfiniteSpawner());
			}
			else
			{
				_spawnRoutine = StartCoroutine(InfiniteSpawner());
			}
		}

		/// <summary>
		/// Copies fresh player snapshots into _playersData. It is also the handler for each
		/// player's OnRefreshPlayerData.
		/// </summary>
		private void RefreshPlayerData()
		{
			for (int i = 0; i < _playerUnits.Length; i++)
			{
				_playersData[i] = _playerUnits[i].GetData();
			}
		}

		/// <summary>
		/// Requests a mini boss only when none is queued and none is alive. SpawnBoss repeats the
		/// same guard.
		/// </summary>
		private void CheckForUnclearedNodes()
		{
			if (_spawnBoss)
			{
				return;
			}

			if (_bossAlive)
			{
				return;
			}

			SpawnBoss(null);
		}

		/// <summary>
		/// Stops the spawner and returns every enemy and death animation to the inactive state.
		/// Boss flags are left for StartRun or GoBack to reset.
		/// </summary>
		public void EndRun()
		{
			_runInProgress = false;
			if (_spawnRoutine != null)
			{
				StopCoroutine(_spawnRoutine);
				_spawnRoutine = null;
			}

			foreach (var enemy in _enemyUnits)
			{
				enemy.skip = true;
				enemy.skipOnce = false;
				enemy.Damageable.SetDead();
				enemy.AbilityManager.SetDead();
				enemy.gameObject.SetActive(false);
			}

			foreach (var deathAnimation in _deathAnimations)
			{
				deathAnimation.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Counts a kill and hands the corpse to a pooled death animation. For example, with goal
		/// 500 at wave 3, the 500th kill raises the goal to 500 + 500 + 300 = 1300 and fires
		/// OnKillCount once.
		/// </summary>
		public void OnDeathAnimation(UnitComponentManager enemyUnit)
		{
			_gameStateSo.EnemyKills++;
			_currentWaveDeathCount++;
			_runStatController.UpdateKillCount();
			if (_gameStateSo.EnemyKills >= CurrentRunKillCountGoal)
			{
				CurrentRunKillCountGoal += 500 + (100 * _gameStateSo.WaveCount);
				OnKillCount?.Invoke();
			}

			// Marks the unit dead and re-syncs its job snapshot at its own pool index.
			enemyUnit.dead = true;
			enemyUnit.AbilityManager.SetDead();
			_enemiesData[enemyUnit.UnitIndex] = enemyUnit.GetData();

			if (enemyUnit.isBoss || enemyUnit.isEventBoss)
				AudioManager.Instance.PlaySound(SoundType.BossDefeated, 0.2f);
			else
				AudioManager.Instance.PlaySound(SoundType.EnemyDeath, 0.1f);

			_bestiaryManager.UnitKill(enemyUnit);

			// Reuses the first inactive animation, places it at the corpse, hides the enemy and
			// returns.
			foreach (var deathAnimation in _deathAnimations)
			{
				if (deathAnimation.IsActive) continue;
				{
					deathAnimation.transform.position = enemyUnit.MyTransform.position;
					deathAnimation.ResetDeathAnimation(enemyUnit);
					deathAnimation.gameObject.SetActive(true);
					enemyUnit.gameObject.SetActive(false);
					return;
				}
			}

			// Every pooled animation is busy, so a new one is created and kept in the pool.
			var spawnedManager =
				Instantiate<DeathAnimation>(_gameStateSo.DeathAnimationPrefab, this.gameObject.transform);
			spawnedManager.transform.position = enemyUnit.MyTransform.position;
			spawnedManager.Init(
				_playerUnits, this);
			_deathAnimations.Add(spawnedManager);
			spawnedManager.ResetDeathAnimation(enemyUnit);
			spawnedManager.gameObject.SetActive(true);
			enemyUnit.gameObject.SetActive(false);
		}

		/// <summary>
		/// Handles a death or disable. A disable resets only bosses. A real death grants gold and
		/// experience, plus extra rewards for mini and event bosses, and then frees the slot.
		/// </summary>
		public void OnDeath(UnitComponentManager enemyUnit, bool onDisable)
		{
			if (enemyUnit == null)
			{
				return;
			}

			enemyUnit.AbilityManager.SetDead();

			if (onDisable)
			{
				if (!enemyUnit.isBoss) return;
				enemyUnit.isBoss = false;
				enemyUnit.isEventBoss = false;
				enemyUnit.skip = true;
				enemyUnit.skipOnce = true;
				enemyUnit.Targeted = false;
			}
			else
			{
				AudioManager.Instance.PlaySound(SoundType.LootPicked, 0.05f);

				// Doubles gold and experience while a run event is active.
				var checkForEvent = 1;
				if (_gameStateSo.RunEventActive > 0)
				{
					checkForEvent = 2;
				}

				// With no event at world 1 wave 1, this is about 104.7 times _goldMultiplier, and
				// it adds WorldId experience.
				var goldAmount = GetGoldAmount() * checkForEvent;
				_gameStateSo.Gold += goldAmount;
				_gameStateSo.GoldPerRun += goldAmount;
				_gameStateSo.GoldMax += goldAmount;
				AddExp(WorldId * checkForEvent);

				// A mini boss pays its gold a second time and adds 10 * wave * world experience.
				// At wave 5 in world 2, that is 100 extra on top of the base 2.
				if (enemyUnit.isBoss && _bossAlive)
				{
					GlobalMessageManager.Instance.Show("Mini Boss defeated!");
					_gameStateSo.Gold += goldAmount;
					_gameStateSo.GoldPerRun += goldAmount;
					_gameStateSo.GoldMax += goldAmount;
					AddExp(10 * _gameStateSo.WaveCount * WorldId * checkForEvent);
					OnBossDefeated?.Invoke();
					_bossAlive = false;
					enemyUnit.isBoss = false;
				}

				// An event boss also drops items and a consumable. Its tier is WorldId +
				// _activeEventCount, the counter value the latest event boss was spawned with.
				if (enemyUnit.isEventBoss)
				{
					GlobalMessageManager.Instance.Show("Event Boss defeated!");
					_gameStateSo.Gold += goldAmount;
					_gameStateSo.GoldPerRun += goldAmount;
					_gameStateSo.GoldMax += goldAmount;
					AddExp(100 * _gameStateSo.WaveCount * WorldId * checkForEvent);
					_bossEventAlive = false;
					enemyUnit.isEventBoss = false;
					_abilityStatManager.RewardItems(_passiveTreeUI.CurrentRunMode, 1, true);
					_craftOptionManager.ConsumableDrop(WorldId + _activeEventCount, enemyUnit.UnitSo);
				}

				// skipOnce makes the next spawner scan clear the flag and pass over this slot
				// once, so it is not revived in the same scan that sees it freed.
				enemyUnit.skipOnce = true;
				enemyUnit.skip = true;
				enemyUnit.Targeted = false;
				_enemiesData[enemyUnit.UnitIndex] = enemyUnit.GetData();
			}
		}

		/// <summary>
		/// Gold per kill is base^(1 + wave/100) times the multiplier, with a larger base for each
		/// world. World 1 wave 1 gives 100^1.01 ≈ 104.7. A world id outside 1 to 6 yields 0.
		/// </summary>
		private double GetGoldAmount()
		{
			return WorldId switch
			{
				1 => math.pow(100d, 1d + _gameStateSo.WaveCount / 100d) * _goldMultiplier,
				2 => math.pow(200d, 1d + _gameStateSo.WaveCount / 100d) * _goldMultiplier,
				3 => math.pow(448d, 1d + _gameStateSo.WaveCount / 100d) * _goldMultiplier,
				4 => math.pow(1069d, 1d + _gameStateSo.WaveCount / 100d) * _goldMultiplier,
				5 => math.pow(2650d, 1d + _gameStateSo.WaveCount / 100d) * _goldMultiplier,
				6 => math.pow(5930d, 1d + _gameStateSo.WaveCount / 100d) * _goldMultiplier,
				_ => 0d,
			};
		}

		
		
		
		/// <summary>
		/// Adds experience to the run, the global total and each active player's level controller,
		/// then rolls over any level-ups.
		/// </summary>
		private void AddExp(int exp)
		{
			// In ABSOLUTEUNIT only one unit spawns per wave, so its experience is scaled by the
			// wave's spawn count. JUSTGOLDNOEXP then discards it all.
			exp *= _challengeController.IsChallengeActive(ChallengeType.ABSOLUTEUNIT)
				? MaxWaveSpawnCount()
				: 1;

			if (_challengeController.IsChallengeActive(ChallengeType.JUSTGOLDNOEXP))
			{
				return;
			}

			_gameStateSo.ExperienceCurrentPerRun += exp;
			_gameStateSo.ExperienceCurrent += exp;

			_runStatController.AddToExp(exp);

			// Only player units that are not skipped and have played this run earn per-unit
			// experience, keyed by their root node.
			foreach (var unit in _playerUnits)
			{
				if (!unit.skip && unit.PlayedThisRun)
				{
					_levelController.OnExpAdd(unit.UnitSo.RootNodeID, exp);
				}
			}


			// Loops so one large grant can cross several levels, carrying the remainder forward
			// each time.
			while (_gameStateSo.ExperienceCurrentPerRun >= _gameStateSo.ExperienceMaxPerRun)
			{
				GlobalMessageManager.Instance.Show("Run Level up!");
				_gameStateSo.ExperienceCurrentPerRun -= _gameStateSo.ExperienceMaxPerRun;
				_gameStateSo.LevelCurrentPerRun++;
				_gameStateSo.ExperienceMaxPerRun = (100 + Mathf.Pow((_gameStateSo.LevelCurrentPerRun + 1) * 2, 2.5f)) *
				                                   (_gameStateSo.LevelCurrentPerRun + 1);
				AudioManager.Instance.PlaySound(SoundType.LevelUp, 0.4f);
				
				OnLevelUpPerRun?.Invoke();
			}

			while (_gameStateSo.ExperienceCurrent >= _gameStateSo.ExperienceMax)
			{
				GlobalMessageManager.Instance.Show("Global Level up!");
				_gameStateSo.ExperienceCurrent -= _gameStateSo.ExperienceMax;
				_gameStateSo.LevelCurrent++;
				// Global cap: level 1 needs 100 + 4^3 = 164.
				_gameStateSo.ExperienceMax = 100 + Mathf.Pow((_gameStateSo.LevelCurrent + 1) * 2, 3f);
				AudioManager.Instance.PlaySound(SoundType.LevelUp, 0.4f);
				
				OnLevelUp?.Invoke();
			}
		}

		/// <summary>
		/// Regular spawner. It revives at most one free slot per delay and advances the wave when
		/// the damage budget runs out. It stops after the run time limit, after which Tick takes
		/// over with event bosses.
		/// </summary>
		IEnumerator InfiniteSpawner()
		{
			_goldMultiplier = _challengeController.GetGoldMultiplier();
			_goldMultiplier *= _challengeController.IsChallengeActive(ChallengeType.ABSOLUTEUNIT)
				? MaxWaveSpawnCount()
				: 1;

			// ABSOLUTEUNIT passes the spawn count into the stat calculation for a single unit.
			// Otherwise the per-unit value is multiplied by the spawn count. The value becomes
			// both the current and the maximum wave damage.
			if (_challengeController.IsChallengeActive(ChallengeType.ABSOLUTEUNIT))
			{
				double waveDamageRequired = _gameStateSo.WaveDamageRequiredMax = _gameStateSo.WaveDamageRequired =
					_enemyUnits.Last().StatController.ReviveEnemy(false, WorldId, _gameStateSo.WaveCount,
						MaxWaveSpawnCount());
			}
			else
			{
				double waveDamageRequired = _gameStateSo.WaveDamageRequiredMax = _gameStateSo.WaveDamageRequired =
					_enemyUnits.Last().StatController.ReviveEnemy(false, WorldId, _gameStateSo.WaveCount, 1) *
					MaxWaveSpawnCount();
			}

			while (_runInProgress)
			{
				// Ends spawning once game time reaches the run limit.
				if (_gameStateSo.GameTime >= WorldRunCompletedSeconds())
				{
					break;
				}

				// A 0.02 s delay allows up to about 50 spawn attempts a second under
				// CONTINEOUSSPAWN, against about 5 with the 0.2 s default.
				if (_challengeController.IsChallengeActive(ChallengeType.CONTINEOUSSPAWN))
				{
					yield return _fastSpawnDelay;
				}
				else
				{
					yield return _spawnDelay;
				}

				// Recounts alive enemies from the skip flags on each pass, so EnemyAlive follows
				// actual slot state.
				_gameStateSo.EnemyAlive = _enemyUnits.Count(x => !x.skip);
				if (_challengeController.IsChallengeActive(ChallengeType.ABSOLUTEUNIT))
				{
					// The wave budget is spent. The code resets per-wave counters, reports the
					// cleared wave, advances the wave, grants sanity time, pauses for a second,
					// queues a new mini boss and recomputes the budget.
					if (_gameStateSo.WaveDamageRequired <= 0)
					{
						_currentWaveDeathCount = 0;
						_currentWaveSpawnedCount = 0;
						if (_worldController.WaveCleared(WorldId, _gameStateSo.WaveCount))
						{
							_levelController.OnChallengeWaveCleared();
						}

						_goldMultiplier = _challengeController.GetGoldMultiplier();
						_gameStateSo.WaveCount++;
						_runStatController.AddToWaveCleared(_gameStateSo.WaveCount);

						// Sanity time is granted only before the time limit and only when
						// NOSANITYTIME is not active.
						if (!_challengeController.IsChallengeActive(ChallengeType.NOSANITYTIME) &&
						    _gameStateSo.GameTime < WorldRunCompletedSeconds())
						{
							_gameStateSo.SanityTime += SanityTimeGain();
							_runStatController.AddToSanityTime(SanityTimeGain());
						}

						OnWaveCompleted?.Invoke();

						yield return _waveResetDelay;

						GlobalMessageManager.Instance.Show("New Wave Incoming!", 3);

						CheckForUnclearedNodes();

						double waveDamageRequired = _gameStateSo.WaveDamageRequiredMax = _gameStateSo.WaveDamageRequired =
							_enemyUnits.Last().StatController.ReviveEnemy(false, WorldId, _gameStateSo.WaveCount,
								MaxWaveSpawnCount());
					}

					// Only one unit spawns per wave in this mode. _currentWaveSpawnedCount returns
					// to 0 only when the wave clears.
					if (_currentWaveSpawnedCount < 1)
					{
						for (int i = 0; i < _maxRegularRunCount; i++)
						{
							UnitComponentManager enemyUnit = _enemyUnits[i];

							if (enemyUnit.skipOnce)
							{
								enemyUnit.skipOnce = false;
								continue;
							}

							if (enemyUnit.skip)
							{
								// The single large unit counts as the boss position for avoidance.
								_bossUnit = enemyUnit;
								var spawnPos = GetSpawnPosition();
								enemyUnit.transform.position = new Vector3(spawnPos.x, spawnPos.y, 0);
								enemyUnit.ReviveEnemy(EnemyUnitSoRandom, _gameStateSo.WaveCount, false, WorldId,
									MaxWaveSpawnCount());
								enemyUnit.IsChallenge(false);

								enemyUnit.Visualisation.SetFlashSetting(Show);
								enemyUnit.transform.localScale = new Vector3(5f, 5f, 1f);

								_enemiesData[i] = enemyUnit.GetData();
								enemyUnit.gameObject.SetActive(true);
								_gameStateSo.EnemyAlive++;
								_currentWaveSpawnedCount++;
								break;
							}
						}
					}
				}
				else
				{
					if (_gameStateSo.WaveDamageRequired <= 0)
					{
						_currentWaveDeathCount = 0;
						_currentWaveSpawnedCount = 0;
						if (_worldController.WaveCleared(WorldId, _gameStateSo.WaveCount))
						{
							_levelController.OnChallengeWaveCleared();
						}

						_goldMultiplier = _challengeController.GetGoldMultiplier();
						_gameStateSo.WaveCount++;
						_runStatController.AddToWaveCleared(_gameStateSo.WaveCount);

						if (!_challengeController.IsChallengeActive(ChallengeType.NOSANITYTIME) &&
						    _gameStateSo.GameTime < WorldRunCompletedSeconds())
						{
							_gameStateSo.SanityTime += SanityTimeGain();
							_runStatController.AddToSanityTime(SanityTimeGain());
						}

						OnWaveCompleted?.Invoke();

						yield return _waveResetDelay;

						GlobalMessageManager.Instance.Show("New Wave Incoming!", 3);

						CheckForUnclearedNodes();

						double waveDamageRequired = _gameStateSo.WaveDamageRequiredMax = _gameStateSo.WaveDamageRequired =
							_enemyUnits.Last().StatController.ReviveEnemy(false, WorldId, _gameStateSo.WaveCount, 1) *
							MaxWaveSpawnCount();
					}

					// Takes the first free slot that is not a boss and revives it. The break keeps
					// it to one spawn per pass.
					for (int i = 0; i < _maxRegularRunCount; i++)
					{
						UnitComponentManager enemyUnit = _enemyUnits[i];

						if (enemyUnit.skipOnce)
						{
							enemyUnit.skipOnce = false;
							continue;
						}

						if (enemyUnit.skip && !enemyUnit.isBoss)
						{
							// A queued mini boss uses the last unit type and spawns 0.2 viewport
							// units further out.
							if (_spawnBoss && !_bossAlive)
							{
								AudioManager.Instance.PlaySound(SoundType.BossSpawn, 0.2f);
								_spawnBoss = false;
								_bossAlive = true;
								_bossUnit = enemyUnit;
								var spawnPos = GetSpawnPosition(0.2f);
								enemyUnit.transform.position = new Vector3(spawnPos.x, spawnPos.y, 0);
								enemyUnit.ReviveEnemy(
									_enemyUnitSo.Last(),
									_gameStateSo.WaveCount, true, WorldId);
							}
							else
							{
								var spawnPos = GetSpawnPosition();
								enemyUnit.transform.position = new Vector3(spawnPos.x, spawnPos.y, 0);
								enemyUnit.ReviveEnemy(
									EnemyUnitSoRandom,
									_gameStateSo.WaveCount, false, WorldId);
							}

							enemyUnit.IsChallenge(false);

							enemyUnit.Visualisation.SetFlashSetting(Show);
							// Resets the scale, since the slot may last have held a scaled-up
							// unit.
							enemyUnit.transform.localScale = new Vector3(1f, 1f, 1f);

							_enemiesData[i] = enemyUnit.GetData();
							enemyUnit.gameObject.SetActive(true);
							_gameStateSo.EnemyAlive++;
							_currentWaveSpawnedCount++;
							break;
						}
					}
				}
			}

			// Clears the handle so EndRun does not stop a finished coroutine.
			_spawnRoutine = null;
		}

		/// <summary>
		/// Run length in seconds minus each player's "Quicker Win Condition" value, truncated to
		/// int. For 10 minutes with 30 of reductions, this is 570.
		/// </summary>
		public int WorldRunCompletedSeconds()
		{
			var timeReductionAmount = 0;
			foreach (var playerUnit in _playerUnits)
			{
				timeReductionAmount += (int)playerUnit.StatController.StatsDict["Quicker Win Condition"].value;
			}

			return _world.runCompletedMinutes * 60 - timeReductionAmount;
		}

		/// <summary>
		/// Starting sanity is half a second per run second plus player bonuses. 10 minutes gives
		/// 300 plus modifiers.
		/// </summary>
		private int BaseSanityTime()
		{
			var baseSanityTimeModifier = 0;
			foreach (var playerUnit in _playerUnits)
			{
				baseSanityTimeModifier += (int)playerUnit.StatController.StatsDict["Sanity Time"].value;
			}

			return _world.runCompletedMinutes * 30 + baseSanityTimeModifier;
		}

		/// <summary>
		/// Sanity granted per cleared wave. World 2 with a +3 modifier gives 19 seconds.
		/// </summary>
		private int SanityTimeGain()
		{
			var sanityTimeModifier = 0;
			foreach (var playerUnit in _playerUnits)
			{
				sanityTimeModifier += (int)playerUnit.StatController.StatsDict["Sanity Time Gain"].value;
			}

			return 14 + _world.worldId + sanityTimeModifier;
		}

		/// <summary>
		/// Spawn count per wave. It is 1000 under THOUSANDENEMIES or in a challenge; otherwise it
		/// is world max plus wave, for example 20 + 3 = 23.
		/// </summary>
		private int MaxWaveSpawnCount()
		{
			if (_challengeController.IsChallengeActive(ChallengeType.THOUSANDENEMIES) || _challenge)
			{
				return 1000;
			}
			else
			{
				return _maxWaveSpawnCount + _gameStateSo.WaveCount;
			}
		}

		/// <summary>
		/// Per-frame driver. It advances the clocks, ends the run on zero sanity, spawns event
		/// bosses after the time limit, ticks death animations and units, and runs movement jobs at
		/// tickRate.
		/// </summary>
		public void Tick()
		{
			_gameStateSo.GameTime += Time.deltaTime;
			_gameStateSo.SanityTime -= Time.deltaTime;
			_runStatController.AddToSanityTime(Time.deltaTime);
			// The early return skips all remaining work once the run is forced to end.
			if (_gameStateSo.SanityTime <= 0)
			{
				_forceEndRun?.Invoke(false);
				return;
			}

			// After the time limit, an event boss spawns whenever the timer runs out, every 3 s,
			// with an increasing counter. The first one comes after the timer set by StartRun or
			// GoBack.
			if (_gameStateSo.GameTime >= WorldRunCompletedSeconds())
			{
				if (_endRunTimer > 0)
				{
					_endRunTimer -= Time.deltaTime;
				}
				else
				{
					_endRunTimer = 3f;
					_endRunCounter++;
					SpawnEventBoss(_endRunCounter);
				}
			}

			// Death animations keep playing even when no enemy is alive.
			foreach (var deathAnim in _deathAnimations)
			{
				if (deathAnim.IsActive)
				{
					deathAnim.Tick();
				}
			}

			// With no enemies alive, unit ticks and movement jobs are skipped.
			if (_gameStateSo.EnemyAlive <= 0)
			{
				return;
			}

			// Ticks every pooled enemy, including inactive slots.
			foreach (var tick in _ticks)
			{
				tick.Tick();
			}

			_currentTickTime -= Time.deltaTime;
			if (_currentTickTime > 0)
			{
				return;
			}

			_currentTickTime = tickRate;
			UnitsMovementJobs();
		}

		/// <summary>
		/// Reads positions, moves off-screen enemies back to the edge, runs the avoidance job and
		/// applies its results to both teams. Each job is completed at once, so they run one after
		/// another, and every TempJob array is disposed at the end.
		/// </summary>
		private void UnitsMovementJobs()
		{
			JobHandle jobHandle = new JobHandle();

			int enemyUnitCount = _enemyUnits.Length;
			int playerUnitCount = _playerUnits.Length;

			NativeArray<float3> enemiesNewPositions =
				new NativeArray<float3>(enemyUnitCount, Allocator.TempJob);
			NativeArray<float3> playerPositions =
				new NativeArray<float3>(playerUnitCount, Allocator.TempJob);

			NativeArray<float3> enemyAvoidancePositions =
				new NativeArray<float3>(enemyUnitCount, Allocator.TempJob);
			NativeArray<float3> playerAvoidancePositions =
				new NativeArray<float3>(playerUnitCount, Allocator.TempJob);

			NativeArray<float3> enemyLookingDirections =
				new NativeArray<float3>(enemyUnitCount, Allocator.TempJob);
			NativeArray<float3> playerLookingDirections =
				new NativeArray<float3>(playerUnitCount, Allocator.TempJob);

			NativeArray<float3> enemyClosestPosition =
				new NativeArray<float3>(enemyUnitCount, Allocator.TempJob);
			NativeArray<float3> playerClosestPosition =
				new NativeArray<float3>(playerUnitCount, Allocator.TempJob);

			NativeArray<int> playerClosestIndexes = new NativeArray<int>(playerUnitCount, Allocator.TempJob);

			NativeArray<float3> playerRandomPosition =
				new NativeArray<float3>(playerUnitCount, Allocator.TempJob);
			NativeArray<int> playerRandomIndexes = new NativeArray<int>(playerUnitCount, Allocator.TempJob);

			NativeArray<bool> zeroCooldownEnemies =
				new NativeArray<bool>(enemyUnitCount, Allocator.TempJob);
			NativeArray<int> zeroCooldownEnemiesIndex =
				new NativeArray<int>(enemyUnitCount, Allocator.TempJob);

			NativeArray<int> closestPlayerIndex =
				new NativeArray<int>(enemyUnitCount, Allocator.TempJob);

			jobHandle = new ReadTransformJob
			{
				Positions = enemiesNewPositions
			}.Schedule(_enemyTransforms, jobHandle);
			jobHandle.Complete();

			// Regular enemies that drift more than 7% past the viewport are moved back to the
			// edge. Free slots and bosses keep their positions.
			for (int i = 0; i < enemiesNewPositions.Length; i++)
			{
				if(_enemyUnits[i].skip || _enemyUnits[i].isBoss || _enemyUnits[i].isEventBoss) continue;
				var results = _camera.WorldToViewportPoint(enemiesNewPositions[i]);
				if (!EnemyWithinCameraBounds(results))
				{
					var spawnPos = GetSpawnPosition();
					_enemyUnits[i].transform.position = new Vector3(spawnPos.x, spawnPos.y, 0);
				}
			}
			
			// Reads the positions again so the avoidance job sees the moved enemies.
			jobHandle = new ReadTransformJob
			{
				Positions = enemiesNewPositions
			}.Schedule(_enemyTransforms, jobHandle);
			jobHandle.Complete();

			jobHandle = new ReadTransformJob
			{
				Positions = playerPositions
			}.Schedule(_playerTransforms, jobHandle);
			jobHandle.Complete();

			// Scheduled over the player count in batches of agentPerJob. It fills outputs for both
			// teams. RandomPlayer is 0 or 1, because the integer Random.Range excludes 2.
			jobHandle = new UnitAvoidanceJob()
			{
				PlayersData = _playersData,
				PlayerPositions = playerPositions,
				PlayerAvoidancePositions = playerAvoidancePositions,
				PlayerLookingDirections = playerLookingDirections,
				PlayerClosestPositions = playerClosestPosition,
				PlayerClosestIndexes = playerClosestIndexes,
				PlayerRandomPositions = playerRandomPosition,
				PlayerRandomIndexes = playerRandomIndexes,
				EnemiesData = _enemiesData,
				EnemyPositions = enemiesNewPositions,
				EnemyAvoidancePositions = enemyAvoidancePositions,
				EnemyLookingDirections = enemyLookingDirections,
				EnemyClosestPosition = enemyClosestPosition,
				CanDealDamageToPlayer = zeroCooldownEnemies,
				CanDealDamageToPlayerIndex = zeroCooldownEnemiesIndex,
				ClosestPlayerIndex = closestPlayerIndex,
				BossAlive = _bossAlive,
				BossPosition = _bossUnit.CenterUnitPosition,
				RandomPlayer = Random.Range(0, 2)
			}.Schedule(playerUnitCount, agentPerJob, jobHandle);
			jobHandle.Complete();

			for (int i = 0; i < playerUnitCount; i++)
			{
				if (_playerUnits[i].skip)
				{
					continue;
				}

				// Gives each active player its nearest enemy, using the index from the job.
				_playerUnits[i].SetClosestTarget(playerClosestPosition[i], _enemyUnits[playerClosestIndexes[i]], enemiesNewPositions, _enemyUnits);

				// The unit selected by the player in DIY mode keeps manual control, so AI movement
				// is not applied to it.
				if (_passiveTreeUI.CurrentRunMode == RunMode.DIY && _playerUnits[i].Movement.CurrentlySelected)
				{
				}
				else
				{
					// Units with AiType 0 are not moved by the avoidance output.
					if (_playerUnits[i].AiType != 0)
					{
						_playerUnits[i].Visualisation.Move(playerLookingDirections[i]);
						_playerUnits[i].Movement.AvoidMove(playerAvoidancePositions[i]);
					}
				}
				
			}

			for (int i = 0; i < enemyUnitCount; i++)
			{
				if (_enemyUnits[i].skip)
				{
					continue;
				}

				_enemyUnits[i].Movement.AvoidMove(enemyAvoidancePositions[i]);
				_enemyUnits[i].Movement.EnemyRunTime((float)_gameStateSo.SanityTime);
				_enemyUnits[i].Visualisation.Move(enemyLookingDirections[i]);

				// The nearest-player index comes from the job and must be valid for _playerUnits.
				_enemyUnits[i].SetClosestTarget(enemyClosestPosition[i], _playerUnits[closestPlayerIndex[i]],
					playerPositions, _playerUnits);

				// Enemies that the job marked as able to hit a player try to deal damage, passing
				// game time as the clock.
				if (zeroCooldownEnemies[i])
				{
					_enemyUnits[i].AbilityAction.TryToDealDamageToPlayer(_playerUnits[zeroCooldownEnemiesIndex[i]],
						(float)_gameStateSo.GameTime);
				}
			}

			enemiesNewPositions.Dispose();
			playerPositions.Dispose();

			enemyAvoidancePositions.Dispose();
			playerAvoidancePositions.Dispose();

			enemyLookingDirections.Dispose();
			playerLookingDirections.Dispose();

			enemyClosestPosition.Dispose();
			playerClosestPosition.Dispose();

			playerClosestIndexes.Dispose();

			playerRandomPosition.Dispose();
			playerRandomIndexes.Dispose();

			zeroCooldownEnemies.Dispose();
			zeroCooldownEnemiesIndex.Dispose();

			closestPlayerIndex.Dispose();
		}

		private Vector3 RandomTangent(Vector3 vector)
		{
			Vector3 randomInPlane = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.forward) * Vector3.right;

			return Quaternion.FromToRotation(Vector3.forward, vector) * randomInPlane;
		}

		/// <summary>
		/// Allows a 7% margin around the viewport. Normal spawns sit at 5% outside, so a freshly
		/// spawned enemy is not moved again at once.
		/// </summary>
		private bool EnemyWithinCameraBounds(Vector3 results)
		{
			if (results.x < -0.07f || results.x > 1.07f)
			{
				return false;
			}

			if (results.y < -0.07f || results.y > 1.07f)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Picks one of four screen edges at random and returns a world point just outside it.
		/// multi pushes the point further out, so 0.2 puts the left edge at -0.25. The z value of 5
		/// is the distance from the camera, and callers drop it.
		/// </summary>
		private Vector3 GetSpawnPosition(float multi = 0f)
		{
			int side = Random.Range(0, 4);
			switch (side)
			{
				// Left
				case 0:
					return _camera.ViewportToWorldPoint(new Vector3(-0.05f - multi,
						Random.Range(-0.05f - multi, 1.05f + multi),
						5f));

				// Right
				case 1:
					return _camera.ViewportToWorldPoint(new Vector3(1.05f + multi,
						Random.Range(-0.05f - multi, 1.05f + multi),
						5f));

				// Down
				case 2:
					return _camera.ViewportToWorldPoint(new Vector3(
						Random.Range(-0.05f - multi, 1.05f + multi),
						-0.05f - multi,
						5f));

				// Up
				default:
					return _camera.ViewportToWorldPoint(new Vector3(
						Random.Range(-0.05f - multi, 1.05f + multi),
						1.05f + multi,
						5f));
			}
		}

		/// <summary>
		/// Re-syncs one player's job snapshot at its own UnitIndex.
		/// </summary>
		public void UpdatePlayerData(UnitComponentManager unit)
		{
			_playersData[unit.UnitIndex] = unit.GetData();
		}

		private void AddNodeStats(PassiveNode node)
		{
		}

		/// <summary>
		/// Only sets the request. The next spawner pass revives the actual boss unit. The node is
		/// stored and sent to OnBossSpawned listeners.
		/// </summary>
		private void SpawnBoss(PassiveNode nodeToAward)
		{
			if (_spawnBoss)
			{
				return;
			}

			if (_bossAlive)
			{
				return;
			}

			GlobalMessageManager.Instance.Show("Mini Boss spawned!");
			_spawnBoss = true;
			_nodeToAward = nodeToAward;
			OnBossSpawned?.Invoke(_nodeToAward);
		}

		/// <summary>
		/// Stores the setting for units spawned later and applies it to the existing pool. The
		/// guard covers calls made before Init.
		/// </summary>
		public void SetFlashSetting(bool show)
		{
			Show = show;
			if (_enemyUnits == null || _enemyUnits.Length == 0)
			{
				return;
			}

			foreach (var unit in _enemyUnits)
			{
				unit.Visualisation.SetFlashSetting(Show);
			}
		}

		/// <summary>
		/// Uses only the reserved slots from index 1000 up and takes the first free one. If all are
		/// busy, nothing spawns.
		/// </summary>
		public void SpawnEventBoss(int activeEventCount)
		{
			for (int i = _maxRegularRunCount; i < _enemyUnits.Length; i++)
			{
				UnitComponentManager enemyUnit = _enemyUnits[i];

				if (enemyUnit.skipOnce)
				{
					enemyUnit.skipOnce = false;
					continue;
				}

				if (enemyUnit.skip)
				{
					_bossUnit = enemyUnit;
					_bossEventAlive = true;
					enemyUnit.isEventBoss = true;
					var spawnPos = GetSpawnPosition();
					enemyUnit.transform.position = new Vector3(spawnPos.x, spawnPos.y, 0);
					_activeEventCount = activeEventCount;
					// In a challenge, stats come from the selected beast, scaled by its scalar,
					// wave, world and the event counter.
					if (_challenge)
					{
						enemyUnit.ReviveEventEnemy(_beastStatRuntime.Json,
							(_beastStatRuntime.Scalar + _gameStateSo.WaveCount * _beastStatRuntime.WorldId) + activeEventCount,
							_beastStatRuntime.WorldId,
							5000 * (_beastStatRuntime.WorldId + 1) * (_beastStatRuntime.WorldId + 1));
						enemyUnit.IsChallenge(true);
					}
					else
					{
						// Picks the unit type in the same way as EnemyUnitSoRandom but indexes by
						// the event counter, so counter 1 uses entry 0.
						var enemyIndex = activeEventCount - 1;
						enemyUnit.ReviveEventEnemy(
							enemyIndex >= _enemyUnitSo.Length - 1
								? _enemyUnitSo[Random.Range(0, _enemyUnitSo.Length - 1)]
								: _enemyUnitSo[enemyIndex],
							_gameStateSo.WaveCount + activeEventCount,
							WorldId,
							40 * WorldId * WorldId);
						enemyUnit.IsChallenge(false);
					}

					enemyUnit.Visualisation.SetFlashSetting(Show);

					// Scale grows from 3 by 1/30 per event and is capped at 6, which is reached at
					// counter 90.
					var newSize = math.min(6, 3 + (activeEventCount / 30f));
					enemyUnit.transform.localScale = new Vector3(newSize, newSize, 1f);

					_enemiesData[i] = enemyUnit.GetData();
					enemyUnit.gameObject.SetActive(true);
					// Counting it alive lets Tick resume unit ticks and movement even after
					// regular spawning has stopped.
					_gameStateSo.EnemyAlive++;
					break;
				}
			}
		}

		/// <summary>
		/// Challenge spawner. It has no time-limit exit and runs until EndRun clears
		/// _runInProgress. It waits 0.001 s between passes and uses the selected beast for every
		/// spawn.
		/// </summary>
		IEnumerator ChallengeInfiniteSpawner()
		{
			_goldMultiplier = _challengeController.GetGoldMultiplier();
			// Effective wave level. With Scalar 5, wave 1 and beast world 2, it is 10 + 5 + 1 * 6
			// = 21.
			int waveCount = 10 + _beastStatRuntime.Scalar + _gameStateSo.WaveCount * (_beastStatRuntime.WorldId + 4);
			double waveDamageRequired = _gameStateSo.WaveDamageRequired =
				_gameStateSo.WaveDamageRequiredMax = _enemyUnits.Last().StatController.ReviveEnemy(false,
					_beastStatRuntime.WorldId,
					waveCount,
					1) *
				MaxWaveSpawnCount();

			while (_runInProgress)
			{
				yield return _challengeSpawnDelay;

				_gameStateSo.EnemyAlive = _enemyUnits.Count(x => !x.skip);

				if (_gameStateSo.WaveDamageRequired <= 0)
				{
					_currentWaveDeathCount = 0;
					_currentWaveSpawnedCount = 0;
					// Reports the wave to the beast first and refreshes bestiary upgrade slots
					// when the beast reports true. It then reports to the world controller.
					if (_beastStatRuntime.WaveCleared(_gameStateSo.WaveCount))
					{
						_levelController.OnChallengeWaveCleared();
						_bestiaryManager.UpdateUIStatsUpgradeSlots();
					}

					if (_worldController.WaveCleared(WorldId, _gameStateSo.WaveCount))
					{
						_levelController.OnChallengeWaveCleared();
					}

					_goldMultiplier = _challengeController.GetGoldMultiplier();
					_gameStateSo.WaveCount++;
					_runStatController.AddToWaveCleared(_gameStateSo.WaveCount);
					// Sanity gain here does not check NOSANITYTIME.
					if (_gameStateSo.GameTime < WorldRunCompletedSeconds())
					{
						_gameStateSo.SanityTime += SanityTimeGain();
						_runStatController.AddToSanityTime(SanityTimeGain());
					}

					OnWaveCompleted?.Invoke();

					yield return _waveResetDelay;

					GlobalMessageManager.Instance.Show("New Challenge Wave Incoming!", 2);

					CheckForUnclearedNodes();

					waveCount = 10 + _beastStatRuntime.Scalar + _gameStateSo.WaveCount * (_beastStatRuntime.WorldId + 4);

					waveDamageRequired = _gameStateSo.WaveDamageRequired =
						_gameStateSo.WaveDamageRequiredMax = _enemyUnits.Last().StatController.ReviveEnemy(false,
							_beastStatRuntime.WorldId,
							waveCount,
							1) *
						MaxWaveSpawnCount();
				}

				for (int i = 0; i < _maxRegularRunCount; i++)
				{
					UnitComponentManager enemyUnit = _enemyUnits[i];

					if (enemyUnit.skipOnce)
					{
						enemyUnit.skipOnce = false;
						continue;
					}

					if (enemyUnit.skip && !enemyUnit.isBoss)
					{
						if (_spawnBoss && !_bossAlive)
						{
							AudioManager.Instance.PlaySound(SoundType.BossSpawn, 0.2f);
							_spawnBoss = false;
							_bossAlive = true;
							_bossUnit = enemyUnit;
							var spawnPos = GetSpawnPosition(0.2f);
							enemyUnit.transform.position = new Vector3(spawnPos.x, spawnPos.y, 0);
							enemyUnit.ReviveEnemy(
								_beastStatRuntime.Json,
								waveCount, true, _beastStatRuntime.WorldId);
							// Challenge mini bosses are drawn at twice normal size.
							enemyUnit.transform.localScale = new Vector3(2f, 2f, 1f);
						}
						else
						{
							var spawnPos = GetSpawnPosition();
							enemyUnit.transform.position = new Vector3(spawnPos.x, spawnPos.y, 0);
							enemyUnit.ReviveEnemy(
								_beastStatRuntime.Json,
								waveCount, false, _beastStatRuntime.WorldId);
							enemyUnit.transform.localScale = new Vector3(1f, 1f, 1f);
						}

						enemyUnit.IsChallenge(true);

						enemyUnit.Visualisation.SetFlashSetting(Show);

						_enemiesData[i] = enemyUnit.GetData();
						enemyUnit.gameObject.SetActive(true);
						_gameStateSo.EnemyAlive++;
						_currentWaveSpawnedCount++;
						break;
					}
				}
			}

			_spawnRoutine = null;
		}

		/// <summary>
		/// Must be called before StartRun or GoBack so the challenge spawner is the one started.
		/// </summary>
		public void Challenge(BeastStatRuntime lastSelectedStatRuntimeUnlock)
		{
			_beastStatRuntime = lastSelectedStatRuntimeUnlock;
			_challenge = true;
		}

		public void CancelChallenge()
		{
			_beastStatRuntime = null;
			_challenge = false;
		}

		/// <summary>
		/// Forwards a world clear to the selected beast only during a challenge.
		/// </summary>
		public void OnWorldCleared()
		{
			if (!_challenge)
			{
				return;
			}

			_beastStatRuntime.OnWorldCleared();
			_bestiaryManager.UpdateUIStatsUpgradeSlots();
		}
	}
}
