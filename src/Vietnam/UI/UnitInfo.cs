using System;
using UnityEngine;
using Vietnam.Terrain;
using Vietnam.Units;

namespace Vietnam.UI
{
	/// <summary>
	/// Basic unit-related FloatingPopup subclass.
	/// </summary>
	public class UnitInfo : FloatingPopup
	{
		/// <summary>
		/// Sprite indicating that the unit is healthy.
		/// </summary>
		public SpriteBase HealthIcon;

		/// <summary>
		/// Sprite indicating that the unit is repairable.
		/// </summary>
		public SpriteBase RepairIcon;

		/// <summary>
		/// Sprite indicating that the unit has low field rations.
		/// </summary>
		public SpriteBase SupplyIcon;

		/// <summary>
		/// Sprite indicating a critical lack of field rations.
		/// </summary>
		public SpriteBase CriticalSupplyIcon;

		/// <summary>
		/// Sprite indicating low fuel.
		/// </summary>
		public SpriteBase FuelIcon;

		/// <summary>
		/// Sprite indicating critical fuel.
		/// </summary>
		public SpriteBase CriticalFuelIcon;

		/// <summary>
		/// Sprite indicating low ammo.
		/// </summary>
		public SpriteBase AmmoIcon;

		/// <summary>
		/// Sprite indicating critical ammo.
		/// </summary>
		public SpriteBase CriticalAmmoIcon;

		/// <summary>
		/// Sprite indicating that the unit is carrying cargo.
		/// </summary>
		public UIStateToggleBtn CargoIcon;


		/// <summary>
		/// Update the status icons shown for the unit.
		/// </summary>
		public virtual void UpdateInfo(TileObject Object)
		{
			// Non-unit objects return early and keep whatever icon states were set before.
			Unit HoveredUnit = Object as Unit;
			if (HoveredUnit == null)
			{
				return;
			}

			// In CIA map mode every status and cargo icon is forced off.
			bool AlwaysHidden = Singleton<GameUI>.InstanceExists && Singleton<GameUI>.Instance.CIAMapMode;

			USAUnit USAHoveredUnit = HoveredUnit as USAUnit;
			if (USAHoveredUnit != null)
			{
				// IsRepairable units get the repair icon when damaged, and all other units get the
				// health icon. The two are never shown together.
				bool IsRepairable = USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Armour || USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Engineers || USAHoveredUnit.UnitClass == UnitClass.Helicopter;

				if (HealthIcon != null)
				{
					HealthIcon.gameObject.SetActive((USAHoveredUnit.Health < USAHoveredUnit.MaxHealth) && !IsRepairable && !AlwaysHidden);
				}
				if (RepairIcon != null)
				{
					RepairIcon.gameObject.SetActive((USAHoveredUnit.Health < USAHoveredUnit.MaxHealth) && IsRepairable && !AlwaysHidden);
				}
				if (SupplyIcon != null)
				{
					// Without a critical sprite, the low icon also covers Supply 0. With one, the
					// low icon shows for 1 to 2 and the critical one for exactly 0.
					if (CriticalSupplyIcon == null)
					{
						SupplyIcon.gameObject.SetActive(USAHoveredUnit.Supply <= 2 && !AlwaysHidden && (USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Engineers || USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Infantry));
					}
					else
					{
						SupplyIcon.gameObject.SetActive(USAHoveredUnit.Supply <= 2 && USAHoveredUnit.Supply > 0 && !AlwaysHidden && (USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Engineers || USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Infantry));
						CriticalSupplyIcon.gameObject.SetActive(USAHoveredUnit.Supply == 0 && !AlwaysHidden && (USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Engineers || USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Infantry));
					}
				}
				if (FuelIcon != null)
				{
					if (CriticalFuelIcon == null)
					{
						FuelIcon.gameObject.SetActive(USAHoveredUnit.Supply <= 2 && !AlwaysHidden && (USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Armour || USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Helicopter));
					}
					else
					{
						FuelIcon.gameObject.SetActive(USAHoveredUnit.Supply <= 2 && USAHoveredUnit.Supply > 0 && !AlwaysHidden && (USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Armour || USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Helicopter));
						CriticalFuelIcon.gameObject.SetActive(USAHoveredUnit.Supply == 0 && !AlwaysHidden && (USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Armour || USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Helicopter));
					}
				}
				if (AmmoIcon != null)
				{
					if (CriticalAmmoIcon == null)
					{
						AmmoIcon.gameObject.SetActive(USAHoveredUnit.Supply <= 2 && !AlwaysHidden && (USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Artillery));
					}
					else
					{
						AmmoIcon.gameObject.SetActive(USAHoveredUnit.Supply <= 2 && USAHoveredUnit.Supply > 0 && !AlwaysHidden && (USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Artillery));
						CriticalAmmoIcon.gameObject.SetActive(USAHoveredUnit.Supply == 0 && !AlwaysHidden && (USAHoveredUnit.ResupplyBehaviour == UnitResupplyMode.Artillery));
					}
				}
			}

			// Cargo is checked for every Unit, not only USA units. Supplies take priority over
			// ammunition, and both over a carried unit.
			ITransportUnit TransportUnit = HoveredUnit as ITransportUnit;

			if (CargoIcon != null)
			{
				UICargoTypes CargoType = UICargoTypes.None;
				if (TransportUnit != null)
				{
					if (TransportUnit.CarryingSupplies)
					{
						CargoType = UICargoTypes.Supply;
					}
					else if (TransportUnit.CarryingAmmunition)
					{
						CargoType = UICargoTypes.Ammo;
					}
					else if (TransportUnit.CarriedUnit != null)
					{
						CargoType = TransportUnit.CarriedUnit.GetCargoIcon();
					}
				}

				if (CargoType == UICargoTypes.None || AlwaysHidden)
				{
					CargoIcon.gameObject.SetActive(false);
				}
				else
				{
					CargoIcon.gameObject.SetActive(true);
					// The toggle state index is the numeric value of the UICargoTypes member, so
					// the order of the button states must match the enum.
					CargoIcon.SetToggleState((int)CargoType);
				}
			}
		}
	}
}
