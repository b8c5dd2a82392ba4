/*
 * Plays a reusable visual effect built from the Animation and ParticleSystem components under this
 * object, which Awake caches. Each Emit overload activates the object, records its current parent,
 * places it, restarts every animation and particle system, and starts WaitForAnimations. That
 * coroutine polls each frame until nothing is playing or alive. It then restores the recorded
 * parent, fires and clears OnNextEffectEnded, and deactivates the object. Stop only restores the
 * parent and halts the components; the coroutine still performs the end steps.
 */
using System;
using System.Collections;
using UnityEngine;
using Vietnam;

namespace Vietnam.Effects
{
	public class Effect : MonoBehaviour
	{
		protected Animation[] Animations;
		protected ParticleSystem[] Systems;
		protected Transform DefaultParent;
		
		/// <summary>
		/// Cleared after it fires, so a handler added for one emission runs once and must be added
		/// again for the next.
		/// </summary>
		public event Action<Effect> OnNextEffectEnded;
		
		public virtual void Emit(Vector3 Position)
		{
			gameObject.SetActive(true);
			DefaultParent = transform.parent;
			transform.position = Position;
			
			foreach (Animation anim in Animations)
			{
				// Stopping before playing restarts each component from the beginning even if it
				// was still running.
				anim.Stop();
				anim.Play();
			}
			
			foreach (ParticleSystem system in Systems)
			{
				system.Stop();
				system.Play();
			}
			
			StartCoroutine(WaitForAnimations());
		}

		public virtual void Emit(Vector3 Position, Quaternion Rotation)
		{
			gameObject.SetActive(true);
			DefaultParent = transform.parent;
			transform.position = Position;
			transform.rotation = Rotation;
			
			foreach (Animation anim in Animations)
			{
				anim.Stop();
				anim.Play();
			}
			
			foreach (ParticleSystem system in Systems)
			{
				system.Stop();
				system.Play();
			}
			
			StartCoroutine(WaitForAnimations());
		}
		
		public virtual void Emit(Transform AttachTransform, Vector3 Offset, Quaternion Rotation)
		{
			gameObject.SetActive(true);
			DefaultParent = transform.parent;
			// Parenting makes Offset and Rotation local to AttachTransform, so the effect follows
			// it until Stop or the end of the coroutine.
			transform.parent = AttachTransform;
			transform.localPosition = Offset;
			transform.localRotation = Rotation;
			
			foreach (Animation anim in Animations)
			{
				anim.Stop();
				anim.Play();
			}
			
			foreach (ParticleSystem system in Systems)
			{
				system.Stop();
				system.Play();
			}
			
			StartCoroutine(WaitForAnimations());
		}
		
		public virtual void Stop()
		{
			transform.parent = DefaultParent;
			
			foreach (Animation anim in Animations)
			{
				anim.Stop();
			}
			
			foreach (ParticleSystem system in Systems)
			{
				system.Stop();
			}
		}
		
		protected IEnumerator WaitForAnimations()
		{
			bool Playing = true;
			
			while (Playing)
			{
				// Yielding before the check gives the components started in Emit one frame before
				// they are tested.
				yield return null;
				Playing = false;
				
				foreach (Animation anim in Animations)
				{
					if (anim.isPlaying)
					{
						Playing = true;
					}
				}
				
				foreach (ParticleSystem system in Systems)
				{
					if (system.IsAlive(true))
					{
						Playing = true;
					}
				}
			}
			
			// An attached effect that ends without Stop leaves its attach point too.
			transform.parent = DefaultParent;
			
			if (OnNextEffectEnded != null)
			{
				OnNextEffectEnded(this);
				OnNextEffectEnded = null;
			}
			
			gameObject.SetActive(false);
		}
		
		private void Awake()
		{
			Animations = GetComponentsInChildren<Animation>();
			Systems = GetComponentsInChildren<ParticleSystem>();
		}
	}
}
