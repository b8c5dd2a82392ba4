/*
 * Moves like MoveMission, but every Continue discards the base result and reports the unit as
 * Fleeing.
 */
using Gamelogic.Grids;
using Vietnam.AI;
using Vietnam.GameSystems;

namespace Vietnam.Units
{
	public class FleeMission : MoveMission
	{ 
		public FleeMission()
		{
		}
		
		public FleeMission (Unit Unit, PointyHexPoint Target, bool Adjacent) : base ( Unit,  Target,  Adjacent, true)
		{
		}
		
		public override UnitState Continue ()
		{
			base.Continue();
			return UnitState.Fleeing;
		}
	}
}
