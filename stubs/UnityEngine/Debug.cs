// Stands in for the Unity engine: Debug logging goes to Application.logMessageReceived (dropped when nobody listens).
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Send(message, LogType.Log);
        public static void LogWarning(object message) => Application.Send(message, LogType.Warning);
        public static void LogError(object message) => Application.Send(message, LogType.Error);
        public static void LogException(Exception e) =>
            Application.Send(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace);

        // Pauses the editor in Unity; nothing to pause here.
        public static void Break() { }
    }
}
