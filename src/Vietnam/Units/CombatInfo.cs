/*
 * Holds one unit's fight state: timers, start and target positions, the hex edge to stand on, the
 * current combat phase, flags for hits, effects and outcome, the attack animation, and the target
 * unit and tile.
 */
using UnityEngine;
using Gamelogic.Grids;
using Vietnam.GameSystems;
using Vietnam.Terrain;

namespace Vietnam.Units
{
	public struct CombatInfo
	{
		public float CombatTimer;
		public Vector3 StartPosition;
		public Vector3 TargetPosition;
		public PointyHexPoint TileEdgeToStandOn;
		public State CurrentState;
		public bool IndirectCombat;
		public float HitTime;
		public float CombatTime;
		public bool WillTakeHit;
		public bool PlayedEffects;
		public bool WaitForProjectile;
		public bool Defending;
		public bool Victorious;
		public string AttackAnimation;
		public ITargetable TargetUnit;
		public MapTile TargetTile;

		public enum State
		{
			Waiting = 0,
			Positioning = 1,
			Fighting = 2,
			TakingHit = 3,
			Approaching = 4
		}
	}
}
