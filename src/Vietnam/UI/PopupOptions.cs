/*
 * Popup actions as flags. Each action has its own bit, so one value can hold several actions.
 */
using System;

namespace Vietnam.UI
{
	[Flags]
	public enum PopupOptions
	{
		/// <summary>
		/// None is zero, and HasFlag(None) returns true for every value, so test for no options by
		/// comparing equal to None.
		/// </summary>
		None						= 0x0,
		Move						= 0x1, 
		Pickup						= 0x2, 
		DropOff						= 0x4, 
		Train						= 0x8, 
		ConstructForwardBase		= 0x10,
		BuildUnits					= 0x20,
		Selection					= 0x40,
		ResumeMission				= 0x80,
		/// <summary>
		/// Values double from 0x1 upward, so a combined value such as Move | Attack equals 0x101
		/// and each action can be tested with a bitwise and.
		/// </summary>
		Attack						= 0x100,
		Resupply					= 0x200,
		PickupSupplies				= 0x400,
		EngineerResupply			= 0x800,
		EngineerRepair				= 0x1000,
		ConstructFireBase			= 0x2000,
		ConstructRoad 				= 0x4000,
		ClearJungle					= 0x8000,
		DiscardItems				= 0x10000,
		PickupAmmunition			= 0x20000,
		ResupplyAmmunition			= 0x40000,
		AirSupplyDrop				= 0x80000,
		AirStrike					= 0x100000,
		Ambush						= 0x200000,
		Minesweep					= 0x400000,

		/* Debug */
		DebugSpawn					= 0x08000000
	}
}
