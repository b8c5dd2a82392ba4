/*
 * Moves a unit toward a hex target, asking MapManager for a new path on each query. The path is
 * not serialized and is rebuilt after loading. Adjacent selects the path to an adjacent tile;
 * otherwise IgnoreBuildings selects the building-ignoring search; otherwise the normal search
 * honouring AvoidCombat runs. A path of at least two points counts as remaining work. The unit can
 * continue while it has moves left or moves for free.
 */
using UnityEngine;
using System.Collections.Generic;
using Gamelogic.Grids;
using JsonFx.Json;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;

namespace Vietnam.Units
{
	/// <summary>
	/// Represents an order to move to a destination.
	/// </summary>
	public class MoveMission : UnitMission
	{
		/// <summary>
		/// Recomputed by UpdatePath rather than saved.
		/// </summary>
		[JsonIgnore]
		protected PointList<PointyHexPoint> Path;

		public MoveMission()
		{
			
		}

		/// <summary>
		/// Each constructor computes the path at once, so MapManager must exist for Path to be set.
		/// </summary>
		public MoveMission(Unit Unit, PointyHexPoint Target, bool Adjacent) : base(Unit)
		{
			this.Target = Target;
			this.Adjacent = Adjacent;
			AvoidCombat = false;
			IgnoreBuildings = false;

			UpdatePath();
		}

		public MoveMission(Unit Unit, PointyHexPoint Target, bool Adjacent, bool AvoidCombat) : base(Unit)
		{
			this.Target = Target;
			this.Adjacent = Adjacent;
			this.AvoidCombat = AvoidCombat;
			IgnoreBuildings = false;

			UpdatePath();
		}

		public MoveMission(Unit Unit, PointyHexPoint Target, bool Adjacent, bool AvoidCombat, bool IgnoreBuildings) : base(Unit)
		{
			this.Target = Target;
			this.Adjacent = Adjacent;
			this.AvoidCombat = AvoidCombat;
			this.IgnoreBuildings = IgnoreBuildings;

			UpdatePath();
		}

		public PointyHexPoint Target { get; protected set; }
		public bool Adjacent { get; protected set; }
		public bool IgnoreBuildings { get; protected set; }
		public bool AvoidCombat { get; protected set; }

		/// <summary>
		/// Returns false when the path is missing or shorter than two points, or when the unit has
		/// no moves left and is not moving for free.
		/// </summary>
		public override bool CanContinue()
		{
			UpdatePath();

			return Path != null
					&& Path.Count >= 2
					&& (Unit.MovesLeft > 0 || Unit.MovingForFree);
		}

		/// <summary>
		/// Uses the Path from the last UpdatePath and does not refresh it.
		/// </summary>
		public override UnitState Continue()
		{
			Unit.FollowPath(Path);
			return UnitState.Moving;
		}

		public override bool HasMoreSteps()
		{
			UpdatePath();

			return Path != null && Path.Count >= 2;
		}

		/// <summary>
		/// Without a MapManager the error is logged and Path keeps its previous value.
		/// </summary>
		protected virtual void UpdatePath()
		{
			// Find the path to our target

			if (!MapManager.InstanceExists)
			{
				Debug.LogError("Trying to path with no map manager.");
				return;
			}

			// Adjacent takes priority, and that search receives neither AvoidCombat nor
			// IgnoreBuildings.
			if (Adjacent)
			{
				Path = MapManager.Instance.GetPathToAdjacent(Unit, Target);
			}
			else if (IgnoreBuildings)
			{
				Path = MapManager.Instance.GetPathIgnoringBuildings(Unit, Target, AvoidCombat);
			}
			else
			{
				Path = MapManager.Instance.GetPath(Unit, Target, AvoidCombat);
			}
		}

		/// <summary>
		/// The overlay is cleared and redrawn only when there is a drawable path. Otherwise the
		/// existing path overlay is left as it is.
		/// </summary>
		public override void ShowPath()
		{
			UpdatePath();
			var Map = MapManager.Instance;

			// Display our path on the map
			if (Path != null && Path.Count >= 2)
			{
				Map.ClearOverlayLayer(OverlayType.Path);
				Map.DrawOverlayPath(Path, OverlayType.Path);
				Map.UpdateOverlayLayer(OverlayType.Path);

				// Display pathing counters.
				if (GameUI.InstanceExists)
				{
					GameUI.Instance.CreatePathCounters(Unit as USAUnit, Path);
				}
			}
		}

		/// <summary>
		/// The path is rebuilt after the base class restores Unit, since pathing reads it.
		/// </summary>
		public override void OnPostLoad(Unit Unit, List<SavableObject> AllLoadedObjects)
		{
			base.OnPostLoad(Unit, AllLoadedObjects);
			UpdatePath();
		}
	}
}
