/*
 * Drives per-turn weather. PrepareWeather fills a turn-indexed array of clear, cloudy and raining
 * turns from the configuration picked by a GameSettings weather value. GetWeatherForTurn reads
 * that array back by 1-based turn. SetState applies one weather type through the rain particles,
 * the global _Weather shader tint and a fade of the rain sound. Update keeps one set of transforms
 * at the camera position with a fixed height and another at the camera's look position.
 */
using System;
using System.Collections;
using UnityEngine;
using Vietnam.GameSystems;
using Random = UnityEngine.Random;

namespace Vietnam.GameSystems
{
	public class RainController : Singleton<RainController>
	{
		public ParticleSystem[] Systems;

		public Transform[] FollowCamTransforms;
		public Transform[] FollowLookTransforms;
		public GameObject[] PCOnlyEffects;

		public float FixedFollowY;

		public Color RainTint;

		public WeatherSettingsConfiguration[] Settings;
		private WeatherType[] Weather;

		/// <summary>
		/// Turn 1 maps to index 0, and turns past the prepared count read as Clear; PrepareWeather
		/// must have run first.
		/// </summary>
		public WeatherType GetWeatherForTurn(int Turn)
		{
			int WeatherIndex = Turn - 1;
			
			if (WeatherIndex >= Weather.Length)
			{
				return WeatherType.Clear;
			}
			
			return Weather[WeatherIndex];
		}
		
		public void PrepareWeather(int NumTurns, GameSettings.WeatherSettings WeatherSettings)
		{
			if (Settings.Length == 0)
			{
				Debug.LogError("No weather settings configured");
				return;
			}
			
			// The enum value indexes Settings directly; a value beyond the array falls back to the
			// last configuration and logs an error.
			int SettingsIndex = (int)WeatherSettings;

			if (SettingsIndex >= Settings.Length)
			{
				SettingsIndex = Settings.Length - 1;
				Debug.LogError("Weather settings not configured for " + WeatherSettings);
			} 

			WeatherSettingsConfiguration Config = Settings[SettingsIndex];
			// NumTurns must be at least 1, since the first entry is always written.
			Weather = new WeatherType[NumTurns];
			
			//Always start with clear weather
			Weather[0] = WeatherType.Clear;
			
			// Each cycle writes a clear run, one Cloudy turn and a rain run, each cut short at
			// NumTurns. With NumTurns 8, clear 2 and rain 3, the turns are Clear, Clear, Clear,
			// Cloudy, Raining, Raining, Raining, then a new cycle starts with Clear. The Cloudy
			// turn always advances the index, so the loop ends even when both runs draw 0.
			for (int WeatherIndex = 1; WeatherIndex < NumTurns; )
			{
				// Integer Random.Range excludes its maximum, so the + 1 makes MaxClearTime and
				// MaxRainTime reachable.
				int ClearTime = Random.Range(Config.MinClearTime, Config.MaxClearTime + 1);
				int RainTime = Random.Range(Config.MinRainTime, Config.MaxRainTime + 1);
				
				//Clear
				for (; ClearTime > 0 && WeatherIndex < NumTurns; WeatherIndex++, ClearTime--)
				{
					Weather[WeatherIndex] = WeatherType.Clear;
				}
				
				if (WeatherIndex < NumTurns)
				{
					//Prep
					Weather[WeatherIndex] = WeatherType.Cloudy;
					WeatherIndex++;
				}
				
				//Rain
				for (; RainTime > 0 && WeatherIndex < NumTurns; WeatherIndex++, RainTime--)
				{
					Weather[WeatherIndex] = WeatherType.Raining;
				}
			}
		}

		public AudioSource RainSound;
		private Coroutine RainFadeCoroutine;

		public void SetState(WeatherType State)
		{
			bool Raining = (State == WeatherType.Raining);

			for (int i = 0; i < Systems.Length; i++)
			{
				ParticleSystem Sys = Systems[i];
				
				if (Sys != null)
				{
					if (Raining)
					{
						Sys.Simulate(2f);
						Sys.Play();
					}
					else
					{
						Sys.Stop();
					}
				}
			}
			
			// Cloudy also gets the rain tint; only Clear restores white.
			if (State == WeatherType.Clear)
			{
				Shader.SetGlobalColor("_Weather", Color.white);
			}
			else
			{
				Shader.SetGlobalColor("_Weather", RainTint);
			}
			
			if (RainSound != null)
			{
				if (RainFadeCoroutine != null)
				{
					StopCoroutine(RainFadeCoroutine);
					RainFadeCoroutine = null;
				}
				
				if (Raining)
				{
					RainFadeCoroutine = StartCoroutine(FadeRain(1f));
				}
				else
				{
					RainFadeCoroutine = StartCoroutine(FadeRain(0f));
				}
			}
		}
		
		/// <summary>
		/// Volume moves by Time.deltaTime per frame, so a full 0 to 1 fade takes about a second.
		/// The source starts playing when the volume leaves 0 and stops once a fade to 0 finishes.
		/// </summary>
		private IEnumerator FadeRain(float TargetVolume)
		{
			float currVolume = RainSound.volume;
			
			bool fading = currVolume != TargetVolume;
			
			while (fading)
			{
				float prevVolume = currVolume;
				
				if (currVolume < TargetVolume)
				{
					currVolume = Mathf.Min(currVolume + Time.deltaTime, TargetVolume);
					
					if (Mathf.Approximately(currVolume, TargetVolume))
					{
						fading = false;
					}
				}
				else
				{
					currVolume = Mathf.Max(currVolume - Time.deltaTime, TargetVolume);

					if (Mathf.Approximately(currVolume, TargetVolume))
					{
						fading = false;
					}
				}
				
				RainSound.volume = currVolume;
				
				if (prevVolume == 0 && currVolume > 0)
				{
					RainSound.Play();
				}
				yield return null;
			}
			
			if (TargetVolume == 0)
			{
				RainSound.Stop();
			}
			
			RainFadeCoroutine = null;
		}
		
		protected override void Awake()
		{
			base.Awake();
			SetState(WeatherType.Clear);
		}
		
		void Update()
		{
			if (!CameraController.InstanceExists)
			{
				return;
			}
			CameraController Cam = CameraController.Instance;

			Vector3 FollowPoint = Cam.transform.position;
			FollowPoint.y = FixedFollowY;

			for (int i = 0; i < FollowCamTransforms.Length; i++)
			{
				Transform T = FollowCamTransforms[i];

				if (T != null)
				{
					T.transform.position = FollowPoint;
				}
			}

			FollowPoint = Cam.CurrentLookPosition;

			for (int i = 0; i < FollowLookTransforms.Length; i++)
			{
				Transform T = FollowLookTransforms[i];
				
				if (T != null)
				{
					T.transform.position = FollowPoint;
				}
			}
		}
	}
}
