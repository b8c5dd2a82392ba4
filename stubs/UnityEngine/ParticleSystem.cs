// Stand-in for the Unity engine: ParticleSystem, which holds its play state and makes no particles.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField]
        private bool m_EnableEmission = true;
        private bool m_Playing;
        private bool m_Paused;

        public bool enableEmission
        {
            get { return m_EnableEmission; }
            set { m_EnableEmission = value; }
        }

        public bool isPlaying
        {
            get { return m_Playing; }
        }

        public bool isPaused
        {
            get { return m_Paused; }
        }

        public void Play()
        {
            m_Playing = true;
            m_Paused = false;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
        }

        public void Clear()
        {
        }

        public void Emit(int count)
        {
        }

        // Runs the system ahead by t seconds and leaves it paused, as the engine does.
        public void Simulate(float t)
        {
            m_Playing = false;
            m_Paused = true;
        }

        // No particle is ever made, so none is alive: waits for a system to die out end at once.
        public bool IsAlive()
        {
            return false;
        }

        public bool IsAlive(bool withChildren)
        {
            return false;
        }
    }
}
