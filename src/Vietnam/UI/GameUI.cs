using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Vietnam.Audio;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.Units;

namespace Vietnam.UI
{
	/// <summary>
	/// MonoBehaviour for listen for UI events and display UI panels
	/// </summary>
	public class GameUI : Singleton<GameUI>
	{
		#region Editor Fields
		/// <summary>
		/// Cached UI space unit strings for internal access
		/// </summary>
		[Serializable]
		private class UIStrings
		{
			[Multiline]
			public string AirStrikeHint = "AIR STRIKE (${0})\nSelect any tile";
			[Multiline]
			public string AirResupplyHint = "EMERGENCY SUPPLY (${0})\nSelect any tile";
			[Multiline]
			public string JungleHint = "CLEAR JUNGLE (${0})\nSelect a jungle tile";
			[Multiline]
			public string FirebaseHint = "BUILD FIREBASE\nSelect a clear tile";
			[Multiline]
			public string ForwardbaseHint = "BUILD FORWARD BASE\nSelect a clear tile";
			[Multiline]
			public string RoadHint = "BUILD ROAD (${0})\nSelect a clear tile adjacent to a building or road";
			[Multiline]
			public string OffloadHint = "OFFLOAD TROOPS\nSelect a clear tile";
			[Multiline]
			public string OffloadAmmoHint = "SUPPLY AMMUNITION\nSelect a base with artillery";
			[Multiline]
			public string RepairHint = "REPAIR (${0})\nSelect a base or vehicle";
			[Multiline]
			public string EngineerResupplyHint = "REFUEL (${0})\nSelect a vehicle";
			[Multiline]
			public string LoadHint = "LOAD TROOPS\nSelect infantry or artillery";
			[Multiline]
			public string LoadSuppliesHint = "LOAD SUPPLIES\nSelect firebase or main base";
			[Multiline]
			public string ResupplyHint = "RESUPPLY\nSelect infantry or engineers";
			[Multiline]
			public string TrainHint = "TRAIN ARVN\nSelect a forward base";
			[Multiline]
			public string UnitsWillDie = "Some units will run out of supply";
			[Multiline]
			public string EndTurnHint = "All units have moved\nTap the end turn button to proceed";
			[Multiline]
			public string UnitsHaventMoved = "Some units have not acted";
			[Multiline]
			public string Confirm = "Tap again to end your turn anyway";
			[Multiline]
			public string AmbushNearVillageHint = "Cannot ambush adjacent to villages";
			[Multiline]
			public string InsufficientPP = "Insufficient political support";
		}

		[SerializeField]
		private UIStrings Strings;
		#endregion

		#region Public fields
		#region UI references

		/// <summary>
		/// Contextual popup for selection
		/// </summary>
		public UIPopup Popup;

		/// <summary>
		/// Hover info box
		/// </summary>
		public UnitHoverInfo HoverInfo;

		/// <summary>
		/// Building selection window
		/// </summary>
		public BuildMenu BuildMenu;

		/// <summary>
		/// Selection tool panel Window
		/// </summary>
		public SelectionMenu SelectionMenu;

		/// <summary>
		/// CIA Map
		/// </summary>
		public CIAMap CIAMap;

		/// <summary>
		/// How To Play overlay
		/// </summary>
		public HowToPlay HowToPlay;

		/// <summary>
		/// Victory screen overlay
		/// </summary>
		public VictoryScreen VictoryScreen;

		/// <summary>
		/// Pause menu
		/// </summary>
		public PauseMenu PauseMenu;

		/// <summary>
		/// Unit details panel
		/// </summary>
		public UnitDetails UnitDetails;

		/// <summary>
		/// Tutorial panel
		/// </summary>
		public TutorialPanel TutorialPanel;

		/// <summary>
		/// Save/Load menu
		/// </summary>
		public SaveMenu SaveMenu;
		
		/// <summary>
		/// US flag
		/// </summary>
		public GameObject USFlag;

		/// <summary>
		/// SV Flag
		/// </summary>
		public GameObject SVFlag;

		/// <summary>
		/// VC Flag
		/// </summary>
		public GameObject VCFlag;

		/// <summary>
		/// NVA Flag
		/// </summary>
		public GameObject NVAFlag;

		/// <summary>
		/// Overlay to show over continue button if there are units left waiting
		/// </summary>
		public GameObject ContinueOverlay;

		/// <summary>
		/// Overlay to show over end turn button if everyone's done their stuff
		/// </summary>
		public GameObject EndTurnOverlay;

		/// <summary>
		/// Label that displays player's current hearts & minds score
		/// </summary>
		public SpriteText HeartsAndMindsScoreLabel;

		/// <summary>
		/// Label that displays current money
		/// </summary>
		public SpriteText MoneyLabel;

		/// <summary>
		/// Label that displays change in money
		/// </summary>
		public SpriteText MoneyChangedLabel;

		/// <summary>
		/// Button text to display turns until available
		/// </summary>
		public SpriteText AirSupplyCountdown;

		/// <summary>
		/// Button text to display turns until available
		/// </summary>
		public SpriteText AirStrikeCountdown;

		/// <summary>
		/// UI panel that tracks diff to money
		/// </summary>
		public UIPanel ChangedMoneyPanel;

		/// <summary>
		/// Colour of positive money change
		/// </summary>
		public Color PositiveMoneyColour;

		/// <summary>
		/// Colour of negative money change
		/// </summary>
		public Color NegativeMoneyColour;

		/// <summary>
		/// UI Panels for main game UI; anything that isn't in CIA map mode
		/// </summary>
		public UIPanel[] MainGameUIPanels;

		/// <summary>
		/// UI panel that contains all the buttons
		/// </summary>
		public UIPanel BottomRightPanel;

		/// <summary>
		/// UI panel that contains detail box
		/// </summary>
		public UIPanel DetailPanel;

		/// <summary>
		/// UI panel to display when the enemy is taking their turn
		/// </summary>
		public UIPanel EnemyTurnPanel;

		/// <summary>
		/// UI panel to display hints and confirmation messages
		/// </summary>
		public UIPanel HintPanel;

		/// <summary>
		/// Label to display the current hint message
		/// </summary>
		public SpriteText HintLabel;

		/// <summary>
		/// Cancel button on the hint panel
		/// </summary>
		public GameObject HintPanelCancel;
		#endregion

		#region Prefab references
		/// <summary>
		/// Prefab reference for displaying building information
		/// </summary>
		public BuildingInfo BuildingInfoPrefab;

		/// <summary>
		/// Prefab reference for displaying village information in the world
		/// </summary>
		public BuildingInfo VillageInfoPrefab;

		/// <summary>
		/// Prefab reference for displaying unit information
		/// </summary>
		public ObjectInfo UnitInfoPrefab;

		/// <summary>
		/// Prefab reference for displaying tile object information
		/// </summary>
		public ObjectInfo TileObjectInfoPrefab;

		/// <summary>
		/// Prefab reference for showing contact counter over a non-visible tile
		/// </summary>
		public ContactPins ContactPinsPrefab;

		/// <summary>
		/// Prefab reference for showing intelligence card counter over any tile
		/// </summary>
		public IntelPins IntelPinsPrefab;

		/// <summary>
		/// Prefab reference for showing turn counter for mission paths
		/// </summary>
		public TurnCounter TurnCounterPrefab;
		#endregion

		#region UI Widgets

		/// <summary>
		/// AirStrike button
		/// </summary>
		public UIButton AirStrikeButton;
		/// <summary>
		/// Air supply button
		/// </summary>
		public UIButton AirSupplyButton;
		/// <summary>
		/// Go to firebase button
		/// </summary>
		public UIButton FirebaseButton;
		/// <summary>
		/// Toggle CIA map buttons
		/// </summary>
		public UIButton MapButton;
		/// <summary>
		/// Go to main base button
		/// </summary>
		public UIButton MainbaseButton;
		/// <summary>
		/// Button that displays hearts and mind score
		/// </summary>
		public UIButton HMHolder;
		/// <summary>
		/// Button that displays economy score
		/// </summary>
		public UIButton MoneyHolder;
		/// <summary>
		/// End turn button
		/// </summary>
		public UIButton EndTurnButton;
		/// <summary>
		/// Select next unit button
		/// </summary>
		public UIButton NextUnitButton;
		/// <summary>
		/// Select previous unit button
		/// </summary>
		public UIButton PreviousUnitButton;
		/// <summary>
		/// Skip unit button
		/// </summary>
		public UIButton PassTurnButton;
		/// <summary>
		/// Unit info button
		/// </summary>
		public UIButton InfoButton;
		/// <summary>
		/// Toggle hex button
		/// </summary>
		public UIButton HexButton;
		#endregion


		/// <summary>
		/// Current selection panel state.
		/// </summary>
		public PopupOptions State { get; private set; }

		/// <summary>
		/// Current button options
		/// </summary>
		public PopupOptions CurrentTools { get; private set; }

		/// <summary>
		/// The tile currently queued for interaction
		/// </summary>
		public MapTile SelectedTile { get; private set; }

		/// <summary>
		/// The unit that was selected for interaction
		/// </summary>
		public TileObject InteractionTarget { get; private set; }

		/// <summary>
		/// Determines whether ciaMap is active
		/// </summary>
		public bool CIAMapMode { get; private set; }
		#endregion

		#region Private fields
		/// <summary>
		/// List of buildings in world
		/// </summary>
		private List<TileObject> InternalObjectList = new List<TileObject>();

		/// <summary>
		/// Last index of selected unit before menu/info panel switch
		/// </summary>
		private int SelectedUnitIndex;

		/// <summary>
		/// Prefab pool for building infos
		/// </summary>
		private AutoPrefabPool<ObjectInfo> BuildingInfoPool;

		/// <summary>
		/// Prefab pool for unit infos
		/// </summary>
		private AutoPrefabPool<ObjectInfo> UnitInfoPool;

		/// <summary>
		/// Prefab pool for tile infos
		/// </summary>
		private AutoPrefabPool<ObjectInfo> TileObjectInfoPool;

		/// <summary>
		/// Prefab pool for village infos
		/// </summary>
		private AutoPrefabPool<ObjectInfo> VillageInfoPool;

		/// <summary>
		/// Pool of contact pins
		/// </summary>
		private AutoPrefabPool<ContactPins> ContactPinsPool;

		/// <summary>
		/// Pool of intelligence pins
		/// </summary>
		private AutoPrefabPool<IntelPins> IntelPinsPool;

		/// <summary>
		/// Pool of turn counter for mission paths
		/// </summary>
		private AutoPrefabPool<TurnCounter> TurnCounterPool;

		/// <summary>
		/// Cached reference to airstrike script for callbacks
		/// </summary>
		private AirStrike AirstrikeScript;

		/// <summary>
		/// Cached reference to airsupply script for callbacks
		/// </summary>
		private AirSupply AirsupplyScript;

		/// <summary>
		/// Cached reference to currently displayed hint
		/// </summary>
		private string CurrentUIHintString;

		/// <summary>
		/// Flag for whether the end turn hint has been shown this turn already
		/// </summary>
		private bool ShownEndTurnHint;

		/// <summary>
		/// Cached money and display diff for var control
		/// </summary>
		private int TargetMoney;

		/// <summary>
		/// How much money is displayed on the UI. This may lag behind the actual amount.
		/// </summary>
		private int DisplayedMoney;
		#endregion

		#region Tap recognition
		/// <summary>
		/// Returns true if the event is valid for PointerButtons
		/// </summary>
		public static bool IsValidPointerEventForButton(POINTER_INFO.INPUT_EVENT Event)
		{
			// Only taps count as button presses. Presses, releases and drags are ignored.
			return Event == POINTER_INFO.INPUT_EVENT.TAP;
		}

		/// <summary>
		/// Attempts to deselect current object where applicable
		/// </summary>
		public void OnDeselect()
		{
			// Selection is restored first, so the action overlay is cleared before the path and
			// attack layers.
			SetState(PopupOptions.Selection);

			// Disable hint string
			ShowUIHint(null);
			// Clear all tooltip settings
			ClearOverlayPath();
			ClearAttackOverlay();
			ClearActionOverlay();
			HideDetailPanel();
		}

		/// <summary>
		/// Attempts to deselect current object where applicable when a unit starts action
		/// </summary>
		public void OnStartActing()
		{
			GameController controller = GameController.Instance;
			ISelectable toDeselect = controller.SelectedObject;
			// Objects that ask for auto-deselect are deselected fully. The others stay selected,
			// with only the popup state, hint, attack overlay and detail panel reset.
			if (toDeselect.ShouldAutoDeselect)
			{
				controller.DeselectObject();
			}
			else
			{
				SetState(PopupOptions.Selection);

				ShowUIHint(null);
				ClearAttackOverlay();
				HideDetailPanel();
			}
		}

		/// <summary>
		/// Attempt to switch out of CIA map mode and pan to the point if CIA map mode is on
		/// </summary>
		public void DoCIAMapTap(Vector3 TapPos)
		{
			if (CIAMapMode)
			{
				ToggleCIAMap(false);
				if (CameraController.InstanceExists)
					CameraController.Instance.PanTo(TapPos);
			}
		}

		/// <summary>
		/// Attempt to do something on this tile, via contextual buttons or doing placement orders
		/// </summary>
		public void DoTileTap(MapTile Tile)
		{
			if (CIAMapMode)
			{
				ToggleCIAMap(false);
				if (CameraController.InstanceExists)
					CameraController.Instance.PanTo(Tile.transform.position);
			}
			else
			{
				ISelectable selected = GameController.Instance.SelectedObject;
				InteractionType interaction = CanActOnTile(Tile);
				switch (interaction)
				{
				case InteractionType.CannotInteract:
					// Only go here if nothing is currently selected,
					// or if we're in mission placement mode
					if (State == PopupOptions.Selection ||
						State == PopupOptions.Move ||
						State == PopupOptions.None ||
						State == PopupOptions.Attack)
					{
						// In move or attack, a tap on an invalid tile plays the error sound and
						// then falls back to selecting whatever is on that tile.
						if (State != PopupOptions.Selection && State != PopupOptions.None)
							SoundBank.PlaySound("UIError", Vector3.zero);
						DoSelection(Tile);
					}
					// Else ignore clicks on nothing
					break;
					// If it's selectable, just select it.
					// Mission placement means it "was" a placement order
				case InteractionType.CanInteractWithTile:
					if (GameController.InstanceExists)
					{
						GameController controller = GameController.Instance;
						// During the tutorial, when AvailablePositions is not empty, only those
						// tiles may be targeted. While the tutorial is at None or Finished, any
						// tile is allowed.
						if (controller.TutorialState != TutorialState.Finished &&
							controller.TutorialState != TutorialState.None &&
							controller.AvailablePositions.Count > 0 &&
							Tile != null &&
							!controller.AvailablePositions.Contains(Tile.Position))
						{
							// Tried to do something prohibited in the tutorial; play error
							SoundBank.PlaySound("UIError", Vector3.zero);
							break;
						}
					}

					// Approved
					SoundBank.PlaySound("UIClick", Vector3.zero);
					// Resuming a mission needs no target from the tap, because IssueOrder uses the
					// unit's stored mission. PopupContinue passes a null tile through this path.
					if (State == PopupOptions.ResumeMission)
					{
						// Bit of magic in MissionHandler; this one doesn't need button presses because it only applies to
						//  mission units, and  the only interaction type is the Continue button. That is, always Move.
						IssueOrder();
					}
					else
					{
						SelectedTile = Tile;
						PopupConfirm();
						// The hint is cleared so that Update fades out the order's instruction
						// panel.
						CurrentUIHintString = null;
					}
					break;
					// If there's more than one place to set down, choose
				case InteractionType.CanInteractWithUnitsOnTile:
					if (GameController.InstanceExists)
					{
						GameController controller = GameController.Instance;
						if (controller.TutorialState != TutorialState.Finished &&
							controller.TutorialState != TutorialState.None &&
							controller.AvailablePositions.Count > 0 &&
							!controller.AvailablePositions.Contains(Tile.Position))
						{
							// Tried to do something prohibited in the tutorial; play error
							SoundBank.PlaySound("UIError", Vector3.zero);
							break;
						}
					}
					// Approved, but may have multiple choices
					TileObject selectedTarget = ShowSelectionSubmenu(selected.GetInteractionUnits(Tile, State));
					SoundBank.PlaySound("UIClick", Vector3.zero);
					CurrentUIHintString = null;
					if (selectedTarget != null)
					{
						InteractionTarget = selectedTarget;
						PopupConfirm();
					}
					break;
				}
			}
		}

		/// <summary>
		/// Attempts to show tile tooltip at mouse pointer hover
		/// </summary>
		public void DoTileHover(MapTile Tile)
		{
			TileObject selected = null;
			int otherVisibleObjects = 0;

			float chance = 0f;
			CombatModifiers combat = CombatModifiers.None;

			if (GameController.InstanceExists)
			{
				GameController controller = GameController.Instance;
				ISelectable activeSelectable = controller.SelectedObject;
				Unit u = activeSelectable as Unit;

				if (Tile == null)
				{
					ClearOverlayPath();
					if (u != null && u.CurrentMission != null && controller.State == GameState.WaitingForPlayer)
					{
						u.CurrentMission.ShowPath();
					}
				}
				else
				{
					// Show the ones nearest the camera first, because things occlude in a funny way
					for (int i = 0; i < Tile.ContainedHelicopters.Count; i++)
					{
						Unit heli = Tile.ContainedHelicopters[i];
						if (heli.Active && heli.Visible)
						{
							controller.HoverObject(heli);
							otherVisibleObjects++;
							if (selected == null)
								selected = heli;
						}
					}
					for (int i = 0; i < Tile.ContainedUnits.Count; i++)
					{
						Unit u2 = Tile.ContainedUnits[i];
						if (u2.Active && u2.Visible)
						{
							controller.HoverObject(u2);
							otherVisibleObjects++;
							if (selected == null)
								selected = u2;
						}
					}
					for (int i = 0; i < Tile.ContainedArtillery.Count; i++)
					{
						Unit u2 = Tile.ContainedArtillery[i];
						if (u2.Active && u2.Visible)
						{
							controller.HoverObject(u2);
							otherVisibleObjects++;
							if (selected == null)
								selected = u2;
						}
					}
					// A mine or a building only supplies the hover target when no visible unit
					// stands on the tile.
					if (otherVisibleObjects == 0)
					{
						if (Tile.ContainedMine != null && Tile.ContainedMine.Visible && Tile.ContainedMine.Active)
						{
							controller.HoverObject(Tile.ContainedMine);
							otherVisibleObjects++;
							if (selected == null)
								selected = Tile.ContainedMine;
						}
					}
					if (otherVisibleObjects == 0)
					{
						if (Tile.ContainedBuilding != null)
						{
							controller.HoverObject(Tile.ContainedBuilding);
							otherVisibleObjects++;
							if (selected == null)
								selected = Tile.ContainedBuilding;
						}
					}

					if (otherVisibleObjects == 0)
					{
						controller.HoverObject(null);
					}

					if (TooltipController.InstanceExists)
					{
						// Several visible objects show a count instead of a name, and the hover
						// info panel is then hidden because it needs exactly one object.
						if (otherVisibleObjects > 1)
							TooltipController.Instance.ShowTooltip(selected, string.Format("{0} units", otherVisibleObjects));
						else if (otherVisibleObjects == 1)
							TooltipController.Instance.ShowTooltip(selected, string.IsNullOrEmpty(selected.CustomName) ?
									selected.Name : selected.CustomName);
						else
							TooltipController.Instance.HideTooltip();
					}

					// Bring up path overlay while placing mission
					if (activeSelectable != null && controller.State == GameState.WaitingForPlayer)
					{
						switch (CanActOnTile(Tile))
						{
						case InteractionType.CannotInteract:
							ClearOverlayPath();
							if (u != null && u.CurrentMission != null)
							{
								u.CurrentMission.ShowPath();
							}
							break;

						case InteractionType.CanInteractWithTile:
						case InteractionType.CanInteractWithUnitsOnTile:
							// In tutorial steps, tiles outside the allowed set get no path
							// preview, matching the tap rule in DoTileTap.
							if (controller.TutorialState != TutorialState.Finished &&
								controller.TutorialState != TutorialState.None &&
								controller.AvailablePositions.Count > 0 &&
								!controller.AvailablePositions.Contains(Tile.Position))
							{
								break;
							}

							ShowUnitPathUI(u, Tile);

							// combat info
							if (u != null && u.CombatStrength > 0)
							{
								// The combat chance is taken against the first visible enemy on
								// the tile. That enemy also replaces the hover target, so its odds
								// are shown.
								for (int i = 0; i < Tile.ContainedUnits.Count; i++)
								{
									Unit other = Tile.ContainedUnits[i];
									if (other.Faction != u.Faction && other.Active && other.Visible)
									{
										chance = u.GetCombatChance(other, State == PopupOptions.Attack, false, out combat);
										selected = other;
										break;
									}
								}
							}
							break;
						}
					}
				}

				if (HoverInfo != null)
				{
					if (selected != null && otherVisibleObjects == 1 && !CIAMapMode && controller.State == GameState.WaitingForPlayer)
					{
						USAUnit ally = selected as USAUnit;
						EnemyUnit enemy = selected as EnemyUnit;
						Building building = selected as Building;
						if (ally != null)
						{
							HoverInfo.ShowInfo(ally);
						}
						else if (enemy != null && chance > 0)
						{
							HoverInfo.ShowInfo(enemy, chance, combat);
						}
						else if (building != null)
						{
							HoverInfo.ShowInfo(building);
						}
						else
						{
							HoverInfo.Hide();
						}

						// If we have a unit selection hiding combat details,
						// show us the unit's current mission if we know about it
						if (activeSelectable == null && ally != null && ally.CurrentMission != null)
						{
							ally.CurrentMission.ShowPath();
						}
					}
					else
					{
						HoverInfo.Hide();
						if (activeSelectable == null)
						{
							// Clear the old mission if we stopped hovering over it
							ClearOverlayPath();
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the actual UI space of a screen-space point
		/// </summary>
		public Vector3 GetScreenSpaceInUISpace(Vector3 ScreenSpace)
		{
			Camera uiCam = GetComponent<Camera>();
			return uiCam.ScreenToWorldPoint(ScreenSpace);
		}

		/// <summary>
		/// Returns UI space of world object
		/// </summary>
		public Vector3 GetWorldSpaceInUISpace(Vector3 WorldSpace)
		{
			if (!CameraController.InstanceExists)
			{
				Debug.LogError("Trying to project into UI space without camera");
				return Vector3.zero;
			}
			Vector3 screenPos = CameraController.Instance.GetScreenPos(WorldSpace);
			Camera uiCam = GetComponent<Camera>();
			return uiCam.ScreenToWorldPoint(screenPos);
		}
		#endregion

		#region UI display routines
		/// <summary>
		/// Responds to a controller event, popping up the related UI element
		/// </summary>
		public void OnSelection(ISelectable ObjectToSelect, PopupOptions Options)
		{
			ClearOverlayPath();

			// By design we're only going to play one state-switching sound
			if ((Options & PopupOptions.Move) == PopupOptions.Move)
			{
				Options &= ~PopupOptions.Move;
				SetState(PopupOptions.Move);
			}
			else if ((Options & PopupOptions.BuildUnits) == PopupOptions.BuildUnits)
			{
				Options &= ~PopupOptions.BuildUnits;
				if(this.BuildMenu != null)
					this.BuildMenu.Show();
			}
			else if ((Options & PopupOptions.Attack) == PopupOptions.Attack)
			{
				Options &= ~PopupOptions.Attack;
				// This cast assumes the selected object is a Unit whenever the Attack option is
				// offered.
				ShowAttackRangeOverlay((Unit)GameController.Instance.SelectedObject);
				SetState(PopupOptions.Attack);
			}
			else if ((Options & PopupOptions.AirStrike) == PopupOptions.AirStrike)
			{
				Options &= ~PopupOptions.AirStrike;
				SetState(PopupOptions.AirStrike);
			}
			else if ((Options & PopupOptions.AirSupplyDrop) == PopupOptions.AirSupplyDrop)
			{
				Options &= ~PopupOptions.AirSupplyDrop;
				SetState(PopupOptions.AirSupplyDrop);
			}
			else if ((Options & PopupOptions.DebugSpawn) == PopupOptions.DebugSpawn)
			{
				Options &= ~PopupOptions.DebugSpawn;
				SetState(PopupOptions.DebugSpawn);
			}

			TileObject selected = ObjectToSelect as TileObject;
			if (selected != null)
			{
				USAUnit ally = ObjectToSelect as USAUnit;
				if (ally != null)
				{
					// The index is stored so that next and previous unit cycling continues from
					// this unit.
					SelectedUnitIndex = GameController.Instance.PlayerUnits.IndexOf(ally);
					if (ally.CurrentMission != null)
					{
						ally.CurrentMission.ShowPath();
					}
				}
				DisplayPopup(selected, Options);
			}
		}

		/// <summary>
		/// Show the selection popup at the right position for the selected object
		/// </summary>
		private void DisplayPopup(TileObject SelectedObject, PopupOptions Options)
		{
			if (Options == PopupOptions.None)
			{
				HidePopup();
				return;
			}

			CurrentTools = Options;
			Popup.ShowSelectionPopup(SelectedObject, Options);
		}

		/// <summary>
		/// Hides the contextual popup
		/// </summary>
		public void HidePopup()
		{
			CurrentTools = PopupOptions.None;
			if (Popup != null)
				Popup.Hide();

			// Jury is out on this one
			if (HoverInfo != null)
				HoverInfo.Hide();
		}

		/// <summary>
		/// Fire an event when the user taps a selection menu
		/// </summary>
		public void OnSelectionMenuTap(TileObject ObjectSelected)
		{
			SelectionMenu.Hide();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			if (GameController.InstanceExists)
			{
				// In plain selection the chosen object is selected. In any order state it becomes
				// the target of that order.
				if (State == PopupOptions.Selection)
					GameController.Instance.SelectObject(ObjectSelected);
				else
				{
					InteractionTarget = ObjectSelected;
					IssueOrder();
				}
			}
		}

		/// <summary>
		/// Displays unit info and stats at the anchored position
		/// </summary>
		public ObjectInfo ShowInfoPanel(TileObject Object)
		{
			ObjectInfo result;
			if (Object is USAUnit)
				result = UnitInfoPool.Get();
			else if (Object is Village)
				result = VillageInfoPool.Get();
			else if (Object is Building)
				result = BuildingInfoPool.Get();
			else
				result = TileObjectInfoPool.Get();

			if (result != null)
			{
				result.Show(Object);
				result.UpdateInfo(Object);
			}

			return result;
		}

		/// <summary>
		/// Hides info panel and returns it to the pool
		/// </summary>
		public void HideInfoPanel(ObjectInfo Info)
		{
			Info.Hide();
			// Village and building infos are both BuildingInfo. Membership in the village pool
			// decides which pool an info goes back to. Other infos go to the tile object pool if
			// they came from it, otherwise to the unit pool.
			if (Info is BuildingInfo)
			{
				if (VillageInfoPool.Contains(Info))
					VillageInfoPool.Return(Info);
				else
					BuildingInfoPool.Return(Info);
			}
			else if (Info is ObjectInfo)
			{
				if (TileObjectInfoPool.Contains(Info))
					TileObjectInfoPool.Return(Info);
				else
					UnitInfoPool.Return(Info);
			}
		}

		/// <summary>
		/// Shows detailed unit panel
		/// </summary>
		public void ShowDetailPanel(TileObject TileObject)
		{
			if(this.UnitDetails != null)
			{
				this.UnitDetails.ShowUnitDetails(TileObject);
				if (DetailPanel != null)
				{
					// The panel is brought in again if it is inactive or not transitioning, so a
					// second request during a fade-in does not restart it.
					if (!DetailPanel.IsTransitioning || !DetailPanel.gameObject.activeSelf)
						DetailPanel.BringIn();
				}
			}
		}

		/// <summary>
		/// Hide detailed unit panel
		/// </summary>
		public void HideDetailPanel()
		{
			if(this.UnitDetails != null)
			{
				this.UnitDetails.OnHide();
				// Dismiss is only called while the panel is active, which keeps a hidden panel
				// from starting a transition.
				if (DetailPanel != null && DetailPanel.gameObject.activeSelf)
					DetailPanel.Dismiss();
			}
		}

		/// <summary>
		/// Show intelligence report pins
		/// </summary>
		public IntelPins ShowIntelPins(IntelligenceEventType EventType, Gamelogic.Grids.PointyHexPoint Position)
		{
			IntelPins result = IntelPinsPool.Get();
			if (result != null && MapManager.InstanceExists)
			{
				result.UpdateInfo(EventType, Position);
			}

			return result;
		}

		public void HideIntelPins(IntelPins Pins)
		{
			Pins.Hide();
			IntelPinsPool.Return(Pins);
		}

		/// <summary>
		/// Show contact pins
		/// </summary>
		public ContactPins ShowContactPins(MapTile Tile)
		{
			ContactPins result = ContactPinsPool.Get();
			if (result != null)
			{
				result.Show(Tile.transform.position);
				result.UpdateInfo(Tile);
			}

			return result;
		}

		public void HideContacts(ContactPins Pins)
		{
			Pins.Hide();
			ContactPinsPool.Return(Pins);
		}

		/// <summary>
		/// Treverses the UI swapping into and out of CIA map mode
		/// Returns whether or not CIA mode is on
		/// </summary>
		public bool ToggleCIAMap(bool Shown)
		{
			if (GameController.InstanceExists)
			{
				GameController Controller = GameController.Instance;
				// Toggle only allowed on/off player turn
				// Or off EndGame
				if (Controller.State == GameState.WaitingForPlayer ||
					!Shown ||
					(Controller.State == GameState.EndGame && Shown))
				{
					CIAMapMode = Shown;
					// Display CIA map mode
					if (Shown)
					{
						CIAMap.Show();
						if (Controller != null)
							Controller.DeselectObject();	// can't have a selected object in CIA map mode
					}
					else
						CIAMap.Hide();
					// Disable various panels in other modes
					if (Controller != null)
						Controller.OnCIAMapSwitch(Shown);
				}
			}
			// The returned value is the resulting mode, which may be unchanged if the toggle was
			// refused. ToggleMap passes this value on to the camera.
			return CIAMapMode;
		}

		/// <summary>
		/// Shows a hint message in the UI
		/// </summary>
		public void ShowUIHint(string HintMessage)
		{
			CurrentUIHintString = HintMessage;
		}

		/// <summary>
		/// Warns the player they don't have enough PP for the current option
		/// </summary>
		public void ShowInsufficientPPHint()
		{
			SoundBank.PlaySound("UIError", Vector3.zero);
			ShowUIHint(Strings.InsufficientPP);
		}

		/// <summary>
		/// Checks whether the current hint matches a specific message
		/// </summary>
		public bool IsUIHintDisplayed(string HintMessage)
		{
			// A hint counts as displayed only while its panel is active. A hint that was set but
			// has faded out does not count.
			return CurrentUIHintString == HintMessage && HintPanel.gameObject.activeSelf;
		}

		/// <summary>
		/// Checks whether various modal windows are open, and returns false (don't input) or true (do input)
		/// </summary>
		public bool CanRespondToInput(bool IgnoreCIA = false)
		{
			if (!IgnoreCIA && CIAMapMode)
				return false;
			if (GameController.InstanceExists && GameController.Instance.State == GameState.EndGame)
				return false;
			if (BuildMenu != null && BuildMenu.gameObject.activeInHierarchy)
				return false;
			if (SelectionMenu != null && SelectionMenu.gameObject.activeInHierarchy)
				return false;
			if (SaveMenu != null && SaveMenu.gameObject.activeInHierarchy)
				return false;
			if (PauseMenu != null && PauseMenu.gameObject.activeInHierarchy)
				return false;
			if (HowToPlay != null && HowToPlay.gameObject.activeInHierarchy)
				return false;
			return true;
		}
		#endregion

		#region UI helper functions
		/// <summary>
		/// Do internal state transitions based on given state
		/// </summary>
		private void SetState(PopupOptions UIState)
		{
			State = UIState;
			// Targeting states show the range overlay for the selected object. All other states
			// clear it.
			switch (UIState)
			{
			case PopupOptions.None:
			case PopupOptions.BuildUnits:
			case PopupOptions.Selection:
			case PopupOptions.ResumeMission:
			case PopupOptions.Attack:
			case PopupOptions.DiscardItems:
			case PopupOptions.Ambush:
			case PopupOptions.Minesweep:
			case PopupOptions.DebugSpawn:
				ClearActionOverlay();
				break;
			case PopupOptions.Move:
			case PopupOptions.Pickup:
			case PopupOptions.DropOff:
			case PopupOptions.Train:
			case PopupOptions.ConstructForwardBase:
			case PopupOptions.Resupply:
			case PopupOptions.PickupSupplies:
			case PopupOptions.EngineerResupply:
			case PopupOptions.EngineerRepair:
			case PopupOptions.ConstructFireBase:
			case PopupOptions.ConstructRoad:
			case PopupOptions.ClearJungle:
			case PopupOptions.PickupAmmunition:
			case PopupOptions.ResupplyAmmunition:
			case PopupOptions.AirSupplyDrop:
			case PopupOptions.AirStrike:
				ShowActionOverlay(GameController.Instance.SelectedObject);
				break;
			}

			// Set the hint text accordingly
			if (HintPanel != null && GameController.InstanceExists)
			{
				GameController controller = GameController.Instance;
				string hintMsg = null;
				// States without a case here keep the hint that is already showing. SetState never
				// clears a hint by itself.
				switch (UIState)
				{
				case PopupOptions.None:
				case PopupOptions.Move:
				case PopupOptions.BuildUnits:
				case PopupOptions.Selection:
				case PopupOptions.ResumeMission:
				case PopupOptions.Attack:
				case PopupOptions.DiscardItems:
				case PopupOptions.PickupAmmunition:
				case PopupOptions.Ambush:
				case PopupOptions.Minesweep:
				case PopupOptions.DebugSpawn:
					break;
				case PopupOptions.AirStrike:
					hintMsg = string.Format(Strings.AirStrikeHint, controller.AirstrikeCost);
					break;
				case PopupOptions.AirSupplyDrop:
					hintMsg = string.Format(Strings.AirResupplyHint, controller.AirResupplyCost);
					break;
				case PopupOptions.ClearJungle:
					hintMsg = string.Format(Strings.JungleHint, controller.EngineerClearJungleCost);
					break;
				case PopupOptions.ConstructFireBase:
					hintMsg = Strings.FirebaseHint;
					break;
				case PopupOptions.ConstructForwardBase:
					hintMsg = string.Format(Strings.ForwardbaseHint, controller.EngineerForwardBaseCost);
					break;
				case PopupOptions.ConstructRoad:
					hintMsg = string.Format(Strings.RoadHint, controller.EngineerBuildRoadCost);
					break;
				case PopupOptions.DropOff:
					hintMsg = Strings.OffloadHint;
					break;
				case PopupOptions.ResupplyAmmunition:
					hintMsg = Strings.OffloadAmmoHint;
					break;
				case PopupOptions.EngineerRepair:
					hintMsg = string.Format(Strings.RepairHint, controller.EngineerRepairCost);
					break;
				case PopupOptions.EngineerResupply:
					hintMsg = string.Format(Strings.EngineerResupplyHint, controller.EngineerResupplyCost);
					break;
				case PopupOptions.Pickup:
					hintMsg = Strings.LoadHint;
					break;
				case PopupOptions.PickupSupplies:
					hintMsg = Strings.LoadSuppliesHint;
					break;
				case PopupOptions.Resupply:
					hintMsg = Strings.ResupplyHint;
					break;
				case PopupOptions.Train:
					hintMsg = Strings.TrainHint;
					break;
				}
				if (hintMsg != null)
				{
					ShowUIHint(hintMsg);
				}
			}
		}

		/// <summary>
		/// Works out interaction on current tile; pass this in to update selection "chevrons"
		/// </summary>
		private InteractionType CanActOnTile(MapTile Tile)
		{
			// State overridden to None on deselect
			if (State == PopupOptions.None || GameController.Instance.SelectedObject == null)
				return InteractionType.CannotInteract;
			return GameController.Instance.SelectedObject.CanInteract(Tile, State);
		}

		/// <summary>
		/// Shows submenu choice between objects, or none of the above. Use for things like
		/// the situation where industry and airfield are on the same tile
		/// Returns the TileObject (Building or Unit) if the list only contains one member
		/// </summary>
		private TileObject ShowSelectionSubmenu(IEnumerable<TileObject> Objects)
		{
			// The list field is reused between calls to avoid allocating a new one. Its contents
			// are only valid until the next call.
			InternalObjectList.Clear();
			InternalObjectList.AddRange(Objects);
			// Got something, and no submenu, so return it
			if (InternalObjectList.Count > 0)
			{
				if (InternalObjectList.Count > 1)
				{
					SelectionMenu.Show(InternalObjectList);
					return null;
				}
				return InternalObjectList[0];
			}
			// Hitting this suggests possibly user error. Still think that CanInteract should prevent this from firing.
			throw new InvalidOperationException("Trying to select nothing");
		}

		/// <summary>
		/// Selected the given tile, which highlights it and does various visual stuff. Normally told this from state
		/// </summary>
		/// <remarks>Nothing is expected to be done with the given game object. This *should* be a GUI state object.</remarks>
		private void DoSelection(MapTile Tile)
		{
			// Give up in editor when tile doesn't exist
			if (Tile == null)
				return;
			if (GameController.InstanceExists)
			{
				GameController controller = GameController.Instance;
				if (DoesTileHaveSelectableObjects(Tile))
				{
					ClearOverlayPath();
					ClearAttackOverlay();
					// Deselect only if it's relevant
					ISelectable toDeselect = controller.SelectedObject;
					// Deselect the original selected object
					controller.DeselectObject();

					// Most of the time, we're just going to select the only unit/building here
					// But if there's more than one, then we need to have a choice.
					TileObject selectedTarget = ShowSelectionSubmenu(GetAllSelectableObjectsOnTile(Tile));
					SelectedTile = null;
					InteractionTarget = null;
					// Don't want to reselect the same thing
					if (selectedTarget != null && toDeselect != selectedTarget)
					{
						// new selection; show selection popup
						controller.SelectObject(selectedTarget);
					}
				}
			}
		}

		/// <summary>
		/// Returns true if there's something interactable on this tile
		/// </summary>
		private bool DoesTileHaveSelectableObjects(MapTile Tile)
		{
			if (Tile.ContainedBuilding != null && Tile.ContainedBuilding.CanSelect)
				return true;

			if (Tile.ContainedHelicopters.Count > 0)
			{
				foreach (Unit heli in Tile.ContainedHelicopters)
				{
					if (heli.CanSelect)
						return true;
				}
			}
			if (Tile.ContainedArtillery.Count > 0)
			{
				foreach (Unit artillery in Tile.ContainedArtillery)
				{
					if (artillery.CanSelect)
						return true;
				}
			}

			if (Tile.ContainedUnits.Count > 0)
			{
				foreach (Unit unit in Tile.ContainedUnits)
				{
					if (unit.CanSelect)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Selects all the things on this tile that could be selected (helis, mechs and units), then enum-combines them
		/// </summary>
		private IEnumerable<TileObject> GetAllSelectableObjectsOnTile(MapTile Tile)
		{
			// We always want a building first because it leaves it to bottom of z-fighting
			if (Tile.ContainedBuilding != null && Tile.ContainedBuilding.CanSelect)
				yield return Tile.ContainedBuilding;

			// Then the things we can control, helis > units > artillery
			if (Tile.ContainedHelicopters.Count > 0)
			{
				foreach (Unit heli in Tile.ContainedHelicopters)
				{
					if (heli.CanSelect)
						yield return heli;
				}
			}
			if (Tile.ContainedUnits.Count > 0)
			{
				foreach (Unit unit in Tile.ContainedUnits)
				{
					if (unit.CanSelect)
						yield return unit;
				}
			}
			if (Tile.ContainedArtillery.Count > 0)
			{
				foreach (Unit artillery in Tile.ContainedArtillery)
				{
					if (artillery.CanSelect)
						yield return artillery;
				}
			}
		}

		/// <summary>
		/// Works out what the selected object should do with our UI selections
		/// </summary>
		private void IssueOrder()
		{
			GameController controller = GameController.Instance;
			ISelectable selected = controller.SelectedObject;
			Unit selectedUnit = selected as Unit;

			if (InteractionTarget != null)
			{
				selected.Interact(InteractionTarget, State);
				// A successful order is recognised by the unit leaving Idle. The camera follows
				// the unit, except for attacks, where the unit does not move.
				if (selectedUnit != null && selectedUnit.State != UnitState.Idle)
				{
					// If we successfullyorder a unit, track it with the camera always
					if (CameraController.InstanceExists && State != PopupOptions.Attack)
						CameraController.Instance.TrackUnit(selectedUnit);
				}
			}
			else
			{
				selected.Interact(SelectedTile, State);
				if (selectedUnit != null && selectedUnit.State != UnitState.Idle)
				{
					if (CameraController.InstanceExists)
						CameraController.Instance.TrackUnit(selectedUnit);
				}
			}

			// Only hide the popup and deselect the unit if the unit responded to the command (was not cancelled, eg. by an ambush)
			// Only affects unit interactions
			if (selectedUnit != null && selectedUnit.State != UnitState.Idle)
			{
				HidePopup();
				OnStartActing();
				SelectedTile = null;
				InteractionTarget = null;
			}
			else
			{
				// Always deselect if you're doing object interaction
				controller.DeselectObject();
			}
		}

		/// <summary>
		/// Hides the map overlay pathfinding layer
		/// </summary>
		private void ClearOverlayPath()
		{
			if (MapManager.InstanceExists)
			{
				MapManager mm = MapManager.Instance;
				mm.ClearOverlayLayer(OverlayType.Path);
				mm.UpdateOverlayLayer(OverlayType.Path);
				TurnCounterPool.ReturnAll();
			}
		}

		/// <summary>
		/// Hides the map overlay attack overlay layer
		/// </summary>
		private void ClearAttackOverlay()
		{
			if (MapManager.InstanceExists)
			{
				MapManager mm = MapManager.Instance;
				mm.ClearOverlayLayer(OverlayType.AttackRange);
				mm.UpdateOverlayLayer(OverlayType.AttackRange);
			}
		}

		/// <summary>
		/// Hides the map overlay action layer
		/// </summary>
		private void ClearActionOverlay()
		{
			if (MapManager.InstanceExists)
			{
				MapManager mm = MapManager.Instance;
				mm.ClearOverlayLayer(OverlayType.MoveRange);
				mm.UpdateOverlayLayer(OverlayType.MoveRange);
			}
		}

		/// <summary>
		/// Requests the map manager create a pathfinding overlay layer and display it
		/// </summary>
		private void ShowUnitPathUI(Unit selectedUnit, MapTile Tile)
		{
			// Only works for units
			if (selectedUnit == null || Tile == null || !MapManager.InstanceExists)
				return;

			MapManager mapManager = MapManager.Instance;

			Gamelogic.Grids.PointList<Gamelogic.Grids.PointyHexPoint> path = null;
			switch (State)
			{
			case PopupOptions.Move:
			case PopupOptions.Pickup:
			case PopupOptions.DropOff:
			case PopupOptions.Train:
			case PopupOptions.ConstructForwardBase:
			case PopupOptions.ConstructFireBase:
			case PopupOptions.ConstructRoad:
			case PopupOptions.ClearJungle:
				mapManager.ClearOverlayLayer(OverlayType.Path);
				path = mapManager.GetPath(selectedUnit, Tile.Position, false);
				// A path of one point is the unit's own tile, so there is nothing to draw.
				if (path != null && path.Count >= 2)
				{
					mapManager.DrawOverlayPath(path, OverlayType.Path);
				}
				mapManager.UpdateOverlayLayer(OverlayType.Path);
				break;
			case PopupOptions.Resupply:
			case PopupOptions.ResupplyAmmunition:
				ITransportUnit transport = selectedUnit as ITransportUnit;
				if (transport != null)
				{
					mapManager.ClearOverlayLayer(OverlayType.Path);
					// A transport that is already loaded paths straight to the target. An empty
					// one paths to the nearest suitable supply building first, and to ammunition
					// for ResupplyAmmunition.
					if (transport.CarryingAmmunition || transport.CarryingSupplies)
						path = mapManager.GetPath(selectedUnit, Tile.Position, false);
					else
						path = mapManager.GetPath(selectedUnit, GameController.Instance.GetNearestSupplyBuilding(selectedUnit, Tile.Position, State == PopupOptions.ResupplyAmmunition).ContainingTile.Position, false);
					if (path != null && path.Count >= 2)
					{
						mapManager.DrawOverlayPath(path, OverlayType.Path);
					}
					mapManager.UpdateOverlayLayer(OverlayType.Path);
				}
				break;
			case PopupOptions.EngineerResupply:
			case PopupOptions.EngineerRepair:
				mapManager.ClearOverlayLayer(OverlayType.Path);
				// Repair and refuel need the engineer on a neighbouring tile, so the path ends
				// next to the target rather than on it.
				path = mapManager.GetPathToAdjacent(selectedUnit, Tile.Position);
				if (path != null && path.Count >= 2)
				{
					mapManager.DrawOverlayPath(path, OverlayType.Path);
				}
				mapManager.UpdateOverlayLayer(OverlayType.Path);
				break;
			}
			// Counters are created for every state that produced a path. CreatePathCounters then
			// ignores non-USA units and paths shorter than two points.
			if (path != null && path.Count >= 1)
			{
				CreatePathCounters(selectedUnit as USAUnit, path);
			}
		}

		/// <summary>
		/// Returns or re-gets the turn counter's on the map
		/// </summary>
		public void CreatePathCounters(USAUnit selectedUnit, Gamelogic.Grids.PointList<Gamelogic.Grids.PointyHexPoint> path)
		{
			MapManager mapManager = MapManager.Instance;
			// A path of fewer than two points has no step to count, so no counters are drawn.
			if (path != null && path.Count >= 2 && selectedUnit != null)
			{
				// Counters from an earlier hover are returned before new ones are drawn, so only
				// one path's counters are visible at a time.
				TurnCounterPool.ReturnAll();
				int CurrentTurn = 1;
				int MovesLeft = selectedUnit.MovesLeft;
				// Unit has no moves left this turn, so counting starts next turn
				if (MovesLeft <= 0)
				{
					CurrentTurn++;
					// Moves are counted in movement-cost units, and a full turn gives
					// MovementRange * 3 of them. A unit with range 2 gets 6 units per turn, so if
					// it has none left now, counting begins on turn 2 with 6.
					MovesLeft = selectedUnit.MovementRange * 3;
				}
				// Only the tiles between the start and the destination can get a counter. Each
				// step subtracts the cost of entering tile i from tile i - 1.
				for (int i = 1; i < (path.Count - 1); i++) // Don't bother counters for first and last tile only
				{
					Gamelogic.Grids.PointyHexPoint LastPoint = path[i - 1];
					Gamelogic.Grids.PointyHexPoint NextPoint = path[i];
					MovesLeft -= mapManager.GetMovementCost(selectedUnit, LastPoint, NextPoint);
					// A counter is placed on the tile where the moves run out, labelled with the
					// turn that ends there. Moves then refill for the next turn. For example, with
					// 6 per turn and steps of cost 2, a counter appears on every third tile,
					// numbered 1, 2 and so on.
					if (MovesLeft <= 0)
					{
						// Over do a counter
						TurnCounter counter = TurnCounterPool.Get();
						counter.Show(NextPoint, CurrentTurn);
						CurrentTurn++;
						MovesLeft = selectedUnit.MovementRange * 3;
					}
				}
			}
		}

		/// <summary>
		/// Show indirect fire mission range, but only for some units (USA ones presumably)
		/// </summary>
		private void ShowAttackRangeOverlay(Unit Unit)
		{
			// ignore whn mapmanager doesn't exist
			if (MapManager.InstanceExists)
			{
				MapManager mapManager = MapManager.Instance;
				if (Unit != null && Unit.CombatRange > 0)
				{
					mapManager.FillAttackRangeOverlay(Unit, OverlayType.AttackRange);
					mapManager.UpdateOverlayLayer(OverlayType.AttackRange);
				}
			}
		}

		/// <summary>
		/// Show the action range for the selected adjacent-tile ordering unit
		/// </summary>
		private void ShowActionOverlay(ISelectable Selected)
		{
			if (Selected == null)
			{
				ClearActionOverlay();
			}
			else if (MapManager.InstanceExists)
			{
				MapManager mapManager = MapManager.Instance;
				mapManager.ClearOverlayLayer(OverlayType.MoveRange);
				mapManager.FillActionRangeOverlay(Selected, OverlayType.MoveRange, State);
				mapManager.UpdateOverlayLayer(OverlayType.MoveRange);
			}
		}

		/// <summary>
		/// Do whatever's necessary to get tooltips up and running
		/// </summary>
		private void PrepareTooltips()
		{
			if (TooltipController.InstanceExists && GameController.InstanceExists)
			{
				TooltipController Tooltip = TooltipController.Instance;
				GameController controller = GameController.Instance;
				if (AirStrikeButton != null)
				{
					// The air strike tooltip text has no cost placeholder, so the cost argument is
					// not shown.
					Tooltip.RegisterTooltip(AirStrikeButton, string.Format("Air strike [1]", controller.AirstrikeCost));
				}
				if (AirSupplyButton != null)
				{
					// The cost follows a non-breaking space. The same pattern is used in the other
					// cost tooltips and in the money change label.
					Tooltip.RegisterTooltip(AirSupplyButton, string.Format("Air supply [2] (\u00A0 {0})", controller.AirResupplyCost));
				}
				if (FirebaseButton != null)
				{
					Tooltip.RegisterTooltip(FirebaseButton, "Go to fire base [END]");
					FirebaseButton.AddInputDelegate(OnFirebaseButtonInput);
				}
				if (MapButton != null)
				{
					Tooltip.RegisterTooltip(MapButton, "Go to intelligence map [TAB/M]");
				}
				if (MainbaseButton != null)
				{
					Tooltip.RegisterTooltip(MainbaseButton, "Go to HQ [HOME]");
					MainbaseButton.AddInputDelegate(OnMainbaseButtonInput);
				}
				if (HMHolder != null)
				{
					Tooltip.RegisterTooltip(HMHolder, "Hearts & Minds");
				}
				if (MoneyHolder != null)
				{
					Tooltip.RegisterTooltip(MoneyHolder, "Political Support");
				}
				if (EndTurnButton != null)
				{
					Tooltip.RegisterTooltip(EndTurnButton, "End turn [RETURN]");
				}
				if (NextUnitButton != null)
				{
					Tooltip.RegisterTooltip(NextUnitButton, "Cycle unit next [PGDOWN]");
				}
				if (PreviousUnitButton != null)
				{
					Tooltip.RegisterTooltip(PreviousUnitButton, "Cycle unit previous [PGUP]");
				}
				if (PassTurnButton != null)
				{
					Tooltip.RegisterTooltip(PassTurnButton, "Pass turn [SPACEBAR]");
				}
				if (InfoButton != null)
				{
					Tooltip.RegisterTooltip(InfoButton, "Unit info panel [I]");
				}
				if (HexButton != null)
				{
					Tooltip.RegisterTooltip(HexButton, "Toggle hex grid [0]");
				}

				if (Popup != null)
				{
					for (int i = 0; i < Popup.Buttons.Length; i++)
					{
						ButtonDisplayInfo info = Popup.Buttons[i];
						switch (info.Option)
						{
						case PopupOptions.Attack:
							Tooltip.RegisterTooltip(info.Button, "Indirect fire [A]");
							break;
						case PopupOptions.ResumeMission:
							Tooltip.RegisterTooltip(info.Button, "Continue mission [C]");
							info.Button.AddInputDelegate(OnResumeButtonInput);
							break;
						case PopupOptions.DropOff:
							Tooltip.RegisterTooltip(info.Button, "Offload unit [L]");
							break;
						case PopupOptions.Pickup:
							Tooltip.RegisterTooltip(info.Button, "Load unit [L]");
							break;
						case PopupOptions.Resupply:
							Tooltip.RegisterTooltip(info.Button, "Resupply [S]");
							break;
						case PopupOptions.ConstructFireBase:
							Tooltip.RegisterTooltip(info.Button, "Build firebase [B]");
							break;
						case PopupOptions.ConstructForwardBase:
							Tooltip.RegisterTooltip(info.Button, string.Format("Build forward base [F] (\u00A0 {0})", controller.EngineerForwardBaseCost));
							break;
						case PopupOptions.EngineerRepair:
							Tooltip.RegisterTooltip(info.Button, string.Format("Repair vehicle [H] (\u00A0 {0})", controller.EngineerRepairCost));
							break;
						case PopupOptions.EngineerResupply:
							Tooltip.RegisterTooltip(info.Button, string.Format("Refuel vehicle [V] (\u00A0 {0})", controller.EngineerResupplyCost));
							break;
						case PopupOptions.ClearJungle:
							Tooltip.RegisterTooltip(info.Button, string.Format("Clear jungle [J] (\u00A0 {0})", controller.EngineerClearJungleCost));
							break;
						case PopupOptions.ConstructRoad:
							Tooltip.RegisterTooltip(info.Button, string.Format("Build road [R]", controller.EngineerBuildRoadCost));
							break;
						case PopupOptions.ResupplyAmmunition:
							Tooltip.RegisterTooltip(info.Button, "Resupply artillery [A]");
							break;
						case PopupOptions.DiscardItems:
							Tooltip.RegisterTooltip(info.Button, "Discard cargo [])");
							break;
						case PopupOptions.Train:
							Tooltip.RegisterTooltip(info.Button, "Train ARVN [T]");
							break;
						case PopupOptions.Ambush:
							Tooltip.RegisterTooltip(info.Button, "Ambush [A]");
							break;
						case PopupOptions.Minesweep:
							Tooltip.RegisterTooltip(info.Button, "Sweep for mines [S]");
							break;
						}
					}
				}
			}
		}
		#endregion

		#region Unity events
		protected override void Awake()
		{
			// Every pool hides new and returned items and parents them under this object, so
			// pooled panels share the UI camera space.
			base.Awake();
			CIAMapMode = false;

			// Initialise prefab pools
			BuildingInfoPool = new AutoPrefabPool<ObjectInfo>(BuildingInfoPrefab, t =>
			{
				t.Hide();
				t.transform.parent = transform;
			}, t => t.Hide());
			VillageInfoPool = new AutoPrefabPool<ObjectInfo>(VillageInfoPrefab, t =>
			{
				t.Hide();
				t.transform.parent = transform;
			}, t => t.Hide());
			UnitInfoPool = new AutoPrefabPool<ObjectInfo>(UnitInfoPrefab, t =>
			{
				t.Hide();
				t.transform.parent = transform;
			}, t => t.Hide());
			TileObjectInfoPool = new AutoPrefabPool<ObjectInfo>(TileObjectInfoPrefab, t =>
			{
				t.Hide();
				t.transform.parent = transform;
			}, t => t.Hide());
			ContactPinsPool = new AutoPrefabPool<ContactPins>(ContactPinsPrefab, t =>
			{
				t.Hide();
				t.transform.parent = transform;
			}, t => t.Hide());
			IntelPinsPool = new AutoPrefabPool<IntelPins>(IntelPinsPrefab, t =>
			{
				t.Hide();
				t.transform.parent = transform;
			}, t => t.Hide());
			TurnCounterPool = new AutoPrefabPool<TurnCounter>(TurnCounterPrefab, t =>
			{
				t.Hide();
				t.transform.parent = transform;
			}, t => t.Hide());

			// Add non-unit units to the UI
			GameObject obj = new GameObject("Airstrike");
			// The air strike and air supply are created as child objects so that they can be
			// selected like units. Airstrike and Airsupply pass them to SelectObject.
			obj.transform.parent = transform;
			AirstrikeScript = obj.AddComponent<AirStrike>();

			obj = new GameObject("Airsupply");
			obj.transform.parent = transform;
			AirsupplyScript = obj.AddComponent<AirSupply>();

			if (HintPanelCancel != null)
				HintPanelCancel.SetActive(false);
		}

		/// <summary>
		/// Update UI if something needs updating
		/// </summary>
		void Update()
		{
			GameController controller = GameController.Instance;
			// At end of game the UI is forced into map mode. ToggleCIAMap allows this in the
			// EndGame state.
			if (controller.State == GameState.EndGame)
			{
				// Force into map mode and disable the UI
				// It's cleaner to do it this way instead of the controller
				if (!CIAMapMode)
					ToggleMap();
			}

			if (CIAMapMode)
			{
				// Hide everything this isn't the map
				foreach (UIPanel panel in MainGameUIPanels)
				{
					// Panels are only dismissed or brought in when they are not already
					// transitioning. Running this every frame would otherwise restart the same
					// transition again and again.
					if (panel != null && !panel.IsTransitioning && panel.gameObject.activeSelf)
						panel.Dismiss();
				}
				if (BottomRightPanel != null && !BottomRightPanel.IsTransitioning && BottomRightPanel.gameObject.activeSelf)
					BottomRightPanel.Dismiss();
				if (HintPanel != null && !HintPanel.IsTransitioning && HintPanel.gameObject.activeSelf)
					HintPanel.Dismiss();
				if (EnemyTurnPanel != null && !EnemyTurnPanel.IsTransitioning && EnemyTurnPanel.gameObject.activeSelf)
					EnemyTurnPanel.Dismiss();
				if (DetailPanel != null && !DetailPanel.IsTransitioning && DetailPanel.gameObject.activeSelf)
					DetailPanel.Dismiss();
			}
			else
			{
				// Bring UI back
				foreach (UIPanel panel in MainGameUIPanels)
				{
					// only bring in panels when CIA is out of the way
					if (panel != null && !panel.IsTransitioning && !panel.gameObject.activeSelf)
						panel.BringIn();
				}
				// bring in hint panel when requested
				if (HintPanel != null && HintLabel != null)
				{
					// Can't just terminate the label string matching; the label is defined on a skin, and the panel is inactive
					//  and yet still present, so we'd have to bring the panel in just to set the label
					if ((CurrentUIHintString == null || HintLabel.Text != CurrentUIHintString) && HintPanel.gameObject.activeSelf)
					{
						// fade out
						if (!HintPanel.IsTransitioning)
							HintPanel.Dismiss();
					}
					else if (CurrentUIHintString != null && !HintPanel.gameObject.activeSelf && !HintPanel.IsTransitioning)
					{
						// fade in
						HintPanel.BringIn();
						HintLabel.Text = CurrentUIHintString;
					}
				}

				if (controller.State == GameState.EnemyTurn)
				{
					if (BottomRightPanel != null && !BottomRightPanel.IsTransitioning && BottomRightPanel.gameObject.activeSelf)
						BottomRightPanel.Dismiss();
					if (EnemyTurnPanel != null && !EnemyTurnPanel.IsTransitioning && !EnemyTurnPanel.gameObject.activeSelf)
						EnemyTurnPanel.BringIn();
				}
				else if (controller.State == GameState.WaitingForPlayer)
				{
					if (BottomRightPanel != null && !BottomRightPanel.IsTransitioning && !BottomRightPanel.gameObject.activeSelf)
						BottomRightPanel.BringIn();
					if (EnemyTurnPanel != null && !EnemyTurnPanel.IsTransitioning && EnemyTurnPanel.gameObject.activeSelf)
						EnemyTurnPanel.Dismiss();
				}
			}

			// Update tally counter
			if (DisplayedMoney != TargetMoney)
			{
				// The displayed money steps toward TargetMoney by one bounded amount per frame.
				// Each step is smaller than the gap that selects it, so the count never overshoots
				// and never changes sign. For example, a gap of 2500 steps by 999 to 1501, then by
				// 349 to 1152, then by 349 to 803, then by 149. The last 5 units move one per
				// frame.
				int diff = TargetMoney - DisplayedMoney;
				int diffAbs = Mathf.Abs(diff);
				// Mathf.Sign returns 1 or -1, never 0. This branch only runs when the gap is
				// non-zero, so every step moves toward the target.
				int sign = (int)Mathf.Sign(diff);
				// kind of a magic feel
				if (diffAbs > 2000)
					DisplayedMoney += 999 * sign;
				else if (diffAbs > 1000)
					DisplayedMoney += 349 * sign;
				else if (diffAbs > 500)
					DisplayedMoney += 149 * sign;
				else if (diffAbs > 250)
					DisplayedMoney += 59 * sign;
				else if (diffAbs > 100)
					DisplayedMoney += 19 * sign;
				else if (diffAbs > 25)
					DisplayedMoney += 5 * sign;
				else if (diffAbs > 5)
					DisplayedMoney += 2 * sign;
				else
					DisplayedMoney += sign;
				// The money label is rewritten only while the count is moving. Once DisplayedMoney
				// equals TargetMoney, the else branch hides the change panel instead.
				MoneyLabel.Text = string.Format("{0:# ##0}", DisplayedMoney);
			}
			// Hide money difference panel when we have no diff anymore
			else if (ChangedMoneyPanel != null)
				ChangedMoneyPanel.gameObject.SetActive(false);

			// Continue button highlight displayed when we have a pending mission, and end turn when we don't
			if (GameController.InstanceExists)
			{
				GameController gameController = GameController.Instance;
				if (ContinueOverlay != null)
					ContinueOverlay.SetActive(gameController.MissionUnits.Count > 0);
				if (EndTurnOverlay != null)
					EndTurnOverlay.SetActive(gameController.MissionUnits.Count == 0);
			}

			// Tutorial only needs slightly different input handling
			if (HowToPlay == null || (!HowToPlay.gameObject.activeInHierarchy && UIManager.instance.FocusObject == null))
			{
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					if (TooltipController.InstanceExists)
					{
						TooltipController.Instance.HideTooltip();
					}

					// Close the topmost UI thing if it's open.
					if (DetailPanel != null && !DetailPanel.IsTransitioning && DetailPanel.gameObject.activeSelf)
						DetailPanel.Dismiss();
					else if (BuildMenu != null && BuildMenu.gameObject.activeInHierarchy)
						BuildMenu.Hide();
					else if (SelectionMenu != null && SelectionMenu.gameObject.activeInHierarchy)
					{
						// Closing the selection menu or an order hint also cancels the pending
						// order and deselects, unless the UI is in plain selection.
						OnInteractionCancelled();
						SelectionMenu.Hide();
					}
					else if (HintPanel != null && !HintPanel.IsTransitioning && HintPanel.gameObject.activeSelf)
					{
						OnInteractionCancelled();
						HintPanel.Dismiss();
					}
					else if (SaveMenu != null && SaveMenu.gameObject.activeInHierarchy)
						SaveMenu.Hide();
					else if (PauseMenu != null && PauseMenu.gameObject.activeInHierarchy)
						PauseMenu.Hide();
					else if (PauseMenu != null)
						PauseMenu.Show();
				}
				if (CanRespondToInput())
				{
					if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1))
						Airstrike();
					if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
						Airsupply();

					if (Input.GetKeyDown(KeyCode.End))
						PanToFirebase();
					if (Input.GetKeyDown(KeyCode.Home))
						PanToMainBase();

					if (Input.GetKeyDown(KeyCode.Return))
						EndTurn();

					if (Input.GetKeyDown(KeyCode.PageDown))
						NextUnit();
					if (Input.GetKeyDown(KeyCode.PageUp))
						PreviousUnit();

					if (Input.GetKeyDown(KeyCode.Space))
						SkipTurn();
					if (Input.GetKeyDown(KeyCode.I))
						SelectedInfoButton();

					if (Input.GetKeyDown(KeyCode.A))
					{
						// A cannot act on more than one tool. Attack wins, then ammunition
						// resupply, then ambush.
						if ((CurrentTools & PopupOptions.Attack) == PopupOptions.Attack)
							PopupAttack();
						else if ((CurrentTools & PopupOptions.ResupplyAmmunition) == PopupOptions.ResupplyAmmunition)
							PopupDropOffAmmo();
						else if ((CurrentTools & PopupOptions.Ambush) == PopupOptions.Ambush)
							PopupAmbush();
					}
					if (Input.GetKeyDown(KeyCode.C) && (CurrentTools & PopupOptions.ResumeMission) == PopupOptions.ResumeMission)
					{
						PopupContinue();
					}
					if (Input.GetKeyDown(KeyCode.L))
					{
						// L and S can each trigger two tools if both are offered. The state set
						// last is the one that remains.
						if ((CurrentTools & PopupOptions.DropOff) == PopupOptions.DropOff)
							PopupDropOff();
						if ((CurrentTools & PopupOptions.Pickup) == PopupOptions.Pickup)
							PopupPickupUnit();
					}
					if (Input.GetKeyDown(KeyCode.S))
					{
						if ((CurrentTools & PopupOptions.Resupply) == PopupOptions.Resupply)
							PopupResupply();
						if ((CurrentTools & PopupOptions.Minesweep) == PopupOptions.Minesweep)
							PopupSweep();
					}
					if (Input.GetKeyDown(KeyCode.B) && (CurrentTools & PopupOptions.ConstructFireBase) == PopupOptions.ConstructFireBase)
					{
						PopupFirebase();
					}
					if (Input.GetKeyDown(KeyCode.F) && (CurrentTools & PopupOptions.ConstructForwardBase) == PopupOptions.ConstructForwardBase)
					{
						PopupForwardBase();
					}
					if (Input.GetKeyDown(KeyCode.H) && (CurrentTools & PopupOptions.EngineerRepair) == PopupOptions.EngineerRepair)
					{
						PopupEngineerHeal();
					}
					if (Input.GetKeyDown(KeyCode.V) && (CurrentTools & PopupOptions.EngineerResupply) == PopupOptions.EngineerResupply)
					{
						PopupEngineerResupply();
					}
					if (Input.GetKeyDown(KeyCode.J) && (CurrentTools & PopupOptions.ClearJungle) == PopupOptions.ClearJungle)
					{
						PopupClear();
					}
					if (Input.GetKeyDown(KeyCode.R) && (CurrentTools & PopupOptions.ConstructRoad) == PopupOptions.ConstructRoad)
					{
						PopupBuildRoad();
					}
					if (Input.GetKeyDown(KeyCode.X) && (CurrentTools & PopupOptions.DiscardItems) == PopupOptions.DiscardItems)
					{
						PopupDiscard();
					}
					if (Input.GetKeyDown(KeyCode.T) && (CurrentTools & PopupOptions.Train) == PopupOptions.Train)
					{
						PopupTrain();
					}
				}

				// Restricted input only
				if (CanRespondToInput(true))
				{
					if (Input.GetKeyDown(KeyCode.Alpha0) || Input.GetKeyDown(KeyCode.Keypad0))
						OnHexClick();

					if (Input.GetKeyDown(KeyCode.M) || Input.GetKeyDown(KeyCode.Tab))
						ToggleMap();
				}
			}
		}

		/// <summary>
		/// Initialisation for game state at the start of the game
		/// </summary>
		void Start()
		{
			// Set initlalise panels to hidden
			HidePopup();
			// The UI starts in plain selection with its panels hidden. Update brings them in as
			// the game state requires.
			SetState(PopupOptions.Selection);

			if (EnemyTurnPanel != null)
				EnemyTurnPanel.gameObject.SetActive(false);
			if (HintPanel != null)
				HintPanel.gameObject.SetActive(false);
			if (DetailPanel != null)
				DetailPanel.gameObject.SetActive(false);

			// Hook into money system
			GameController gameController = GameController.Instance;
			if (HeartsAndMindsScoreLabel != null)
			{
				gameController.OnHeartsAndMindsChanged += OnHeartsAndMindsChanged;
				// The flags split the score into bands. A score of 55 shows SV, 60 and above shows
				// US, and below 40 shows NVA.
				HeartsAndMindsScoreLabel.Text = string.Format("{0:0}", Mathf.FloorToInt(gameController.HeartsAndMinds));
			}
			if (USFlag != null)
				USFlag.SetActive(gameController.HeartsAndMinds >= 60);
			if (SVFlag != null)
				SVFlag.SetActive(gameController.HeartsAndMinds >= 50 && gameController.HeartsAndMinds < 60);
			if (VCFlag != null)
				VCFlag.SetActive(gameController.HeartsAndMinds >= 40 && gameController.HeartsAndMinds < 50);
			if (NVAFlag != null)
				NVAFlag.SetActive(gameController.HeartsAndMinds < 40);
			if (MoneyLabel != null)
			{
				gameController.OnMoneyChanged += OnMoneyChanged;
				MoneyLabel.Text = string.Format("{0:# ###}", gameController.Money);

				// Both values start equal, so the tally animation does not run on the first frame.
				TargetMoney = gameController.Money;
				DisplayedMoney = gameController.Money;
			}
			// Optional, prepare buttons with key hint text
			PrepareTooltips();
		}

		/// <summary>
		/// Sets total money displayed and also whether or not to display the change difference
		/// </summary>
		/// <param name="Money">New money</param>
		/// <param name="Diff">Change in money</param>
		private void OnMoneyChanged(int Money, int Diff)
		{
			// Update money label
			TargetMoney = Money;
			// Changes bigger than 1 keep the old DisplayedMoney, so Update counts up or down to
			// the new value and the change panel shows the amount. A change of 0 or 1 snaps the
			// label at once. ForceUpdate relies on this by passing a diff of 0.
			if (Mathf.Abs(Diff) > 1)
			{
				if (ChangedMoneyPanel != null && MoneyChangedLabel != null)
				{
					MoneyChangedLabel.Text = string.Format("\u00A0 {0:# ###}", Mathf.Abs(Diff));
					// Only the sign of Diff picks the colour. The label itself always shows the
					// absolute value.
					MoneyChangedLabel.Color = Diff > 0 ? PositiveMoneyColour : NegativeMoneyColour;
					ChangedMoneyPanel.gameObject.SetActive(true);
					// The change panel is activated and then dismissed straight away, so it plays
					// its outgoing transition each time money changes.
					ChangedMoneyPanel.Dismiss();
				}
			}
			else
			{
				MoneyLabel.Text = string.Format("{0:# ###}", Money);
				// DisplayedMoney is made equal to the new value, so the tally animation in Update
				// has nothing left to do.
				DisplayedMoney = Money;
			}

			UpdateUIButtons();
		}

		/// <summary>
		/// Updates the free H&M score in the UI
		/// </summary>
		private void OnHeartsAndMindsChanged(float NewHMScore)
		{
			// The score is floored before the band checks, so 59.9 counts as 59 and shows SV, not
			// US.
			int score = Mathf.FloorToInt(NewHMScore);
			if (HeartsAndMindsScoreLabel != null)
			{
				HeartsAndMindsScoreLabel.Text = string.Format("{0:0}", Mathf.FloorToInt(score));
			}
			if (USFlag != null)
				USFlag.SetActive(score >= 60);
			if (SVFlag != null)
				SVFlag.SetActive(score >= 50 && score < 60);
			if (VCFlag != null)
				VCFlag.SetActive(score >= 40 && score < 50);
			if (NVAFlag != null)
				NVAFlag.SetActive(score < 40);
		}

		/// <summary>
		/// Force UI kludge - we have an inconsistent lag in the UI display updating ATM
		/// </summary>
		public void ForceUpdate()
		{
			GameController gameController = GameController.Instance;
			OnMoneyChanged(gameController.Money, 0);
			OnHeartsAndMindsChanged(gameController.HeartsAndMinds);
			UpdateUIButtons();
		}

		/// <summary>
		/// Update functionality of various control panel buttons according
		/// to the criteria specified in the GDD.
		/// </summary>
		public void OnPlayerTurnStart()
		{
			ShownEndTurnHint = false;
			UpdateUIButtons();
		}

		/// <summary>
		/// Sets the correct active status on the buttons on the bottom right control panel
		/// </summary>
		public void UpdateUIButtons()
		{
			if (GameController.InstanceExists)
			{
				GameController controller = GameController.Instance;
				// Airstrike and airsupport can only be used when wealthy 
				// and not pending use 
				// and airstrike not while raining
				bool airstrike = controller.CanAfford(controller.AirstrikeCost) && controller.AirStrikeCountdown == 0;
				// A countdown of 0 means the ability can be used. A positive countdown is shown on
				// the button instead.
				bool airsupply = controller.CanAfford(controller.AirResupplyCost) && controller.AirSupplyCountdown == 0;
				if (RainController.InstanceExists)
				{
					// Air strikes are also blocked while it is raining on the current turn. Air
					// supply is not affected by weather.
					airstrike &= RainController.Instance.GetWeatherForTurn(controller.TurnNumber) != WeatherType.Raining;
				}

				if (AirStrikeButton != null)
					AirStrikeButton.controlIsEnabled = airstrike;
				if (AirSupplyButton != null)
					AirSupplyButton.controlIsEnabled = airsupply;

				// Firebase "no go" button can only be pressed when a firebase exists 
				if (FirebaseButton != null)
					FirebaseButton.controlIsEnabled = controller.FireBase != null;

				if (AirSupplyCountdown != null)
				{
					if (controller.AirSupplyCountdown > 0)
					{
						AirSupplyCountdown.gameObject.SetActive(true);
						AirSupplyCountdown.Text = controller.AirSupplyCountdown.ToString();
					}
					else
					{
						AirSupplyCountdown.gameObject.SetActive(false);
					}
				}
				if (AirStrikeCountdown != null)
				{
					if (controller.AirStrikeCountdown > 0)
					{
						AirStrikeCountdown.gameObject.SetActive(true);
						AirStrikeCountdown.Text = controller.AirStrikeCountdown.ToString();
					}
					else
					{
						AirStrikeCountdown.gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// Tells the game controller Player interactions for this turn have ended
		/// and handle the tutorial state if we're using the tutorial
		/// </summary>
		public void EndTurn()
		{
			if (!GameController.InstanceExists)
			{
				Debug.LogError("No game controller to handle end turn event");
				return;
			}

			// Lockout until we're ready to end
			GameController controller = GameController.Instance;
			if (controller.State != GameState.WaitingForPlayer)
				return;

			SoundBank.PlaySound("UIImportantClick", Vector3.zero);
			HideDetailPanel();

			// If there's any units pending mission, deal with those first
			if (controller.MissionUnits.Count > 0)
			{
				// Units with pending missions are run through autoplay before any end-of-turn
				// warning. The turn is not ended on this press.
				ShowUIHint(null);
				GameController.Instance.EnterAutoplayMode();
				VOQueue.EnqueueSound("VOResume");
			}
			else
			{
				// First give a warning if any units didn't act or any units will die on their hex
				bool unitsWillDie = false;
				bool unitsHaventMoved = false;
				for (int i = 0; i < controller.PlayerUnits.Count; i++)
				{
					USAUnit unit = controller.PlayerUnits[i];
					// A unit counts as not having acted only if it could still act, is active, and
					// is neither ambushing nor skipped.
					if (unit.CanActThisTurn() && unit.Active && !unit.Ambushing && !unit.SkippedTurn)
					{
						unitsHaventMoved = true;
					}
					// A unit is flagged as about to die when this turn will cost it supply and its
					// supply is already 0.
					if (unit.WillCostSupplyThisTurn() && unit.Supply == 0)
					{
						unitsWillDie = true;
					}
				}

				if (unitsWillDie || unitsHaventMoved)
				{
					System.Text.StringBuilder sb = new StringBuilder();
					if (unitsWillDie)
						sb.Append(Strings.UnitsWillDie + "\n");
					if (unitsHaventMoved)
						sb.Append(Strings.UnitsHaventMoved + "\n");
					sb.Append(Strings.Confirm);
					string msg = sb.ToString();

					// Double tap to end turn
					if (!IsUIHintDisplayed(msg))
					{
						if (unitsHaventMoved) 
							VOQueue.EnqueueSound("VOUnitsLeft");
						if (unitsWillDie) 
							VOQueue.EnqueueSound("VOUnitsWillDie"); 
						
						ShowUIHint(msg);
					}
					else
					{
						ShowUIHint(null);
						GameController.Instance.EndPlayerTurn();
					}
				}
				else
				{
					// Done
					ShowUIHint(null);
					GameController.Instance.EndPlayerTurn();
				}
			}
		}

		/// <summary>
		/// Show a hint that the player can end their turn when they're out of actions this turn
		/// </summary>
		public void ShowEndTurnHint()
		{
			// The end-turn hint is shown at most once per turn. OnPlayerTurnStart clears the flag.
			if (!ShownEndTurnHint && GameController.InstanceExists)
			{
				GameController controller = GameController.Instance;
				bool canAct = false;
				for (int i = 0; i < controller.PlayerUnits.Count; i++)
				{
					USAUnit unit = controller.PlayerUnits[i];
					// This uses the same "can still act" test as EndTurn, so the hint appears
					// exactly when EndTurn would no longer warn about units that have not moved.
					if (unit.CanActThisTurn() && unit.Active && !unit.Ambushing && !unit.SkippedTurn)
  					{
						canAct = true;
						break;
					}
				}

				if (!canAct)
				{
					ShowUIHint(Strings.EndTurnHint);
					ShownEndTurnHint = true;

					VOQueue.EnqueueSound("VOEndTurnHint");
				}
			}
		}

		/// <summary>
		/// Select the next unit
		/// </summary>
		public void NextUnit()
		{
			if (!GameController.InstanceExists)
				return;
			if (GameController.Instance.State != GameState.WaitingForPlayer)
				return;

			GameController controller = GameController.Instance;
			for (int i = 1; i <= controller.PlayerUnits.Count; i++)
			{
				// The search starts one past the last selected unit and wraps with modulo. With 5
				// units and index 3, it tries 4, 0, 1, 2 and 3, so the current unit is considered
				// last.
				int index = (i + SelectedUnitIndex) % controller.PlayerUnits.Count;
				USAUnit ally = controller.PlayerUnits[index];
				// Skip units that don't play nice
				if (ally.CanActThisTurn() && ally.Active)
				{
					// When MissionCycleSkip is on, units whose mission can still continue are
					// skipped. The Continue flow handles those units instead.
					if (!GameController.MissionCycleSkip || ally.CurrentMission == null || !ally.CurrentMission.CanContinue())
					{
						if (!ally.Ambushing && !ally.SkippedTurn)
						{
							SoundBank.PlaySound("UIClick", Vector3.zero);
							ShowUIHint(null);
							controller.SelectObject(ally);

							// Pan anyway
							if (CameraController.InstanceExists)
							{
								CameraController cam = CameraController.Instance;
								cam.StopTracking();
								cam.PanTo(ally.transform.position);
							}
							return;
						}
					}
				}
			}
			// The error sound plays only when a full lap finds no unit that can act.
			SoundBank.PlaySound("UIError", Vector3.zero);
		}

		/// <summary>
		/// Reselect last unit
		/// </summary>
		public void ReselectLastUnit()
		{
			if (!GameController.InstanceExists)
				return;
			if (GameController.Instance.State != GameState.WaitingForPlayer)
				return;

			GameController controller = GameController.Instance;
			USAUnit ally = controller.PlayerUnits[SelectedUnitIndex];
			if (ally.CanActThisTurn() && ally.Active)
			{
				ShowUIHint(null);
				controller.SelectObject(ally);

				// Pan anyway
				if (CameraController.InstanceExists)
				{
					CameraController cam = CameraController.Instance;
					cam.StopTracking();
					cam.PanTo(ally.transform.position);
				}
			}
		}

		/// <summary>
		/// Select previous unit
		/// </summary>
		public void PreviousUnit()
		{
			if (!GameController.InstanceExists)
				return;
			if (GameController.Instance.State != GameState.WaitingForPlayer)
				return;

			GameController controller = GameController.Instance;
			for (int i = 1; i <= controller.PlayerUnits.Count; i++)
			{
				// In C#, % keeps the sign of the left operand, so a negative remainder is lifted
				// back into range. For example, index 0 with i = 1 gives -1, which becomes 4 when
				// there are 5 units.
				int index = (SelectedUnitIndex - i) % controller.PlayerUnits.Count;
				while (index < 0)
				{
					index += controller.PlayerUnits.Count;
				}
				USAUnit ally = controller.PlayerUnits[index];
				// Skip units that don't play nice
				if (ally.CanActThisTurn() && ally.Active)
				{
					if (!GameController.MissionCycleSkip || ally.CurrentMission == null || !ally.CurrentMission.CanContinue())
					{
						if (!ally.Ambushing && !ally.SkippedTurn)
						{
							SoundBank.PlaySound("UIClick", Vector3.zero);
							ShowUIHint(null);
							controller.SelectObject(ally);

							// Pan anyway
							if (CameraController.InstanceExists)
							{
								CameraController cam = CameraController.Instance;
								cam.StopTracking();
								cam.PanTo(ally.transform.position);
							}
							return;
						}
					}
				}
			}
			SoundBank.PlaySound("UIError", Vector3.zero);
		}

		/// <summary>
		/// Toggle the skip turn for this unit
		/// </summary>
		public void SkipTurn()
		{
			if (!GameController.InstanceExists)
				return;
			if (GameController.Instance.State != GameState.WaitingForPlayer)
				return;

			GameController controller = GameController.Instance;
			if (controller.SelectedObject != null)
			{
				USAUnit ally = controller.SelectedObject as USAUnit;
				if (ally != null)
				{
					SoundBank.PlaySound("UIClick", Vector3.zero);
					ally.SkipTurn();
					controller.DeselectObject();
					ShowEndTurnHint();
					// Skipping a turn checks for the end-turn hint and then moves the selection on
					// to the next unit that can still act.
					NextUnit();
					return;
				}
			}
			SoundBank.PlaySound("UIError", Vector3.zero);
		}

		/// <summary>
		/// Pans the camera to the firebase
		/// </summary>
		public void PanToFirebase()
		{
			if (!GameController.InstanceExists)
			{
				Debug.LogError("No game controller to handle pan event");
				return;
			};
			GameController controller = GameController.Instance;
			if (controller.FireBase != null)
			{
				CameraController.Instance.PanTo(controller.FireBase.transform.position);
				CameraController.Instance.StopTracking();

				SoundBank.PlaySound("UIClick", Vector3.zero);

				// Also issue the move command
				if (controller.State == GameState.WaitingForPlayer)
				{
					ISelectable selected = controller.SelectedObject;
					Unit selectedUnit = selected as Unit;
					if (selectedUnit != null)
					{
						MapTile targetTile = controller.FireBase.ContainingTile;
						// Simulate interaction
						SetState(PopupOptions.Move);
						DoTileTap(targetTile);
					}
				}
			}
			else
			{
				SoundBank.PlaySound("UIError", Vector3.zero);
			}
		}

		/// <summary>
		/// Attempt to request an airstrike
		/// </summary>
		public void Airstrike()
		{
			if (!GameController.InstanceExists)
			{
				Debug.LogError("No game controller to handle airstrike event");
				return;
			}
			GameController controller = GameController.Instance;

			// Air Strike only available on player turn, and not while raining
			if (controller.AirStrikeCountdown == 0 && controller.State == GameState.WaitingForPlayer &&
				!(RainController.InstanceExists && RainController.Instance.GetWeatherForTurn(controller.TurnNumber) == WeatherType.Raining))
			{
				if (controller.CanAfford(controller.AirstrikeCost))
				{
					SoundBank.PlaySound("UIClick", Vector3.zero);
					// Select the airstrike functionality
					controller.SelectObject(AirstrikeScript);
				}
				else
				{
					if (GameUI.InstanceExists)
						GameUI.Instance.ShowInsufficientPPHint();
					VOQueue.EnqueueSound("VOInsufficientPP");
				}
			}
		}

		/// <summary>
		/// Attempt to request an airsupport
		/// </summary>
		public void Airsupply()
		{
			if (!GameController.InstanceExists)
			{
				Debug.LogError("No game controller to handle air supply event");
				return;
			}
			GameController controller = GameController.Instance;

			// Air supply only available during the player turn
			if (controller.AirSupplyCountdown == 0 && controller.State == GameState.WaitingForPlayer)
			{
				if (controller.CanAfford(controller.AirResupplyCost))
				{
					SoundBank.PlaySound("UIClick", Vector3.zero);
					// Select the airsupply functionality
					controller.SelectObject(AirsupplyScript);
				}
				else
				{
					if (GameUI.InstanceExists)
						GameUI.Instance.ShowInsufficientPPHint();
					VOQueue.EnqueueSound("VOInsufficientPP");
				}
			}
		}

		/// <summary>
		/// Pans the camera to the main base
		/// </summary>
		public void PanToMainBase()
		{
			if (!GameController.InstanceExists)
			{
				Debug.LogError("No game controller to handle pan event");
				return;
			};
			GameController controller = GameController.Instance;
			if (controller.USABase != null)
			{
				CameraController.Instance.PanTo(controller.USABase.transform.position);
				CameraController.Instance.StopTracking();

				SoundBank.PlaySound("UIClick", Vector3.zero);

				// Also issue the move command
				if (controller.State == GameState.WaitingForPlayer)
				{
					ISelectable selected = controller.SelectedObject;
					Unit selectedUnit = selected as Unit;
					if (selectedUnit != null)
					{
						MapTile targetTile = controller.USABase.ContainingTile;
						// Simulate interaction
						SetState(PopupOptions.Move);
						DoTileTap(targetTile);
					}
				}
			}
			else
			{
				SoundBank.PlaySound("UIError", Vector3.zero);
			}
		}

		/// <summary>
		/// Toggles CIA Map
		/// </summary>
		public void ToggleMap()
		{
			SoundBank.PlaySound("UIClick", Vector3.zero);
			if (CameraController.InstanceExists)
				CameraController.Instance.ToggleCIAMapMode(ToggleCIAMap(!CIAMapMode));
			if (HoverInfo != null)
				HoverInfo.Hide();
		}

		/// <summary>
		/// Displays the currently selected unit's stats
		/// </summary>
		public void SelectedInfoButton()
		{
			if (GameController.InstanceExists &&
				GameController.Instance.SelectedObject != null)
			{
				TileObject unit = GameController.Instance.SelectedObject as TileObject;
				if (unit != null)
				{
					ShowDetailPanel(unit);
				}
			}
		}

		/// <summary>
		/// Brings on the victory screen
		/// </summary>
		public void ShowVictoryScreen()
		{
			// The map is closed before the victory screen is shown. The screen is only shown once,
			// while it is inactive.
			ToggleCIAMap(false);
			if (VictoryScreen != null && !VictoryScreen.gameObject.activeSelf)
			{
				VictoryScreen.Show();
			}
		}
		#endregion

		#region UI Placement popup
		/// <summary>
		/// Cancels the UI selection and clears selected tooltips
		/// </summary>
		public void PopupCancel()
		{
			HidePopup();
			SoundBank.PlaySound("UIError", Vector3.zero);
			OnInteractionCancelled();
		}

		/// <summary>
		/// Hides popups and unhighlights prospective moves if we weren't placing something
		/// </summary>
		public void OnInteractionCancelled()
		{
			ShowUIHint(null);

			if (State != PopupOptions.Selection)
			{
				// Deselect
				if (GameController.InstanceExists)
					GameController.Instance.DeselectObject();

				SelectedTile = null;
				InteractionTarget = null;
			}
		}

		/// <summary>
		/// Confirms placement
		/// </summary>
		public void PopupConfirm()
		{
			SoundBank.PlaySound("UIClick", Vector3.zero);
			IssueOrder();
		}

		/// <summary>
		/// Set it to move-only mode
		/// </summary>
		public void PopupMove()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.Move);
		}

		/// <summary>
		/// Set to artillery attack mode and hide popup
		/// </summary>
		public void PopupAttack()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			USAUnit selectedUnit = GameController.Instance.SelectedObject as USAUnit;
			if (selectedUnit != null)
			{
				ShowAttackRangeOverlay(selectedUnit);
			}
			SetState(PopupOptions.Attack);
		}

		/// <summary>
		/// Switch to building mode
		/// </summary>
		public void PopupBuild()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			if (this.BuildMenu != null)
				this.BuildMenu.Show();
		}

		/// <summary>
		/// Switch to continue mission
		/// </summary>
		public void PopupContinue()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.ResumeMission);
			DoTileTap(null);
		}

		/// <summary>
		/// Switch to pickup
		/// </summary>
		public void PopupPickupUnit()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.Pickup);
		}

		/// <summary>
		/// Switch to drop off
		/// </summary>
		public void PopupDropOff()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.DropOff);
		}

		/// <summary>
		/// Switch to resupply
		/// </summary>
		public void PopupResupply()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.Resupply);
		}

		/// <summary>
		/// Switch to resupply the artillery
		/// </summary>
		public void PopupDropOffAmmo()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.ResupplyAmmunition);
		}

		/// <summary>
		/// Collect supplies
		/// </summary>
		public void PopupCollectSupplies()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.PickupSupplies);

			ISelectable selected = GameController.Instance.SelectedObject;
			Unit unit = selected as Unit;
			if (unit != null)
			{
				Building selectedBuilding = unit.ContainingTile.ContainedBuilding;
				// Supplies are collected on the spot only when the unit already stands on the main
				// base or a firebase.
				if (selectedBuilding is USABase || selectedBuilding is USAFirebase)
				{
					DoTileTap(unit.ContainingTile);
				}
			}
		}

		/// <summary>
		/// Collect ammo
		/// </summary>
		public void PopupCollectAmmo()
		{
			// Ammo just goes straight to the main base for now
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.PickupAmmunition);

			// The ammunition pickup always targets the main base tile and then centres the camera
			// on it.
			DoTileTap(GameController.Instance.USABase.ContainingTile);
			CameraController.Instance.PanTo(GameController.Instance.USABase.transform.position);
			CameraController.Instance.StopTracking();
		}

		/// <summary>
		/// Switch to resupply the fuel tank
		/// </summary>
		public void PopupEngineerResupply()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.EngineerResupply);
		}

		/// <summary>
		/// Switch to heal
		/// </summary>
		public void PopupEngineerHeal()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.EngineerRepair);
		}

		/// <summary>
		/// Go to forwardbase prompt
		/// </summary>
		public void PopupForwardBase()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.ConstructForwardBase);
		}

		/// <summary>
		/// Go to firebase prompt
		/// </summary>
		public void PopupFirebase()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.ConstructFireBase);
		}

		/// <summary>
		/// Go to clear jungle prompt
		/// </summary>
		public void PopupClear()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.ClearJungle);
		}

		/// <summary>
		/// Go to build road prompt
		/// </summary>
		public void PopupBuildRoad()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.ConstructRoad);
		}

		/// <summary>
		/// Discard the unit's supplies in place
		/// </summary>
		public void PopupDiscard()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.DiscardItems);

			ISelectable selected = GameController.Instance.SelectedObject;
			Unit unit = selected as Unit;
			if (unit != null)
			{
				DoTileTap(unit.ContainingTile);
			}
		}

		/// <summary>
		/// Train ARVN
		/// </summary>
		public void PopupTrain()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.Train);

			ISelectable selected = GameController.Instance.SelectedObject;
			Unit unit = selected as Unit;
			if (unit != null)
			{
				Building selectedBuilding = unit.ContainingTile.ContainedBuilding;
				USAForwardBase forward = selectedBuilding as USAForwardBase;
				// Training is only started automatically when the unit stands on a forward base
				// that can train. Otherwise the Train state waits for a tap.
				if (forward != null && forward.CanTrain())
				{
					DoTileTap(unit.ContainingTile);
				}
			}
		}

		/// <summary>
		/// Go into ambush mode
		/// </summary>
		public void PopupAmbush()
		{
			ISelectable selected = GameController.Instance.SelectedObject;
			Unit unit = selected as Unit;
			if (unit != null && GameController.InstanceExists)
			{
				bool hasVillage = false;
				List<Village> villages = GameController.Instance.Villages;
				for (int i = 0; i < villages.Count; i++)
				{
					Village village = villages[i];
					// A distance of 1 or less includes the unit's own tile, so a village on the
					// same tile or next to it blocks an ambush.
					if (village.ContainingTile.Position.DistanceFrom(unit.ContainingTile.Position) <= 1)
					{
						hasVillage = true;
					}
				}

				if (hasVillage)
				{
					SoundBank.PlaySound("UIError", Vector3.zero);
					ShowUIHint(Strings.AmbushNearVillageHint);
					VOQueue.EnqueueSound("VOCantAmbush");
				}
				else
				{
					HidePopup();
					SoundBank.PlaySound("UIClick", Vector3.zero);
					SetState(PopupOptions.Ambush);

					// Ambush, minesweep, discard and training apply to the unit's own tile, so a
					// tap there is simulated to issue the order.
					DoTileTap(unit.ContainingTile);
				}
			}
		}

		/// <summary>
		/// Go into minesweep mode
		/// </summary>
		public void PopupSweep()
		{
			HidePopup();
			SoundBank.PlaySound("UIClick", Vector3.zero);
			SetState(PopupOptions.Minesweep);

			ISelectable selected = GameController.Instance.SelectedObject;
			Unit unit = selected as Unit;
			if (unit != null)
			{
				DoTileTap(unit.ContainingTile);
			}
		}
		#endregion

		#region UI signal handlers
		/// <summary>
		/// Hex button handler
		/// </summary>
		public void OnHexClick()
		{
			if (GameUI.InstanceExists)
			{
				// In map mode the hex grid is toggled on the map. Otherwise it is toggled in the
				// world view.
				if (GameUI.Instance.CIAMapMode)
				{
					if (CIAMap != null)
						CIAMap.ToggleShowHex();
				}
				else
				{
					if (CameraController.InstanceExists)
						CameraController.Instance.ToggleShowHex();
				}
			}
		}

		/// <summary>
		/// Called when the pointer moves over the resume (continue) button
		/// </summary>
		/// <param name="ptr">Event sent</param>
		private void OnResumeButtonInput(ref POINTER_INFO ptr)
		{
			// On hover
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
			{
				// Hovering Continue passes a null tile, which redraws the selected unit's mission
				// path instead of a hover path.
				DoTileHover(null);
			}
		}

		/// <summary>
		/// Called when the user is hovering over the firebase button
		/// </summary>
		/// <param name="ptr">Event sent</param>
		private void OnFirebaseButtonInput(ref POINTER_INFO ptr)
		{
			// On hover
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
			{
				GameController controller = GameController.Instance;
				USAUnit selectedUnit = controller.SelectedObject as USAUnit;
				if (controller.FireBase != null && selectedUnit != null)
				{
					// Hovering the base buttons previews the path the move order would take.
					ShowUnitPathUI(selectedUnit, controller.FireBase.ContainingTile);
				}
			}
		}

		/// <summary>
		/// Called when the user is hovering over the main base button
		/// </summary>
		/// <param name="ptr">Event sent</param>
		private void OnMainbaseButtonInput(ref POINTER_INFO ptr)
		{
			// On hover
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
			{
				GameController controller = GameController.Instance;
				USAUnit selectedUnit = controller.SelectedObject as USAUnit;
				if (controller.USABase != null && selectedUnit != null)
				{
					ShowUnitPathUI(selectedUnit, controller.USABase.ContainingTile);
				}
			}
		}
		#endregion
	}
}
