// Stand-in for the Unity engine: AnimationClip, a named animation asset (no keys; it lasts no time).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
    }
}
