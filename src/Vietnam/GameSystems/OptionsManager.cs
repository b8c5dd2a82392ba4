using UnityEngine;
namespace Vietnam.GameSystems
{
	/// <summary>
	/// Current values are live previews. Saved values are what CancelChanges restores and what
	/// ApplyChanges writes to PlayerPrefs.
	/// </summary>
	public class OptionsManager : Singleton<OptionsManager>
	{
		#region Public Properties
		public float SavedVolume { get; set; }
		public float CurrentVolume { get; private set; }
		public bool MissionCycleAppear { get; private set; }
		public bool SavedMissionCycle { get; private set; }
		#endregion

		/// <summary>
		/// helper function to set the current volume setting back to the user's saved volume setting
		/// </summary>
		public void CancelChanges()
		{
			CurrentVolume = SavedVolume;
			MissionCycleAppear = SavedMissionCycle;
			SetListenerVolume();
		}

		/// <summary>
		/// save the current changes and store in case changes are reverted
		/// </summary>
		public void ApplyChanges()
		{
			SavedVolume = CurrentVolume;
			SavedMissionCycle = MissionCycleAppear;
			SetListenerVolume();
			PlayerPrefs.SetFloat("volume", SavedVolume);
			PlayerPrefs.SetInt("cycle", SavedMissionCycle ? 1 : 0);
		}

		/// <summary>
		/// set the value of the current volume setting (sound bank)
		/// </summary>
		/// <param name="NewVolume">
		/// float in the unit interval: 0.0 - 1.0.
		/// </param>
		public void SetVolume(float NewVolume)
		{
			// The listener volume changes at once, but the value is stored only when ApplyChanges
			// runs.
			CurrentVolume = NewVolume;
			SetListenerVolume();
		}

		/// <summary>
		/// set the value of the current mission cycle display setting.
		/// </summary>
		/// <param name="NewValue">
		/// is a boolean. Setting a value to TRUE allows the mission cycle display, FALSE does not
		/// </param>
		public void SetMissionCycle(bool NewValue)
		{
			MissionCycleAppear = NewValue;
		}

		#region Private Functions
		private void SetListenerVolume()
		{
			AudioListener.volume = CurrentVolume;
		}
		
		protected override void Awake()
		{
			base.Awake();

			// With no stored prefs, volume defaults to full and mission cycle to off. Any stored
			// cycle value other than 1 reads as off.
			float VolumeSetting = PlayerPrefs.GetFloat("volume", 1.0f);
			CurrentVolume = VolumeSetting;
			SavedVolume = VolumeSetting;
			SavedMissionCycle = MissionCycleAppear = (PlayerPrefs.GetInt("cycle", 0) == 1);
			SetListenerVolume();
		}
		#endregion
	}
}
