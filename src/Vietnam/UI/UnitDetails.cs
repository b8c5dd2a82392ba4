using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.Units;

namespace Vietnam.UI
{
	/// <summary>
	/// UI for unit details from the player's perspective, intended for the full-screen view that appears in the Single Player Menu.
	/// </summary>
	public class UnitDetails : MonoBehaviour
	{
		/// <summary>
		/// The label used to show the unit's name.
		/// </summary>
		public SpriteText NameLabel;

		/// <summary>
		/// The label used to show the unit's description.
		/// </summary>
		public SpriteText DescriptionLabel;

		/// <summary>
		/// The label used to show the unit's attack strength.
		/// </summary>
		public SpriteText AttackStrengthLabel;

		/// <summary>
		/// The label used to show the unit's detection range.
		/// </summary>
		public SpriteText DetectionLabel;

		/// <summary>
		/// The label used to show the unit's supply capacity.
		/// </summary>
		public SpriteText SupplyLabel;

		/// <summary>
		/// The label used to show the unit's ammunition capacity.
		/// </summary>
		public SpriteText AmmoLabel;

		/// <summary>
		/// The label used to show the unit's fuel capacity.
		/// </summary>
		public SpriteText FuelLabel;

		/// <summary>
		/// The input field.
		/// </summary>
		public UITextField CustomNameField;

		/// <summary>
		/// Root of attack strength UI.
		/// </summary>
		public GameObject AttackStrengthRoot;

		/// <summary>
		/// Root of detection UI.
		/// </summary>
		public GameObject DetectionRoot;

		/// <summary>
		/// Root of supply capacity UI.
		/// </summary>
		public GameObject SupplyRoot;

		/// <summary>
		/// Root of ammunition capacity UI.
		/// </summary>
		public GameObject AmmoRoot;

		/// <summary>
		/// Root of fuel capacity UI.
		/// </summary>
		public GameObject FuelRoot;

		/// <summary>
		/// The portrait showing the unit's icons.
		/// </summary>
		public UIPortrait Portrait;


		/// <summary>
		/// Object shown by the last ShowUnitDetails call; a committed name edit is written to it,
		/// and OnHide sets it back to null.
		/// </summary>
		public TileObject SelectedObject
		{
			get;
			private set;
		}

		/// <summary>
		/// Every optional label, root and portrait is checked for null, so a panel may leave any of
		/// them unassigned. TileObject itself must not be null.
		/// </summary>
		public void ShowUnitDetails(TileObject TileObject)
		{
			// Set before anything else, so a commit fired while this panel is refreshed goes to
			// the new object.
			SelectedObject = TileObject;

			Unit TileUnit = TileObject as Unit;
			USAUnit Unit = TileUnit as USAUnit;

			if (NameLabel != null)
			{
				NameLabel.Text = TileObject.Name.ToUpperInvariant();
			}
			if (DescriptionLabel != null)
			{
				DescriptionLabel.Text = TileObject.Description;
			}

			if (CustomNameField != null)
			{
				// With no custom name yet, the field is hidden, so OnHide and OnTextCommit skip it
				// and no name is written.
				if (string.IsNullOrEmpty(TileObject.CustomName))
				{
					CustomNameField.gameObject.SetActive(false);
				}
				else
				{
					CustomNameField.gameObject.SetActive(true);
					CustomNameField.Text = TileObject.CustomName;
				}
			}

			if (AttackStrengthRoot != null)
			{
				bool DisplayAttackStrength = TileUnit != null && TileUnit.CombatStrength > 0;

				AttackStrengthRoot.SetActive(DisplayAttackStrength);

				if (DisplayAttackStrength && AttackStrengthLabel != null)
				{
					float AttackStrength = TileUnit.CombatStrength;
					// A penalty of 1 or less leaves the shown value at CombatStrength. For
					// example, strength 4 with penalty 1.5 shows 6.
					if (TileUnit.IndirectFirePenalty > 1f)
					{
						AttackStrength *= TileUnit.IndirectFirePenalty;
					}

					AttackStrengthLabel.Text = string.Format("{0}", AttackStrength);
				}
			}

			if (DetectionRoot != null)
			{
				bool DisplayDetectionRange = Unit != null;

				DetectionRoot.SetActive(DisplayDetectionRange);

				if (DisplayDetectionRange && DetectionLabel != null)
				{
					// The detection range is shown with a null argument passed to
					// GetDetectionRange.
					DetectionLabel.Text = string.Format("{0}", Unit.GetDetectionRange(null));
				}
			}

			if (SupplyRoot != null)
			{
				// Supply, ammo and fuel all show MaxSupply. ResupplyBehaviour decides which of the
				// three roots appears, and at most one does.
				bool DisplaySupplyCapacity = Unit != null &&
					(Unit.ResupplyBehaviour == UnitResupplyMode.Engineers ||
					Unit.ResupplyBehaviour == UnitResupplyMode.Infantry);

				SupplyRoot.SetActive(DisplaySupplyCapacity);

				if (DisplaySupplyCapacity && SupplyLabel != null)
				{
					SupplyLabel.Text = string.Format("{0}", Unit.MaxSupply);
				}
			}

			if (AmmoRoot != null)
			{
				bool DisplayAmmoCapacity = Unit != null && Unit.ResupplyBehaviour == UnitResupplyMode.Artillery;

				AmmoRoot.SetActive(DisplayAmmoCapacity);

				if (DisplayAmmoCapacity && AmmoLabel != null)
				{
					AmmoLabel.Text = string.Format("{0}", Unit.MaxSupply);
				}
			}

			if (FuelRoot != null)
			{
				bool DisplayFuelCapacity = Unit != null &&
					(Unit.ResupplyBehaviour == UnitResupplyMode.Armour ||
					Unit.ResupplyBehaviour == UnitResupplyMode.Helicopter);

				FuelRoot.SetActive(DisplayFuelCapacity);

				if (DisplayFuelCapacity && FuelLabel != null)
				{
					FuelLabel.Text = string.Format("{0}", Unit.MaxSupply);
				}
			}

			if (Portrait != null)
			{
				Portrait.ShowForTileObject(TileObject);
			}
		}

		public void OnHide()
		{
			// A hidden field holds no edit for this object, so only an active one is committed
			// before the selection is cleared.
			if (CustomNameField != null && CustomNameField.gameObject.activeSelf)
			{
				CustomNameField.Commit();
			}

			SelectedObject = null;
		}

		private void Awake()
		{
			if (CustomNameField != null)
			{
				// The delegate is set once in Awake, so commits from the field always go through
				// OnTextCommit.
				CustomNameField.SetCommitDelegate(OnTextCommit);
			}
		}

		private void OnTextCommit(IKeyFocusable control)
		{
			// Commits that arrive after OnHide has cleared the selection are dropped.
			if (SelectedObject != null && CustomNameField.gameObject.activeSelf)
			{
				SelectedObject.CustomName = CustomNameField.Text;
			}
		}
	}
}
