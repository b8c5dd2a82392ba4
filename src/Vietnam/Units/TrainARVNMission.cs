using UnityEngine;
using System.Collections.Generic;
using Gamelogic.Grids;
using JsonFx.Json;
using Vietnam.GameSystems;
using Vietnam.UI;
using Vietnam.Terrain;

namespace Vietnam.Units
{
    // a class to represent a mission to train ARVN at a FSB
    public class TrainARVNMission : MoveThenActMission
    {
		public SavableObjectReference TrainTargetRef;
		[JsonIgnore]
		private USAForwardBase Base;

		public TrainARVNMission() { }

		public TrainARVNMission(USAUnit Unit, USAForwardBase Base) : base(Unit, Base.ContainingTile.Position, false)
		{
            //Need to be right on top of the base to train
            this.Base = Base;
			// Training also needs a turn with full movement points while standing on the base.
			NeedsFullMovementPoints = true;
		}

		protected override UnitState DoMission()
		{
			//Train the unit
			HasDoneMission = ((USAUnit)Unit).TrainAtForwardBase(this.Base);

			return UnitState.OnMission; //A hack to get around the automatic clearing of unit state on Special Actions
		}

		public override void OnPreSave(List<SavableObject> AllSavedObjects)
		{
			if (Base != null)
				TrainTargetRef = new SavableObjectReference(Base, AllSavedObjects);
			else
				TrainTargetRef = null;

			base.OnPreSave(AllSavedObjects);
		}

		public override void OnPostLoad(Unit Unit, List<SavableObject> AllLoadedObjects)
		{
			// Restored before the base call rebuilds the move toward the base tile.
			if (TrainTargetRef != null)
				Base = TrainTargetRef.GetObject(AllLoadedObjects) as USAForwardBase;

			base.OnPostLoad(Unit, AllLoadedObjects);
		}
    }
}
