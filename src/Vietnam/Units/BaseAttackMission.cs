/*
 * Sends an enemy unit toward the nearest active forward base, falling back to the fire base when
 * none remains. UpdateTarget re-picks the base whenever the current one is missing or inactive and
 * copies its tile into Target; HasMoreSteps, DoMission and OnPreSave each call it first. DoMission
 * clears HasDoneMission and reports Idle, and HasMoreSteps also requires a target. The chosen base
 * is saved as a SavableObjectReference and resolved in OnPostLoad.
 */
using System.Collections.Generic;
using JsonFx.Json;
using Vietnam.AI;
using Vietnam.Effects;
using Vietnam.GameSystems;

namespace Vietnam.Units
{
	public class BaseAttackMission : EvasiveMoveThenActMission
	{
		public SavableObjectReference TargetBaseRef;
		
		[JsonIgnore]
		public USATargetableBuilding TargetBase;
		
        public BaseAttackMission()
        {
        }
        
		public BaseAttackMission(Unit Unit) : base(Unit, true, Gamelogic.Grids.PointyHexPoint.Zero, false)
		{
		}
		
		protected override void UpdateTarget()
		{
			if (TargetBase == null || !TargetBase.Active)
			{
				TargetBase = null;
				
				if (GameController.InstanceExists)
				{
					int MinDist = int.MaxValue;
					List<USATargetableBuilding> TestBases = GameController.Instance.ForwardBases;
					
					for (int BaseIndex = 0; BaseIndex < TestBases.Count; BaseIndex++)
					{
						USATargetableBuilding TestBase = TestBases[BaseIndex];
						
						if (TestBase != null && TestBase.Active)
						{
							int Dist = TestBase.ContainingTile.Position.DistanceFrom(Unit.ContainingTile.Position);
							
							// Strict comparison keeps the earlier base in ForwardBases when two
							// are equally near.
							if (Dist < MinDist)
							{
								MinDist = Dist;
								TargetBase = TestBase;
							}
						}
					}

					if (TargetBase == null && GameController.Instance.FireBase != null && GameController.Instance.FireBase.Active)
					{
						TargetBase = GameController.Instance.FireBase;
					}
				}
			}
			
			// With no target found, Target keeps its previous value and HasMoreSteps returns
			// false.
			if (TargetBase != null)
			{
				Target = TargetBase.ContainingTile.Position;
			}
		}
		
		public override bool HasMoreSteps()
		{
			UpdateTarget();
			return base.HasMoreSteps() && TargetBase != null;
		}

		protected override UnitState DoMission()
		{
			UpdateTarget();
			HasDoneMission = false;
			return UnitState.Idle;
		}

		public override void OnPreSave(List<SavableObject> AllSavedObjects)
		{
			UpdateTarget();
			
			if (TargetBase != null)
			{
				TargetBaseRef = new SavableObjectReference(TargetBase, AllSavedObjects);
			}
			else
			{
				TargetBaseRef = null;
			}
			
			base.OnPreSave(AllSavedObjects);
		}

        public override void OnPostLoad(Unit Unit, List<SavableObject> AllLoadedObjects)
		{
			if (TargetBaseRef != null)
			{
				TargetBase = TargetBaseRef.GetObject(AllLoadedObjects) as USATargetableBuilding;
			}
			
			base.OnPostLoad(Unit, AllLoadedObjects);
		}
	}
}
