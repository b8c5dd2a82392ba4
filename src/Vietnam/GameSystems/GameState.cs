/*
 * Enumerates the game's turn phases, the tutorial steps in order from None to Finished, and the
 * kinds of intelligence reports.
 */
namespace Vietnam.GameSystems
{
	public enum GameState
	{
		WaitingForPlayer = 0,
		WaitingForAutoplay = 1,
		WaitingForUnits = 2,
		EnemyTurn = 3,
		EndGame = 4
	}

	/// <summary>
	/// The values rise with the step order, so steps can be compared numerically, for example
	/// BuildInfantry (2) before Resupply (7).
	/// </summary>
	public enum TutorialState
	{
		None = 0,
		GatherIntel = 1,
		BuildInfantry = 2,
		PickUpInfantry = 3,
		TransportInfantry = 4,
		EngageEnemy = 5,
		EndTurn1 = 6,
		Resupply = 7,
		BuildFirebase = 8,
		RangerScout = 9,
		Artillery = 10,
		Finished = 11
	}

	public enum IntelligenceType
	{
		Village = 0,
		VC = 1,
		NVA = 2
	}
}
