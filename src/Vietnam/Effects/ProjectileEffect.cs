/*
 * Moves a pooled projectile in a straight line at MoveSpeed units per second toward a target,
 * optionally facing along its path. EmitProjectile activates and aims it and can attach a named
 * effect from EffectsManager. Update advances it and calls HitTarget once it has passed the
 * target. HitTarget fires and clears OnNextProjectileHit, plays HitSound, stops the attached
 * effect and deactivates the object.
 */
using System;
using UnityEngine;
using Vietnam.Audio;

namespace Vietnam.Effects
{
    public class ProjectileEffect : MonoBehaviour
    {
        public float MoveSpeed = 1f;
        public bool FaceTarget = true;

        public string AttachedEffect;
        public string HitSound;

        public Vector3 AttachedEffectOffset;
	    public Transform AttachedEffectPoint;

        private Vector3 MoveVector;

        public Vector3 Target { get; private set; }

        private Effect AttachedEffectReference;
        
        public event Action<ProjectileEffect> OnNextProjectileHit;

        public void EmitProjectile(Vector3 Position, Vector3 Target)
        {
            this.Target = Target;

            gameObject.SetActive(true);
            transform.position = Position;
            
            MoveVector = Vector3.Normalize(Target - Position) * MoveSpeed;
            
            if (FaceTarget)
            {
                transform.forward = MoveVector;
            }

			if (AttachedEffect != null)
			{
				AttachedEffectReference = EffectsManager.Instance.Emit(AttachedEffect, AttachedEffectPoint, AttachedEffectOffset, Quaternion.identity);
			}
        }
        
        protected virtual void HitTarget()
        {
            if (OnNextProjectileHit != null)
            {
                OnNextProjectileHit(this);
                OnNextProjectileHit = null;
            }
	        
            SoundBank.PlaySound(HitSound, transform.position);
            
            if (AttachedEffectReference != null)
            {
                AttachedEffectReference.Stop();
                AttachedEffectReference = null;
            }

            gameObject.SetActive(false);
        }

        public void Update()
        {
            transform.position += MoveVector * Time.deltaTime;

            // A negative dot product means the target now lies behind the direction of travel.
            // Heading +x toward x = 10, a step to x = 10.3 gives -0.3 times the speed, so the hit
            // triggers on the frame the projectile overshoots.
            if (Vector3.Dot(Target - transform.position, MoveVector) < 0f)
            {
                HitTarget();
            }
        }
    }
}
