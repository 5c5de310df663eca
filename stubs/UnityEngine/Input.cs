// Stand-in for the engine's camera, input and 2D physics (Unity). The device's part feeds the input:
// the host sets the touches and the mouse before a frame; the touches and the scroll last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public Rect pixelRect = new Rect(0f, 0f, 1024f, 768f);

        public float aspect { get { return pixelRect.width / pixelRect.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = orthographicSize * 2f / pixelRect.height;
            Vector3 camera = transform.position;
            // Unlike Unity, which reads position.z as a distance in front of the camera, this stub
            // passes z through unchanged and ignores the camera's rotation.
            return new Vector3(camera.x + (position.x - pixelRect.center.x) * unitsPerPixel,
                camera.y + (position.y - pixelRect.center.y) * unitsPerPixel, position.z);
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;

        public Touch(int fingerId, Vector2 position, TouchPhase phase)
        {
            this.fingerId = fingerId;
            this.position = position;
            this.phase = phase;
        }
    }

    public static class Input
    {
        private static Touch[] _touches = new Touch[0];
        private static bool _button;
        private static bool _buttonLastFrame;
        private static bool _down;
        private static bool _up;

        public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
        public static int touchCount { get { return _touches.Length; } }
        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }

        /// <summary>
        /// Only button 0 ever reports here, while Unity also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && _button; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && _down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && _up; }

        /// <summary>
        /// The device's part: the touches of the next frame.
        /// </summary>
        public static void SetTouches(params Touch[] touches) { _touches = touches; }

        /// <summary>
        /// The device's part: where the mouse is and whether its left button is held.
        /// </summary>
        public static void SetMouse(Vector2 position, bool buttonHeld)
        {
            mousePosition = position;
            _button = buttonHeld;
        }

        /// <summary>
        /// The device's part: the scroll wheel's movement in the next frame.
        /// </summary>
        public static void SetScroll(float delta) { mouseScrollDelta = new Vector2(0f, delta); }

        internal static void BeginFrame()
        {
            _down = _button && !_buttonLastFrame;
            _up = !_button && _buttonLastFrame;
            _buttonLastFrame = _button;
        }

        internal static void EndFrame()
        {
            _touches = new Touch[0];
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            EndFrame();
            _button = _buttonLastFrame = _down = _up = false;
            mousePosition = Vector3.zero;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public abstract bool OverlapPoint(Vector2 point);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;

        /// <summary>
        /// Rotation is ignored here, while Unity tests the point against the rotated box.
        /// </summary>
        public override bool OverlapPoint(Vector2 point)
        {
            Vector2 center = (Vector2)transform.position + offset;
            Vector3 scale = transform.lossyScale;
            return Mathf.Abs(point.x - center.x) <= Mathf.Abs(size.x * scale.x) / 2f
                && Mathf.Abs(point.y - center.y) <= Mathf.Abs(size.y * scale.y) / 2f;
        }
    }

    public static class Physics2D
    {
        public static Collider2D[] OverlapPointAll(Vector2 point)
        {
            List<Collider2D> found = new List<Collider2D>();
            foreach (GameObject go in Host.GameObjects)
            {
                if (go._destroyed || !go.activeInHierarchy)
                    continue;
                foreach (Collider2D collider in go.GetComponents<Collider2D>())
                {
                    if (collider.enabled && collider.OverlapPoint(point))
                        found.Add(collider);
                }
            }
            return found.ToArray();
        }
    }
}
