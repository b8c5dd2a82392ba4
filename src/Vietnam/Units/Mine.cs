/*
 * A one-shot enemy: its combat chance is always 1, it never takes a hit itself, and when fighting
 * ends it removes itself with Kill instead of retreating.
 */
using UnityEngine;

namespace Vietnam.Units
{
    public class Mine : EnemyUnit
    {
        public override void EnterCombat(CombatInfo Info)
        {
            Info.WillTakeHit = false;
            base.EnterCombat(Info);
        }

        public override float GetCombatChance(Vietnam.GameSystems.ITargetable Target,
            bool Indirect, bool NoDefensiveBonus)
        {
            return 1.0f;
        }

        protected override void OnEndFighting()
        {
            Kill();
        }
    }
}
