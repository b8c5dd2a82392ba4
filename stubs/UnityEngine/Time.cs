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
            get { return Engine.FrameTime * Engine.timeScale; }
        }

        public static float timeScale
        {
            get { return Engine.timeScale; }
            set { Engine.timeScale = value < 0f ? 0f : value; }
        }

        // Unscaled: one FrameTime per frame run.
        public static float realtimeSinceStartup
        {
            get { return (float)Engine.realtime; }
        }

        public static int frameCount
        {
            get { return Engine.frameCount; }
        }
    }
}
