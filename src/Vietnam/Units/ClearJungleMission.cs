/*
 * Defines a mission whose action orders a USAEngineer to clear jungle on the Target hex.
 */
using Gamelogic.Grids;
using UnityEngine;

namespace Vietnam.Units {
    public class ClearJungleMission : MoveThenActMission {
        public ClearJungleMission() : base() { }

        public ClearJungleMission(USAEngineer Unit, PointyHexPoint Target) : base(Unit, Target, false) {

        }

        protected override UnitState DoMission() {

            ((USAEngineer)Unit).ClearJungle(Target);

            // After ordering the clearing, the method reports the unit as still on its mission.
            return UnitState.OnMission;
        }
    }
}
