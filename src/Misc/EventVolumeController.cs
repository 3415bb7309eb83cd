using UnityEngine;

namespace _ValsaDex.Scripts.Misc
{
    public class EventVolumeController : MonoBehaviour
    {
        /// <summary>
        /// Last Awake wins; only one instance is expected.
        /// </summary>
        public static EventVolumeController Instance { get; private set; }

        private UnityEngine.Rendering.Volume _eventVolume;
		
        private void Awake()
        {
            Instance = this;
            _eventVolume = GetComponent<UnityEngine.Rendering.Volume>();
        }
		
        public void OnEventStart()
        {
            // Re-fetches the Volume if an event arrives before Awake has run.
            if (_eventVolume is null)
                _eventVolume = GetComponent<UnityEngine.Rendering.Volume>();
            
            _eventVolume.weight = 1f;
            ChromaticVolumeController.Instance.OnTakeDamage();
        }
		
        public void OnEventEnd()
        {
            if (_eventVolume is null)
                _eventVolume = GetComponent<UnityEngine.Rendering.Volume>();
            
            _eventVolume.weight = 0f;
            // The colour flash fires on both start and end of the event.
            ChromaticVolumeController.Instance.OnTakeDamage();
        }
    }
}
