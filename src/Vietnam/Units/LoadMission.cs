using UnityEngine;
using System.Collections.Generic;
using Gamelogic.Grids;
using JsonFx.Json;
using Vietnam.GameSystems;
using Vietnam.UI;
using Vietnam.Terrain;

namespace Vietnam.Units
{
    // a class to represent a mission to load a unit onto a transport
    public class LoadMission : MoveThenActMission
    {
		[JsonIgnore]
        public USAUnit LoadTarget { get; protected set; }
		/// <summary>
		/// Filled only in OnPreSave, because the unit itself is not serialized.
		/// </summary>
		public SavableObjectReference LoadTargetRef;

		public LoadMission() { }

		public LoadMission(ITransportUnit Unit, USAUnit Target, bool Adjacent) : base((Vietnam.Units.Unit)Unit, Target.ContainingTile.Position, Adjacent)
		{
			LoadTarget = Target;
		}

		/// <summary>
		/// Following the unit keeps the transport heading for where the unit is now, not where it
		/// stood when ordered.
		/// </summary>
		protected override void UpdateTarget()
		{
			// if we have a unit, we should follow it around
			if (LoadTarget != null && LoadTarget.ContainingTile != null)
				Target = LoadTarget.ContainingTile.Position;
		}

		protected override UnitState DoMission()
		{			
			// call the transport's method to load in this unit
			((ITransportUnit)Unit).LoadUnit(LoadTarget);

			return UnitState.OnMission; //A hack to get around the automatic clearing of unit state on Special Actions
		}

		public override void OnPreSave(List<SavableObject> AllSavedObjects)
		{
			if (LoadTarget != null)
				LoadTargetRef = new SavableObjectReference(LoadTarget, AllSavedObjects);
			else
				LoadTargetRef = null;

			base.OnPreSave(AllSavedObjects);
		}

		public override void OnPostLoad(Unit Unit, List<SavableObject> AllLoadedObjects)
		{
			// Resolved before the base call, because the base rebuilds the move from UpdateTarget,
			// which reads LoadTarget.
			if (LoadTargetRef != null)
				LoadTarget = LoadTargetRef.GetObject(AllLoadedObjects) as USAUnit;

			base.OnPostLoad(Unit, AllLoadedObjects);
		}
    }
}
