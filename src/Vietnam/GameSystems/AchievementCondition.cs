using System.Linq;
using Vietnam.Units;

namespace Vietnam.GameSystems
{
	/// <summary>
	/// Target is the stat value at which the condition counts as met.
	/// </summary>
	public abstract class AchievementCondition
	{
		public int Target; //value to hit

		public abstract bool CheckComplete();
		public abstract float GetProgress( AchievementCondition PreviousAchievement);
	}
	
	public class LocalStatAchievementCondition : AchievementCondition
	{
		public LocalStatType Stat; //the stat to evaluate. 
		public bool MaxValue; //true if this checks the max-value
		
		public override bool CheckComplete()
		{
			//this prevents the achievements from unlocking if the playerstats have not been set.
			//It should especially not be possible to directly load into the frontline map.
			return PlayerStats.InstanceExists && GameController.InstanceExists && ((MaxValue && PlayerStats.Instance.LocalStats.Stat[(int)Stat].MaxValue >= Target) || (!MaxValue && PlayerStats.Instance.LocalStats.Stat[(int)Stat].Value >= Target));
		}

		/// <summary>
		/// Progress within a tier: previous target 10, this target 30, value 20 gives 0.5. The
		/// result is not clamped, and equal targets divide by zero.
		/// </summary>
		public override float GetProgress(AchievementCondition PreviousAchievement)
		{
			//The resulting value is the fraction of (actualProgress - previousValue) and (nextValue - previousValue).
			int previousValue = 0;
			
			//does this achievement require other levels to complete?
			LocalStatAchievementCondition previousAchievement = PreviousAchievement as LocalStatAchievementCondition;
			// The previous tier counts only when it tracks the same stat in the same mode.
			// Otherwise progress counts from 0.
			if (previousAchievement != null && previousAchievement.Stat == Stat && previousAchievement.MaxValue == MaxValue)
			{
				previousValue = previousAchievement.Target;
			}
			
			if (PlayerStats.InstanceExists && PlayerStats.Instance.LocalStats != null)
			{
				LocalStat localStat = PlayerStats.Instance.LocalStats.Stat[(int) Stat];
				if (MaxValue)
				{
					return (float) (localStat.MaxValue - previousValue) / (float) (Target - previousValue);
				}

				return (float) (localStat.Value - previousValue) / (float) (Target - previousValue);
			}
			return 0;
		}
	}
}
