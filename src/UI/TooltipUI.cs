using System.Collections;
using _ValsaDex.Scripts.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Singleton tooltip. Up to three panels (tooltipUIParents) are stacked: panel 0 sits above the
    /// others, panel 1 is the left column, and panel 2 sits to the right of the tallest lower
    /// panel.
    /// </summary>
    public class TooltipUI : MonoBehaviour
    {
        [SerializeField] private RectTransform canvas;
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private RectTransform background;

        [SerializeField] private TooltipUIParent[] tooltipUIParents;
        private string lastMessage;
        private RectTransform thisRectTransform;
        private Vector2 achorPos;
        public static TooltipUI Instance { get; private set; }
        private Coroutine timedShowing;
        private Camera _camera;
        private bool _followMouse;
        private bool _destroyed;

        private void Awake()
        {
            Instance = this;
            // The first child is the piece that moves. The root object is only switched on and
            // off, so anchoredPosition is written to the child.
            thisRectTransform = transform.GetChild(0).GetComponent<RectTransform>();
            _camera = Camera.main;
            _destroyed = false;
            // The tooltip starts hidden. Every panel is shrunk to zero and turned off, so a later
            // Show finds them free.
            Hide();
        }

        private void Update()
        {
            if (!_followMouse)
            {
                return;
            }

            FollowMouse();
        }

        /// <summary>
        /// This recomputes the anchor each frame from the pointer and keeps the stack inside the
        /// canvas. It assumes the canvas origin is its bottom-left corner.
        /// </summary>
        private void FollowMouse()
        {
            achorPos = GetLocation();

            // This gets the footprint of the active panels. Width is the wider of panels 0 and 1
            // plus panel 2's width, and height is panels 0 and 1 stacked.
            float totalX = 0, totalY = 0;
            for (int i = 0; i < tooltipUIParents.Length; i++)
            {
                if (tooltipUIParents[i].gameObject.activeSelf)
                {
                    if (i == 0)
                    {
                        totalX += tooltipUIParents[i].thisRectTransform.rect.width;
                        totalY += tooltipUIParents[i].thisRectTransform.rect.height;
                    }
                    else if (i == 1)
                    {
                        if (totalX < tooltipUIParents[i].thisRectTransform.rect.width)
                        {
                            totalX = tooltipUIParents[i].thisRectTransform.rect.width;
                        }

                        totalY += tooltipUIParents[i].thisRectTransform.rect.height;
                    }
                    else if (i == 2)
                    {
                        totalX += tooltipUIParents[i].thisRectTransform.rect.width;
                    }
                }
            }

            // If the stack would cross the right edge, it flips to the left of the pointer. If it
            // does not fit there either, it is pinned to x = 0. Example: canvas 1920, pointer
            // 1800, width 300 gives x = 1500.
            if (achorPos.x + totalX > canvas.rect.width)
            {
                if (achorPos.x - totalX > 0)
                {
                    achorPos.x -= totalX;
                }
                else
                {
                    achorPos.x = 0;
                }
            }

            // The extra 60 keeps the top clear of the pointer. Example: canvas 1080, height 200,
            // pointer at 900 clamps y to 820.
            if (achorPos.y + totalY + 60 > canvas.rect.height)
            {
                achorPos.y = canvas.rect.height - totalY - 60;
            }

            thisRectTransform.anchoredPosition = achorPos;
        }

        /// <summary>
        /// Screen position is converted through the viewport into canvas units, so this stays
        /// correct when the canvas is scaled. On mobile it reads the touch position.
        /// </summary>
        private Vector2 GetLocation()
        {
            //get local position of cursor
            Vector2 cursorPos = Vector2.zero;

            if (Application.isMobilePlatform)
            {
                cursorPos = Touchscreen.current.position.ReadValue();
            }
            else if (Mouse.current != null)
            {
                cursorPos = Mouse.current.position.ReadValue();
            }

            // Camera.main can be null when Awake runs or after a scene change, so it is looked up
            // again lazily.
            if (_camera == null)
            {
                _camera = Camera.main;
            }

            Vector2 viewPos = _camera.ScreenToViewportPoint(cursorPos);
            return new Vector2(canvas.rect.width * viewPos.x, canvas.rect.height * viewPos.y);
        }

        private void SetText(string message)
        {
            // An unchanged message skips the costly mesh rebuild.
            if (lastMessage == message)
            {
                return;
            }

            lastMessage = message;
            text.SetText(message);
            // The mesh is forced to update first, so GetRenderedValues reports the size of the new
            // text and not the old one. The extra 50 x 40 is padding around the text.
            text.ForceMeshUpdate();
            tooltipUIParents[0].thisRectTransform.sizeDelta =
                text.GetRenderedValues(false) + new Vector2(50, 40);
        }

        /// <summary>
        /// This shows one panel that follows the pointer. A duration above zero hides it
        /// automatically in real time, so it also works while the game is paused.
        /// </summary>
        public void Show(string message, float duration = 0, Sprite icon = null, bool noSound = false)
        {
            _followMouse = true;
            gameObject.SetActive(true);
            tooltipUIParents[0].gameObject.SetActive(true);
            if (!noSound)
            {
                AudioManager.Instance.PlaySound(SoundType.Tooltip, 0.04f);
            }

            tooltipUIParents[0].text.SetText(message);
            tooltipUIParents[0].text.ForceMeshUpdate();
            tooltipUIParents[0].thisRectTransform.sizeDelta =
                tooltipUIParents[0].text.GetRenderedValues(false) +
                new Vector2(50, 40);
            // Only panel 0 is used here, so it is reset to the local origin.
            tooltipUIParents[0].thisRectTransform.localPosition = Vector3.zero;


            // The previous timed coroutine is stopped first, so an older timer cannot hide this
            // tooltip early.
            if (timedShowing != null) StopCoroutine(timedShowing);
            if (duration > 0)
            {
                timedShowing = StartCoroutine(TimedShow(duration));
            }

            // This places the tooltip right away, so it does not flash at its old spot for a
            // frame.
            FollowMouse();
        }

        public void ShowMany(string[] messages, float duration = 0)
        {
            _followMouse = true;
            gameObject.SetActive(true);

            // Each message takes the first inactive panel. Messages beyond the number of panels
            // are dropped. This relies on Hide having deactivated every panel beforehand.
            foreach (string thisMessage in messages)
            {
                foreach (TooltipUIParent parent in tooltipUIParents)
                {
                    if (parent.gameObject.activeSelf)
                    {
                        continue;
                    }

                    parent.gameObject.SetActive(true);
                    parent.text.SetText(thisMessage);
                    parent.text.ForceMeshUpdate();
                    parent.thisRectTransform.sizeDelta =
                        parent.text.GetRenderedValues(false) +
                        new Vector2(50, 40);
                    parent.thisRectTransform.localPosition = Vector3.zero;

                    break;
                }
            }

            // This finds the tallest panel from 1 up. Panel 0 is raised above it with a 2-unit
            // gap, and the other lower panels are shifted right by its width.
            float largestHeight = 0;
            TooltipUIParent thatOne = tooltipUIParents[0];
            for (int i = 1; i < tooltipUIParents.Length; i++)
            {
                if (largestHeight < tooltipUIParents[i].thisRectTransform.sizeDelta.y)
                {
                    largestHeight = tooltipUIParents[i].thisRectTransform.sizeDelta.y;
                    thatOne = tooltipUIParents[i];
                }
            }

            tooltipUIParents[0].thisRectTransform.localPosition = new Vector3(0, largestHeight + 2, 0);

            for (int i = 1; i < tooltipUIParents.Length; i++)
            {
                if (tooltipUIParents[i].gameObject.activeSelf && thatOne != tooltipUIParents[i])
                {
                    float movement = thatOne.thisRectTransform.sizeDelta.x;
                    tooltipUIParents[i].thisRectTransform.localPosition = new Vector3(movement + 2, 0, 0);
                }
            }

            if (timedShowing != null) StopCoroutine(timedShowing);
            if (duration > 0)
            {
                timedShowing = StartCoroutine(TimedShow(duration));
            }

            FollowMouse();
        }

        /// <summary>
        /// WaitForSecondsRealtime ignores Time.timeScale, so a paused game still hides the tooltip.
        /// </summary>
        private IEnumerator TimedShow(float duration)
        {
            yield return new WaitForSecondsRealtime(duration);
            Hide();
        }

        private void OnDestroy()
        {
            // This flag stops a Hide call made during teardown from touching components that are
            // already destroyed.
            _destroyed = true;
        }

        public void Hide()
        {
            if (_destroyed)
            {
                return;
            }

            // Hiding resets the tooltip to follow mode. The selection-based Show calls switch it
            // off again.
            _followMouse = true;
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }

            foreach (TooltipUIParent parent in tooltipUIParents)
            {
                // Setting the size to zero matters because ShowMany compares sizeDelta.y across
                // every panel, including inactive ones.
                parent.thisRectTransform.sizeDelta = Vector2.zero;
                parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Coroutines stop when the object is disabled, so the handle is cleared here to avoid
        /// stopping a dead coroutine later.
        /// </summary>
        private void OnDisable()
        {
            _followMouse = true;
            if (timedShowing != null)
            {
                StopCoroutine(timedShowing);
                timedShowing = null;
            }
        }

        /// <summary>
        /// This pins the tooltip next to a selected element given by its screen position, not the
        /// pointer. It is used for keyboard or gamepad selection.
        /// </summary>
        public void ShowSelected(string message, Vector3 position, GameObject obj, float duration = 0,
            bool noSound = false)
        {
            _followMouse = false;

            gameObject.SetActive(true);
            if (!noSound)
            {
                AudioManager.Instance.PlaySound(SoundType.Tooltip, 0.04f);
            }

            tooltipUIParents[0].gameObject.SetActive(true);
            tooltipUIParents[0].text.SetText(message);
            tooltipUIParents[0].text.ForceMeshUpdate();
            tooltipUIParents[0].thisRectTransform.sizeDelta =
                tooltipUIParents[0].text.GetRenderedValues(false) +
                new Vector2(50, 40);
            tooltipUIParents[0].thisRectTransform.localPosition = Vector3.zero;


            //get local position of cursor
            Vector2 cursorPos = position;

            if (_camera == null)
            {
                _camera = Camera.main;
            }

            // The position is expected in screen space. It is mapped the same way as the pointer.
            Vector2 viewPos = _camera.ScreenToViewportPoint(cursorPos);
            achorPos = new Vector2(canvas.rect.width * viewPos.x, canvas.rect.height * viewPos.y);

            RectTransform otherRectTransform = obj.GetComponent<RectTransform>();

            float totalX = 0, totalY = 0;
            for (int i = 0; i < tooltipUIParents.Length; i++)
            {
                if (tooltipUIParents[i].gameObject.activeSelf)
                {
                    if (i == 0)
                    {
                        totalX += tooltipUIParents[i].thisRectTransform.rect.width;
                        totalY += tooltipUIParents[i].thisRectTransform.rect.height;
                    }
                    else if (i == 1)
                    {
                        if (totalX < tooltipUIParents[i].thisRectTransform.rect.width)
                        {
                            totalX = tooltipUIParents[i].thisRectTransform.rect.width;
                        }

                        totalY += tooltipUIParents[i].thisRectTransform.rect.height;
                    }
                    else if (i == 2)
                    {
                        totalX += tooltipUIParents[i].thisRectTransform.rect.width;
                    }
                }
            }

            if (achorPos.x + totalX > canvas.rect.width)
            {
                if (achorPos.x - totalX > 0)
                {
                    achorPos.x -= totalX;
                }
                else
                {
                    achorPos.x = 0;
                }
            }

            // On vertical overflow the tooltip drops below the element, going half the element's
            // height down plus the tooltip's own height. Otherwise, for a centered pivot, it is
            // lifted to the element's top edge.
            if (achorPos.y + totalY > canvas.rect.height)
            {
                if (otherRectTransform != null)
                {
                    achorPos.y -= otherRectTransform.rect.height * 0.5f;
                }

                achorPos.y -= totalY;
            }
            else if (otherRectTransform != null && otherRectTransform.pivot.y == 0.5f)
            {
                achorPos.y += otherRectTransform.rect.height * otherRectTransform.pivot.y;
            }


            thisRectTransform.anchoredPosition = achorPos;


            if (timedShowing != null) StopCoroutine(timedShowing);
            if (duration > 0)
            {
                timedShowing = StartCoroutine(TimedShow(duration));
            }
        }

        /// <summary>
        /// This is the multi-panel version of ShowSelected. It has no duration or sound, and the
        /// panel layout must be done before the footprint is measured.
        /// </summary>
        public void ShowManySelected(string[] messages, Vector3 position, GameObject obj)
        {
            _followMouse = false;
            gameObject.SetActive(true);

            foreach (string thisMessage in messages)
            {
                foreach (TooltipUIParent parent in tooltipUIParents)
                {
                    if (parent.gameObject.activeSelf)
                    {
                        continue;
                    }

                    parent.gameObject.SetActive(true);
                    parent.text.SetText(thisMessage);
                    parent.text.ForceMeshUpdate();
                    parent.thisRectTransform.sizeDelta =
                        parent.text.GetRenderedValues(false) +
                        new Vector2(50, 40);
                    parent.thisRectTransform.localPosition = Vector3.zero;

                    break;
                }
            }

            float largestHeight = 0;
            TooltipUIParent thatOne = tooltipUIParents[0];
            for (int i = 1; i < tooltipUIParents.Length; i++)
            {
                if (largestHeight < tooltipUIParents[i].thisRectTransform.sizeDelta.y)
                {
                    largestHeight = tooltipUIParents[i].thisRectTransform.sizeDelta.y;
                    thatOne = tooltipUIParents[i];
                }
            }

            tooltipUIParents[0].thisRectTransform.localPosition = new Vector3(0, largestHeight + 2, 0);

            for (int i = 1; i < tooltipUIParents.Length; i++)
            {
                if (tooltipUIParents[i].gameObject.activeSelf && thatOne != tooltipUIParents[i])
                {
                    float movement = thatOne.thisRectTransform.sizeDelta.x;
                    tooltipUIParents[i].thisRectTransform.localPosition = new Vector3(movement + 2, 0, 0);
                }
            }


            //get local position of cursor
            Vector2 cursorPos = position;

            if (_camera == null)
            {
                _camera = Camera.main;
            }

            Vector2 viewPos = _camera.ScreenToViewportPoint(cursorPos);
            achorPos = new Vector2(canvas.rect.width * viewPos.x, canvas.rect.height * viewPos.y);

            RectTransform otherRectTransform = obj.GetComponent<RectTransform>();

            float totalX = 0, totalY = 0;
            for (int i = 0; i < tooltipUIParents.Length; i++)
            {
                if (tooltipUIParents[i].gameObject.activeSelf)
                {
                    if (i == 0)
                    {
                        totalX += tooltipUIParents[i].thisRectTransform.rect.width;
                        totalY += tooltipUIParents[i].thisRectTransform.rect.height;
                    }
                    else if (i == 1)
                    {
                        if (totalX < tooltipUIParents[i].thisRectTransform.rect.width)
                        {
                            totalX = tooltipUIParents[i].thisRectTransform.rect.width;
                        }

                        totalY += tooltipUIParents[i].thisRectTransform.rect.height;
                    }
                    else if (i == 2)
                    {
                        totalX += tooltipUIParents[i].thisRectTransform.rect.width;
                    }
                }
            }

            if (achorPos.x + totalX > canvas.rect.width)
            {
                if (achorPos.x - totalX > 0)
                {
                    achorPos.x -= totalX;
                }
                else
                {
                    achorPos.x = 0;
                }
            }

            // Only the overflowing amount is subtracted, plus the part of the element below its
            // pivot. This differs from ShowSelected, which moves by the whole height.
            if (achorPos.y + totalY > canvas.rect.height)
            {
                float overflow = achorPos.y + totalY - canvas.rect.height;
                if (otherRectTransform != null)
                {
                    achorPos.y -= otherRectTransform.rect.height * otherRectTransform.pivot.y;
                }

                achorPos.y -= overflow;
            }
            else if (otherRectTransform != null && otherRectTransform.pivot.y == 0.5f)
            {
                achorPos.y += otherRectTransform.rect.height * otherRectTransform.pivot.y;
            }

            thisRectTransform.anchoredPosition = achorPos;
        }
    }
}
