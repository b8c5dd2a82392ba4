// Stand-in for the Unity engine: Coroutine, YieldInstruction and WaitForSeconds (stepped by the frame loop).
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        /// <summary>
        /// Measured against Engine.time, which gains a fixed FrameTime each Step, not Unity's
        /// scaled frame time.
        /// </summary>
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        internal int lastStep;
        internal double resumeAt;
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }
}
