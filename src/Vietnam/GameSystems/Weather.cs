/*
 * Weather states, and the minimum and maximum durations of clear and rainy spells.
 */
using System;

namespace Vietnam.GameSystems
{
	public enum WeatherType
	{
		Clear = 0,
		Cloudy = 1,
		Raining = 2
	}

	[Serializable]
	public struct WeatherSettingsConfiguration
	{
		public int MinClearTime;
		public int MaxClearTime;
		public int MinRainTime;
		public int MaxRainTime;
	}
}
