using UnityEngine;
using Gamelogic.Grids;
using JsonFx.Json;
using Vietnam.GameSystems;
using Vietnam.UI;
using Vietnam.Terrain;

namespace Vietnam.Units
{
    // a class to represent a mission to unload a unit from a transport
    public class UnloadMission : MoveThenActMission
    {
        public UnloadMission() { }

		public UnloadMission(ITransportUnit Unit, PointyHexPoint Target, bool Adjacent) : base((Vietnam.Units.Unit)Unit, Target, Adjacent)
        {
        }

		/// <summary>
		/// Target is the tile the unit is unloaded onto; with Adjacent the transport stops next to
		/// it.
		/// </summary>
		protected override UnitState DoMission()
		{			
			// call the transport's method to unload
			((ITransportUnit)Unit).OffloadUnit(Target);

			return UnitState.OnMission; //A hack to get around the automatic clearing of unit state on Special Actions
		}
    }
}
