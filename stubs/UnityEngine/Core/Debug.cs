// Stand-in for UnityEngine: Debug, logs written to standard output; drawing does nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message ?? "Null");
        public static void Log(object message, Object context) => Console.WriteLine(message ?? "Null");
        /// <summary>
        /// Warnings and errors print just as Log does, with no level and no context; Unity records
        /// each message's log type.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine(message ?? "Null");
        public static void LogWarning(object message, Object context) => Console.WriteLine(message ?? "Null");
        public static void LogError(object message) => Console.WriteLine(message ?? "Null");
        public static void LogError(object message, Object context) => Console.WriteLine(message ?? "Null");
        public static void LogException(Exception exception) => Console.WriteLine(exception);
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}
