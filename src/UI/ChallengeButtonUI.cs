using _ValsaDex.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    public class ChallengeButtonUI : MonoBehaviour
    {
        [SerializeField]
        private ChallengeType challengeType;
        [SerializeField]
        private GameObject onBackground;
        [SerializeField]
        private Image icon;

        private bool _isOff;
        private ChallengeController _challengeController;

        /// <summary>
        /// A challenge missing from the status map counts as off.
        /// </summary>
        public void Init(ChallengeController challengeController)
        {
            if (challengeController.ChallengeStatus.ContainsKey(challengeType))
            {
                _isOff = !challengeController.ChallengeStatus[challengeType];
            }
            else
            {
                _isOff = true;
            }
            
            _challengeController = challengeController;
            onBackground.SetActive(!_isOff);
        }

        public void Toggle()
        {
            _isOff = !_isOff;
            onBackground.SetActive(!_isOff);
            // The controller receives the new off state, not the on state.
            _challengeController.Toggle(challengeType, _isOff);
        }

        /// <summary>
        /// The icon is not updated by Toggle; a caller has to invoke this.
        /// </summary>
        public void RefreshIcon()
        {
            icon.color = _isOff ? Color.grey : Color.white;
        }
    }
}
