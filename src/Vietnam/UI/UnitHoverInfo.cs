using UnityEngine;
using Vietnam.Terrain;
using Vietnam.Units;
using Vietnam.GameSystems;

namespace Vietnam.UI
{
	/// <summary>
	/// Popup for unit hovering only.
	/// </summary>
	public class UnitHoverInfo : FloatingPopup
	{
		/// <summary>
		/// Visual indication of what the percent chance to hit with an attack is, if the hovered unit is an enemy.
		/// </summary>
		public AttackChance AttackChanceWidget;

		/// <summary>
		/// The root for supplies info, if the unit has any.
		/// </summary>
		public GameObject SupplyRoot;

		/// <summary>
		/// Reference to strip of ammo.
		/// </summary>
		public GameObject AmmoSprite;

		/// <summary>
		/// Reference to field ration.
		/// </summary>
		public GameObject SupplySprite;

		/// <summary>
		/// Reference to jerry can.
		/// </summary>
		public GameObject FuelSprite;

		/// <summary>
		/// Maximum amount of supply allowed.
		/// </summary>
		public SpriteText MaxSuppliesLabel;

		/// <summary>
		/// Current amount of supply left.
		/// </summary>
		public SpriteText SuppliesLabel;

		/// <summary>
		/// Root of the details UI for bases.
		/// </summary>
		public GameObject BaseContentsRoot;

		/// <summary>
		/// Infantry present.
		/// </summary>
		public GameObject Infantry;

		/// <summary>
		/// Helicopter present.
		/// </summary>
		public GameObject Helicopter;

		/// <summary>
		/// Armour present.
		/// </summary>
		public GameObject Armour;

		/// <summary>
		/// Artillery present.
		/// </summary>
		public GameObject Artillery;


		/// <summary>
		/// Show the unit's hover info.
		/// </summary>
		public void ShowInfo(USAUnit Unit)
		{
			// The object is activated before Show, because Awake hides the popup.
			gameObject.SetActive(true);

			Show(Unit);

			if (AttackChanceWidget != null)
			{
				AttackChanceWidget.gameObject.SetActive(false);
			}

			if (BaseContentsRoot != null)
			{
				BaseContentsRoot.SetActive(false);
			}

			// One count pair is shown with one of three sprites. Which sprite appears follows the
			// same ResupplyBehaviour grouping as the details panel.
			if (SupplyRoot != null)
			{
				SupplyRoot.SetActive(true);
				if (MaxSuppliesLabel != null)
				{
					MaxSuppliesLabel.Text = string.Format("{0}", Unit.MaxSupply);
				}
				if (SuppliesLabel != null)
				{
					SuppliesLabel.Text = string.Format("{0}", Unit.Supply);
				}

				if (AmmoSprite != null)
				{
					AmmoSprite.SetActive(Unit.ResupplyBehaviour == UnitResupplyMode.Artillery);
				}
				if (SupplySprite != null)
				{
					SupplySprite.SetActive(Unit.ResupplyBehaviour == UnitResupplyMode.Engineers || Unit.ResupplyBehaviour == UnitResupplyMode.Infantry);
				}
				if (FuelSprite != null)
				{
					FuelSprite.SetActive(Unit.ResupplyBehaviour == UnitResupplyMode.Armour || Unit.ResupplyBehaviour == UnitResupplyMode.Helicopter);
				}
			}
		}

		/// <summary>
		/// Show the enemy's hover info.
		/// </summary>
		public void ShowInfo(EnemyUnit Enemy, float AttackChance, CombatModifiers Modifiers)
		{
			gameObject.SetActive(true);

			Show(Enemy);

			if (SupplyRoot != null)
			{
				SupplyRoot.SetActive(false);
			}

			if (BaseContentsRoot != null)
			{
				BaseContentsRoot.SetActive(false);
			}

			// The chance widget is only refreshed here and is not activated here. The other
			// overloads deactivate it.
			if (AttackChanceWidget != null)
			{
				AttackChanceWidget.ShowChance(AttackChance, Modifiers);
			}
		}

		/// <summary>
		/// Contents are counted only for buildings that allow stacking. Otherwise all four markers
		/// end up hidden because every count stays 0.
		/// </summary>
		public void ShowInfo(Building Building)
		{
			gameObject.SetActive(true);

			Show(Building);

			if (AttackChanceWidget != null)
			{
				AttackChanceWidget.gameObject.SetActive(false);
			}

			if (SupplyRoot != null)
			{
				SupplyRoot.SetActive(false);
			}

			if (BaseContentsRoot != null)
			{
				BaseContentsRoot.SetActive(true);

				int VisibleInfantry = 0;
				int VisibleHelicopters = 0;
				int VisibleArmour = 0;
				int VisibleArtillery = 0;

				if (Building.AllowStacking)
				{
					// ContainingTile must not be null when AllowStacking is true.
					MapTile Tile = Building.ContainingTile;

					for (int i = 0; i < Tile.ContainedUnits.Count; i++)
					{
						USAUnit Unit = Tile.ContainedUnits[i] as USAUnit;
						// Units that can no longer act this turn are left out. A base whose units
						// have all acted shows no markers.
						if (Unit != null && Unit.CanActThisTurn())
						{
							switch (Unit.UnitClass)
							{
								case UnitClass.Infantry:
									VisibleInfantry++;
									break;
								// Mechanical units on the ground list count as armour, while
								// Mechanical units on the artillery list count as artillery.
								case UnitClass.Mechanical:
									VisibleArmour++;
									break;
								default:
									break;
							}
						}
					}
					// Helicopters sit on a separate list, and only entries of UnitClass Helicopter
					// are counted.
					for (int i = 0; i < Tile.ContainedHelicopters.Count; i++)
					{
						USAUnit Unit = Tile.ContainedHelicopters[i] as USAUnit;
						if (Unit != null && Unit.CanActThisTurn())
						{
							switch (Unit.UnitClass)
							{
								case UnitClass.Helicopter:
									VisibleHelicopters++;
									break;
								default:
									break;
							}
						}
					}
					for (int i = 0; i < Tile.ContainedArtillery.Count; i++)
					{
						USAUnit Unit = Tile.ContainedArtillery[i] as USAUnit;
						if (Unit != null && Unit.CanActThisTurn())
						{
							switch (Unit.UnitClass)
							{
								case UnitClass.Mechanical:
									VisibleArtillery++;
									break;
								default:
									break;
							}
						}
					}
				}

				// Only presence is shown: any count above 0 turns a marker on, whatever the
				// number.
				if (Artillery != null)
				{
					Artillery.SetActive(VisibleArtillery > 0);
				}
				if (Helicopter != null)
				{
					Helicopter.SetActive(VisibleHelicopters > 0);
				}
				if (Armour != null)
				{
					Armour.SetActive(VisibleArmour > 0);
				}
				if (Infantry != null)
				{
					Infantry.SetActive(VisibleInfantry > 0);
				}
			}
		}

		/// <summary>
		/// The popup starts hidden until one of the ShowInfo overloads activates it.
		/// </summary>
		private void Awake()
		{
			Hide();
		}
	}
}
