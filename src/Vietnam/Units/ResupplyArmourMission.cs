using UnityEngine;
using System.Collections.Generic;
using Gamelogic.Grids;
using JsonFx.Json;
using Vietnam.GameSystems;
using Vietnam.UI;
using Vietnam.Terrain;

namespace Vietnam.Units
{
    // a class to represent a mission for an engineer to resupply a unit
    public class ResupplyArmourMission : MoveThenActMission
    {
		[JsonIgnore]
		public USAUnit SupplyTarget { get; protected set; }
		public SavableObjectReference SupplyTargetRef;

		public ResupplyArmourMission() { }

		/// <summary>
		/// An engineer always works from an adjacent tile.
		/// </summary>
		public ResupplyArmourMission(USAEngineer Unit, USAUnit Target) : base(Unit, Target.ContainingTile.Position, true)
		{
			SupplyTarget = Target;
		}

		protected override void UpdateTarget()
		{
			// if we have a unit, we should follow it around
            if (SupplyTarget != null && SupplyTarget.ContainingTile != null)
                Target = SupplyTarget.ContainingTile.Position;
		}

		protected override UnitState DoMission()
		{			
            ((USAEngineer)Unit).ResupplyUnit(SupplyTarget);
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
			// Resolved first so the base call rebuilds the move toward the restored unit.
			if (SupplyTargetRef != null)
				SupplyTarget = SupplyTargetRef.GetObject(AllLoadedObjects) as USAUnit;

			base.OnPostLoad(Unit, AllLoadedObjects);
		}
    }
}
