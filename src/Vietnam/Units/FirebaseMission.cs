/*
 * Defines a mission whose action orders a USAEngineer to build a firebase on the Target hex.
 */
using Gamelogic.Grids;
using UnityEngine;

namespace Vietnam.Units {
	public class FirebaseMission : MoveThenActMission {

		public FirebaseMission() : base() { }

		public FirebaseMission(USAEngineer Unit, PointyHexPoint Target) : base(Unit, Target, false) {
			
		}

		/// <summary>
		/// The cast to USAEngineer matches the typed constructor's parameter.
		/// </summary>
		protected override UnitState DoMission() {

			((USAEngineer)Unit).BuildFirebase(Target);

			return UnitState.OnMission;
		}
	}
}
