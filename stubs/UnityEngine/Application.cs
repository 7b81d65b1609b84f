// Stands in for the Unity engine: Application settings the game reads and the log event the host listens to.
namespace UnityEngine
{
    public enum SystemLanguage
    {
        Belarusian,
        English,
        Russian,
        Ukrainian
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        // The frame loop runs 1/targetFrameRate s per frame when it is > 0.
        public static int targetFrameRate { get; set; } = -1;

        // Set by the host (Unity reads it from the device).
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static void OpenURL(string url) { }

        internal static void Send(object message, LogType type, string stackTrace = "") =>
            logMessageReceived?.Invoke(message == null ? "Null" : message.ToString(), stackTrace ?? "", type);
    }
}
