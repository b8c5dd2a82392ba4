/*
 * Fills one list row with an achievement's name, description and progress, or blanks and disables
 * the row when given null.
 */
using System;
using UnityEngine;
using Vietnam.GameSystems;

namespace Vietnam.UI
{
	public class DecorationsItem : UIListItemContainer
	{
		//
		// Properties
		//
		public Achievement DisplayedAchievement { get; private set; }

		//
		// Methods
		//
		public void ShowForAchievement(Achievement Achievement)
		{
			// Start is called by hand before Value is assigned below.
			ProgressIcon.Start();
			DisplayedAchievement = Achievement;
			
			if (Achievement == null)
			{
				Name.Text = String.Empty;
				Subtitle.Text = String.Empty;
				ProgressIcon.Value = 0f;
				controlIsEnabled = false;
				return;
			}
			
			AchievementLevel CurLevelData;
			if (Achievement.AtMaxLevel)
			{
				// At max level the row shows the level at index Level-1; otherwise it shows the
				// one at index Level.
				CurLevelData = Achievement.Levels[Achievement.Level-1];
			}
			else
			{
				CurLevelData = Achievement.Levels[Achievement.Level];
			}
			
			ProgressIcon.Value = Achievement.GetProgress();
			Name.Text = CurLevelData.AchievementName.ToUpperInvariant();
			Subtitle.Text = CurLevelData.AchievementDescription;
		}

		//
		// Fields
		//
		public SpriteText Name = null;
		public SpriteText Subtitle = null;
		public UIProgressBar ProgressIcon = null;
	}
}
