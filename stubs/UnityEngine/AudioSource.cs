// Stand-in for the Unity engine: AudioSource, which holds its clip and volume and plays nothing.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [SerializeField]
        private AudioClip m_Clip;
        [SerializeField]
        private float m_Volume = 1f;
        [SerializeField]
        private bool m_Loop;
        private bool m_Started;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        // Clips last no time, so a source that was started plays on only while it loops.
        public bool isPlaying
        {
            get { return m_Started && m_Loop && m_Clip != null; }
        }

        public void Play()
        {
            m_Started = true;
        }

        public void PlayDelayed(float delay)
        {
            m_Started = true;
        }

        public void Stop()
        {
            m_Started = false;
        }
    }
}
