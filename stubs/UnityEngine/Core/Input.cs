// Stands in for Unity's UnityEngine.Input: the key pressed by the host's `key` command is down for one frame; no mouse, touch or sensors.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32, BackQuote = 96, C = 99, F = 102, M = 109, Q = 113,
        KeypadEnter = 271, LeftShift = 304, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public class LocationService
    {
        public bool isEnabledByUser => false;
    }

    public static class Input
    {
        static KeyCode _pressed, _down, _up;

        internal static void Press(KeyCode key) => _pressed = key;

        internal static void NextFrame()
        {
            _up = _down;
            _down = _pressed;
            _pressed = KeyCode.None;
        }

        /// <summary>
        /// In Unity, GetKey stays true on each frame a key is held. Here it is true only on the
        /// frame GetKeyDown is, since a pressed key lasts one frame.
        /// </summary>
        public static bool GetKey(KeyCode key) => key != KeyCode.None && key == _down;
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == _down;
        public static bool GetKeyUp(KeyCode key) => key != KeyCode.None && key == _up;
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => Vector3.zero;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => default;
        public static bool multiTouchEnabled { get; set; }
        /// <summary>
        /// Any axis name gives 0 here, while Unity throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
        public static DeviceOrientation deviceOrientation => DeviceOrientation.Unknown;
        public static LocationService location { get; } = new LocationService();
    }
}
