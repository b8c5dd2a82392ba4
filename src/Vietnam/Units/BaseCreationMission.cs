/*
 * A one-step enemy mission that turns its unit into an NVA base guarding a village. Continue flags
 * the unit for destruction after the mission, has AIController spawn a base on the unit's tile,
 * and stores the result as the target village's GuardingUnit. The village is saved as a
 * SavableObjectReference before save and resolved after load.
 */
using System.Collections.Generic;
using JsonFx.Json;
using Vietnam.AI;
using Vietnam.Effects;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;

namespace Vietnam.Units
{
    public class BaseCreationMission : UnitMission
    {
        private bool Done;
        public SavableObjectReference VillageRef;
        [JsonIgnore] private Village Target;
        
        public BaseCreationMission()
        {
        }

        public BaseCreationMission(EnemyUnit Unit, Village Target) : base(Unit)
        {
            this.Target = Target;
        }

        public override bool HasMoreSteps()
        {
            return !Done;
        }

        public override bool CanContinue()
        {
            return true;
        }

        public override UnitState Continue()
        {
            EnemyUnit BaseCreator = (EnemyUnit)Unit;
            BaseCreator.DestroyAfterMission = true;
            // Target must be set, either by the constructor or by OnPostLoad, before Continue
            // runs.
            Target.GuardingUnit = AIController.Instance.SpawnNVABase(BaseCreator.ContainingTile);
            Done = true;
            return UnitState.Idle;
        }

        public override void OnPreSave(List<SavableObject> AllSavedObjects)
        {
            if (Target != null)
            {
                VillageRef = new SavableObjectReference(Target, AllSavedObjects);
            }
            else
            {
                VillageRef = null;
            }
			
            base.OnPreSave(AllSavedObjects);
        }

        public override void OnPostLoad(Unit Unit, List<SavableObject> AllLoadedObjects)
        {
            if (VillageRef != null)
            {
                // The as cast leaves Target null if the referenced object is not a Village.
                Target = VillageRef.GetObject(AllLoadedObjects) as Village;
            }

            base.OnPostLoad(Unit, AllLoadedObjects);
        }
    }
}
