using UnityEngine;
using System.Collections.Generic;
using Gamelogic.Grids;
using JsonFx.Json;
using Vietnam.GameSystems;
using Vietnam.UI;
using Vietnam.Terrain;

namespace Vietnam.Units
{
    // a class to represent a mission to resupply a unit with a transport
    public class ResupplyUnitMission : MoveThenActMission
    {
		[JsonIgnore]
		public USAUnit SupplyTarget { get; protected set; }
		public SavableObjectReference SupplyTargetRef;

		public ResupplyUnitMission() { }

		public ResupplyUnitMission(ITransportUnit Unit, USAUnit Target, bool Adjacent) : base((Vietnam.Units.Unit)Unit, Target.ContainingTile.Position, Adjacent)
		{
			SupplyTarget = Target;
		}

		/// <summary>
		/// Skipped when the target has no tile, so the last known position stays as the
		/// destination.
		/// </summary>
		protected override void UpdateTarget()
		{
			// if we have a unit, we should follow it around
			if (SupplyTarget != null && SupplyTarget.ContainingTile != null)
				Target = SupplyTarget.ContainingTile.Position;
		}

		protected override UnitState DoMission()
		{			
			// call the transport's method to resupply this unit
			((ITransportUnit)Unit).SupplyUnit(SupplyTarget);
			return UnitState.OnMission; //A hack to get around the automatic clearing of unit state on Special Actions
		}

		public override void OnPreSave(List<SavableObject> AllSavedObjects)
		{
			if (SupplyTarget != null)
				SupplyTargetRef = new SavableObjectReference(SupplyTarget, AllSavedObjects);
			else
				SupplyTargetRef = null;

			base.OnPreSave(AllSavedObjects);
		}

		public override void OnPostLoad(Unit Unit, List<SavableObject> AllLoadedObjects)
		{
			// Restored before the base call, because the move is rebuilt from the target's tile.
			if (SupplyTargetRef != null)
				SupplyTarget = SupplyTargetRef.GetObject(AllLoadedObjects) as USAUnit;

			base.OnPostLoad(Unit, AllLoadedObjects);
		}
    }
}
