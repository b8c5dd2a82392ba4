// Stand-in for the Unity engine: Animation, which holds its clips; clips last no time, so nothing is ever left playing.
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

        public AnimationCullingType cullingType
        {
            get { return m_CullingType; }
            set { m_CullingType = value; }
        }

        public bool isPlaying
        {
            get { return false; }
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
                clip = new AnimationClip { name = newName };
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
            return false;
        }

        // Plays the first clip; it ends at once. False when there is no clip.
        public bool Play()
        {
            foreach (AnimationClip clip in m_Clips)
            {
                if (clip != null)
                {
                    return true;
                }
            }
            return false;
        }

        // Plays the named clip; it ends at once. False when there is no clip of that name.
        public bool Play(string animation)
        {
            return GetClip(animation) != null;
        }

        public void Stop()
        {
        }
    }
}
