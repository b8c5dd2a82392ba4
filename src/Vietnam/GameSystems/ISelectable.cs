/*
 * Defines how a selectable object responds to hover, selection and deselection, and which popup
 * actions it offers. It then checks and carries out an action, either on a tile or on one object
 * there.
 */
using Vietnam.Terrain;
using Vietnam.Units;
using Vietnam.UI;
using System.Collections.Generic;

namespace Vietnam.GameSystems
{
	public interface ISelectable
	{
		bool ShouldAutoDeselect { get; }

		//Hover
		void OnHover();
		void OnHoverOff();

		//Selection
		void OnSelect();
		bool CanSelect { get; }
		PopupOptions GetSelectionUI();
		void OnDeselect();

		/// <summary>
		/// The returned InteractionType lets the caller decide whether to act on the tile itself or
		/// on the units standing on it.
		/// </summary>
		InteractionType CanInteract(MapTile Tile, PopupOptions Action);
		void Interact(MapTile Tile, PopupOptions Action);
		void Interact(TileObject TileObject, PopupOptions Action);

		IEnumerable<TileObject> GetInteractionUnits(MapTile Tile, PopupOptions Action);
	}
}
