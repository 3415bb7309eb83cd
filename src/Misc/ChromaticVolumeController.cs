using UnityEngine;

namespace _ValsaDex.Scripts.Misc
{
    /// <summary>
    /// Flashes the chromatic Volume on this object: each hit sets its weight to 1, and it fades
    /// back to 0 over flashDuration seconds of real time, so it also fades while paused.
    /// </summary>
    public class ChromaticVolumeController : MonoBehaviour
    {
        /// <summary>
        /// Last Awake wins; only one instance is expected.
        /// </summary>
        public static ChromaticVolumeController Instance { get; private set; }

        [SerializeField] private float flashDuration = 0.25f;

        private UnityEngine.Rendering.Volume _chromaticVolume;
        private bool _show = true;
        private float _timeLeft;

        private void Awake()
        {
            Instance = this;
            _chromaticVolume = GetComponent<UnityEngine.Rendering.Volume>();
            _chromaticVolume.weight = 0f;
        }

        public void OnTakeDamage()
        {
            // The damage-flash setting turns the effect off entirely.
            if (!_show)
            {
                return;
            }

            _timeLeft = flashDuration;
            _chromaticVolume.weight = 1f;
        }

        public void SetShow(bool show)
        {
            _show = show;
            if (show)
            {
                return;
            }

            // Turning the setting off also ends a flash in progress.
            _timeLeft = 0f;
            _chromaticVolume.weight = 0f;
        }

        private void Update()
        {
            if (_timeLeft <= 0f)
            {
                return;
            }

            _timeLeft -= Time.unscaledDeltaTime;
            _chromaticVolume.weight = flashDuration > 0f ? Mathf.Max(0f, _timeLeft / flashDuration) : 0f;
        }
    }
}
