using System;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Flock;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Stats;
using UnityEngine;
using _ValsaDex.Scripts.Interfaces;

namespace _ValsaDex.Scripts.Components
{
	/// <summary>
	/// Frame-driven movement for players and enemies, with knockback, stun, chill, run-time
	/// speed-up and challenge modifiers.
	/// </summary>
	public class Movement : MonoBehaviour, ITick
	{
		private Vector2 _movementInput = Vector2.zero;
		private Vector3 _movementDirection = Vector3.zero;
		private Transform _thisTransform;
		private Flock.Flock _flock;
        private Stat _movementSpeedStat;
        public bool CurrentlySelected { get; private set; }

		private float _stunDuration;

        private UnitComponentManager _unitSelf;
		private float _freezeChillSpeed = 1.0f;
		private float _footStepDelay = 0.2f;
		private float _knockedBackDuration;

        private float _knockedBackSpeed = 1f;

		private Visualisation _visualisation;
        private float _enemyMovementSpeedRunTime = 1f;
        private float _sanityTime;

        /// <summary>
        /// Scales 0 to 1 over the first 120 seconds; at 60 seconds stun and knockback are halved,
        /// and at 0 they do nothing.
        /// </summary>
        private float SanityMulti => Math.Min(_sanityTime / 120.0f, 1.0f);

		public void Init(UnitComponentManager unitSelf, StatController statController)
		{
			_cannotMoveChallenge = false;
			_unitSelf = unitSelf;
            _thisTransform = transform;
			_visualisation = GetComponent<Visualisation>();
			_movementSpeedStat = statController.StatsDict["Movement Speed"];
			ResetVariables();
        }

		private void OnEnable()
		{
			ResetVariables();
			SelectUnit(CurrentlySelected);
		}

		private void OnDisable()
		{
			ResetVariables();
		}

        private void ResetVariables()
		{
			_stunDuration = 0f;
			_knockedBackDuration = 0f;
			_freezeChillSpeed = 1;
			_knockedBackSpeed = 1;
			_movementInput = Vector2.zero;
			CurrentlySelected = false;
            _enemyMovementSpeedRunTime = 1;
        }

		private bool _cannotMoveChallenge;

		public void Tick()
		{
            // While the do-not-move challenge is active the unit only raises the standing-still
            // trigger.
            if(_cannotMoveChallenge)
			{
                _unitSelf.AbilityManager.StandingStillTrigger();
                return;
			}

			if (_knockedBackDuration > 0)
			{
				_knockedBackDuration -= Time.deltaTime;
				if (_knockedBackDuration <= 0)
				{
					_knockedBackSpeed = 1;
                    _visualisation.SetFreezeChillSpeed(1);
                    _freezeChillSpeed = 1;
				}
			}


			// Knockback takes priority: stun counts down only after knockback has ended.
			if (_stunDuration > 0 && _knockedBackDuration <= 0)
			{
				_visualisation.SetFreezeChillSpeed(0);
                _freezeChillSpeed = 0;

                _stunDuration -= Time.deltaTime;
				if (_stunDuration <= 0)
				{
                    _visualisation.SetFreezeChillSpeed(1);
                    _freezeChillSpeed = 1;
				}

				_unitSelf.AbilityManager.StandingStillTrigger();
				return;
			}

            Move();
        }

		private float _enemyMovementSpeedChallenge = 1;

        private void ComputeMovement()
		{
            Vector3 targetVelocity =
                new Vector3(_movementInput.x, _movementInput.y, 0);
			// Per-frame displacement; input magnitude, speed stat and deltaTime all scale it.
			_movementDirection = _unitSelf.MovementScale() * (float)_movementSpeedStat.valueWithoutBase * Time.deltaTime * targetVelocity;

			// During knockback the run-time and challenge multipliers are skipped, so knockback
			// distance does not grow with them.
			if (_knockedBackDuration > 0)
			{
				_movementDirection = _movementDirection * _freezeChillSpeed * _knockedBackSpeed;
				return;
			}

            _movementDirection = _movementDirection * _freezeChillSpeed * _enemyMovementSpeedRunTime * _enemyMovementSpeedChallenge;
        }

		private void Move()
		{
			if (_movementInput.sqrMagnitude == 0)
			{
				_unitSelf.AbilityManager.StandingStillTrigger();
                return;
            }

			ComputeMovement();
			if (_movementDirection.sqrMagnitude == 0)
			{
                _unitSelf.AbilityManager.StandingStillTrigger();
                return;
			}

			PlayFootSteps();

            _thisTransform.position = _thisTransform.position + _movementDirection;
            _unitSelf.AbilityManager.MovementTrigger();
        }

		private void PlayFootSteps()
		{
			if(!_unitSelf.isPlayer)
				return;

            _footStepDelay -= Time.deltaTime;
            if (_footStepDelay > 0)
                return;
            
			_footStepDelay = 0.3f;
            AudioManager.Instance.PlaySound(SoundType.Footsteps, 0.01f);
        }

        public void OnMoveEventEvent(Vector2 value)
		{
			// Input is ignored during knockback so the push direction set by KnockedBack is kept.
			if (_knockedBackDuration > 0)
				return;

			_movementInput = value;

			var lookingDirection = new Vector3(_movementInput.x, _movementInput.y, 0);
			_unitSelf.Visualisation.Move(lookingDirection);
		}

		public void AvoidMove(Vector3 value)
		{
			if (_knockedBackDuration > 0)
				return;

			_movementInput = new Vector2(value.x, value.y);
		}

		public void SelectUnit(bool select)
		{
			CurrentlySelected = select;
		}

		public void SetStun(double stunDurationStat)
		{
			// Bosses get a tenth of the normal stun: a stat of 2 at full sanity gives 0.6 seconds
			// normally and 0.06 for bosses.
			_stunDuration = (_unitSelf.isBoss || _unitSelf.isEventBoss) ? 0.03f * (float)stunDurationStat * SanityMulti : 0.3f * (float)stunDurationStat * SanityMulti;
        }

        public void SetFreezeChillSpeed(float f)
		{
			_freezeChillSpeed = f;
		}

		public void KnockedBack(Vector3 value)
		{
			if (_knockedBackDuration > 0)
				return;

			// Knockback ends on the first tick whose deltaTime reaches this duration.
			_knockedBackDuration = (_unitSelf.isBoss || _unitSelf.isEventBoss) ? 0.01f * SanityMulti : 0.05f * SanityMulti;
			_knockedBackSpeed = 3 * SanityMulti;
            _movementInput = new Vector2(value.x, value.y);
		}

        public void EnemyRunTime(float sanityTime)
        {
			_sanityTime = sanityTime;
			// Above 60 only the sanity time is stored; the speed multiplier keeps its last value.
			if (sanityTime > 60)
				return;

			if(sanityTime <= 10)
            {
				_knockedBackDuration = 0;
                _knockedBackSpeed = 1;
                // At 10 seconds or less enemies move at 4x and any knockback is cancelled.
                _enemyMovementSpeedRunTime = 4;
				return;
			}

			// Between 10 and 60 the multiplier falls smoothly: 30 gives 2, 60 gives 1.5, reaching
			// 4 at 10.
			_enemyMovementSpeedRunTime = 1 + 30 / sanityTime;
        }

        public void ChallengeCheck()
        {
			if(_unitSelf.isPlayer)
			{
				_cannotMoveChallenge = _unitSelf.ChallengeController.IsChallengeActive(ChallengeType.PLAYERSDONOTMOVE);
                return;
            }

			_enemyMovementSpeedChallenge = _unitSelf.ChallengeController.IsChallengeActive(ChallengeType.ENEMIESMOVEFAST) ? 5 : 1;
        }
    }
}
