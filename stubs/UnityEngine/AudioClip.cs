// Stand-in for the Unity engine: AudioClip, a sound asset (no samples; it lasts no time).
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }
}
