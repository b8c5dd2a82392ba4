using UnityEngine;
using System.Collections.Generic;
using Gamelogic.Grids;
using JsonFx.Json;
using Vietnam.GameSystems;
using Vietnam.UI;
using Vietnam.Terrain;

namespace Vietnam.Units
{
    // a class to represent a mission for an engineer to repair an object
    public class RepairArmourMission : MoveThenActMission
    {
		[JsonIgnore]
		public ITargetable RepairTarget { get; protected set; }
		public SavableObjectReference RepairTargetRef;

		public RepairArmourMission() { }

		public RepairArmourMission(USAEngineer Unit, ITargetable Target) : base(Unit, Target.ContainingTile.Position, true)
		{
			RepairTarget = Target;
		}

		protected override void UpdateTarget()
		{
			// The MonoBehaviour check also catches destroyed Unity objects, which compare equal to
			// null only once cast.
			MonoBehaviour Mono = RepairTarget as MonoBehaviour;

            // if we have a unit, we should follow it around
			if (Mono != null && RepairTarget.ContainingTile != null)
				Target = RepairTarget.ContainingTile.Position;
		}

		protected override UnitState DoMission()
		{			
			// call the engineer's method to repair this object
			((USAEngineer)Unit).RepairObject(RepairTarget);
			return UnitState.OnMission; //A hack to get around the automatic clearing of unit state on Special Actions
		}

		public override void OnPreSave(List<SavableObject> AllSavedObjects)
		{
			// Only targets that are SavableObjects can be saved; any other target is lost on load
			// and logs an error.
			SavableObject SavedTarget = RepairTarget as SavableObject;
			
			if (SavedTarget != null)
			{

				RepairTargetRef = new SavableObjectReference(SavedTarget, AllSavedObjects);
			}
			else
			{
				RepairTargetRef = null;
				Debug.LogError("Trying to repair a non-savable object. Reference will not be saved");
			}
			

			base.OnPreSave(AllSavedObjects);
		}

		public override void OnPostLoad(Unit Unit, List<SavableObject> AllLoadedObjects)
		{
			// Restored before the base call so the move toward the target can be rebuilt.
			if (RepairTargetRef != null)
				RepairTarget = RepairTargetRef.GetObject(AllLoadedObjects) as ITargetable;

			base.OnPostLoad(Unit, AllLoadedObjects);
		}
    }
}
