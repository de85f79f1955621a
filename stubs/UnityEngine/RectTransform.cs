// Stand-in for the Unity engine's RectTransform, Canvas, Camera and RectTransformUtility. Offsets
// follow anchors, pivot and size as in the engine; nothing is laid out or drawn.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        /// <summary>
        /// The rect relative to the pivot. A screen-overlay canvas spans the screen.
        /// </summary>
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                var canvas = gameObject.GetComponent<Canvas>();
                if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    size = new Vector2(Screen.width, Screen.height) / canvas.scaleFactor;
                }
                else if (parent is RectTransform p)
                {
                    Rect pr = p.rect;
                    size += Vector2.Scale(anchorMax - anchorMin, new Vector2(pr.width, pr.height));
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>
        /// Where the pivot lies in screen pixels, for a rect under a screen-overlay canvas.
        /// </summary>
        internal Vector2 ScreenPivot(out float scaleFactor)
        {
            var canvas = gameObject.GetComponent<Canvas>();
            if ((canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay) || !(parent is RectTransform p))
            {
                scaleFactor = canvas != null ? canvas.scaleFactor : 1f;
                Rect own = rect;
                return new Vector2(-own.x, -own.y) * scaleFactor;
            }
            // Rotation and scale of each transform are ignored here, unlike Unity, where both move
            // a child's pivot on screen.
            Vector2 parentPivot = p.ScreenPivot(out scaleFactor);
            Rect pr = p.rect;
            var anchor = new Vector2(
                pr.x + pr.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x),
                pr.y + pr.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
            return parentPivot + (anchor + anchoredPosition) * scaleFactor;
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class Camera : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public float scaleFactor = 1f;
        public int sortingOrder;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Converts a screen point to a point relative to the rect's pivot.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The cam argument is ignored and the result is always true, unlike Unity, which
            // projects through the camera for camera and world-space canvases and returns false
            // when the ray misses the rect's plane.
            Vector2 pivot = rect.ScreenPivot(out float scaleFactor);
            localPoint = (screenPoint - pivot) / scaleFactor;
            return true;
        }
    }
}
