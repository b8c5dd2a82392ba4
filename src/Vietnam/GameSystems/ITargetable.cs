/*
 * Describes anything that can fight: its side, strength, tile and class, the effect and sound
 * names used when it hits an enemy, combat callbacks, and hit-chance calculations against another
 * target.
 */
using UnityEngine;
using Vietnam.Units;
using Vietnam.Terrain;

namespace Vietnam.GameSystems
{
	public interface ITargetable
	{
		Faction Faction { get; }
		int CombatStrength { get; }
		MapTile ContainingTile { get; }
		TileObjectClass ObjectClass { get; }
		Texture2D Thumbnail { get; }
		string EnemyHitEffectName { get; }
		string EnemyHitSoundName { get; }

		void EnterCombat(CombatInfo Info);
		void TakeHit();
		void Heal();
		void HitByProjectile();
		float GetCombatChance(ITargetable Target, bool Indirect, bool NoDefensiveBonus);
		/// <summary>
		/// This overload also reports which modifiers applied. The defensive method takes them by
		/// ref, so it can read and update the same value.
		/// </summary>
		float GetCombatChance(ITargetable Target, bool Indirect, bool NoDefensiveBonus, out CombatModifiers ActiveModifiers);
		float GetDefensiveCombatStrength(ref CombatModifiers ActiveModifiers, bool NoDefensiveBonus);
	}
}
