/*
 * Lists combat modifiers as distinct bits, so several can be combined in one value.
 */
namespace Vietnam.GameSystems
{
	public enum CombatModifiers
	{
		None			= 0x0,
		TerrainPlus		= 0x1,
		TerrainMinus	= 0x2,
		Spotting		= 0x4,
		Weather			= 0x8
	}
}
