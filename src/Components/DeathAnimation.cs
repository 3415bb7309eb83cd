using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Scriptable.Animations;
using UnityEngine;
using _ValsaDex.Scripts.Interfaces;

namespace _ValsaDex.Scripts.Components
{
	/// <summary>
	/// Death sequence for a fallen enemy: play the death animation, wait, then run it backwards
	/// while drifting to the nearest player, then play the pick-up animation and disable itself.
	/// </summary>
	public class DeathAnimation : MonoBehaviour, ITick
	{
		[SerializeField] private CustomAnimationSo pickUpAnimation;
		[SerializeField] private CustomAnimationSo deathAnimation;
		[SerializeField] private SpriteRenderer spriteRenderer;

		private CustomAnimation _animation;
		private CustomAnimation _pickUpAnimation;
		private float _currentAnimationTime;
        public bool IsActive { get; private set; }
        private UnitComponentManager[] _playerUnits;
        private UnitComponentManager _deadUnit;

        private float _delay;

		private Transform _myTransform;

        private bool _animationDone;
		private bool _runPickUpAnimation;

		private void Awake()
		{
			_myTransform = transform;
			_animation = deathAnimation.CreateAnimation();
			_pickUpAnimation = pickUpAnimation.CreateAnimation();
			IsActive = true;
			_delay = 0.3f;
        }

		private void OnEnable()
		{
			_animation.ResetCurrentFrame();
			_pickUpAnimation.ResetCurrentFrame();
            IsActive = true;
			_runPickUpAnimation = false;
			_animationDone = false;
			_delay = 0.3f;
		}

        private EnemyManager _enemyManager;

		private void OnDisable()
		{
			// Disabling always reports the death with the second argument true, including after a
			// pick-up that already reported it without that flag.
			_enemyManager.OnDeath(_deadUnit, true);
			IsActive = false;
		}

		public void Tick()
		{
			if(!IsActive)
				return;
			
            // Phases run in order: death frames, then delay plus backward drift, then pick-up
            // frames once a player is reached.
            if (_runPickUpAnimation)
            {
				RunAnimation(_pickUpAnimation);
				if(_pickUpAnimation.IsAnimationDone())
				{
                    IsActive = false;
					gameObject.SetActive(false);
                }
			}
			else if (_animationDone)
			{
				// The 0.3 second pause starts only after the death animation reports done.
				_delay -= Time.deltaTime;
				if(_delay <= 0)
				{
					RunAnimationBackwards();
					MoveTowardsPlayer();
				}
			}
			else
			{
				RunAnimation(_animation);
				_animationDone = _animation.IsAnimationDone();
			}
		}

		/// <summary>
		/// Chooses the nearest player not marked skip; on equal distance the later one in the array
		/// wins because the test is &lt;=.
		/// </summary>
		private void MoveTowardsPlayer()
		{
			var distance = float.MaxValue;
			var setDirectionToObject = Vector3.zero;
			var closestFound = false;

            foreach (var player in _playerUnits)
			{
				if(player.skip)
				{
					continue;
				}

				var distanceToPlayer = Vector2.Distance(_myTransform.position, player.MyTransform.position);
                if(distanceToPlayer <= distance)
                {
					distance = distanceToPlayer;
					setDirectionToObject = player.MyTransform.position;
                    closestFound = true;
				}
            }

			// If every player is skipped, the body stays where it is and keeps rewinding.
			if(closestFound)
			{
				// Within 0.1 units counts as collected: the death is reported once, the unit
				// reference is cleared and the pick-up phase begins.
				if(Vector2.Distance(_myTransform.position, setDirectionToObject) <= 0.1f)
				{
					_enemyManager.OnDeath(_deadUnit, false);
                    _deadUnit = null;
                    _runPickUpAnimation = true;
				}
                else
				{
					// Moves at 3 units per second.
					_myTransform.position = Vector2.MoveTowards(_myTransform.position, setDirectionToObject, Time.deltaTime * 3f);
				}
			}
		}

		private void RunAnimation(CustomAnimation customAnimation)
		{
			_currentAnimationTime += Time.deltaTime;

			if (_currentAnimationTime < customAnimation.PerFrameTime)
				return;

			// Subtracting rather than zeroing keeps leftover time, so at most one frame advances
			// per tick even after a long frame.
			_currentAnimationTime -= customAnimation.PerFrameTime;
			spriteRenderer.sprite = customAnimation.GetNextSprite();
		}

		private void RunAnimationBackwards()
		{
			// Plays backwards at 40% speed, so a 0.1 second frame takes 0.25 seconds.
			_currentAnimationTime += (Time.deltaTime * 0.4f);

			if (_currentAnimationTime < _animation.PerFrameTime)
				return;

			_currentAnimationTime -= _animation.PerFrameTime;
			spriteRenderer.sprite = _animation.GetPreviousSprite();
        }


        public void Init(UnitComponentManager[] playerUnits, EnemyManager enemyManager)
		{
            _playerUnits = playerUnits;
            _enemyManager = enemyManager;
        }

		/// <summary>
		/// Must be called before re-enabling with a new dead unit, since OnEnable leaves the unit
		/// reference unchanged.
		/// </summary>
		public void ResetDeathAnimation(UnitComponentManager deadUnit)
		{
			_animationDone = false;
			_runPickUpAnimation = false;
			_deadUnit = deadUnit;
		}
	}
}
