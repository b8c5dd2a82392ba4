/*
 * Defines a mission whose action orders a USAEngineer to build a road on the Target hex.
 */
using Gamelogic.Grids;
using UnityEngine;

namespace Vietnam.Units {
    public class BuildRoadMission : MoveThenActMission {
        public BuildRoadMission() : base() { }

        public BuildRoadMission(USAEngineer Unit, PointyHexPoint Target) : base(Unit, Target, false) {

        }

        /// <summary>
        /// The cast holds because the typed constructor accepts only a USAEngineer as the unit.
        /// </summary>
        protected override UnitState DoMission() {

            ((USAEngineer)Unit).BuildRoad(Target);

            return UnitState.OnMission;
        }
    }
}
