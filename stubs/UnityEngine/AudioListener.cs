// Stand-in for the Unity engine: AudioListener, whose static volume is the master volume (held, nothing sounds).
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        private static float s_Volume = 1f;

        public static float volume
        {
            get { return s_Volume; }
            set { s_Volume = value; }
        }
    }
}
