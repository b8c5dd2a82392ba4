using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;
using UnityEngine;

namespace Vietnam.Units
{
    /// <summary>
    /// The US firebase structure
    /// </summary>
    public class USAFirebase : USATargetableBuilding
    {
        /// <summary>
        /// When the firebase is destroyed, all artillery on its tile dies with it.
        /// </summary>
        protected override void OnWillDie()
        {
            // Deactivate this base. Then start destroying all units inside
            Active = false;

            // Kill any artillery
            for (int i = ContainingTile.ContainedArtillery.Count - 1; i >= 0; i--)
                ContainingTile.ContainedArtillery[i].Kill();
        }
        /// <summary>
        /// Healing reactivates a firebase that was switched off when it was destroyed.
        /// </summary>
        public override void Heal()
        {
            Active = true;
            base.Heal();
        }
    }
}
