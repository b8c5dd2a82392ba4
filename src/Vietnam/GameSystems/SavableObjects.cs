/*
 * Enumerates the kinds of objects that can be saved, and pairs each kind with an array of its
 * prefab objects.
 */
using System;

namespace Vietnam.GameSystems
{
	/// <summary>
	/// Covers both sides: US and ARVN bases and units, and VC and NVA units, bases and mines.
	/// </summary>
	public enum SavableObjectType
	{
		USABase = 0,
		USAFirebase = 1,
		USAForwardBase = 2,
		Village = 3,
		Infantry = 4,
		Ranger = 5,
		Artillery = 6,
		Engineer = 7,
		MechInfantry = 8,
		Armour = 9,
		Huey = 10,
		Chinook = 11,
		Gunship = 12,
		VCUnit = 13,
		RPGUnit = 14,
		NVAInfantry = 15,
		NVAArmour = 16,
		NVAAmbush = 17,
		NVAArmourAmbush = 18,
		NVABase = 19,
		Mine = 20,
		ARVNUnit = 21
	}

	[Serializable]
	public struct SavablePrefabInfo
	{
		public SavableObjectType ObjectType;
		public SavableObject[] Prefabs;
	}
}
