// Stand-in for the Unity engine: Animation, which holds its clips; a clip plays for its length (none, unless the host gave one).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        [SerializeField]
        private List<AnimationClip> m_Clips = new List<AnimationClip>();
        [SerializeField]
        private AnimationCullingType m_CullingType = AnimationCullingType.AlwaysAnimate;
        private Dictionary<string, AnimationState> m_States;
        private AnimationClip m_Playing;
        private float m_PlayStart;

        public AnimationCullingType cullingType
        {
            get { return m_CullingType; }
            set { m_CullingType = value; }
        }

        public bool isPlaying
        {
            get { return m_Playing != null && Time.time - m_PlayStart < m_Playing.length; }
        }

        // The state of the clip of that name, or null.
        public AnimationState this[string name]
        {
            get
            {
                AnimationClip clip = GetClip(name);
                if (clip == null)
                {
                    return null;
                }
                if (m_States == null)
                {
                    m_States = new Dictionary<string, AnimationState>();
                }
                AnimationState state;
                if (!m_States.TryGetValue(name, out state) || state.clip != clip)
                {
                    state = new AnimationState(clip);
                    m_States[name] = state;
                }
                return state;
            }
        }

        // Host-facing: gives the animation a clip under a name (as the inspector's clip list would).
        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                return;
            }
            if (clip.name != newName)
            {
                clip = new AnimationClip { name = newName, length = clip.length };
            }
            m_Clips.Add(clip);
        }

        public AnimationClip GetClip(string name)
        {
            foreach (AnimationClip clip in m_Clips)
            {
                if (clip != null && clip.name == name)
                {
                    return clip;
                }
            }
            return null;
        }

        public bool IsPlaying(string name)
        {
            return isPlaying && m_Playing.name == name;
        }

        // Plays the first clip for its length. False when there is no clip.
        public bool Play()
        {
            foreach (AnimationClip clip in m_Clips)
            {
                if (clip != null)
                {
                    return Start(clip);
                }
            }
            return false;
        }

        // Plays the named clip for its length, in place of the one playing. False when there is no clip of that name.
        public bool Play(string animation)
        {
            AnimationClip clip = GetClip(animation);
            return clip != null && Start(clip);
        }

        private bool Start(AnimationClip clip)
        {
            m_Playing = clip;
            m_PlayStart = Time.time;
            return true;
        }

        public void Stop()
        {
            m_Playing = null;
        }
    }
}
