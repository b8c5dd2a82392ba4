/*
 * An enemy base whose attack setup depends on the target. Helicopters and Mechanical US units get
 * the RPG projectile, animation, facing root and fire sound, with no hit effect or hit sound.
 * Every other target gets the mortar animation, root, effect and sounds. CurrentAnimation returns
 * whichever Animation the last Engage picked.
 */
using System;
using UnityEngine;

namespace Vietnam.Units
{
    public class NVABase : EnemyUnit
    {
        public string RPGProjectile;
        public string MortarHitEffect;
        public string MortarHitSound;
        public string MortarFireSound;
        public string RPGFireSound;
        public Animation MortarAnim;
        public Animation RPGAnim;
        public Transform RPGRoot;
        public Transform MortarRoot;

        private Animation currentAnimation;

        public override Animation CurrentAnimation
        {
            get
            {
                return currentAnimation;
            }
        }

        /// <summary>
        /// The chosen animation, facing root and sounds stay in place after this call. Projectile,
        /// however, is restored to its previous value once base.Engage returns, so the RPG
        /// projectile applies only to this engagement. The mortar branch leaves Projectile
        /// unchanged, and a null target skips the setup and reuses the previous settings.
        /// </summary>
        public override void Engage(Vietnam.GameSystems.ITargetable Target, bool Indirect, bool NoDefensiveBonus)
        {
            string OldProjectile = Projectile;

            if (Target != null)
            {
                if (Target.ObjectClass == TileObjectClass.Helicopter)
                {
                    enemyHitEffectName = String.Empty;
                    Projectile = RPGProjectile;
                    currentAnimation = RPGAnim;
                    CombatFaceTransform = RPGRoot;
                    enemyHitSoundName = String.Empty;
                    FireSound = RPGFireSound;
                }
                else
                {
                    USAUnit UnitTarget = Target as USAUnit;

                    if (UnitTarget != null && UnitTarget.UnitClass == UnitClass.Mechanical)
                    {
                        enemyHitEffectName = String.Empty;
                        Projectile = RPGProjectile;
                        currentAnimation = RPGAnim;
                        CombatFaceTransform = RPGRoot;
                        enemyHitSoundName = String.Empty;
                        FireSound = RPGFireSound;
                    }
                    else
                    {
                        enemyHitEffectName = MortarHitEffect;
                        currentAnimation = MortarAnim;
                        CombatFaceTransform = MortarRoot;
                        enemyHitSoundName = MortarHitSound;
                        FireSound = MortarFireSound;
                    }
                }
            }

            base.Engage(Target, Indirect, NoDefensiveBonus);

            Projectile = OldProjectile;
        }
    }
}
