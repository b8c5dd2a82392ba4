/*
 * Plays queued voice-over sound names one at a time through SoundBank. Enqueue drops a name when
 * MaxQueueLength entries are already waiting. Update starts the next name only when IsPlaying is
 * false, and the SoundBank completion callback clears IsPlaying again.
 */
using System;
using System.Collections.Generic;
using Vietnam.Audio;

namespace Vietnam.Audio
{
	public class VOQueue : Singleton<VOQueue>
	{
		private Queue<string> SoundQueue;
		public int MaxQueueLength = 2;
		private bool IsPlaying = false;
		
		public static void EnqueueSound(string Sound)
		{
			if (InstanceExists)
			{
				Instance.Enqueue(Sound);
			}
		}
		
		public void Enqueue(string Sound)
		{
			if (SoundQueue.Count < MaxQueueLength)
			{
				SoundQueue.Enqueue(Sound);
			}
		}
		
		private void Update()
		{
			if (!IsPlaying && SoundQueue.Count > 0)
			{
				IsPlaying = true;
				string Sound = SoundQueue.Dequeue();
				// If PlaySound returns null the callback never fires, so IsPlaying is cleared here
				// to keep a missing sound from blocking the queue.
				if (SoundBank.PlaySound(Sound, transform.position, () => { IsPlaying = false; }) == null)
				{
					IsPlaying = false;
				}
			}
		}

		protected override void Awake()
		{
			base.Awake ();
			SoundQueue = new Queue<string>();
		}
	}
}
