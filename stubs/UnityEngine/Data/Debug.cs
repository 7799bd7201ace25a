// Stand-in for UnityEngine's Debug: log calls print one line to standard output with the prefix "[log] "
// (silenced by Debug.Quiet); drawing helpers do nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly object gate = new object();

        public static bool Quiet { get; set; }

        private static void Write(string kind, object message)
        {
            if (Quiet)
                return;
            string text = message == null ? "Null" : message.ToString();
            lock (gate)
                Console.WriteLine("[log] " + kind + text);
        }

        public static void Log(object message) { Write("", message); }
        /// <summary>
        /// The context object is ignored here. In Unity it links the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }

        public static void Assert(bool condition) { if (!condition) Write("Error: ", "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write("Error: ", message); }

        /// <summary>
        /// Nothing is drawn here. Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}
