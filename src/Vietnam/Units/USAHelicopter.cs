using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.Terrain;

namespace Vietnam.Units
{
    /// <summary>
    /// UH-1 Huey Gunship.
    /// 
    /// Helicopters never receive a defensive bonus.
    /// </summary>
    public class USAHelicopter : USAUnit
    {
        /// <summary>
        /// Optional rotors for some spin spin action
        /// </summary>
        public Transform[] Rotors;
        public float RotorSpinSpin = 2f;

        /// <summary>
        /// The defensive-bonus flag is always set to true, so helicopters never get a defensive
        /// bonus whatever the caller passes.
        /// </summary>
        public override float GetDefensiveCombatStrength(ref CombatModifiers ActiveModifiers, bool NoDefensiveBonus)
        {
            return base.GetDefensiveCombatStrength(ref ActiveModifiers, true);
        }

        protected override void Update()
        {
            base.Update();

            // Rotors
            if (Rotors != null)
            {
                for (int i = 0; i < Rotors.Length; i++)
                    Rotors[i].Rotate(Vector3.up, RotorSpinSpin * Time.deltaTime, Space.World);
            }
        }
    }
}
