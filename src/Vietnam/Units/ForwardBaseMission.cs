/*
 * Defines a mission whose action orders a USAEngineer to build a forward base on the Target hex.
 */
using Gamelogic.Grids;
using UnityEngine;

namespace Vietnam.Units {
    public class ForwardBaseMission : MoveThenActMission {
        public ForwardBaseMission() : base() { }

        public ForwardBaseMission(USAEngineer Unit, PointyHexPoint Target) : base(Unit, Target, false) {

        }

        protected override UnitState DoMission() {

            ((USAEngineer)Unit).BuildForwardBase(Target);

            // Returns OnMission after ordering the build, as each engineer mission here does.
            return UnitState.OnMission;
        }
    }
}
