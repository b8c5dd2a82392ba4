/*
 * Serves pooled effects and projectiles by name. Awake builds one AutoPrefabPool per configured
 * entry, keyed by its Name, and deactivates each prefab. Every Emit overload, and
 * EmitProjectileEffect, returns null for an empty or unknown name. Otherwise it takes an instance
 * from the matching pool, starts it, and subscribes a handler that returns it to that pool when
 * the instance signals its end. Both end events clear their handlers after firing, so each Get
 * adds one return handler that fires once.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Vietnam.Effects
{
	public class EffectsManager : Singleton<EffectsManager>
	{
		public EffectSettings[] Effects;
		public ProjectileSettings[] Projectiles;

		private Dictionary<string, AutoPrefabPool<Effect>> EffectsLookup;
		private Dictionary<string, AutoPrefabPool<ProjectileEffect>> ProjectilesLookup;
		
		public Effect Emit(string Effect, Vector3 Position)
		{
			if (string.IsNullOrEmpty(Effect))
			{
				return null;
			}
			
			AutoPrefabPool<Effect> effectPool;
			
			if (EffectsLookup.TryGetValue(Effect, out effectPool))
			{
				Effect e = effectPool.Get();
				e.Emit(Position);
				// The lambda captures effectPool, so the instance goes back to the pool it came
				// from.
				e.OnNextEffectEnded += (t) => effectPool.Return(t);
				return e;
			}
			else
			{
				return null;
			}
		}

		public Effect Emit(string Effect, Vector3 Position, Quaternion Rotation)
		{
			if (string.IsNullOrEmpty(Effect))
			{
				return null;
			}
			
			AutoPrefabPool<Effect> effectPool;
			
			if (EffectsLookup.TryGetValue(Effect, out effectPool))
			{
				Effect e = effectPool.Get();
				e.Emit(Position, Rotation);
				e.OnNextEffectEnded += (t) => effectPool.Return(t);
				return e;
			}
			else
			{
				return null;
			}
		}
		
		public Effect Emit(string Effect, Transform AttachPoint, Vector3 Offset, Quaternion Rotation)
		{
			if (string.IsNullOrEmpty(Effect))
			{
				return null;
			}
			
			AutoPrefabPool<Effect> effectPool;
			
			if (EffectsLookup.TryGetValue(Effect, out effectPool))
			{
				Effect e = effectPool.Get();
				e.Emit(AttachPoint, Offset, Rotation);
				e.OnNextEffectEnded += (t) => effectPool.Return(t);
				return e;
			}
			else
			{
				return null;
			}
		}
		
		public ProjectileEffect EmitProjectileEffect(string Effect, Vector3 Position, Vector3 Target)
		{
			if (string.IsNullOrEmpty(Effect))
			{
				return null;
			}
			
			AutoPrefabPool<ProjectileEffect> effectPool;
			
			if (ProjectilesLookup.TryGetValue(Effect, out effectPool))
			{
				ProjectileEffect e = effectPool.Get();
				e.EmitProjectile(Position, Target);
				// OnNextProjectileHit fires from ProjectileEffect.HitTarget, which is what returns
				// the projectile to this pool.
				e.OnNextProjectileHit += (t) => effectPool.Return(t);
				return e;
			}
			else
			{
				return null;
			}
		}
		
		protected override void Awake()
		{
			base.Awake();
			
			EffectsLookup = new Dictionary<string, AutoPrefabPool<Effect>>();
			
			foreach (EffectSettings e in Effects)
			{
				// Dictionary.Add throws on a repeated Name, so names must be unique. Each pool
				// gets a callback that parents an instance under this manager's transform.
				EffectsLookup.Add(e.Name, new AutoPrefabPool<Effect>(e.Effect, (t) => t.transform.parent = transform, null, 1));
				e.Effect.gameObject.SetActive(false);
			}
			
			ProjectilesLookup = new Dictionary<string, AutoPrefabPool<ProjectileEffect>>();
			
			foreach (ProjectileSettings e in Projectiles)
			{
				ProjectilesLookup.Add(e.Name, new AutoPrefabPool<ProjectileEffect>(e.Effect, (t) => t.transform.parent = transform, null, 1));
				e.Effect.gameObject.SetActive(false);
			}
		}
	}
}
