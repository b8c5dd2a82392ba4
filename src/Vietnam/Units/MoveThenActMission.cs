using UnityEngine;
using System.Collections.Generic;
using Gamelogic.Grids;
using JsonFx.Json;
using Vietnam.GameSystems;

namespace Vietnam.Units
{
	/// <summary>
	/// Represents a mission to move a transport unit to an adjacent tile to <see cref="Target"/>, and optionally take an action.
	/// </summary>
	public abstract class MoveThenActMission : UnitMission
	{
		[JsonIgnore]
		protected MoveMission MoveMission;

		/// <summary>
		/// Set just before DoMission runs, so the action happens at most once unless DoMission
		/// resets it.
		/// </summary>
		protected bool HasDoneMission;
		public bool NeedsFullMovementPoints;

		public MoveThenActMission()
		{

		}

		public MoveThenActMission(Unit Unit, PointyHexPoint Target, bool Adjacent) : base(Unit)
		{
			this.Target = Target;
			this.Adjacent = Adjacent;
			IgnoreBuildings = false;
			AvoidCombat = false;

			GetMoveMission();
		}

		public MoveThenActMission(Unit Unit, PointyHexPoint Target, bool Adjacent, bool AvoidCombat, bool IgnoreBuildings) : base(Unit)
		{
			this.Target = Target;
			this.Adjacent = Adjacent;
			this.IgnoreBuildings = IgnoreBuildings;
			this.AvoidCombat = AvoidCombat;

			GetMoveMission();

		}

        public PointyHexPoint Target { get; protected set; }
		public bool Adjacent { get; protected set; }
		public bool AvoidCombat { get; protected set; }
		public bool IgnoreBuildings { get; protected set; }

		public bool NeedsFullMovement { get { return NeedsFullMovementPoints; } }

		protected abstract UnitState DoMission();

		protected virtual void UpdateTarget()
		{
			// Nothing to do if not overridden
		}

		/// <summary>
		/// Target is refreshed first so missions that follow a moving unit path to its current
		/// tile.
		/// </summary>
		protected virtual void GetMoveMission()
		{
			UpdateTarget();

			// Create our MoveMission only if we're too far from our target

			if (Target.DistanceFrom(Unit.ContainingTile.Position) > (Adjacent ? 1 : 0))
			{
				// if we have a move mission set, check to see if the target has changed
				if (MoveMission != null && MoveMission.Target == Target)
					return;

				MoveMission = new MoveMission(Unit, Target, Adjacent, AvoidCombat, IgnoreBuildings);
			}
			else
			{
				// otherwise nuke it
				MoveMission = null;
			}
		}

		public override bool CanContinue()
		{
			// If we're done, we're done! This will stop the unit from continuing the mission
			if (HasDoneMission)
				return false;

			GetMoveMission();

			// Check if we need to move and can continue moving
			if (MoveMission != null)
				return MoveMission.CanContinue();

			// Have we moved as far as we have to?
			return !NeedsFullMovementPoints || Unit.FullMoves;
		}

		public override bool HasMoreSteps()
		{
			return !HasDoneMission;
		}

		public override UnitState Continue()
		{
			GetMoveMission();

			if (MoveMission != null)
				return MoveMission.Continue();

			// Set before DoMission so a mission can clear it again to retry on a later turn.
			HasDoneMission = true;
			return DoMission();
		}

		public override void ShowPath()
		{
			GetMoveMission();

			if (MoveMission != null)
				MoveMission.ShowPath();
		}
		
		public override void OnPostLoad(Unit Unit, List<SavableObject> AllLoadedObjects)
		{
			base.OnPostLoad(Unit, AllLoadedObjects);
			// Runs after the base call, since building the move needs Unit and its tile.
			GetMoveMission();
		}
	}
}
