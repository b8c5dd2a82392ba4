// Stand-in for the Unity engine: Time, the clock of the frame loop (a fixed step of Engine.FrameTime).
namespace UnityEngine
{
    public static class Time
    {
        public static float time
        {
            get { return (float)Engine.time; }
        }

        public static float deltaTime
        {
            get { return Engine.FrameTime; }
        }

        // Time is never scaled here, so this is the same clock as time.
        public static float realtimeSinceStartup
        {
            get { return (float)Engine.time; }
        }
    }
}
