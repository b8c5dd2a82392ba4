/*
 * Result of ISelectable.CanInteract: whether nothing, the tile, or the units on the tile can be
 * acted on.
 */
namespace Vietnam.GameSystems
{
	public enum InteractionType
	{
		CannotInteract = 0,
		CanInteractWithTile = 1,
		CanInteractWithUnitsOnTile = 2
	}
}
