// Stand-in for UnityEngine.Input, Touch, TouchPhase and Gyroscope: keys and touches come from the start
// program's typed commands (PressKey, AddTouch) and last one frame; the gyroscope only works when the device
// has one (SystemInfo.supportsGyroscope); acceleration is zero.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        bool m_Enabled;

        /// <summary>Stays false on a device without a gyroscope.</summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value && SystemInfo.supportsGyroscope; }
        }

        public Quaternion attitude { get; } = new Quaternion(0f, 0f, 0f, 1f);

    }

    public static class Input
    {
        static readonly List<KeyCode> pendingKeys = new List<KeyCode>();
        static readonly List<Touch> pendingTouches = new List<Touch>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static Touch[] current = new Touch[0];
        static Gyroscope gyroscope = new Gyroscope();

        // ---- feeding (start program and tests) ----
        /// <summary>The key is down (GetKey and GetKeyDown) in the next frame and released (GetKeyUp) in the one after.</summary>
        public static void PressKey(KeyCode key)
        {
            pendingKeys.Add(key);
        }

        /// <summary>A touch present in the next frame only (fingerId = its order among that frame's touches).</summary>
        public static void AddTouch(Vector2 position, Vector2 deltaPosition, TouchPhase phase)
        {
            pendingTouches.Add(new Touch
            {
                fingerId = pendingTouches.Count,
                position = position,
                deltaPosition = deltaPosition,
                phase = phase,
                deltaTime = 1f / 30f
            });
        }

        internal static void BeginFrame()
        {
            up.Clear();
            up.UnionWith(down);
            down.Clear();
            foreach (KeyCode k in pendingKeys)
            {
                down.Add(k);
                up.Remove(k);
            }
            pendingKeys.Clear();
            current = pendingTouches.ToArray();
            pendingTouches.Clear();
        }

        internal static void Reset()
        {
            pendingKeys.Clear();
            pendingTouches.Clear();
            down.Clear();
            up.Clear();
            current = new Touch[0];
            gyroscope = new Gyroscope();
            multiTouchEnabled = true;
        }

        // ---- reading (the game) ----
        public static bool GetKey(KeyCode key) => down.Contains(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        public static float GetAxis(string axisName) => 0f;

        public static int touchCount => current.Length;

        public static Touch[] touches => (Touch[])current.Clone();

        public static Touch GetTouch(int index) => current[index];

        public static bool multiTouchEnabled { get; set; } = true;

        public static Vector3 acceleration => new Vector3(0f, 0f, 0f);

        public static Gyroscope gyro => gyroscope;
    }
}
