/*
 * Tile types for the hex grid, intelligence event kinds and overlay layers, plus per-overlay state
 * that links a parent hex point to its tile object.
 */
using System;
using UnityEngine;
using Gamelogic.Grids;

namespace Vietnam.Terrain
{
	public enum GridTileType
	{
		Base = 0,
		Rock = 1,
		Water = 2,
		Jungle = 3,
		Enemy = 4,
		Player = 5,
		None = 6
	}

	public enum IntelligenceEventType
	{
		NVAUnit = 0,
		NVAArmour = 1,
		VCRPGUnit = 2,
		VCUnit = 3,
		VCMine = 4,
		None = 5,
		/// <summary>
		/// Count shares the value 5 with None; both equal the number of event kinds listed before
		/// them.
		/// </summary>
		Count = 5
	}

	public enum OverlayType
	{
		Road = 0,
		River = 1,
		Jungle = 2,
		MoveRange = 3,
		AttackRange = 4,
		Path = 5,
		Fog = 6,
		Count = 7
	}

	[Serializable]
	public struct OverlayInfo
	{
		public PointyHexPoint Parent;
		public bool OverlayActive;
		public GameObject Tile;
	}
}
