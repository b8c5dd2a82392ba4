// Stand-in for the Unity engine: AnimationState, the play state of one clip in an Animation.
namespace UnityEngine
{
    public class AnimationState
    {
        internal AnimationState(AnimationClip clip)
        {
            this.clip = clip;
        }

        public AnimationClip clip { get; private set; }

        public float normalizedTime { get; set; }
    }
}
