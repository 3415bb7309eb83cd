using System;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable.Animations
{
    [CreateAssetMenu(fileName = "CustomAnimation", menuName = "CustomAnimation", order = 0)]
    public class CustomAnimationSo : ScriptableObject
    {
        [field: SerializeField] public bool Loop { get; private set; }
        [field: SerializeField] public bool Flip { get; private set; }
        [field: SerializeField] public float TotalAnimationTime { get; private set; }
        [field: SerializeField] public Sprite[] FrameArray { get; private set; }

        public CustomAnimation CreateAnimation()
        {
            return new CustomAnimation(this);
        }
    }
    
    /// <summary>
    /// Steps through the frames of an animation asset; it keeps only the current frame, and the
    /// caller handles timing.
    /// </summary>
    [Serializable]
    public class CustomAnimation
    {
        public CustomAnimationSo AnimSo { get; private set; }
        private int _frameArrayLength;
        
        private int _currentFrame;
        public float PerFrameTime { get; private set; }

        /// <summary>
        /// An empty FrameArray makes the modulo in GetNextSprite divide by zero and PerFrameTime
        /// infinite or NaN.
        /// </summary>
        public CustomAnimation(CustomAnimationSo animSo)
        {
            AnimSo = animSo;
            _frameArrayLength = animSo.FrameArray.Length;
            // With a total of 1 second and 4 frames, PerFrameTime is 0.25.
            PerFrameTime = animSo.TotalAnimationTime / _frameArrayLength;
            _currentFrame = 0;
        }

        /// <summary>
        /// Moves before it returns, so the first call after a reset gives frame 1, not frame 0.
        /// </summary>
        public Sprite GetNextSprite()
        {
            _currentFrame = (_currentFrame + 1) % _frameArrayLength;
            return AnimSo.FrameArray[_currentFrame];
        }

        public Sprite GetPreviousSprite()
        {
            if (_currentFrame == 0)
            {
                _currentFrame = _frameArrayLength - 1;
            }
            else
            {
                _currentFrame--;
            }
            return AnimSo.FrameArray[_currentFrame];
        }

        /// <summary>
        /// True while the last frame is current; it does not depend on Loop.
        /// </summary>
        public bool IsAnimationDone()
        {
            return _currentFrame == _frameArrayLength - 1;
        }

        public void ResetCurrentFrame()
        {
            _currentFrame = 0;
        }
    }
}
