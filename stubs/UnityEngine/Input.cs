// Stand-in for UnityEngine.Input, Touch, TouchPhase and KeyCode: input is set by the host or a test
// (SetHold, PressKey) and becomes visible at the next PlayerLoop.Frame. The game runs as on the phone
// it was made for: the hold is one touch (finger 0), and the mouse button mirrors it as a phone does.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None, Backslash, C, D, Escape, Home, Joystick1Button0, Joystick1Button14, Joystick1Button15,
        L, LeftShift, M, O, P, R, Return, Space,
    }

    public static class Input
    {
        static bool s_holdWanted, s_downPending, s_upPending, s_touching, s_hasTouch;
        static Vector2 s_holdPos, s_prevPos;
        static Touch s_touch;
        static HashSet<KeyCode> s_pressed = new HashSet<KeyCode>(), s_keys = new HashSet<KeyCode>();

        // Host/test: the one touch of the game goes down (or moves) / up at the given screen position.
        public static void SetHold(bool down, Vector2 position)
        {
            s_holdPos = position;
            if (down && !s_holdWanted) s_downPending = true;
            if (!down && s_holdWanted) s_upPending = true;
            s_holdWanted = down;
        }

        // Host/test: the key is down during the next frame only (GetKeyDown and GetKey true then).
        public static void PressKey(KeyCode key) => s_pressed.Add(key);

        internal static void BeginFrame()
        {
            (s_keys, s_pressed) = (s_pressed, s_keys);
            s_pressed.Clear();
            var t = s_touch;
            if (s_touching && (s_upPending || !s_holdWanted))
            {
                t.phase = TouchPhase.Ended;
                t.deltaPosition = s_holdPos - s_prevPos;
                s_touching = false;
                s_upPending = false;
                s_hasTouch = true;
            }
            else if (s_holdWanted || s_downPending)
            {
                t.deltaPosition = s_touching ? s_holdPos - s_prevPos : Vector2.zero;
                t.phase = !s_touching ? TouchPhase.Began : t.deltaPosition == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
                s_touching = true;
                s_downPending = false;
                s_hasTouch = true;
            }
            else s_hasTouch = false;
            t.fingerId = 0;
            t.position = s_holdPos;
            s_prevPos = s_holdPos;
            s_touch = t;
        }

        internal static void Reset()
        {
            s_holdWanted = s_downPending = s_upPending = s_touching = s_hasTouch = false;
            s_holdPos = s_prevPos = Vector2.zero;
            s_touch = default;
            s_pressed.Clear();
            s_keys.Clear();
        }

        public static bool touchSupported => true;
        public static int touchCount => s_hasTouch ? 1 : 0;
        public static Touch[] touches => s_hasTouch ? new[] { s_touch } : new Touch[0];
        public static Vector3 mousePosition => new Vector3(s_touch.position.x, s_touch.position.y, 0f);
        public static bool GetMouseButton(int button) => button == 0 && s_hasTouch && s_touch.phase != TouchPhase.Ended;
        public static bool GetKey(KeyCode key) => s_keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_keys.Contains(key);
    }
}
