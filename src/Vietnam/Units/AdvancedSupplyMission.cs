/*
 * Runs up to two child missions in order: first collecting supplies at a building, then
 * resupplying a unit. Either one is created only when its target is passed in. HasMoreSteps clears
 * a finished child, so later calls fall through to the next child. CanContinue, Continue and
 * ShowPath forward to whichever child is still set. Save and load hooks go to both children before
 * the base class.
 */
using UnityEngine;
using System.Collections.Generic;
using Gamelogic.Grids;
using JsonFx.Json;
using Vietnam.GameSystems;
using Vietnam.Terrain;

namespace Vietnam.Units
{
	// Represents the ability for a transport unit to move into a city, pick up supplies (if supply target is set),
	// and then move adjacent to a unit to resupply them (if resupply target is set)
	public class AdvancedSupplyMission : UnitMission
	{
		/// <summary>
		/// Null when not requested or once HasMoreSteps finds it finished.
		/// </summary>
		public CollectSuppliesMission CollectMission { get; private set; }
		public ResupplyUnitMission SupplyMission { get; private set; }

		public AdvancedSupplyMission() { }
		
		public AdvancedSupplyMission(ITransportUnit Unit, Building SupplyBuilding, bool Ammunition) : this(Unit, SupplyBuilding, null, Ammunition, false) { }
		/// <summary>
		/// In the resupply-only form, Ammunition is false and unused.
		/// </summary>
		public AdvancedSupplyMission(ITransportUnit Unit, USAUnit ResupplyTarget, bool Adjacent) : this(Unit, null, ResupplyTarget, false, Adjacent) { }
		/// <summary>
		/// The cast throws InvalidCastException if the ITransportUnit is not a Unit.
		/// </summary>
		public AdvancedSupplyMission(ITransportUnit Unit, Building SupplyBuilding, USAUnit ResupplyTarget, bool Ammunition, bool Adjacent) : base((Vietnam.Units.Unit)Unit)
		{
			if (SupplyBuilding != null)
				CollectMission = new CollectSuppliesMission(Unit, SupplyBuilding, Ammunition);

			if (ResupplyTarget != null)
				SupplyMission = new ResupplyUnitMission(Unit, ResupplyTarget, Adjacent);
		}
		
        /// <summary>
        /// Has a side effect. Once CollectMission reports no steps, it is set to null and
        /// SupplyMission is checked. With both null, the result is false.
        /// </summary>
        public override bool HasMoreSteps()
		{
			if (CollectMission != null)
			{
				if (CollectMission.HasMoreSteps())
					return true;
				CollectMission = null;
			}

			if (SupplyMission != null)
			{
				if (SupplyMission.HasMoreSteps())
					return true;
				SupplyMission = null;
			}

			return false;
		}

		/// <summary>
		/// Calling HasMoreSteps first removes a finished child, so the check goes to the mission
		/// that is actually live.
		/// </summary>
		public override bool CanContinue()
		{
			if (HasMoreSteps())
			{
				if (CollectMission != null)
					return CollectMission.CanContinue();
				if (SupplyMission != null)
					return SupplyMission.CanContinue();
			}

			return false;
		}

		/// <summary>
		/// Does not remove finished children itself. It forwards to CollectMission as long as that
		/// field is set.
		/// </summary>
		public override UnitState Continue()
		{
			if (CollectMission != null)
				return CollectMission.Continue();
			if (SupplyMission != null)
				return SupplyMission.Continue();

			return UnitState.Idle;
		}

		public override void ShowPath()
		{
			// only show one path

			if (CollectMission != null)
				CollectMission.ShowPath();
			else if (SupplyMission != null)
				SupplyMission.ShowPath();
		}

		/// <summary>
		/// Children fill in their references before the base hook runs.
		/// </summary>
		public override void OnPreSave(List<SavableObject> AllSavedObjects)
		{
			if (CollectMission != null)
				CollectMission.OnPreSave(AllSavedObjects);

			if (SupplyMission != null)
				SupplyMission.OnPreSave(AllSavedObjects);

			base.OnPreSave(AllSavedObjects);
		}

		/// <summary>
		/// Children get the unit and restore their targets.
		/// </summary>
		public override void OnPostLoad(Unit Unit, List<SavableObject> AllLoadedObjects)
		{
			if (CollectMission != null)
				CollectMission.OnPostLoad(Unit, AllLoadedObjects);

			if (SupplyMission != null)
				SupplyMission.OnPostLoad(Unit, AllLoadedObjects);

			base.OnPostLoad(Unit, AllLoadedObjects);
		}
	}
}
