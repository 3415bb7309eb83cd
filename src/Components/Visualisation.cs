using _ValsaDex.Scripts.Scriptable.Animations;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Ability;
using Unity.Mathematics;
using System.Collections;
using _ValsaDex.Scripts.Managers;
using UnityEngine;
using _ValsaDex.Scripts.Interfaces;

namespace _ValsaDex.Scripts.Components
{
    /// <summary>
    /// Sprite animation, facing and hit flash for a unit.
    /// </summary>
    public class Visualisation : MonoBehaviour, ITick
    {
        public SpriteRenderer SpriteRenderer { get; private set; }

        private Material _originalMaterial;
        private Material _flashMaterial;
        private WaitForSeconds _flashDuration;
        private Coroutine _flashRoutine;

        private bool _isFacingLeft;

        private Damageable _damageable;
        private float _currentSpeed;

        private float _freezeChillSpeed = 1f;

        public void Init(SpriteRenderer spriteRenderer, UnitSo unitSo, Damageable damageable, UnitComponentManager unitSelf)
        {
            _unitSelf = unitSelf;

            SpriteRenderer = spriteRenderer;
            // Keeps the shared material so the flash can be swapped back without making a per-unit
            // copy.
            _originalMaterial = SpriteRenderer.sharedMaterial;
            // Each unit gets its own flash material copy so its colour can be changed without
            // affecting others.
            _flashMaterial = Instantiate(unitSo.FlashMaterial);

            _damageable = damageable;
            _flashDuration = new WaitForSeconds(0.15f);

            if (_unitSelf.isPlayer)
                UpdateUnitVisual();
            else
                UpdateUnitVisual(unitSo);

            damageable.OnStatModifiedColor += Flash;
            damageable.OnDeath += Death;
        }

        public void UpdateUnitVisual()
        {
            _idleAnimation = _unitSelf.GetAnimationSoIdle().CreateAnimation();
            _runAnimation = _unitSelf.GetAnimationSoRun().CreateAnimation();
            _isFlipped = _unitSelf.GetAnimationSoIdle().Flip;
        }


        private void UpdateUnitVisual(UnitSo unitSo)
        {
            if (unitSo is null)
                return;

            _idleAnimation = unitSo.AnimationSoIdle.CreateAnimation();
            _runAnimation = unitSo.AnimationSoRun.CreateAnimation();
            _isFlipped = unitSo.AnimationSoIdle.Flip;
        }



        private CustomAnimation _idleAnimation;
        private CustomAnimation _runAnimation;
        private float _currentAnimationTime;
        private bool _wasIdle;
        private bool _wasRunning;


        private bool _isFlipped;
        private float _lastMovementValue;
        private UnitComponentManager _unitSelf;
        private bool _isDead;
        private bool _show;
        private bool _cannotMoveChallenge;

        public void Tick()
        {
            // Under the do-not-move challenge players always show idle.
            if(_cannotMoveChallenge)
            {
                _currentSpeed = 0f;
            }

            if (_currentSpeed <= .1f)
            {
                // Frames reset on each switch between idle and running.
                if (!_wasIdle)
                {
                    _wasIdle = true;
                    _wasRunning = false;
                    _idleAnimation.ResetCurrentFrame();
                }

                RunAnimation(_idleAnimation);
                return;
            }

            if (!_wasRunning)
            {
                _wasRunning = true;
                _wasIdle = false;
                _runAnimation.ResetCurrentFrame();
            }

            RunAnimation(_runAnimation);
        }

        private void RunAnimation(CustomAnimation customAnimation)
        {
            // Chill or stun scale the animation rate; 0 freezes it on the current frame.
            _currentAnimationTime += (Time.deltaTime * _freezeChillSpeed);

            if (_currentAnimationTime < customAnimation.PerFrameTime)
                return;

            _currentAnimationTime -= customAnimation.PerFrameTime;
            SpriteRenderer.sprite = customAnimation.GetNextSprite();
        }

        public void Move(Vector3 lookingDirection)
        {
            // Any nonzero look direction keeps the speed at 1; zero input sets it to 0.
            if (lookingDirection.sqrMagnitude != 0 && _lastMovementValue == 0)
            {
                _lastMovementValue = 1;
                OnMoving(lookingDirection.x, _lastMovementValue);
            }
            else if (lookingDirection.sqrMagnitude == 0 && _lastMovementValue >= 0)
            {
                _lastMovementValue = 0;
            }

            OnMoving(lookingDirection.x, _lastMovementValue);
        }

        public void OnMoving(float direction, float speed)
        {
            _currentSpeed = speed;
            CalculateDirection(direction);
        }

        private void CalculateDirection(float direction)
        {
            // Sprites drawn facing the other way invert the flip test so the visible facing still
            // follows the movement direction.
            if (_isFlipped)
            {
                if (direction < 0 && _isFacingLeft)
                {
                    Flip();
                    return;
                }

                if (direction > 0 && !_isFacingLeft)
                {
                    Flip();
                    return;
                }
            }
            else
            {
                if (direction < 0 && !_isFacingLeft)
                {
                    Flip();
                    return;
                }

                if (direction > 0 && _isFacingLeft)
                {
                    Flip();
                }
            }
        }

        private void Flip()
        {
            // Facing state always mirrors the renderer's flipX.
            _isFacingLeft = SpriteRenderer.flipX = !SpriteRenderer.flipX;
        }

        private void Flash(Color color, float time)
        {

            // Only one flash runs at a time; hits during a flash are ignored.
            if (_flashRoutine != null)
                return;

            if (!gameObject.activeSelf)
                return;

            _flashRoutine = StartCoroutine(FlashRoutine(color, time));
        }

        private IEnumerator FlashRoutine(Color color, float time)
        {
            if (_show)
            {
                _flashMaterial.color = color;
                SpriteRenderer.material = _flashMaterial;
            }

            // A time of zero or less uses the default 0.15 second flash.
            if (time > 0)
                yield return new WaitForSeconds(time);
            else
                yield return _flashDuration;

            _flashRoutine = null;
            ResetSpriteRendererMaterial();
        }

        /// <summary>
        /// Ending a flash is where death is checked, so a dying unit finishes its flash before its
        /// death is handled.
        /// </summary>
        private void ResetSpriteRendererMaterial()
        {
            if (_show)
                SpriteRenderer.material = _originalMaterial;

            if (_flashRoutine != null)
            {
                StopCoroutine(_flashRoutine);
                _flashRoutine = null;
            }

            DeathAnimation();
        }

        public void DeathAnimation()
        {
            if(_damageable.IsDead)
            {
                if(_unitSelf.isPlayer)
                {
                    _unitSelf.GameManager.OnUnitDeath(_unitSelf);
                    return;
                }

                _unitSelf.GameManager.EnemyManager.OnDeathAnimation(_unitSelf);
            }
        }

        private void Death()
        {
            // With no flash running, death is reported when the flash ends or at revive rather
            // than here.
            if (_flashRoutine is null)
                return;
            
            ResetSpriteRendererMaterial();
        }

        private void OnEnable()
        {
            if (_damageable is not null)
                _damageable.OnStatModifiedColor += Flash;
        }

        private void OnDisable()
        {
            _damageable.OnStatModifiedColor -= Flash;
        }

        /// <summary>
        /// Enemies may take a new random appearance on revive; players keep theirs.
        /// </summary>
        public void Revive(UnitSo enemyUnitSoRandom = null)
        {
            if (!_unitSelf.isPlayer)
                UpdateUnitVisual(enemyUnitSoRandom);

            ResetSpriteRendererMaterial();

            CheckChallenge();
        }

        private void CheckChallenge()
        {
            if (_unitSelf.isPlayer)
                _cannotMoveChallenge = _unitSelf.ChallengeController.IsChallengeActive(ChallengeType.PLAYERSDONOTMOVE);
        }

        public void SetFreezeChillSpeed(float f)
        {
            _freezeChillSpeed = f;
        }

        public void SetFlashSetting(bool show)
        {
            _show = show;
            SpriteRenderer.material = _originalMaterial;
        }
    }
}
