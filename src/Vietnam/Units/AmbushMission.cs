/*
 * A one-step enemy mission. Its single Continue flags the unit for destruction after the mission,
 * has AIController spawn an NVA ambush on the unit's tile from the unit's AmbushPrefab, and marks
 * itself done so HasMoreSteps returns false.
 */
using UnityEngine;
using Vietnam.AI;
using Vietnam.Audio;
using Vietnam.Effects;
using Vietnam.GameSystems;

namespace Vietnam.Units
{
    public class AmbushMission : UnitMission
    {
        private bool Done;

        public AmbushMission()
        {
        }

        public AmbushMission(EnemyUnit Unit) : base(Unit)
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
            EnemyUnit AmbushUnit = (EnemyUnit)Unit;
            AmbushUnit.DestroyAfterMission = true;
            AIController.Instance.SpawnNVAAmbush(AmbushUnit.ContainingTile, AmbushUnit.AmbushPrefab);	
            Done = true;
            return UnitState.Idle;
        }
    }
}
