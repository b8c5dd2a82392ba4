/*
 * Enemy unit that uses a separate RPG strength and projectile effect against helicopters and
 * mechanical USA units, and defers to the base EnemyUnit logic for every other target.
 */
using UnityEngine;
using Vietnam.GameSystems;

namespace Vietnam.Units
{
    public class RPGEnemy : EnemyUnit
    {
        public int RPGCombatStrength = 25;
        public string RPGEffect = "RPG";

        public override float GetCombatChance(ITargetable Target, bool Indirect, bool NoDefensiveBonus, out CombatModifiers ActiveModifiers)
        {
            // Reset first; on the RPG path the target's defence can add modifiers through the ref
            // argument.
            ActiveModifiers = CombatModifiers.None;

            bool rpgonly = false;
            if (Target != null)
            {
                if (Target.ObjectClass == TileObjectClass.Helicopter)
                    rpgonly = true;

                USAUnit u = Target as USAUnit;
                if (u != null && u.UnitClass == UnitClass.Mechanical)
                    rpgonly = true;
            } 

            
            if (rpgonly)
            {
                // Chance is attack over attack plus defence: strength 25 against defence 75 gives
                // 25 / 100 = 0.25; indirect fire first multiplies the 25 by IndirectFirePenalty.
                float thisstr = (Indirect ? RPGCombatStrength * IndirectFirePenalty : RPGCombatStrength);
                float defstr = Target.GetDefensiveCombatStrength(ref ActiveModifiers, NoDefensiveBonus) + thisstr;
                return thisstr / defstr;
            }

            return base.GetCombatChance(Target, Indirect, NoDefensiveBonus, out ActiveModifiers);
        }
        
        public override void Engage(ITargetable Target, bool Indirect, bool NoDefensiveBonus)
        {
            // Projectile is swapped only for the base Engage call and restored afterwards, so
            // later shots keep the normal effect.
            string oldstring = Projectile;

            if (Target != null)
            {
                if (Target.ObjectClass == TileObjectClass.Helicopter)
                    Projectile = RPGEffect;

                USAUnit u = Target as USAUnit;
                if (u != null && u.UnitClass == UnitClass.Mechanical)
                    Projectile = RPGEffect;
            }
            
            base.Engage(Target, Indirect, NoDefensiveBonus);

            Projectile = oldstring;
        }
    }
}
