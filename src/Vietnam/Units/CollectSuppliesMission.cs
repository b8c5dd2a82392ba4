using UnityEngine;
using Gamelogic.Grids;
using JsonFx.Json;
using Vietnam.GameSystems;
using Vietnam.UI;
using Vietnam.Terrain;

namespace Vietnam.Units
{
    // a class to represent a mission to collect supplies from a building with a transport
    public class CollectSuppliesMission : MoveThenActMission
    {
		/// <summary>
		/// Public and not marked JsonIgnore, so the choice of supply type is saved with the mission.
		/// </summary>
		public bool Ammunition;

		public CollectSuppliesMission() { }

		/// <summary>
		/// Adjacent is false, so the transport must enter the building's tile before collecting.
		/// </summary>
		public CollectSuppliesMission(ITransportUnit Unit, Building Target, bool Ammunition) : base((Vietnam.Units.Unit)Unit, Target.ContainingTile.Position, false)
		{
			this.Ammunition = Ammunition;
		}

		protected override UnitState DoMission()
		{			
			// call the transport's method to carry supplies
			((ITransportUnit)Unit).CarrySupplies(Ammunition);
			return UnitState.OnMission; //A hack to get around the automatic clearing of unit state on Special Actions
		}
    }
}
