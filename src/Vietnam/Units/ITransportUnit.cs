/*
 * Describes a unit that carries supplies, ammunition or one other unit. It can unload that unit at
 * a hex point, discard its cargo, or supply another unit.
 */
using Gamelogic.Grids;
using Vietnam.Terrain;

namespace Vietnam.Units
{
	public interface ITransportUnit
	{
		bool CarryingSupplies { get; }
		bool CarryingAmmunition { get; }
		USAUnit CarriedUnit { get; }
		MapTile ContainingTile { get; }

		void CarrySupplies(bool Ammunition);
		void LoadUnit(USAUnit UnitToCarry);
		void OffloadUnit(PointyHexPoint Destination);
		void DiscardCargo();
		void SupplyUnit(USAUnit UnitToSupply);
	}
}
