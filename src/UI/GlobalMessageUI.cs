/*
 * Shows a single on-screen message on a background sized to fit, either until Hide is called or
 * for a set duration. Show cancels any pending hide and timer before applying the new text, and
 * Hide deactivates the object after a half-second delay.
 */
using System.Collections;
using _ValsaDex.Scripts.Managers;
using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    public class GlobalMessageUI : MonoBehaviour
    {
        [SerializeField] private RectTransform background;
        [SerializeField] private TextMeshProUGUI text;
        
        private string _lastMessage;
        private Coroutine _timedShowing;

        public void Show(string message, float duration = 0)
        {
            AudioManager.Instance.PlaySound(SoundType.Tooltip, 0.05f);
            gameObject.SetActive(true);
            // Stopped by name, which works because Hide starts DisableWindow by name; this keeps a
            // pending hide from closing the new message.
            StopCoroutine("DisableWindow");
            if (_timedShowing != null)
            {
                StopCoroutine(_timedShowing);
                _timedShowing = null;
            }
            SetText(message);
            // A duration of zero or less leaves the message up until Hide is called.
            if (duration > 0)
            {
                _timedShowing = StartCoroutine(TimedShow(duration));
            }
        }

        private void SetText(string message)
        {
            // Repeating the same message skips the mesh rebuild and the resize.
            if (_lastMessage == message)
            {
                return;
            }

            _lastMessage = message;
            
            text.SetText(message);
            text.ForceMeshUpdate();
            // The background becomes the rendered text size plus 20 by 14 units of padding.
            background.sizeDelta = text.GetRenderedValues(false) + new Vector2(20, 14);
        }

        private IEnumerator TimedShow(float duration)
        {
            yield return new WaitForSeconds(duration);
            Hide();
        }

        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                if (_timedShowing != null)
                {
                    StopCoroutine(_timedShowing);
                    _timedShowing = null;
                }
                
                // The half-second wait in DisableWindow comes before deactivation, and a Show call
                // during that wait cancels it.
                StartCoroutine("DisableWindow");
            }
        }
        private IEnumerator DisableWindow()
        {
            yield return new WaitForSeconds(.5f);
            gameObject.SetActive(false);
        }
        
        private void OnDisable()
        {
            if (_timedShowing == null)
            {
                return;
            }
            
            StopCoroutine(_timedShowing);
            _timedShowing = null;
        }
    }
}
