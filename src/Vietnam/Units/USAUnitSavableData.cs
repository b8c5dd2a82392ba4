/*
 * Holds a US unit's saved state: supply, health, whether it has acted, promotion level and ambush
 * mode.
 */
using Gamelogic.Grids;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;
using UnityEngine;
using Vietnam.Effects;

namespace Vietnam.Units
{
    public class USAUnitSavableData : UnitSavableData
    {
        public int Supply;
        public int Health;
        public bool HasActed;
        public int PromotionLevel;
        public bool AmbushMode;
    }
}
