// Stand-in for the Unity engine: Debug, logging one line each to standard output and Engine.LogLines.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Engine.Log(Text(message));
        }

        public static void LogWarning(object message)
        {
            Engine.Log("LogWarning: " + Text(message));
        }

        public static void LogError(object message)
        {
            Engine.Log("LogError: " + Text(message));
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }
}
