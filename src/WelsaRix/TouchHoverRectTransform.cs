/*
 * Invokes a callback when a finger lifts inside this UI element's screen rectangle, unless that
 * touch, or another lifted in the same frame, lands on a Button. Update gathers the touches that
 * ended this frame. It skips everything while no callback is set, no EventSystem exists or the
 * video preview is full screen. Otherwise it runs two tests: a UI raycast looking for Button
 * components, and a rectangle test against the element's screen corners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace WelsaRix
{
    public class TouchHoverRectTransform : MonoBehaviour
    {
        RectTransform _rectTransform;
        UnityEngine.Events.UnityAction _callbackClicked;
        VideoPreviewHandler _videoPreviewHandler;

        /// <summary>
        /// Write-only; until a callback is assigned, Update does nothing, and assigning null turns
        /// the behaviour off again.
        /// </summary>
        public UnityEngine.Events.UnityAction CallbackClicked
        {
            set { _callbackClicked = value; }
        }

        void Start()
        {
            _rectTransform = GetComponent<RectTransform>();
            // The preview handler is fetched once here; Update reads its IsFullScreen every frame.
            _videoPreviewHandler = AppCoreDatas.Instance.videoPreviewHandler;

        }

        void Update()
        {
            if (_callbackClicked == null)
            {
                return;
            }

           if (!gameObject.activeSelf)

           {
                return;
           }

            if (EventSystem.current == null)
            {
                return;
            }

            if (_videoPreviewHandler.IsFullScreen)
            {
                return;
            }

            List<Vector2> inputsPosition = _GetInputPositions();

            if (inputsPosition.Count == 0)
            {
                return;
            }

            // Any touch hitting a Button suppresses the callback for the whole frame, even if
            // another touch lies inside the rect.
            if (!_RaycastHitsButton(inputsPosition) && (_MouseInRect(inputsPosition)))
            {
                _callbackClicked();
            }
        }

        bool _RaycastHitsButton(List<Vector2> inputsPosition)
        {
            List<RaycastResult> results = new List<RaycastResult>();

            for (int i = 0; i < inputsPosition.Count; i++)
            {
                PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
                pointerEventData.position = inputsPosition[i];

                // All raycasters are queried, so every UI element under the point counts, not only
                // the topmost one.
                EventSystem.current.RaycastAll(pointerEventData, results);

                if (results.Count > 0)
                {
                    for (int j = 0; j < results.Count; j++)
                    {
                        GameObject go = results[j].gameObject;
                        // Only the hit object itself is checked; a Button on a parent of the hit
                        // element is not found.
                        Button button = go.GetComponent<Button>();

                        if (button != null)
                        {
                            return true;
                        }
                    }

                    results.Clear();
                }
            }

            return false;
        }

        bool _MouseInRect(List<Vector2> inputsPosition)
        {
            for (int i = 0; i < inputsPosition.Count; i++)
            {
                Vector2 inputPosition = inputsPosition[i];
                // The touch's screen point is compared with the rect's screen corners.

                //By default, raycasting doesn't work : mouse inputs are not detected.
                //Below is a work-around to get mouse inputs (enters and exits of a designated area).

                List<Vector2> screenCoords = _GetScreenCoordinateOfUIRect(_rectTransform);

                for (int j = 0; j < screenCoords.Count; j++)
                {
                    // GetWorldCorners orders the corners bottom-left, top-left, top-right,
                    // bottom-right, so indexes 0 and 2 bound the rect. With corners (100,50) and
                    // (300,150), a touch at (200,100) counts but one at (100,100) does not, since
                    // the edges are excluded.
                    Vector2 pointDownLeft = new Vector2(screenCoords[0].x, screenCoords[0].y);
                    Vector2 pointTopRight = new Vector2(screenCoords[2].x, screenCoords[2].y);

                    if (pointDownLeft.x < inputPosition.x &&
                        pointTopRight.x > inputPosition.x &&
                        pointDownLeft.y < inputPosition.y &&
                        pointTopRight.y > inputPosition.y)
                    {
                        return true;
                    }
                }

            }

            return false;
        }

        List<Vector2> _GetInputPositions()
        {
            List<Vector2> inputsPosition = new List<Vector2>();

            if (Input.touchCount > 0)
            {
                foreach (Touch touch in Input.touches)
                {
                    // Only touches lifting this frame are kept, so the callback fires on release;
                    // mouse clicks add nothing here.
                    if (touch.phase == TouchPhase.Ended)
                    {
                        inputsPosition.Add(touch.position);
                    }
                }
            }

            return inputsPosition;
        }

        public List<Vector2> _GetScreenCoordinateOfUIRect(RectTransform rt)
        {
            Vector3[] outRectCorner = new Vector3[4];

            rt.GetWorldCorners(outRectCorner);

            List<Vector2> screenCoords = new List<Vector2>();

            for (int x = 0; x < outRectCorner.Length; ++x)
            {
                // With a null camera, the world position's x and y are used as screen pixels,
                // which matches a Screen Space Overlay canvas.
                Vector2 coord = RectTransformUtility.WorldToScreenPoint(null, outRectCorner[x]);
                screenCoords.Add(coord);
            }

            return screenCoords;
        }
    }
}
