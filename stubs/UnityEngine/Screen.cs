// Stand-in for the Unity engine: Screen, the size the host sets (1280 x 720 by default).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width
        {
            get { return Engine.ScreenWidth; }
        }

        public static int height
        {
            get { return Engine.ScreenHeight; }
        }

        public static int sleepTimeout { get; set; }
    }
}
