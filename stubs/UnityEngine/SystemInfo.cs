// Stand-in for the Unity engine: SystemInfo, the machine's memory sizes in megabytes (fixed values).
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int systemMemorySize
        {
            get { return 8192; }
        }

        public static int graphicsMemorySize
        {
            get { return 2048; }
        }
    }
}
