using System.ComponentModel;
using UnityEngine;

namespace Vietnam.GameSystems
{
	///<summary>An AchievementLevel represents a threshold that, if attained, triggers the achievement's completion for that level.</summary>
    public class AchievementLevel
    {
        ///<summary>The Name of the achievement.</summary>
        public string AchievementName;
		///<summary>The Description of the achievement.</summary>
        public string AchievementDescription;
        ///<summary>The conditions for the achievement. All conditions must be met to be considered complete.</summary>
        public AchievementCondition[] Conditions;
        ///<summary>The ID that is associated with Steam Achievements, stored here for sake of ease of use.</summary>
        public string SteamAchievementID;

		///<summary>Whether the achievement is complete or not. It is complete if all conditions return true</summary>
		///<returns>Whether the achievement is complete or not</returns>
        public bool CheckComplete()
        {
            for (int i = 0; i < Conditions.Length; i++)
            {
                if (!Conditions[i].CheckComplete())
                {
                    return false;
                }
            }
            return true;
        }

        public bool FireSwitch()
        {
            bool returnvalue = true;
            for (int i = 0; i < Conditions.Length; i++)
            {
                // Every condition on the level must be a switch; one stat condition makes the
                // level refuse the switch.
                if(!(Conditions[i] is Vietnam.GameSystems.SwitchAchievementCondition))
                {
                    Debug.LogError("Trying to fire switch achievements on a level that is not a switch " + AchievementName );
                    returnvalue = false;
                    break;
                }
            }
            return returnvalue;
        }
    }
    ///<summary>An Achievement triggers upon certain conditions being met.</summary>
    public class Achievement
    {
		///<summary>The different levels that this achievement can achieve. By listing levels, the achievement can check for when the achievement should levels up from previous levels.</summary>
        public AchievementLevel[] Levels;
		///<summary>The name of the achievement. A Key for easy access.</summary>
        public string Name;
        ///<summary>The level of the achievement. By default 0, it represents the highest level achieved so far.</summary>
        public int Level;

        public bool AtMaxLevel
        {
            get { return Level >= Levels.Length; }
        }

        public float GetProgress()
        {
            if (Level < Levels.Length)
            {
                if (Level > 0)
                {
                    // Only the first condition drives progress, and it is measured against the
                    // first condition of the tier below.
                    return Levels[Level].Conditions[0].GetProgress(Levels[Level - 1].Conditions[0]);
                }
                else
                {
                    return Levels[Level].Conditions[0].GetProgress(null);
                }
            }
            // Past the last tier, progress is reported as full.
            return 1f;
        }
        
        public void CheckLevelUp()
        {
            // Looping lets one check climb several tiers at once, announcing each in order, when
            // the stats already meet later targets. A switch level stops the loop because it never
            // completes.
            while(Level < Levels.Length && Levels[Level].CheckComplete())
            {
                // The announcement is made before Level increments, so it receives the tier just
                // reached.
                Singleton<Achievements>.Instance.OnAchievementLevelUp(this, Levels[Level]);
                this.Level++;
            }
        }

        public void FireSwitch()
        {
            // Only the current tier can be fired, and only if it is made entirely of switches; at
            // max level nothing happens.
            if ( Level < Levels.Length 
                && Levels[Level].FireSwitch() )
            {
                Singleton<Achievements>.Instance.OnAchievementLevelUp(this, Levels[Level]);
                this.Level++;
            }
        }
    }
}
