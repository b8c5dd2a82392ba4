/*
 * A one-step mission for an enemy unit. Its single Continue flags the unit for destruction after
 * the mission, has AIController spawn an RPG on the unit's tile, and marks itself done.
 */
using Vietnam.AI;
using Vietnam.GameSystems;

namespace Vietnam.Units
{
    public class RPGMission : UnitMission
    {
        private bool Done;

        public RPGMission()
        {
        }

        public RPGMission(Unit Unit) : base(Unit)
        {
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
            EnemyUnit RPGCarrier = (EnemyUnit)Unit;
            RPGCarrier.DestroyAfterMission = true;
            AIController.Instance.SpawnRPG(Unit.ContainingTile);	
            Done = true;
            return UnitState.Idle;
        }
    }
}
