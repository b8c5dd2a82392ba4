/*
 * Enumerations for units: animation and behaviour states, faction and subfaction, object and unit
 * classes, and resupply modes for buildings and units.
 */
namespace Vietnam.Units
{
	public enum AnimationType
	{
		Idle = 0,
		Moving = 1,
		Dying = 2
	}

	public enum BuildingResupplyMode
	{
		None = 0,
		Partial = 1,
		Full = 2,
		FullWithArtillery = 3
	}

	public enum Faction
	{
		Ally = 0,
		Enemy = 1
	}

	public enum SubFaction
	{
		Vietcong = 0,
		NVA = 1,
		None = 2
	}

	/// <summary>
	/// ITargetable and IDetectable both expose this value to say what kind of tile object they are.
	/// </summary>
	public enum TileObjectClass
	{
		Unit = 0,
		Artillery = 1,
		Helicopter = 2,
		Building = 3,
		Mine = 4,
		Special = 5
	}

	public enum UnitClass
	{
		Infantry = 0,
		Mechanical = 1,
		Helicopter = 2
	}

	public enum UnitResupplyMode
	{
		Infantry = 0,
		Engineers = 1,
		Armour = 2,
		Artillery = 3,
		Helicopter = 4
	}

	public enum UnitState
	{
		Idle = 0,
		Moving = 1,
		OnMission = 2,
		Fighting = 3,
		Dying = 4,
		Fleeing = 5,
		Disbanding = 6
	}
}
