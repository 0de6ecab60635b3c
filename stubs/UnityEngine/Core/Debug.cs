// Stand-in for Unity's Debug, Gizmos, Input, Screen, SystemInfo and QualitySettings (UnityEngine): log into Host.Log, device values the host sets.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild { get; set; }

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message)
        {
            Host.Write(Text(message));
        }

        public static void Log(object message, Object context)
        {
            Host.Write(Text(message));
        }

        public static void LogWarning(object message)
        {
            Host.Write("Warning: " + Text(message));
        }

        public static void LogWarning(object message, Object context)
        {
            Host.Write("Warning: " + Text(message));
        }

        public static void LogError(object message)
        {
            Host.Write("Error: " + Text(message));
        }

        public static void LogException(Exception exception)
        {
            Host.Write("Exception: " + exception);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
            // Editor-only drawing: nothing is drawn in the player.
        }
    }

    public static class Input
    {
        /// <summary>
        /// This stays fixed until the host sets it, where Unity reads the device's accelerometer.
        /// </summary>
        public static Vector3 acceleration { get; set; } = new Vector3(0f, 0f, -1f);
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are settable and default to 1280x720, where Unity reports the real
        /// display and changes it only through Screen.SetResolution.
        /// </summary>
        public static int width { get; set; } = 1280;

        public static int height { get; set; } = 720;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        public static int graphicsMemorySize { get; set; } = 512;

        public static int systemMemorySize { get; set; } = 2048;
    }

    public static class QualitySettings
    {
        static int level = 2;

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            level = index;
        }
    }
}
