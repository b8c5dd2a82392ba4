/*
 * Extends Effect with a trail that fills in the path moved since the last emission. Past
 * MinimumDistanceBetweenEmissions, each Update emits one particle per
 * MaximumDistanceBetweenEmissions of travel, at least one and at most MaxEmissionsPerFrame. For
 * each particle it walks the transform along the path. Emit and OnEnable reset prevEmitPos so no
 * trail spans a jump.
 */
using UnityEngine;

namespace Vietnam.Effects
{
	public class ParticleInterpolate : Effect
	{
		/// <summary>
		/// A 100 unit jump with the default 1 unit spacing would want 100 particles; the cap
		/// spreads 20 over it, 5 units apart.
		/// </summary>
		private const int MaxEmissionsPerFrame = 20;
		
	    public ParticleSystem TrailParticles;
	    public float MinimumDistanceBetweenEmissions = 0.5f;
	    public float MaximumDistanceBetweenEmissions = 1f;
	
	    private Vector3 prevEmitPos;
		
		public override void Emit(Vector3 Position)
	    {
	        enabled = true;
	        base.Emit(Position);
	        // Reset after base.Emit has moved the transform, so the first Update measures from the
	        // new position.
	        prevEmitPos = transform.position;
	    }
	
	    public override void Emit(Transform AttachTransform, Vector3 Offset, Quaternion Rotation)
		{
	        enabled = true;
	        base.Emit(AttachTransform, Offset, Rotation);
	        prevEmitPos = transform.position;
		}

	    public override void Stop()
	    {
	        enabled = false;
	        base.Stop();
	    }
	
	    void EmitOnce()
	    {
	        TrailParticles.Emit(1);
	    }
	
	    protected virtual void OnEnable()
	    {
	        prevEmitPos = transform.position;
	    }
	
	    protected virtual void Update()
	    {
	        // Tracking the position while emission is off stops re-enabling it from emitting a
	        // burst along the skipped path.
	        if (!TrailParticles.enableEmission)
	        {
	            prevEmitPos = transform.position;
	            return;
	        }
	
	        float dist = (transform.position - prevEmitPos).magnitude;
	        Vector3 curPos = transform.position;
	
	        if (dist > MinimumDistanceBetweenEmissions)
	        {
	            //Extra 1 to make sure numParticlesToEmit is at least one
	            int numParticlesToEmit = Mathf.Max(Mathf.FloorToInt(dist / MaximumDistanceBetweenEmissions), 1);
	            numParticlesToEmit = Mathf.Min(numParticlesToEmit, MaxEmissionsPerFrame);
	            // Travelling 3.2 units with spacing 1 gives 3 particles, each step 3.2 / 3 = 1.067
	            // units, so the last one lands exactly at the current position.
	            Vector3 directionStepVector = (transform.position - prevEmitPos) / numParticlesToEmit;
	
	            do
	            {
	                EmitOnce();
	                // Moves the transform temporarily so each particle spawns at its step
	                // position. The end of Update restores it.
	                prevEmitPos += directionStepVector;
	                transform.position = prevEmitPos;
	            } while (--numParticlesToEmit > 0);
	        }
	        else if (!TrailParticles.isPlaying || TrailParticles.isPaused)
	        {
	            TrailParticles.Play();
	        }
	
	        transform.position = curPos;
	    }
	}
}
