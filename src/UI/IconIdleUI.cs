/*
 * Plays a looping sprite animation on an Image, advancing at most one frame per Update according
 * to the animation's per-frame time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    public class IconIdleUI : MonoBehaviour
    {
        [SerializeField] protected Scriptable.Animations.CustomAnimationSo customAnimationSo;
        [SerializeField] protected Image iconComponent;
        
        float _currentAnimationTime;
        private Scriptable.Animations.CustomAnimation _idleAnimation;

        private void Awake()
        {
            if (customAnimationSo == null)
            {
                return;
            }
            
            // With no asset assigned, no animation is created, and RunAnimation does nothing until
            // RefreshAnimation supplies one.
            _idleAnimation = customAnimationSo.CreateAnimation();
        }

        private void OnEnable()
        {
            if (customAnimationSo == null)
            {
                return;
            }
            
            // Each enable shows the first frame of the current animation's asset.
            iconComponent.sprite = _idleAnimation.AnimSo.FrameArray[0];
        }

        private void Update()
        {
            RunAnimation();
        }

        private void RunAnimation()
        {
            if (_idleAnimation == null)
            {
                return;
            }
            
            _currentAnimationTime += Time.deltaTime;

            if (_currentAnimationTime < _idleAnimation.PerFrameTime)
            {
                return;
            }

            // Subtracting instead of zeroing keeps the leftover time, e.g. with 0.1 per frame an
            // accumulated 0.13 shows the next sprite and carries 0.03 forward.
            _currentAnimationTime -= _idleAnimation.PerFrameTime;
            iconComponent.sprite = _idleAnimation.GetNextSprite();
        }

        public void RefreshAnimation(Scriptable.Animations.CustomAnimation createAnimation)
        {
            _idleAnimation = createAnimation;
            // The swapped-in animation restarts from its first frame instead of continuing
            // mid-cycle.
            _idleAnimation.ResetCurrentFrame();
        }
    }
}
