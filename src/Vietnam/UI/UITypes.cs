/*
 * UI support types: an interface for objects that a layout can arrange, an achievement queued with
 * its level, and the kinds of cargo shown in the interface.
 */
using UnityEngine;
using Vietnam.GameSystems;

namespace Vietnam.UI
{
	public interface IArrangeable
	{
		bool IsActive { get; }
		void Start();
		GameObject go { get; }
	}

	public struct QueuedAchievement
	{
		public AchievementLevel Level;
		public Achievement Achievement;
	}

	public enum UICargoTypes
	{
		Supply = 0,
		Ammo = 1,
		Infantry = 2,
		Rangers = 3,
		ARVN = 4,
		Artillery = 5,
		WoundedInfantry = 6,
		WoundedRangers = 7,
		WoundedARVN = 8,
		None = 9
	}
}
