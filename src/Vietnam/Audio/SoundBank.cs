/*
 * Plays named sounds at world positions from a pool of audio sources. Awake calls Init, which
 * indexes the configured SoundInfo entries by name and builds the pool from BaseAudioSource; Play
 * needs both. The static PlaySound overloads route to the singleton's Play. Play picks a weighted
 * random clip, sets up a pooled source, and starts a coroutine that returns the source to the pool
 * once it stops and then runs the optional callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Vietnam.Audio
{
    public class SoundBank : Singleton<SoundBank>
    {
        public AudioSource BaseAudioSource;
        public SoundInfo[] Sounds;
        protected AutoPrefabPool<AudioSource> Sources;
        protected Dictionary<string, SoundInfo> SoundLookup;

        /// <summary>
        /// Duplicate names collapse into the first entry: two entries called Shot with 2 and 3
        /// clips become one Shot with 5 clips and a re-summed weight.
        /// </summary>
        protected virtual void Init()
        {
            //Create SoundInfo lookup structure and sums weights for each clip info
            SoundLookup = new Dictionary<string, SoundInfo>();

            for (int SoundIndex = 0; SoundIndex < Sounds.Length; SoundIndex++)
            {
                SoundInfo Sound = Sounds[SoundIndex];
                SoundInfo Existing = null;

                if (SoundLookup.TryGetValue(Sound.Name, out Existing))
                {
                    Debug.LogWarning("Sound bank contains two sounds with the same name. They will have their clips merged.");
                    Existing.MergeClips(Sound);
                }
                else
                {
                    SoundLookup.Add(Sound.Name, Sound);
                    Sound.SumWeights();
                }
            }

            // Without a BaseAudioSource the pool stays null, and every later Play logs an error
            // and returns null.
            if (BaseAudioSource != null)
            {
                Sources = new AutoPrefabPool<AudioSource>(BaseAudioSource, 4);
            }
        }
        
        /// <summary>
        /// Each static overload returns null when no SoundBank instance exists, so callers must
        /// handle a null result.
        /// </summary>
        public static AudioSource PlaySound(string SoundName, Vector3 Position)
        {
            if (InstanceExists)
            {
                return Instance.Play(SoundName, Position, false, null, 0f);
            }
            
            return null;
        }

        public static AudioSource PlaySound(string SoundName, Vector3 Position, Action Callback)
        {
            if (InstanceExists)
            {
                return Instance.Play(SoundName, Position, false, Callback, 0f);
            }
            
            return null;
        }

        public static AudioSource PlaySound(string SoundName, Vector3 Position, Action Callback, float Delay)
        {
            if (InstanceExists)
            {
                return Instance.Play(SoundName, Position, false, Callback, Delay);
            }
            
            return null;
        }
        
        public static AudioSource PlaySound(string SoundName, Vector3 Position, bool Loop)
        {
            if (InstanceExists)
            {
                return Instance.Play(SoundName, Position, Loop, null, 0f);
            }
            
            return null;
        }

        public static AudioSource PlaySound(string SoundName, Vector3 Position, bool Loop, float Delay)
        {
            if (InstanceExists)
            {
                return Instance.Play(SoundName, Position, Loop, null, Delay);
            }
            
            return null;
        }

        /// <summary>
        /// Returns null without starting anything or calling OnComplete in four cases: a null or
        /// empty name, a missing pool, an unknown name (logged), or a sound with no clips (not
        /// logged).
        /// </summary>
        public virtual AudioSource Play(string SoundName, Vector3 Position, bool Loop, Action OnComplete, float Delay)
        {
            if (string.IsNullOrEmpty(SoundName))
            {
                return null;
            }
            
            if (Sources == null)
            {
                Debug.LogError("No sources pool. Is the base audio source prefab set?");
                return null;
            }
            
            SoundInfo Info;

            if (SoundLookup.TryGetValue(SoundName, out Info))
            {
                if (Info.Clips.Length > 0)
                {
                    AudioSource Source = Sources.Get();
                    Source.clip = Info.GetRandomClip().Clip;
                    Source.loop = Loop;
                    
                    if (Delay > 0f)
                    {
                        Source.PlayDelayed(Delay);
                    }
                    else
                    {
                        Source.Play();
                    }
					
                    Source.transform.position = Position;
                    // A looping source keeps isPlaying true, so it only goes back to the pool and
                    // fires OnComplete after the caller stops it.
                    StartCoroutine(WaitForSoundThenRepool(Source, OnComplete));
                    return Source;
                }
            }
            else
            {
                Debug.LogError("No sound found with name " + SoundName);
            }

            return null;
        }

        private IEnumerator WaitForSoundThenRepool(AudioSource Source, Action Callback)
        {
            // The first yield skips the frame in which the sound was started, before isPlaying is
            // polled.
            yield return null;
            
            while (Source.isPlaying)
            {
                yield return null;
            }
            
            // The source is already back in the pool before the callback runs.
            Sources.Return(Source);
            
            if (Callback != null)
            {
                Callback();
            }
        }

        /// <summary>
        /// Init runs here, so before this object wakes Sources is null and a Play call would log an
        /// error and return null.
        /// </summary>
        protected override void Awake()
        {
            base.Awake ();
            Init();
        }
    }
}
