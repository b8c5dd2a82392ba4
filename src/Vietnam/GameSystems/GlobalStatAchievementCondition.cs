using UnityEngine;

namespace Vietnam.GameSystems
{
	///<summary>This achievement condition checks one of the global stats for the value given.</summary>
    public class GlobalStatAchievementCondition : AchievementCondition
    {
		///<summary>Which stat to check against.</summary>
        public GlobalStatType Stat;
		///<summary>Should we check against the max value, or the current value.</summary>
        public bool MaxValue;
		///<summary>Should we a check a veteran value</summary>
        public bool Veteran;

        ///<summary>This condition is complete if the the value in the player stats is greater or equal to the Target value</summary>
        ///<returns>True if matching, False if not. If no Player Stats exist, will always return false.</returns>
        public override bool CheckComplete()
        {
            if (Veteran)
            {
                // Veteran checks read the veteran values, which are separate from the normal
                // values read below.
                return Singleton<PlayerStats>.InstanceExists
                    && ((MaxValue && Singleton<PlayerStats>.Instance.GlobalStats.Stat[(int)Stat].MaxVeteranValue >= Target) ||
                    (!MaxValue && Singleton<PlayerStats>.Instance.GlobalStats.Stat[(int)Stat].VeteranValue >= Target));
            }
            else
            {
                return Singleton<PlayerStats>.InstanceExists
                    && ((MaxValue && Singleton<PlayerStats>.Instance.GlobalStats.Stat[(int)Stat].MaxValue >= Target) ||
                    (!MaxValue && Singleton<PlayerStats>.Instance.GlobalStats.Stat[(int)Stat].Value >= Target));
            }
        }

        /// <summary>
        /// Progress runs from the previous tier's target to this one, so a tier with target 50
        /// after one of 20, at a stat of 35, reports 15 / 30 = 0.5. The result is not clamped and
        /// can fall below 0 or rise above 1.
        /// </summary>
        public override float GetProgress(AchievementCondition PreviousAchievement)
        {
            int PreviousTarget = 0;
            GlobalStatAchievementCondition PreviousStat = PreviousAchievement as GlobalStatAchievementCondition;
            // The previous target is only used when it measures the same stat, the same max or
            // current value and the same veteran flag; otherwise progress counts from 0.
            if (PreviousStat != null && PreviousStat.Stat == Stat && PreviousStat.MaxValue == MaxValue && PreviousStat.Veteran == Veteran)
            {
                PreviousTarget = PreviousStat.Target;
            }

            if (Singleton<PlayerStats>.InstanceExists)
            {
                GlobalStat stat = Singleton<PlayerStats>.Instance.GlobalStats.Stat[(int)Stat];
                if (Veteran)
                {
                    if (MaxValue)
                    {
                        // If Target equals the previous target the divisor is zero, and float
                        // division then gives infinity or NaN rather than throwing.
                        return ((float)(stat.MaxVeteranValue - PreviousTarget)) / ((float)(Target - PreviousTarget));
                    }
                    else
                    {
                        return ((float)(stat.VeteranValue - PreviousTarget)) / ((float)(Target - PreviousTarget));
                    }
                }
                else
                {
                    if (MaxValue)
                    {
                        return ((float)(stat.MaxValue - PreviousTarget)) / ((float)(Target - PreviousTarget));
                    }
                    else
                    {
                        return ((float)(stat.Value - PreviousTarget)) / ((float)(Target - PreviousTarget));
                    }
                }
            }
            // With no player stats there is nothing to measure, so progress is 0.
            return 0f;
        }
    }
}
