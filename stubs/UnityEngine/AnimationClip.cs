// Stand-in for the Unity engine: AnimationClip, a named animation asset (no keys; it lasts no time unless the host gives it a length).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        // Host-facing: how long the clip plays, as the asset would say (0: it ends at once).
        public float length { get; set; }
    }
}
