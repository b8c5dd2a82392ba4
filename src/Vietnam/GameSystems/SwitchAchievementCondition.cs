namespace Vietnam.GameSystems
{
	///<summary>This condition is a simple switch. Always returns false when checked.</summary>
    public class SwitchAchievementCondition : AchievementCondition
    {
        public override bool CheckComplete()
        {
            // A switch never completes by checking stats; it only advances through the game firing
            // it.
            return false;
        }

        public override float GetProgress(AchievementCondition PreviousAchievement)
        {
            // A switch has no partial progress to show.
            return 0f;
        }
    }
}
