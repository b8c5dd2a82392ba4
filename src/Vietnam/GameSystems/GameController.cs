/*
 * Runs a turn-based hex-map game. It generates or reloads the map, owns the lists of player units,
 * enemy units, villages and bases, and moves play through player turns, autoplay, unit waits,
 * enemy turns and the end of the game. New games and loads are requested through static methods
 * that store settings or a data stream and then reload the scene; Start then picks StartGame or
 * LoadGame. Money, kills, turn number, cooldowns, intel and the tutorial step all live in one
 * GameData object, which SaveGame writes as JSON and LoadGame reads back, rebuilding the terrain
 * from its stored seed. Units report movement, missions and combat through the On... callbacks,
 * which queue them in WaitingUnits so Update holds the state until they go idle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Gamelogic.Grids;
using JsonFx.Json;
using UnityEngine;
using Random = UnityEngine.Random;

using Vietnam.AI;
using Vietnam.Audio;
using Vietnam.Helpers;
using Vietnam.Terrain;
using Vietnam.Units;
using Vietnam.UI;

namespace Vietnam.GameSystems
{
	/// <summary>
	/// Derives from Singleton&lt;GameController&gt;, so it is reached elsewhere as
	/// GameController.Instance, the same path DoAirstrike and StartTutorialStep use on this class
	/// itself.
	/// </summary>
	public class GameController : Singleton<GameController> 
	{
		[SerializeField]
		private GameSettings TestSettings;

		//// Available units for purchase, and starting config
		public UnitPurchaseInfo[] Units;
		/// <summary>
		/// Fixed list spawned at the USA base when StartupConfig is Fixed. In random startup these
		/// units are not spawned; instead their base costs are added back to Money before the
		/// random picks are paid for.
		/// </summary>
		public SavableObjectType[] StartingUnits;

		//// Map size and config
		public int MaxStartingUnits = 10;
		/// <summary>
		/// Lower and upper bounds on random picks in SpawnRandomStartingUnits. Guaranteed units are
		/// spawned outside this count, so the real total can exceed MaxStartingUnits.
		/// </summary>
		public int MinStartingUnits = 4;
		/// <summary>
		/// Random startup drops any unit type whose cost would leave Money below this floor. With
		/// 9000 left and a floor of 8000, a 1500 unit is removed (7500) while a 1000 unit stays
		/// (exactly 8000 is not below).
		/// </summary>
		public int MinRemainingMoney = 8000;
		/// <summary>
		/// Number of villages SpawnVillages tries to place; it is also the divisor that turns
		/// StartingHM into the per-village random spread.
		/// </summary>
		public int NumVillages;
		/// <summary>
		/// Both spacings are Magnitude values that must be exceeded: a candidate at exactly 4 from
		/// the base, or at exactly 3 from another village, is rejected.
		/// </summary>
		public int MinVillageBaseDistance = 4;
		public int MinInterVillageDistance = 3;

		//// Cost for performing actions
		public int UnitMovementCost = 1;
		/// <summary>
		/// Paid out through AddMoney by OnUnitKilled for each enemy unit killed.
		/// </summary>
		public int EnemyUnitCashBonus = 1000;
		public int EngineerRepairCost = 500;
		public int EngineerResupplyCost = 200;
		public int EngineerForwardBaseCost = 1000;
		/// <summary>
		/// Charged through SpendMoney by DoAirstrike and DoAirsupply respectively.
		/// </summary>
		public int AirstrikeCost = 500;
		public int AirResupplyCost = 500;
		public int EngineerClearJungleCost = 500;
		public int EngineerBuildRoadCost = 500;

		//// Time and victory config
		public int NegativePPForDefeat;

		//// Prefabs for specific types
		public GameObject SelectionCircle;
		/// <summary>
		/// Layers hit by the object raycast in GetTileObjectByRay. Colliders on other layers are
		/// ignored, so a tap on them falls through to the floor-plane tile lookup.
		/// </summary>
		public LayerMask ObjectMask;
		public LayerMask TerrainMask;

		//// Map tile generation constants
		public int GridWidth;
		/// <summary>
		/// GridWidth and GridHeight go straight to MapManager.InitializeMap in BuildMap. River,
		/// base and village placement then work from the map's playable width and height.
		/// </summary>
		public int GridHeight;
		/// <summary>
		/// RiverSoundObject is instantiated along the river by SpawnRiver and JungleSoundObject
		/// once per jungle centre by SpawnJungle; both are parented under AudioParent.
		/// </summary>
		public GameObject RiverSoundObject;
		public GameObject JungleSoundObject;

		public Transform AudioParent;

		/// <summary>
		/// Optional. When null, DoAirstrike still sets the cooldown and charges the cost but plays
		/// no strike.
		/// </summary>
		public Phantom Phantom;

		// Cooldowns
		public int[] AirStrikeMaxCooldown = { 5, 5, 4, 4, 3, 3, 2, 2, 1, 1, 1 };
		/// <summary>
		/// AirStrikeMaxCooldown is indexed by the player's achievement rank level and clamped to
		/// the last entry: rank 3 gives 4 turns, and any rank from 10 up gives 1.
		/// AirSupplyMaxCooldown is a flat value set by DoAirsupply.
		/// </summary>
		public int AirSupplyMaxCooldown = 1;

		/// <summary>
		/// Inclusive search radius around the requested point, used by GetIntelligence for all
		/// three intelligence types.
		/// </summary>
		public int VillageIntelligenceRadius = 8;
		public int EnemyIntelligenceRadius = 10;

		/// <summary>
		/// Charged once per NVABase in the enemy list at the start of each enemy turn, and
		/// formatted into the artillery tutorial text.
		/// </summary>
		public int NVABaseCost = 250;

		// Autoplay timing
		public float AutoplayWaitTime = 0.5f;
		public float EasyModeHMModifier = 0.6f;

		/// <summary>
		/// Raised with the new total and the signed change. SpendMoney(500) from 2000 reports
		/// (1500, -500), AddMoney reports a positive change, and StartGame reports (Money, 0).
		/// </summary>
		public event Action<int, int> OnMoneyChanged;
		/// <summary>
		/// Raised only from the HeartsAndMindsDirty setter when it is set to true, carrying the
		/// village average recomputed at that moment.
		/// </summary>
		public event Action<float> OnHeartsAndMindsChanged;

		//// The full copy of game data. This is what is saved out
		private GameData GameData;

		//// Autoplay state
		private USAUnit AutoplayingUnit;
		/// <summary>
		/// Counts down in Update once no waited-for units remain; ContinueAutoplay resets it to
		/// AutoplayWaitTime each time it starts a unit.
		/// </summary>
		private float AutoplayTimer;
		/// <summary>
		/// Set by OnUnitDetected and CheckForInterception while autoplaying. ContinueAutoplay
		/// consumes it on its next run and hands control back to the player.
		/// </summary>
		private bool InterruptAutoplay;

		//// Reused list of points whose fog needs rebuilding
		private PointList<PointyHexPoint> FogOfWarUpdateList;

		//// Current state of the game
		public GameState State { get; private set; }

		//// Current state of the game. Possible to work out at end of game,
		//// as result not saved in game data
		public VictoryState EndGameState { get; private set; }

		public PointyHexPoint TargetTile { get; private set; }

		/// <summary>
		/// An invisible plane (ground height) that we use to get input position for player input and mission planning
		/// </summary>
		public Plane FloorPlane { get; private set; }

		//// All named units
		public List<USAUnit> PlayerUnits { get; private set; }
		/// <summary>
		/// Filled by SpawnUnit and LoadGame and shrunk by OnTileObjectDestroyed. The turn
		/// notification loops walk these lists backwards by index.
		/// </summary>
		public List<EnemyUnit> EnemyUnits { get; private set; }

		/// <summary>
		/// Turn limit for Default victory mode; EndEnemyTurn ends the game once TurnNumber reaches
		/// it.
		/// </summary>
		public int GameDuration { get { return GameData.Settings.GameLength; } }

		//// All villages we know about
		public List<Village> Villages { get; private set; }

		/// <summary>
		/// Created by SpawnUSABase during map generation, or taken from the save in LoadGame after
		/// the generated one is killed. Spawned units, purchases and ammunition resupply all use
		/// its tile.
		/// </summary>
		public USABase USABase { get; private set; }

		/// <summary>
		/// Null until BuildUSFireBase succeeds; BuildUSFireBase refuses to build a second one while
		/// this is set.
		/// </summary>
		public USAFirebase FireBase { get; private set; }

		/// <summary>
		/// Added by BuildUSForwardBase or a load and removed by OnTileObjectDestroyed. Each forward
		/// base also acts as a detector for fog of war.
		/// </summary>
		public List<USATargetableBuilding> ForwardBases { get; private set; }

		/// <summary>
		/// The object the player (as opposed to other code) has selected last
		/// </summary>
		public ISelectable SelectedObject { get; private set; }

		/// <summary>
		/// The object hovered over by the player, or null if none
		/// </summary>
		public ISelectable HoveredObject { get; private set; }

		/// <summary>
		/// Public collection of detectors, units we own that can see into the fog of war
		/// </summary>
		public IEnumerable<IDetector> Detectors
		{
			// Lazy iterator over the player units, then the main base, the firebase and the
			// forward bases. Callers enumerate it per tile, so each pass reflects the lists as
			// they are at that moment.
			get 
			{ 
				foreach (USAUnit unit in PlayerUnits) { yield return unit; }
				if (USABase != null) { yield return USABase; }
				if (FireBase != null) { yield return FireBase; }
				foreach (USATargetableBuilding ForwardBase in ForwardBases) { yield return ForwardBase; }
			}
		}

		//// Current cash for purchasing
		public int Money
		{
			// Backed by GameData, so the balance is written into every save. Outside this class it
			// changes through SpendMoney and AddMoney, which also raise OnMoneyChanged; random
			// startup writes it directly.
			get { return GameData.Money; }
			private set { GameData.Money = value; }
		}

		/// <summary>
		/// The kill counters feed the end-game rank bonus and several achievement thresholds in
		/// SetState.
		/// </summary>
		public int VietcongKills
		{
			get { return GameData.VCKills; }
			private set { GameData.VCKills = value; }
		}

		public int NVAKills
		{
			get { return GameData.NVAKills; }
			private set { GameData.NVAKills = value; }
		}

		/// <summary>
		/// Unlike the kill counters, this setter is public. StartGame resets it to zero, and
		/// SetState subtracts it from kills when scoring rank.
		/// </summary>
		public int USCasualties { 
			get { return GameData.USKills; } 
			set { GameData.USKills = value; } 
		}

		public GameSettings GameSettings { get { return GameData.Settings; } }

		public GameSettings.GameMode GameMode { get { return GameData.Settings.Mode; } }

		public GameSettings.AISetting AIDifficulty { get { return GameData.Settings.AI; } }
		

		/// <summary>
		/// Number of consecutive turn ends with negative money. EndPlayerTurn increments or resets
		/// it, and AlternateDefeat compares it with NegativePPForDefeat.
		/// </summary>
		public int NegativePPTurns { get { return GameData.NegativePPTurns; } }

		public LocalGameStats LocalStats
		{
			// Stored in GameData so the per-game stat streaks travel with the save. LoadGame
			// creates an empty set when a save has none.
			get { return GameData.Stats;  }
			set { GameData.Stats = value; }
		}

		private bool _heartsAndMindsDirty;
		/// <summary>
		/// Setting true immediately raises OnHeartsAndMindsChanged, whose argument reads
		/// HeartsAndMinds and so recomputes the average at that moment. Setting false raises
		/// nothing.
		/// </summary>
		public bool HeartsAndMindsDirty
		{
			get { return _heartsAndMindsDirty; }
			set 
			{ 
				_heartsAndMindsDirty = value; 
				if (value && OnHeartsAndMindsChanged != null)
				{
					OnHeartsAndMindsChanged(HeartsAndMinds);
				}
			}
		}


		/// <summary>
		/// Cached village average, refreshed by the HeartsAndMinds getter while the dirty flag is
		/// set.
		/// </summary>
		private float _heartsAndMinds;

		/// <summary>
		/// A list of all units waiting for something, so game controller knows when to move state forward
		/// </summary>
		public List<Unit> WaitingUnits { get; private set; }

		/// <summary>
		/// Unit that has been asked to perform some mission by the user
		/// </summary>
		public List<USAUnit> MissionUnits { get; private set; }

		/// <summary>
		/// Entry 0 is the starting value added by StartGame, and EndPlayerTurn appends one value
		/// per turn. In a new game, entry n therefore holds the average at the end of turn n.
		/// </summary>
		public List<float> HistoricalHeartsAndMinds
		{
			get { return GameData.HistoricalHeartsAndMinds; }
			private set { GameData.HistoricalHeartsAndMinds = value; }
		}

		/// <summary>
		/// Set to 0 in StartGame and incremented in each StartPlayerTurn, so the first playable
		/// turn is 1.
		/// </summary>
		public int TurnNumber 
		{
			get { return GameData.TurnNumber; }
			private set { GameData.TurnNumber = value; }
		}

		/// <summary>
		/// Turns remaining until air resupply can be requested again
		/// </summary>
		public int AirSupplyCountdown
		{
			// Both countdowns live in GameData and are lowered by one per StartPlayerTurn,
			// stopping at zero.
			get { return GameData.AirSupplyCooldown; }
			private set { GameData.AirSupplyCooldown = value; }
		}

		public int AirStrikeCountdown
		{
			get { return GameData.AirStrikeCooldown; }
			private set { GameData.AirStrikeCooldown = value; }
		}
		
		/// <summary>
		/// List of all points that are 'rivers'
		/// </summary>
		public PointList<PointyHexPoint> RiverPoints { get; set; }

		/// <summary>
		/// List of all points to the north of the river
		/// </summary>
		public PointList<PointyHexPoint> NorthRiverPoints { get; set; }

		/// <summary>
		/// List of all points to the south of the river
		/// </summary>
		public PointList<PointyHexPoint> SouthRiverPoints { get; set; }

		/// <summary>
		/// Plain mean of all village scores: villages at 40, 60 and 80 give 60. It is recomputed
		/// only while HeartsAndMindsDirty is true; the getter leaves the flag as it is, and
		/// otherwise returns the cached value.
		/// </summary>
		public float HeartsAndMinds
		{
			get 
			{
				if (HeartsAndMindsDirty)
				{
					int Total = 0;
					foreach (Village v in Villages)
					{
						Total += v.HeartsAndMinds;
					}

					_heartsAndMinds = (float)Total / Villages.Count;
				}
				
				return _heartsAndMinds;
			}
		}

		/// <summary>
		/// Static, so it is shared across scenes. Awake sets it from the saved options and defaults
		/// it to true when no OptionsManager exists.
		/// </summary>
		public static bool MissionCycleSkip { get; set; }

		/// <summary>
		/// Intel about enemies that have left the enemy list. OnTileObjectDestroyed records it, and
		/// StartPlayerTurn drops it once TurnNumber reaches the event's turn plus its duration.
		/// </summary>
		public List<IntelEvent> IntelEvents
		{
			get { return GameData.IntelEvents; }
			private set { GameData.IntelEvents = value; }
		}

		/// <summary>
		/// Per-terrain multipliers applied to defence in ModifyDefenseForTerrain. Values above 1
		/// are flagged as TerrainMinus and values below 1 as TerrainPlus.
		/// </summary>
		public float JungleTerrainBonus;
		public float RiceTerrainBonus;
		public float RocksTerrainBonus;
		public float RiverTerrainBonus;
		public float ClearTerrainBonus;
		public float RoadTerrainBonus;
		/// <summary>
		/// Linear additions in ModifyAttack. SpottingLinearBonus is added once per qualifying
		/// spotter, and WeatherLinearBonus once when the attacker takes the rain penalty.
		/// </summary>
		public float SpottingLinearBonus;
		public float WeatherLinearBonus;
		/// <summary>
		/// These three statics carry the request from StartNewGame or LoadNewGame across the scene
		/// load. Start checks LoadDataStream to choose between LoadGame and StartGame.
		/// </summary>
		private static string SaveFileName { get; set; }

		/// <summary>
		/// Opened by LoadNewGame(string) or supplied by the caller; LoadGame closes it after
		/// reading.
		/// </summary>
		private static Stream LoadDataStream { get; set; }

		/// <summary>
		/// Consumed by StartGame as GameData.Settings; both LoadNewGame overloads clear it.
		/// </summary>
		private static GameSettings NewGameSetttings { get; set; }

		/// <summary>
		/// Handle a press somewhere on the screen outside the UI buttons
		/// </summary>
		/// <param name="Pointer">How did the user perform an action?</param>
		private void HandleInput(PointerActionInfo Pointer)
		{
			// Check if the tutorial messages are open to respond to the tap
			if (UIManager.instance != null)
			{
				// A press over UI, or while input is blocked, is normally swallowed. While the
				// tutorial is intercepting taps the press continues, so the WaitingForPlayer
				// branch below can advance the message.
				if (UIManager.instance.DidAnyPointerHitUI() || UIManager.instance.blockInput)
				{
					if (!TutorialTapIntercept)
					{
						return;
					}
				}
			}

			// Checked before the state filter, so any press after the game ends reopens the
			// victory screen.
			if (State == GameState.EndGame)
			{
				// Input cannot do anything. Direct user to game summary screen
				if (GameUI.InstanceExists)
				{
					GameUI.Instance.ShowVictoryScreen();
				}
				return;
			}
			
			// We don't respond to unit-filling taps unless they are waiting for actions
			if (State != GameState.WaitingForPlayer)
			{
				return;
			}
			
			// The tap is consumed to advance the tutorial text instead of acting on the map.
			if (TutorialTapIntercept)
			{
				ShowNextTutorialMessage();
				return;
			}
			
			if (GameUI.InstanceExists && GameUI.Instance.CIAMapMode)
			{
				return;
			}
			
			if (!CameraController.InstanceExists)
			{
				Debug.LogError("Can't respond to taps without camera controller to do raycasts");
				return;
			}
			
			// Only the primary mouse button acts here; pointers that are not MouseInfo pass this
			// check.
			MouseInfo Mouse = Pointer as MouseInfo;
			if (Mouse != null && Mouse.MouseButtonID > 0) { return; }
			
			Ray Raycast = CameraController.Instance.GetRayForPointer(Pointer);
			
			//// Raycast against USA unit meshes and see if we got anything, and if so
			//// just pass this over to the UI layer to handle
			TileObject UnitUnderCursor = GetTileObjectByRay(Raycast);
			// A hit on an object resolves to the tile containing it; otherwise the ray is
			// intersected with the floor plane. Tapping a unit and tapping its tile therefore give
			// the same tile.
			MapTile ContainingTile = UnitUnderCursor == null ? GetTileByRay(Raycast) : UnitUnderCursor.ContainingTile;
			
			if (ContainingTile == null)
			{
				Debug.Log("Tapped outside of game area");
				return;
			}
				
			if (GameUI.InstanceExists)
			{
				// The tile is both tapped and hovered, and the tooltip is hidden, so the UI
				// reflects the state after the tap.
				GameUI.Instance.DoTileTap(ContainingTile);
				GameUI.Instance.DoTileHover(ContainingTile);
				if (TooltipController.InstanceExists)
				{
					TooltipController.Instance.HideTooltip();
				}
			}
			else
			{
				Debug.LogError("Can't handle tile tap without UI controller");
			} 
		}
		
		/// <summary>
		/// Only handles deselection with the secondary button; map actions come from HandleInput on
		/// press. A right click deselects outside the player's turn too, but not while the CIA map
		/// is open during the player's turn.
		/// </summary>
		private void HandleTap(PointerInfo Pointer)
		{
			// If UI hit or tutorial text showing, ignore
			if ((UIManager.instance != null && (UIManager.instance.DidAnyPointerHitUI() || UIManager.instance.blockInput)) || TutorialTapIntercept) return;
			
			MouseInfo Mouse = Pointer as MouseInfo;

			if (State != GameState.WaitingForPlayer)
			{
				if (Mouse != null && Mouse.MouseButtonID == 1)
				{
					DeselectObject();
				}
				return;
			}
			
			if (GameUI.InstanceExists && GameUI.Instance.CIAMapMode)
			{
				return;
			}

			if (Mouse != null && Mouse.MouseButtonID == 1)
			{
				// Deselect whatever we have selected
				DeselectObject();
			}
		}
		
		private void HandleHover(PointerInfo PointerMoveInfo)
		{
			// If UI hit, ignore
			if (UIManager.instance != null)
			{
				// Over UI, the hover is cleared with DoTileHover(null) so no map tile stays
				// highlighted under a panel.
				if (UIManager.instance.DidAnyPointerHitUI() || UIManager.instance.blockInput)
				{
					if (GameUI.InstanceExists)
					{
						GameUI.Instance.DoTileHover(null);
					}
					return;
				}
			}

            Vector2 pointerPos = PointerMoveInfo.CurrentPosition;
            // Pointer positions outside the window keep the previous hover instead of raycasting
            // from off-screen.
            if (pointerPos.x < 0 || pointerPos.x >= Screen.width || pointerPos.y < 0 || pointerPos.y >= Screen.height)
            {
                return;
            }
            
			if (!CameraController.InstanceExists)
			{
				Debug.LogError("Can't respond to taps without camera controller to do raycasts");
				return;
			}

			Ray Raycast = CameraController.Instance.GetRayForPointer(PointerMoveInfo);

			//// Raycast against USA unit meshes and see if we got anything, and if so
			//// just pass this over to the UI layer to handle
            TileObject UnitUnderCursor = this.GetTileObjectByRay(Raycast);
			MapTile ContainingTile = UnitUnderCursor == null ? this.GetTileByRay(Raycast) : UnitUnderCursor.ContainingTile;

			// Off the playable map the last hover is kept, unlike the UI case above.
			if (ContainingTile == null)
			{
				return;
			}
				
			if (GameUI.InstanceExists)
			{
                GameUI.Instance.DoTileHover(ContainingTile);
			}
			else
			{
				Debug.LogError("Can't handle tile tap without UI controller");
			} 
		}
		
		/// <summary>
		/// Applies to player units only. Each call refreshes enemy detection before fog, then
		/// charges UnitMovementCost through SpendMoney, so movement alone can push money negative.
		/// </summary>
		public void OnUnitMove(Unit Unit)
		{
			USAUnit USAUnit = Unit as USAUnit;
			if (USAUnit != null)
			{	
				UpdateEnemyDetection();
				UpdateFogOfWar(USAUnit);
				this.SpendMoney(this.UnitMovementCost);
			}	
		}
		
		/// <summary>
		/// Bases show unit visibility for the moved unit only when it is the current selection;
		/// otherwise they are updated with null. The same rule repeats in the start-of-movement and
		/// mission callbacks.
		/// </summary>
		public void OnUnitEndMovement(Unit Unit)
		{
			USAUnit USAUnit = Unit as USAUnit;
			if (USAUnit != null)
			{	
				if (SelectedObject == USAUnit)
				{
					UpdateBuildingVisibility(USAUnit);
				}
				else
				{
					UpdateBuildingVisibility(null);
				}
                
                // Tutorial
                if (USAUnit.SaveData.ObjectType == SavableObjectType.Ranger &&  TutorialState == TutorialState.RangerScout)
                {
                    // Any ranger finishing a move during RangerScout advances the tutorial,
                    // wherever it stopped.
                    AdvanceTutorial();
                }
			}
		}
		
		public void OnUnitEndFighting(Unit Unit)
		{
            // Advances when a player unit finishes fighting during EngageEnemy, or when any unit
            // finishes fighting during Artillery. The && binds first, so the Artillery case
            // ignores the unit's side.
            if ((Unit is USAUnit && TutorialState == TutorialState.EngageEnemy) || TutorialState == TutorialState.Artillery)
            {
                AdvanceTutorial();
            }
		}
		
		/// <summary>
		/// Ending a mission refreshes base visibility as movement does, and also redraws fog around
		/// the unit's current tile.
		/// </summary>
		public void OnUnitEndMission(Unit Unit)
		{
			USAUnit USAUnit = Unit as USAUnit;
			if (USAUnit != null)
			{
				if (SelectedObject == USAUnit)
				{
					UpdateBuildingVisibility(USAUnit);
				}
				else
				{
					UpdateBuildingVisibility(null);
				}
		
				UpdateFogOfWar(USAUnit);
				
				USATransportHelicopter Helicopter = Unit as USATransportHelicopter;
				
				// If finished with a mission, see if it's our helicopter and if has any cargo. update tutorial
				if (Helicopter != null)
				{
					// A helicopter ending a mission with a passenger advances PickUpInfantry; one
					// ending with supplies on board advances Resupply.
					if (Helicopter.CarriedUnit != null && TutorialState == TutorialState.PickUpInfantry)
					{
						AdvanceTutorial();
					}
					
					if (Helicopter.CarryingSupplies && TutorialState == TutorialState.Resupply)
					{
						AdvanceTutorial();
					}

				}
			}
		}

		/// <summary>
		/// If an enemy unit sees us, interrupt the autoplay sequence
		/// </summary>
		public void OnUnitDetected(EnemyUnit EnemyUnit) 
		{
			// Only the autoplay state is interrupted. ContinueAutoplay sees the flag the next time
			// Update calls it and returns control to the player.
			if (State == GameState.WaitingForAutoplay)
			{
				InterruptAutoplay = true;
			}
		}

		/// <summary>
		/// When we turn the CIA map on or off, ensure all units are shown correctly
		/// </summary>
		/// <param name="Visible">Whether the map is visible or not</param>
	    public void OnCIAMapSwitch(bool Visible)
        {
            // Every unit, village and building is told of the switch. The backward index loops
            // keep working if a callee removes itself from its list.
            for (int i = PlayerUnits.Count - 1; i >= 0; i--)
            {
                Unit Unit = PlayerUnits[i];
                Unit.OnCIAMapSwitch();
            }

            for (int i = EnemyUnits.Count - 1; i >= 0; i--)
            {
                Unit Unit = EnemyUnits[i];
                Unit.OnCIAMapSwitch();
            }

            for (int i = Villages.Count - 1; i >= 0; i--)
            {
                Village V = Villages[i];
                V.OnCIAMapSwitch();
            }

			for (int i = ForwardBases.Count - 1; i >= 0; i--)
			{
				USATargetableBuilding FB = ForwardBases[i];
				FB.OnCIAMapSwitch();
			}

			if (FireBase != null)
			{
				FireBase.OnCIAMapSwitch();
			}

			if (USABase != null)
			{
				USABase.OnCIAMapSwitch();
			}
			
			if (MapManager.InstanceExists)
			{
				MapManager M = MapManager.Instance;
				PointyHexGrid<MapTile> Grid = M.Grid;
				
				for (int x = 0; x < M.PlayableMapWidth; x++)
				{
					for (int y = 0; y < M.PlayableMapHeight; y++)
					{
						// Walks the playable area in rectangle coordinates and converts each cell
						// to hex space, the same scan used by UpdateMapLayers and UpdateFogOfWar.
						PointyHexPoint HexPos = M.RectToHexSpace(x, y);
						MapTile Tile = Grid[HexPos];
						
						// If we know the map contents, update the pin immediately
						if (Tile.HasAnyIntelligenceEvents()) { Tile.UpdatePins(); }
					}
				}
			}
			
			//// Update weather
			if (RainController.InstanceExists)
			{
				RainController R = RainController.Instance;
				// The CIA map shows clear weather; leaving it restores the forecast for the
				// current turn.
				WeatherType NewState = Visible ? WeatherType.Clear : R.GetWeatherForTurn(TurnNumber);
				R.SetState(NewState);
			}
        }

		/// <summary>
		/// Tell all our bases which unit (if any) to update their unit visibility for
		/// </summary>
		private void UpdateBuildingVisibility(USAUnit unit)
		{
			// Passing a null unit tells each base to update with no unit.
			if (USABase != null) { USABase.UpdateUnitVisibility(unit); }
			if (FireBase != null) { FireBase.UpdateUnitVisibility(unit); }
			foreach (USATargetableBuilding ForwardBase in ForwardBases)
			{
				ForwardBase.UpdateUnitVisibility(unit);
			}
		}

		/// <summary>
		/// Update a unit that is starting to move so that game controller knows when it is over
		/// </summary>
		public void OnUnitStartMovement(Unit Unit)
		{
			// Units are not waited on during the enemy turn; WaitForUnit applies the same check
			// itself.
			if (State != GameState.EnemyTurn)
			{
				WaitForUnit(Unit);
			}
			
			USAUnit USAUnit = Unit as USAUnit;
			if (USAUnit != null)
			{	
				if (SelectedObject == USAUnit)
				{
					UpdateBuildingVisibility(USAUnit);
				}
				else
				{
					UpdateBuildingVisibility(null);
				}
			}
		}
		
		/// <summary>
		/// Update a unit that is starting to go on a mission so that game controller knows when it is over
		/// </summary>
		public void OnUnitStartMission(Unit Unit)
		{
			// Same pattern as OnUnitStartMovement: register the wait outside enemy turns, then
			// refresh base visibility for the selected unit or for none.
			if (State != GameState.EnemyTurn)
			{
				WaitForUnit(Unit);
			}
			
			USAUnit USAUnit = Unit as USAUnit;
			if (USAUnit != null)
			{	
				if (SelectedObject == USAUnit)
				{
					UpdateBuildingVisibility(USAUnit);
				}
				else
				{
					UpdateBuildingVisibility(null);
				}
			}
		}
		
		/// <summary>
		/// Called by a unit when it goes into combat, either for fighting or a mission
		/// Wait if not process of finishing an enemy turn
		/// </summary>
		public void OnUnitEnterCombat(Unit Unit)
		{
			// Combat blocks player input the way movement does, by registering the unit in
			// WaitingUnits so Update holds WaitingForUnits until the unit goes idle or starts
			// dying.
			if (State != GameState.EnemyTurn)
			{
				WaitForUnit(Unit);
			}
		}
		
		public void OnUnitStartDying(Unit Unit)
		{
	
		}

		/// <summary>
		/// Call this to start a purely NEW game
		/// </summary>
		public static void StartNewGame(GameSettings Settings)
		{
			// Clearing the file name and the stream makes Start take the StartGame branch after
			// the scene loads.
			NewGameSetttings = Settings;
			SaveFileName = null;
			LoadDataStream = null;
			LoadingManager.LoadScene("GameScene");
		}
		
		/// <summary>
		/// Call this to start a new game from a saved game. We stream serialize from this file
		/// </summary>
		public static void LoadNewGame(string Filename)
		{
			// Saves live in a "saves" folder under Application.persistentDataPath, created on
			// demand. GetNewSaveFileName and SaveGame rebuild the same path.
			string SavePath = Application.persistentDataPath;
            string SaveFolder = Path.Combine(SavePath, "saves");
            
            if (!Directory.Exists(SaveFolder))
            {
                Directory.CreateDirectory(SaveFolder);
            }
            
            string FullFileName = Path.Combine(SaveFolder, Filename);

            SaveFileName = FullFileName;
			// FileMode.Open throws if the file does not exist, before the scene load is requested.
			// The stream stays open until LoadGame reads it.
			LoadDataStream = new FileStream(FullFileName, FileMode.Open);
			NewGameSetttings = null;
			LoadingManager.LoadScene("GameScene");
		}

	    /// <summary>
	    /// Loads from a stream the caller supplies. Although no file name is recorded, Start still
	    /// goes to LoadGame, because it checks only LoadDataStream.
	    /// </summary>
	    public static void LoadNewGame(Stream DataStream)
        {
            SaveFileName = null;
            LoadDataStream = DataStream;
			NewGameSetttings = null;
            LoadingManager.LoadScene("GameScene");
        }
		
		private void StartGame()
		{
			// Needs NewGameSetttings from StartNewGame. A fresh random seed and the current
			// LevelSeedVersion and SaveDataVersion are recorded before the map is generated,
			// because BuildMap seeds Random from LevelSeed and branches on LevelSeedVersion.
			GameData.Settings = NewGameSetttings;
			GameData.LevelSeed = Random.Range(Int32.MinValue, Int32.MaxValue);
			GameData.LevelSeedVersion = 4;
			GameData.SaveDataVersion = 2;
			ObjectNameManager.Instance.Initialize(GameData.LevelSeed);
			// CreateMap must run before any spawning, because it places the base whose tile the
			// starting units use.
			CreateMap();
			
			// EasyMode is derived from the AI setting. LoadGame reads this flag to rebuild
			// settings for saves whose SaveDataVersion is below 2.
			GameData.EasyMode = GameData.Settings.AI == GameSettings.AISetting.Easy;
			Money = GameData.Settings.StartingMoney;
			
			if (GameData.Settings.StartupConfig == GameSettings.StartingUnits.Fixed)
			{
				for (int i = 0; i < StartingUnits.Length; i++)
				{
					SpawnUnit(StartingUnits[i], USABase.ContainingTile.Position);
				}
			}
			else
			{
				this.SpawnRandomStartingUnits();
			}
			
			// Terrain overlays, full fog and tile meshes are built here, after the starting units
			// exist, so their detection already clears fog.
			UpdateMapLayers();
			
			// Start the AI
			if (AIController.InstanceExists)
			{
				AIController.Instance.OnGameStart();
			}
            
			// Set initial state    
            HistoricalHeartsAndMinds.Add(GameData.Settings.StartingHM);
            AirStrikeCountdown = 0;
            AirSupplyCountdown = 0;
            NVAKills = 0;
            VietcongKills = 0;
            USCasualties = 0;
            IntelEvents = new List<IntelEvent>();

			if (SelectionCircle != null) { SelectionCircle.gameObject.SetActive(false); }
			
			// TurnNumber is zeroed so StartPlayerTurn raises it to 1; that call also makes the
			// first autosave.
			TurnNumber = 0;
			StartPlayerTurn();
			OnMoneyChanged(Money, 0);
			// Deferred by a frame so other objects finish their setup before the tutorial step or
			// the CIA map opens; false leaves the enemies page flag off.
			StartCoroutine(WaitForFrameThenActivateCIAMap(false));
		}

        /// <summary>
        /// Spawn random starting units as a step of new map creation
        /// </summary>
        private void SpawnRandomStartingUnits()
        {
            // Account for cash already allocated
            for (int i = 0; i < StartingUnits.Length; i++)
            {
                // Refunds the base cost of the fixed starting list: with one Infantry entry
                // costing 1000 and StartingMoney 10000, the random picks have 11000 to draw from.
                // Types not listed in Units refund 0.
                Money += GetUnitBaseCost(StartingUnits[i]);
            }
            
            // A copy of Units, so the removals below leave the purchase array itself unchanged.
            List<UnitPurchaseInfo> RemainingUnits = new List<UnitPurchaseInfo>(Units);
            int TotalWeight = 0;
            int Count = 0;

            foreach (UnitPurchaseInfo U in RemainingUnits)
            {
                TotalWeight += U.RandomSelectionWeight;
                // Guaranteed units are spawned and paid for up front. They do not count toward
                // Count, so the minimum and maximum apply only to the random picks.
                for (int i = 0; i < U.GuaranteedUnits; i++)
                {
                    SpawnUnit(U.UnitType, USABase.ContainingTile.Position);
                    Money -= U.Cost;
                }
            }
            
            // Keeps drawing until MinStartingUnits picks are made, then continues with an 80%
            // chance each round, which averages four further picks before the caps below apply.
            while (Count < MinStartingUnits || Random.value < 0.8f)
            {
	            if (Count >= MaxStartingUnits)
	            {
		            break;
	            }
	            
	            if (RemainingUnits.Count == 0)
	            {
		            break;
	            }
	            
                // TotalWeight must track the sum of the remaining weights, because it is passed to
                // the weighted pick alongside the list.
                int Index = Utils.WeightedSelectionIndex(RemainingUnits, TotalWeight, t => t.RandomSelectionWeight);
                UnitPurchaseInfo U = RemainingUnits[Index];

                this.SpawnUnit(U.UnitType, USABase.ContainingTile.Position);
                Count++;
                Money -= U.Cost;
                
                // Update our selection lists
                int Change = Mathf.Min(U.RandomSelectionWeight, U.SelectionWeightModifier);
                // Each pick lowers that type's weight by SelectionWeightModifier without going
                // below zero. A weight of 10 with modifier 4 goes 10, 6, 2, then 0, and the type
                // is then removed.
                U.RandomSelectionWeight -= Change;
                TotalWeight -= Change;
                
                // If this is the last of the units, remove it
                if (U.RandomSelectionWeight <= 0)
                {
                    RemainingUnits.RemoveAt(Index);
                }
                
                //// If we don't have enough money for the rest, remove them
                for (int i = RemainingUnits.Count - 1; i >= 0; i--)
                {
                    // Any type whose cost would take Money under MinRemainingMoney is dropped
                    // together with its weight, so later picks respect that floor.
                    UnitPurchaseInfo TestUnit = RemainingUnits[i];

                    if (Money - TestUnit.Cost < MinRemainingMoney)
                    {
                        TotalWeight -= TestUnit.RandomSelectionWeight;
                        RemainingUnits.RemoveAt(i);
                    }
                }
            }
        }
		
		/// <summary>
		/// Return the next available file name for the default new save, used in game name to SHOW the user
        /// a) there is more than one save
        /// b) in order
		/// </summary>
		public static string GetNewSaveFileName()
		{
			// Probes game1.sav, game2.sav and so on, and returns the first name with no file in
			// the saves folder; with game1 and game2 present the result is game3.sav. Only the
			// bare file name is returned, and SaveGame combines it with the folder again.
			string SavePath = Application.persistentDataPath;
            string SaveFolder = Path.Combine(SavePath, "saves");
            
            if (!Directory.Exists(SaveFolder))
            {
                Directory.CreateDirectory(SaveFolder);
            }
            
            int Count = 0;
            string FullFileName = "";
            string File = "";
			do
			{
				Count++;
				File = String.Format("game{0}.sav", Count);
				FullFileName = Path.Combine(SaveFolder, File);
			} while (System.IO.File.Exists(FullFileName));
			return File;
		}

	    public void AutoSave()
	    {
		    // Writes auto.sav each time, overwriting the previous autosave. The display name
		    // combines the local date and the turn number.
		    this.SaveGame("auto.sav", true, String.Format("[AUTO] {0:d MMM yy} - Turn {1}", 
			    DateTime.Now, TurnNumber));
	    }
		
		public void SaveGame(string Filename, bool Autosave, string Gamename)
		{
			// Objects are gathered in this order: base, firebase, villages, forward bases, player
			// units, enemy units. LoadGame sorts them back into lists by type, not by position.
			List<SavableObject> SavableObjects = new List<SavableObject>();
			SavableObjects.Add(USABase);
			if (FireBase != null) { SavableObjects.Add(FireBase); }
			SavableObjects.AddRange(Villages.Cast<SavableObject>());
            SavableObjects.AddRange(ForwardBases.Cast<SavableObject>());
			SavableObjects.AddRange(PlayerUnits.Cast<SavableObject>());
			SavableObjects.AddRange(EnemyUnits.Cast<SavableObject>());
			
			// The GameData list is reused between saves, cleared and grown to fit, rather than
			// reallocated.
			if (GameData.SavableObjects == null)
			{
				GameData.SavableObjects = new List<SavableObjectData>(SavableObjects.Count);
			}
			else
			{
				GameData.SavableObjects.Clear();
				if (GameData.SavableObjects.Capacity < SavableObjects.Count)
				{
					GameData.SavableObjects.Capacity = SavableObjects.Count;
				}
			}
			
			for (int i = 0; i < SavableObjects.Count; i++)
			{
				// OnPreSave runs just before each object's SaveData is captured, and receives the
				// full list of objects being saved.
				SavableObjects[i].OnPreSave(SavableObjects);
				GameData.SavableObjects.Add(SavableObjects[i].SaveData);
			}
			
			GameData.AIData = AIController.Instance.GetSaveData();
			GameData.MapInfo = MapManager.Instance.GetSaveData();
			GameData.NameData = ObjectNameManager.Instance.GetSaveData();
			GameData.EasyMode = AIDifficulty == GameSettings.AISetting.Easy;

			// Purchase counts are stored by index, parallel to the Units array. LoadGame restores
			// them by the same index, so reordering Units moves the saved counts between unit
			// types.
			GameData.UnitPurchaseCount = new int[Units.Length];

			for (int i = 0; i < Units.Length; i++)
			{
				GameData.UnitPurchaseCount[i] = Units[i].NumPurchased;
			}

			GameData.Name = Gamename;
			
			// LoadGame configures its reader with the same type hint name and PointyHexPoint
			// converter.
			JsonWriterSettings Settings = new JsonWriterSettings();
			Settings.TypeHintName = "__typeHint";
			Settings.AddTypeConverter(new PointyHexPointConverter());
			
			string SavePath = Application.persistentDataPath;
            string SaveFolder = Path.Combine(SavePath, "saves");
            
            if (!Directory.Exists(SaveFolder))
            {
                Directory.CreateDirectory(SaveFolder);
            }
            
            string FullFileName = Path.Combine(SaveFolder, Filename);
			
			// Writes the whole GameData graph to the file; the writer is disposed at the end of
			// the using block.
			using (JsonWriter Writer = new JsonWriter(FullFileName, Settings))
			{
				Writer.Write(GameData);
			}
			
			// Global player stats are saved alongside each game save.
			if (PlayerStats.InstanceExists)
			{
				PlayerStats.Instance.SaveGlobalData();
			}
		}
		
		private void LoadGame()
		{
			// The reader settings mirror SaveGame's writer, with the same type hint name and hex
			// point converter, plus TypeHintArrays on the reader side.
			JsonReaderSettings Settings = new JsonReaderSettings();
			Settings.TypeHintName = "__typeHint";
			Settings.TypeHintArrays = true;
			Settings.AddTypeConverter(new PointyHexPointConverter());
			
			// Disposing the StreamReader also disposes the underlying stream; the explicit Close
			// is done inside the block.
			using(StreamReader StreamReader = new StreamReader(LoadDataStream))
			{
				JsonReader Reader = new JsonReader(StreamReader, Settings);
				GameData = Reader.Deserialize<GameData>();
				LoadDataStream.Close();
			}

		    // Saves below SaveDataVersion 2 carry no settings, so settings are built from the
		    // EasyMode flag. Easy saves become Normal mode with Easy AI and normal jungle, the
		    // rest Custom mode with Hard AI and dense jungle; all get fixed starts, 45 turns and a
		    // starting average of 50.
		    if (GameData.SaveDataVersion < 2)
		    {
			    GameData.Settings = new GameSettings();
			    GameData.Settings.AI = GameData.EasyMode ? GameSettings.AISetting.Easy : GameSettings.AISetting.Hard;
			    GameData.Settings.StartupConfig = GameSettings.StartingUnits.Fixed;
			    GameData.Settings.Mode = GameData.EasyMode ? GameSettings.GameMode.Normal : GameSettings.GameMode.Custom;
			    GameData.Settings.VictoryMode = GameSettings.VictorySetting.Default;
			    GameData.Settings.Weather = GameSettings.WeatherSettings.Clear;
			    GameData.Settings.Jungle = GameData.EasyMode ? GameSettings.JungleSettings.Normal : GameSettings.JungleSettings.Dense;
			    GameData.Settings.StartingHM = 50;
			    GameData.Settings.HeartsAndMindsMode = GameSettings.HMMode.Fixed;
			    GameData.Settings.GameLength = 45;
			    GameData.Settings.AlternateDefeat = false;
		    }
		    
			// CreateMap regenerates the terrain from the saved seed, after the name manager is
			// initialized from the same seed. Names are then replaced from save data below.
			ObjectNameManager.Instance.Initialize(GameData.LevelSeed);

			CreateMap();
            
            // Destroy and remove base and villages that HAVE been created on map creation 
            USABase.Kill();
            USABase = null;
            
            for (int i = 0; i < Villages.Count; i++)
            {
                Villages[i].Kill();
            }
            
            Villages.Clear();
			// Names are re-initialized from the save only after the generated base and villages
			// have been removed.
			ObjectNameManager.Instance.InitializeFromSaveData(GameData.LevelSeed, GameData.NameData);
			
			// Rebuild object lists
			SavablePrefabManager Prefabs = SavablePrefabManager.Instance;
			List<SavableObject> LoadedObjects = new List<SavableObject>(GameData.SavableObjects.Count);

			// Each saved entry becomes a prefab instance parented under this controller. The first
			// matching type check decides its list, so an object lands in at most one list; an
			// object matching none is kept only in LoadedObjects.
			for (int i = 0; i < GameData.SavableObjects.Count; i++)
			{
				SavableObjectData Data = GameData.SavableObjects[i];
				// Convert to object
				SavableObject SavedObject = Prefabs.SpawnFromSaveData(Data);

				LoadedObjects.Add(SavedObject);
                SavedObject.transform.parent = this.transform;

				// If firebase or base, or village, use that
				USABase NewBase = SavedObject as USABase;
				if (NewBase != null)
				{
					USABase = NewBase;
					continue;
				}

                USAFirebase NewFirebase = SavedObject as USAFirebase;
                if (NewFirebase != null)
                {
                    FireBase = NewFirebase;
                    continue;
                }

                Village NewVillage = SavedObject as Village;
				if (NewVillage != null)
				{
					Villages.Add(NewVillage);
					continue;
				}

                USATargetableBuilding NewForwardBase = SavedObject as USATargetableBuilding;
                if (NewForwardBase != null)
                {
                    ForwardBases.Add(NewForwardBase);
                    continue;
                }

				// Else if USA, use that
				USAUnit NewUSAUnit = SavedObject as USAUnit;
				if (NewUSAUnit != null)
				{
					PlayerUnits.Add(NewUSAUnit);
					continue;
				}

				// Else if Hostile, use that
				EnemyUnit NewHostileUnit = SavedObject as EnemyUnit;
				if (NewHostileUnit != null)
				{
					EnemyUnits.Add(NewHostileUnit);
					continue;
				}
			}

			// OnPostLoad runs in a second pass, after every saved object has been spawned, and
			// receives the full list.
			for (int i = 0; i < LoadedObjects.Count; i++)
			{
				LoadedObjects[i].OnPostLoad(LoadedObjects);
			}
			
			// Restore purchase counts. Older saves won't have them.
			if (GameData.UnitPurchaseCount != null)
			{
				// Bounded by both lengths, so a save with fewer or more entries than Units
				// restores only the overlapping indices.
				for (int i = 0; i < Units.Length && i < GameData.UnitPurchaseCount.Length; i++)
				{
					Units[i].NumPurchased = GameData.UnitPurchaseCount[i];
				}
			}

			// AI and map state are restored after the objects exist. Overlays, fog and tile meshes
			// are then rebuilt for the loaded layout.
			AIController.Instance.OnGameLoad(GameData.AIData);
			MapManager.Instance.OnLoad(GameData.MapInfo);
			UpdateMapLayers();
			
			// StartPlayerTurn is not called here: turn number, countdowns and money come back as
			// saved, and play resumes directly in WaitingForPlayer.
			SetState(GameState.WaitingForPlayer);
			if (GameUI.InstanceExists)
			{
				GameUI.Instance.ForceUpdate();
			}

			// Initiate local stats if none
			if (LocalStats == null)
			{
				// One LocalStat per LocalStatType, sized by the Count member, matching the
				// allocation in Awake.
				LocalStats = new LocalGameStats();
				LocalStats.Stat = new LocalStat[(int)LocalStatType.Count];
			    for (int i = 0; i < LocalStats.Stat.Length; i++)
			    {
			        LocalStats.Stat[i] = new LocalStat();
			    }
			}

			if (IntelEvents == null)
			{
				IntelEvents = new List<IntelEvent>();
			}

            if (PlayerStats.InstanceExists)
            {
                PlayerStats.Instance.OnLoadLocalData();
            }

			// True opens the CIA map with its enemies page flag set, unlike a new game.
			StartCoroutine(WaitForFrameThenActivateCIAMap(true));
			UpdateMissionUnits();
		}
		
		/// <summary>
		/// Procedurally generate the map using seed available
		/// 
		/// 1. place random regions of light grass
		/// 2. place random regions of grass
		/// 3. create rivers and place boundary of grass around them
		/// 4. create random regions of mid grass around riverbanks
		/// 5. create random regions of mid grass away from rivers
		/// 6. create random regions of dark grass around rivers and near the base
		/// 7. finalise polishing of map grid
		/// </summary>
		private void CreateMap()
		{
			// Shared by new games and loads. The AI trail and the weather for the whole game
			// length are prepared right after BuildMap, while Random is still on the sequence
			// seeded from LevelSeed.
			BuildMap();

			if (AIController.InstanceExists)
			{
				AIController.Instance.PositionTrail();
			}

            if (RainController.InstanceExists)
            {
                RainController.Instance.PrepareWeather(GameDuration, GameData.Settings.Weather);
            }
		}

		private void UpdateMapLayers()
		{		
			MapManager Manager = MapManager.Instance;

			// Jungle, river and road overlays are drawn before fog. Every tile is refreshed before
			// CombineStaticMapMeshes merges the result.
			Manager.UpdateOverlayLayer(OverlayType.Jungle);
			Manager.UpdateOverlayLayer(OverlayType.River);
			Manager.UpdateOverlayLayer(OverlayType.Road);
			
			this.UpdateFogOfWar();
						
			//// Update the map grid with terrain we've set
			for (int x = 0; x < Manager.PlayableMapWidth; x++)
			{
				for (int y = 0; y < Manager.PlayableMapHeight; y++)
				{
					PointyHexPoint HexPos = Manager.RectToHexSpace(x, y);
					MapTile Tile = Manager.Grid[HexPos];
					
					//// Update everything, even though it may not have been changed
					Tile.UpdateGridTile();
				}
			}
			
			Manager.CombineStaticMapMeshes();
		}

		/// <summary>
		/// Update the visibility state of the entire map
		/// </summary>
		private void UpdateFogOfWar()
		{
			// A tile is visible when any detector that has a tile and HasDetection lies within its
			// detection range by hex distance. The cost grows with tiles times detectors, so unit
			// moves use the local overload below.
			MapManager Manager = MapManager.Instance;
			for (int x = 0; x < Manager.PlayableMapWidth; x++)
			{
				for (int y = 0; y < Manager.PlayableMapHeight; y++)
				{
					PointyHexPoint HexPos = Manager.RectToHexSpace(x, y);
					bool CanSee = false;
					MapTile Tile = Manager.Grid[HexPos];
					
					foreach (IDetector Detector in this.Detectors)
					{
						if (Detector.ContainingTile == null) { continue; }
						if (!Detector.HasDetection) { continue; }
						// GetDetectionRange(null) asks for the range against no particular target.
						if (HexPos.DistanceFrom(Detector.ContainingTile.Position) <= Detector.GetDetectionRange(null))
						{
							CanSee = true;
							break;
						}
					}
					
					Tile.SetVisibility(CanSee);
				}
			}
			
			// The whole fog overlay is redrawn after every tile's visibility is set.
			Manager.UpdateOverlayLayer(OverlayType.Fog);
		}

		/// <summary>
		/// Update terrain details within detection radius of this unit taking into account
		/// that we want to check detection range+1, because we also include the edges of the
		/// detection range, so they don't see the white edges too
		/// </summary>
		public void UpdateFogOfWar(USAUnit Unit)
		{
			// The point list is kept between calls and cleared, so each move reuses it instead of
			// allocating a new one.
			if (FogOfWarUpdateList == null)
			{
				FogOfWarUpdateList = new PointList<PointyHexPoint>();
			}
			else
			{
				FogOfWarUpdateList.Clear();
			}

			int DetectionRange = Unit.GetDetectionRange(null);
			
			if (Unit.ContainingTile != null)
			{
				// With the extra ring, a unit with range 3 at rect (1, 10) scans x 0 to 5 and y 6
				// to 14 after clamping to the playable area. Without a tile, nothing is updated.
				DetectionRange ++;
				
				MapManager Manager = MapManager.Instance;
				IntVec2 RectOrigin = Manager.HexToRectSpace(Unit.ContainingTile.Position);
				
				int MinX = Mathf.Max(RectOrigin.X - DetectionRange, 0);
				int MinY = Mathf.Max(RectOrigin.Y - DetectionRange, 0);
				int MaxX = Mathf.Min(RectOrigin.X + DetectionRange, Manager.PlayableMapWidth - 1);
				int MaxY = Mathf.Min(RectOrigin.Y + DetectionRange, Manager.PlayableMapHeight - 1);

				// Actually do an update on everything around their current position
				for (int x = MinX; x <= MaxX; x++)
				{
					for (int y = MinY; y <= MaxY; y++)
					{
						PointyHexPoint HexPos = Manager.RectToHexSpace(x, y);
						bool CanSee = false;
						MapTile Tile = Manager.Grid[HexPos];
						// Read before SetVisibility, so the comparison below sees the old state.
						bool WasFogged = Tile.Overlays[(int)OverlayType.Fog].OverlayActive;
						
						foreach (IDetector Detector in this.Detectors)
						{
							// This scan skips inactive detectors, which the full-map pass does not
							// test; it does not check for a missing ContainingTile.
							if (!Detector.Active) { continue; }
							if (!Detector.HasDetection) { continue; }
							if (HexPos.DistanceFrom(Detector.ContainingTile.Position) <= Detector.GetDetectionRange(null))
							{
								CanSee = true;
								break;
							}
						}
						
						Tile.SetVisibility(CanSee);

						// Only update around edges if change in visibility
						if (CanSee == WasFogged)
						{
							// Equality means the tile changed: visible now but fogged before, or
							// hidden now but clear before. The tile and its neighbours are each
							// queued once for the fog redraw.
							foreach (PointyHexPoint Neighbour in HexPos.GetUsAndNeighbours())
							{
								if (!FogOfWarUpdateList.Contains(Neighbour))
								{
									FogOfWarUpdateList.Add(Neighbour);
								}
							}
						}
					}
				}
				
				if (FogOfWarUpdateList.Count > 0)
				{
					Manager.UpdateOverlayLayer(OverlayType.Fog, FogOfWarUpdateList, false);
				}
			}
		}
		
		/// <summary>
		/// Runs one frame after start or load. An unfinished tutorial resumes its current step
		/// instead of opening the CIA map.
		/// </summary>
		private IEnumerator WaitForFrameThenActivateCIAMap(bool EnemiesTab) 
		{
			// Allow other frame update stuff to happen
			yield return null;

		    if (TutorialState != TutorialState.None && TutorialState != TutorialState.Finished)
		    {
                StartTutorialStep();
		    }
            else if (CameraController.InstanceExists)
			{
				CameraController.Instance.ToggleCIAMapMode(GameUI.Instance.ToggleCIAMap(true));
				GameUI.Instance.CIAMap.ShowPages(false, false, true, EnemiesTab);
			}
		}

		/// <summary>
		/// Enter an autoplay state where we iteratively process and check for user requests
		/// </summary>
		public void EnterAutoplayMode()
		{
			// Does nothing when no unit has a mission it can continue; otherwise the interrupt
			// flag is cleared before the first unit starts.
			if (MissionUnits.Count > 0)
			{
				SetState(GameState.WaitingForAutoplay);
				InterruptAutoplay = false;
				ContinueAutoplay();
			}
		}
		
		/// <summary>
		/// Public interface to let the user end the turn
		/// </summary>
		public void EndPlayerTurn()
		{
			// Ignored unless the player has control, so presses during waits or autoplay do
			// nothing.
			if (State != GameState.WaitingForPlayer)
			{
				return;
			}

            // True only when no tutorial is running, so achievements are
            // never awarded during the tutorial.
            bool AchievementsAllowed = TutorialState == TutorialState.None;

			// The selection is cleared before units, enemies and villages run their turn-end
			// hooks.
			DeselectObject();

			for (int i = PlayerUnits.Count - 1; i >= 0; i--)
			{
				Unit Unit = PlayerUnits[i];
				Unit.OnPlayerTurnEnd();
			}
			

			for (int i = EnemyUnits.Count - 1; i >= 0; i--)
			{
				Unit Unit = EnemyUnits[i];
				Unit.OnPlayerTurnEnd();
			}
			
			for (int i = Villages.Count - 1; i >= 0; i--)
			{
				Village V = Villages[i];
				V.OnPlayerTurnEnd();
			}
			
			// The average is recorded after the turn-end hooks, so this turn's village changes are
			// included. In a new game it lands at index TurnNumber.
			HistoricalHeartsAndMinds.Add(this.HeartsAndMinds);

			// A single turn ending at zero money or more resets the count.
			if (Money < 0)
			{
				GameData.NegativePPTurns++;
			}
			else
			{
				GameData.NegativePPTurns = 0;
			}

            // Check achievements
            if (Achievements.InstanceExists && AchievementsAllowed)
            {   
                // Check winning hm for 6 turns
                if (TurnNumber > 6)
                {
                    // Requires six straight rises. At TurnNumber 10 it compares entries 10 down to
                    // 5 with entries 9 down to 4, and stops at the first value that is not higher.
                    bool WinningHM = true;
                    for (int i = TurnNumber; i > TurnNumber - 6; i--)
                    {
                        WinningHM = HistoricalHeartsAndMinds[i] > HistoricalHeartsAndMinds[i - 1];
                        if (!WinningHM) { break; }
                    }
                    
                    if (WinningHM)
                    {
                        Achievements.Instance[Achievements.BSM].FireSwitch();
                    }
                }

                // Check two villages on high hm for victory
                int Count = 0;
                // Counts villages at 100 or more; two such villages fire the switch at the RVCAC
                // index.
                for (int i = 0; i < Villages.Count; i++)
                {
                    if (Villages[i].HeartsAndMinds >= 100) { Count++; }
                }
                
                if (Count >= 2)
                {
                    Achievements.Instance[Achievements.RVCAC].FireSwitch();
                }
            }
            
            // Update local achievement stats
            if (PlayerStats.InstanceExists)
            {
                // Each band is a streak: the stat grows by one per qualifying turn and is set back
                // to zero otherwise. The bands overlap, so a turn at 25 extends both the under-30
                // and the under-40 streaks.
                if (HeartsAndMinds < 30)
                {
                    PlayerStats.Instance.ModifyLocalValue(LocalStatType.VeryLowHMTurns, 1);
                }
                else
                {
                    PlayerStats.Instance.SetLocalValue(LocalStatType.VeryLowHMTurns, 0);
                }
                if (HeartsAndMinds < 40)
                {
                    PlayerStats.Instance.ModifyLocalValue(LocalStatType.LowHMTurns, 1);
                }
                else
                {
                    PlayerStats.Instance.SetLocalValue(LocalStatType.LowHMTurns, 0);
                }
                if (HeartsAndMinds > 60)
                {
                    PlayerStats.Instance.ModifyLocalValue(LocalStatType.HighHMTurns, 1);
                }
                else
                {
                    PlayerStats.Instance.SetLocalValue(LocalStatType.HighHMTurns, 0);
                }
            }

			// The enemy turn starts immediately; control returns to the player only through
			// EndEnemyTurn.
			StartEnemyTurn();
		}
		
		public void StartPlayerTurn()
		{
			Debug.Log("New player turn");
			// Villages are notified before units here, the reverse of the order used at turn end.
			for (int i = Villages.Count - 1; i >= 0; i--)
			{
				Village V = Villages[i];
				V.OnPlayerTurnStart();
			}
			
			for (int i = PlayerUnits.Count - 1; i >= 0; i--)
			{
				Unit Unit = PlayerUnits[i];
				Unit.OnPlayerTurnStart();
			}
			
			for (int i = EnemyUnits.Count - 1; i >= 0; i--)
			{
				Unit Unit = EnemyUnits[i];
				Unit.OnPlayerTurnStart();
			}

			// Incremented after the hooks run, so units see the previous turn number in
			// OnPlayerTurnStart.
			this.TurnNumber ++;
			SetState(GameState.WaitingForPlayer);
			
			// Decrement countdowns
			if (AirStrikeCountdown > 0) 
			{ 
				// A countdown of 1 set by DoAirsupply is back to 0 at the next player turn.
				AirStrikeCountdown --;
			}
			if (AirSupplyCountdown > 0) 
			{ 
				AirSupplyCountdown --;
			}
			
			// Update UI
			if (GameUI.InstanceExists)
			{
				GameUI.Instance.OnPlayerTurnStart();
			}

			// Remove intel that's past its expiry
            for (int i = IntelEvents.Count - 1; i >= 0; i--)
            {
                IntelEvent evt = IntelEvents[i];

                // An event expires when the current turn reaches its turn plus its duration: an
                // event from turn 4 lasting 3 turns is removed at the start of turn 7.
                if (evt.TurnNumber + evt.IntelDuration <= TurnNumber)
                {
                    IntelEvents.RemoveAt(i);
                }
            }

            if (RainController.InstanceExists)
            {
                RainController R = RainController.Instance;
                R.SetState(R.GetWeatherForTurn(this.TurnNumber));
            }

            if (TutorialState == TutorialState.EndTurn1)
            {
                AdvanceTutorial();
            }

            // Autosaves at the start of each player turn, after the turn number and the weather
            // have advanced.
            AutoSave();
		}
		
		/// <summary>
		/// Prepare for the enemy to take their turn
		/// </summary>
		public void StartEnemyTurn()
		{
			// Player units get their hook first. The enemy loop also counts NVA bases, each
			// costing NVABaseCost, so two bases at 250 are charged 500 in one SpendMoney call.
			for (int i = PlayerUnits.Count - 1; i >= 0; i--)
			{
				Unit Unit = PlayerUnits[i];
				Unit.OnEnemyTurnStart();
			}

		    int BasesToBuild = 0;
			for (int i = EnemyUnits.Count - 1; i >= 0; i--)
			{
				Unit Unit = EnemyUnits[i];
				Unit.OnEnemyTurnStart();

                if (Unit is NVABase)
                {
                    BasesToBuild++;
                }
			}

		    if (BasesToBuild > 0)
		    {
		        SpendMoney(NVABaseCost*BasesToBuild);
		    }

			for (int i = Villages.Count - 1; i >= 0; i--)
			{
				Village V = Villages[i];
				V.OnEnemyTurnStart();
			}
			
			//// Run AI turn
			if (!AIController.InstanceExists)
			{
				Debug.LogError("Trying to start enemy turn with no AI controller");
				EndEnemyTurn();
				return;
			}

            // While a tutorial is in progress DoAITurn is not called, and EndEnemyTurn runs at
            // once.
            if (TutorialState != TutorialState.Finished && TutorialState != TutorialState.None)
            {
                Debug.Log("Skipping enemy turn due to tutorial");
                EndEnemyTurn();
                return;
            }
			
			// The state is set before DoAITurn so that waits requested during the enemy turn are
			// not queued. The AI finishes the turn by calling EndEnemyTurn.
			SetState(GameState.EnemyTurn);
			AIController.Instance.DoAITurn();
		}
		
		/// <summary>
		/// Complete the enemy's turn. Called by NVA AI to signal end of AI turn
		/// </summary>
		public void EndEnemyTurn()
		{
			// Turn-end hooks run for player units, enemy units and villages before the end
			// conditions are checked.
			for (int i = PlayerUnits.Count - 1; i >= 0; i--)
			{
				Unit Unit = PlayerUnits[i];
				Unit.OnEnemyTurnEnd();
			}
			
			for (int i = EnemyUnits.Count - 1; i >= 0; i--)
			{
				Unit Unit = EnemyUnits[i];
				Unit.OnEnemyTurnEnd();
			}
			
			for (int i = Villages.Count - 1; i >= 0; i--)
			{
				Village V = Villages[i];
				V.OnEnemyTurnEnd();
			}
			
			// Check victory/defeat conditions
            if (GameData.Settings.AlternateDefeat && GameData.NegativePPTurns >= NegativePPForDefeat)
			{
				// The first matching condition ends the game: the negative-money defeat, then HM
				// mode reaching 65 or dropping under 35, then the Default turn limit. TurnNumber
				// has not yet advanced, so with a length of 45 the game ends after the enemy turn
				// that follows player turn 45.
				SetState(GameState.EndGame);
			}
            else if (GameData.Settings.VictoryMode == GameSettings.VictorySetting.HM && HeartsAndMinds >= 65)
            {
                SetState(GameState.EndGame);
            }
            else if (GameData.Settings.VictoryMode == GameSettings.VictorySetting.HM && HeartsAndMinds < 35)
            {
                SetState(GameState.EndGame);
            }
			else if (TurnNumber >= GameDuration && GameData.Settings.VictoryMode == GameSettings.VictorySetting.Default)
			{
				SetState(GameState.EndGame);
			}
			else
			{
				// Otherwise the next player turn starts and the CIA map opens on the enemies page;
				// without a camera controller, the last unit is reselected instead.
				StartPlayerTurn();
				if (GameUI.InstanceExists)
				{
					if (CameraController.InstanceExists)
					{
						CameraController.Instance.ToggleCIAMapMode(GameUI.Instance.ToggleCIAMap(true));
						GameUI.Instance.CIAMap.ShowPages(false, false, true, true);
					}
					else
					{
						GameUI.Instance.ReselectLastUnit();
					}
				}
			}
		}
		
		/// <summary>
		/// Spend cash when we pay for something
		/// </summary>
		/// <param name="MoneyToSpend">How much money to spend</param>
		public void SpendMoney(int MoneyToSpend)
		{
			// No floor is applied, so balances can go negative; EndPlayerTurn counts such turns
			// for the alternate defeat.
			Money -= MoneyToSpend;
			if (OnMoneyChanged != null)
			{
				OnMoneyChanged(Money, -MoneyToSpend);
			}
		}
		
		/// <summary>
		/// Check if we have enough money to afford a purchase
		/// </summary>
		public bool CanAfford(int Amount)
		{
			// Handle zero cost early for the engineer scale bar. Negative cost allowed
			if (Amount == 0) { return true; }
			
			// Otherwise a plain comparison: with 300 money, an amount of 300 is affordable and 301
			// is not. The zero case returns true even while Money is negative.
			return (Money >= Amount);
		}
		
		/// <summary>
		/// Increase our current cash
		/// </summary>
		/// <param name="MoneyToEarn">How much money to give us</param>
		public void AddMoney(int MoneyToEarn)
		{
			// Mirrors SpendMoney, reporting a positive change to OnMoneyChanged listeners.
			Money += MoneyToEarn;
			if (OnMoneyChanged != null)
			{
				OnMoneyChanged(Money, MoneyToEarn);
			}
		}
		
		/// <summary>
		/// Handle a new unit purchase from base
		/// </summary>
		/// <param name="UnitToBuy">Type of unit to spawn</param>
		public void PurchaseUnit(UnitPurchaseInfo UnitToBuy)
		{
			// Charges FinalCost rather than the base Cost used by random startup. The new unit
			// appears on the base tile and is selected only if it spawned idle.
			if (CanAfford(UnitToBuy.FinalCost))
			{
				SoundBank.PlaySound("UIClick", Vector3.zero);
				this.SpendMoney(UnitToBuy.FinalCost);
				Unit NewUnit = this.SpawnUnit(UnitToBuy.UnitType, this.USABase.ContainingTile.Position);
				// Select new unit always
				if (NewUnit.State == UnitState.Idle)
				{
					this.SelectObject(NewUnit);
				}

                // NumPurchased is written into the save per Units index by SaveGame.
                UnitToBuy.NumPurchased++;

                if (this.TutorialState == TutorialState.BuildInfantry &&
                    UnitToBuy.UnitType == SavableObjectType.Infantry)
                {
                    AdvanceTutorial();					
                }
			}
			else
			{
				// Without the game UI, a failed purchase gives no feedback.
				if (GameUI.InstanceExists)
				{
					GameUI.Instance.ShowInsufficientPPHint();
					VOQueue.EnqueueSound("VOInsufficientPPBuy");
				}
			}
		}
		
		/// <summary>
		/// Check if an interception should be performed on this unit if it's ours (or enemy)
		/// when it moves. Return true if interception occurs.
		/// </summary>
		public bool CheckForInterception(Unit Unit)
		{
			// For a player unit, enemies are asked in list order and the first interception wins:
			// the camera follows that enemy and autoplay is flagged to stop.
			USAUnit USAUnit = Unit as USAUnit;
			if (USAUnit != null && USAUnit.Active)
			{
				foreach (EnemyUnit EnemyUnit in EnemyUnits)
				{
					if (EnemyUnit.CheckForInterception(USAUnit))
					{
						// Track the attack instead
						if (CameraController.InstanceExists)
						{
							CameraController.Instance.TrackUnit(EnemyUnit);
						}
						
						// If autoplaying, interrupt
						if (State == GameState.WaitingForAutoplay)
						{
							InterruptAutoplay = true;
						}
						
						return true;
					}
				}
			}
			
			EnemyUnit HostileUnit = Unit as EnemyUnit;
			if (HostileUnit != null)
			{
				//// If we haven't detected it, see if we CAN
				HostileUnit.CheckDetected();

				// Only allow unit to outmanoeuvre us if we can see it
				if (HostileUnit.Active && HostileUnit.Visible)
				{
					foreach (USAUnit PlayerUnit in PlayerUnits)
					{
						if (PlayerUnit.CheckForAmbush(HostileUnit))
						{
							// Focus camera on ambush
							if (CameraController.InstanceExists)
							{
								CameraController.Instance.TrackUnit(PlayerUnit);
							}
							
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Queue a unit to do something we need to wait for, so game controller doesn't continue
		/// until it's done
		/// </summary>
		public void WaitForUnit(Unit Unit)
		{
			// Done't do this during enemy turns
			if (State != GameState.EnemyTurn)
			{
				// The list may hold the same unit more than once; Update removes every entry once
				// it is null, idle or dying. During autoplay the state is left as it is, so Update
				// keeps running the autoplay branch.
				WaitingUnits.Add(Unit);
				
				if (State != GameState.WaitingForAutoplay)
				{
					SetState(GameState.WaitingForUnits);
				}
			}
		}

        public void BuildUSFireBase(MapTile Tile)
        {
            // An occupied tile or an existing firebase stops the build before anything is spawned.
            if (Tile.ContainedBuilding != null)
            {
                Debug.LogError("Trying to build a firebase on a tile where there is already a building");
                return;
            }
            
            if (FireBase != null)
            {
                Debug.LogError("Trying to build a firebase but we already have one.");
                return;
            }
            
            // A prefab of the wrong type is destroyed, and the method returns without placing
            // anything.
            SavableObject NewObject = SavablePrefabManager.Instance.SpawnNewPrefab(SavableObjectType.USAFirebase);
            FireBase = NewObject as USAFirebase;
            if (FireBase == null)
            {
                Debug.Log("Trying to spawn firebase, but the prefab we got isn't a USAFirebase type");
                Destroy(NewObject);
                return;
            }
            FireBase.OnSpawn(Tile);
            FireBase.transform.parent = this.transform;
            
            if (GameUI.InstanceExists)
            {
                GameUI.Instance.UpdateUIButtons();
            }

			MapManager M = MapManager.Instance;
			// The jungle overlay is redrawn on the tile and its ring of neighbours.
			M.UpdateOverlayLayer(OverlayType.Jungle, Tile.Position.GetUsAndNeighbours(), true);
			
			// Build road if not on one and near a road
			if (!Tile.Overlays[(int)OverlayType.Road].OverlayActive)
			{
				// A road is laid only when some playable neighbour already has road; BuildRoad
				// then also roads any neighbouring building.
				foreach (PointyHexPoint Neighbour in Tile.Position.GetNeighbors())
				{
					if (!M.IsPointOnPlayableMap(Neighbour)) { continue; }
					if (M.Grid[Neighbour].Overlays[(int)OverlayType.Road].OverlayActive)
					{
						this.BuildRoad(Tile);
						break;
					}
				}

			}
        }

        /// <summary>
        /// Same placement steps as the firebase, but with no limit on count. The new base joins
        /// ForwardBases, so it is saved and acts as a fog-of-war detector.
        /// </summary>
        public void BuildUSForwardBase(MapTile Tile)
        {
            if (Tile.ContainedBuilding != null)
            {
                Debug.LogError("Trying to build a firebase on a tile where there is already a building");
                return;
            }

            SavableObject NewObject = SavablePrefabManager.Instance.SpawnNewPrefab(SavableObjectType.USAForwardBase);
            USATargetableBuilding USAForwardBase = NewObject as USATargetableBuilding;
            if (USAForwardBase == null)
            {
                Debug.Log("Trying to spawn forward base, but the prefab we got isn't a USATargetableBuilding type");
                Destroy(NewObject);
                return;
            }
            USAForwardBase.OnSpawn(Tile);
            USAForwardBase.transform.parent = this.transform;
            ForwardBases.Add(USAForwardBase);

			MapManager M = MapManager.Instance;
			M.UpdateOverlayLayer(OverlayType.Jungle, Tile.Position.GetUsAndNeighbours(), true);
			
			// Build road if not on one and near a road
			if (!Tile.Overlays[(int)OverlayType.Road].OverlayActive)
			{
				foreach (PointyHexPoint Neighbour in Tile.Position.GetNeighbors())
				{
					if (!M.IsPointOnPlayableMap(Neighbour)) { continue; }
					if (M.Grid[Neighbour].Overlays[(int)OverlayType.Road].OverlayActive)
					{
						this.BuildRoad(Tile);
						break;
					}
				}
			}
        }

		public void BuildRoad(MapTile Tile)
		{
			// A tile that already has road is refused with an error.
			if (Tile.Overlays[(int)OverlayType.Road].OverlayActive)
			{
				Debug.LogError("Trying to build a road on a tile where there is already one");
				return;
			}
			
			MapManager Manager = MapManager.Instance;
			Manager.SetPointIsRoad(Tile.Position);
			
			// Get all affected tiles for the cleared overlay
			PointList<PointyHexPoint> ModifiedTiles = new PointList<PointyHexPoint>(Tile.Position.GetUsAndNeighbours());
			// Neighbouring tiles that hold a building become road as well, and their neighbours
			// are added to the redraw list, deduplicated with Contains.
			foreach (PointyHexPoint Neighbour in Tile.Position.GetNeighbors())
			{
				if (Manager.IsPointOnPlayableMap(Neighbour))
				{
					MapTile NeighbourTile = Manager.Grid[Neighbour];
					if (NeighbourTile.ContainedBuilding != null)
					{
						Manager.SetPointIsRoad(Neighbour);
						foreach (PointyHexPoint Pt in Neighbour.GetNeighbors())
						{
							if (!ModifiedTiles.Contains(Pt))
							{
								ModifiedTiles.Add(Pt);
							}
						}
					}
				}
			}
			
			// Only the collected tiles are redrawn, not the whole road layer.
			Manager.UpdateOverlayLayer(OverlayType.Road, ModifiedTiles, true);
		}
		
		/// <summary>
		/// When we purchase help from our allies, search for enemy units (possibly non-visible)
		/// within the village intelligence radius of the given point and give the player
		/// intelligence on one of them, filtered by the kind of intelligence requested.
		/// </summary>
		public void GetIntelligence(PointyHexPoint Center, IntelligenceType IntelligenceType)
		{
			// Dist > 0 excludes enemies on the centre tile itself. Village intel takes Unit-class
			// enemies of either faction, VC intel adds mines but keeps only Vietcong, and NVA
			// intel keeps only NVA Unit-class enemies.
			List<EnemyUnit> Targets = new List<EnemyUnit>();
            int VISR = this.VillageIntelligenceRadius;
			
			switch(IntelligenceType)
			{
				case IntelligenceType.Village:
					for (int i = 0; i < EnemyUnits.Count; i++)
					{
						EnemyUnit Unit = EnemyUnits[i];
						int Dist = Unit.ContainingTile.Position.DistanceFrom(Center);
					
						if (Dist <= VISR && Dist > 0 && Unit.ObjectClass == TileObjectClass.Unit)
						{
							Targets.Add(Unit);
						}
					}
					
                    // The tutorial advances on a village request whether or not a target is found.
                    if (TutorialState == TutorialState.GatherIntel)
                    {
                        AdvanceTutorial();
                    }
					break;
				case IntelligenceType.VC:
					for (int i = 0; i < EnemyUnits.Count; i++)
					{
						EnemyUnit Unit = EnemyUnits[i];
						int Dist = Unit.ContainingTile.Position.DistanceFrom(Center);
					
						if (Dist <= VISR && Dist > 0)
						{
							if (Unit.ObjectClass == TileObjectClass.Unit || Unit.ObjectClass == TileObjectClass.Mine)
	                        {
	                            if (Unit.SubFaction == SubFaction.Vietcong)
	                            {
	                                Targets.Add(Unit);
	                            }
							}
						}
					}
					break;
				case IntelligenceType.NVA:
					for (int i = 0; i < EnemyUnits.Count; i++)
					{
						EnemyUnit Unit = EnemyUnits[i];
						int Dist = Unit.ContainingTile.Position.DistanceFrom(Center);
					
						if (Dist <= VISR && Dist > 0 && Unit.ObjectClass == TileObjectClass.Unit && Unit.SubFaction == SubFaction.NVA)
						{
							Targets.Add(Unit);
						}
					}
					break;
			}
			
			// One target is chosen uniformly and marked detected; with none in range, the no-intel
			// voice line plays instead.
			if (Targets.Count > 0)
			{
				//// Provide intelligence on a random available unit
				EnemyUnit Target = Targets[Random.Range(0, Targets.Count)];
				Target.OnDetect(true);
				Debug.Log("Providing intelligence: " + Target);

				if (!string.IsNullOrEmpty(Target.IntelSound))
				{
					VOQueue.EnqueueSound(Target.IntelSound);
				}
			}
			else
			{
				VOQueue.EnqueueSound("VONoIntel");
			}
		}

		public void DoAirstrike(MapTile Tile)
		{
            // The cooldown depends on achievement rank when achievements exist, and otherwise uses
            // the first entry. Cost and cooldown apply even when no Phantom is assigned.
            if (Achievements.InstanceExists)
            {
                int Rank = Achievements.Instance[Achievements.Rank].Level;
                this.AirStrikeCountdown = AirStrikeMaxCooldown[Mathf.Min(Rank, AirStrikeMaxCooldown.Length - 1)];
            }
            else
            {
                this.AirStrikeCountdown = AirStrikeMaxCooldown[0];
            }
			this.SpendMoney(GameController.Instance.AirstrikeCost);
			if (Phantom != null) { Phantom.Airstrike(Tile.transform.position); }
		}

		/// <summary>
		/// Sets the flat supply cooldown and charges the resupply cost.
		/// </summary>
		public void DoAirsupply()
		{
			this.AirSupplyCountdown = AirSupplyMaxCooldown;
			this.SpendMoney(GameController.Instance.AirResupplyCost);
		}

		/// <summary>
		/// Select an object and update game controller
		/// </summary>
		/// <param name="ObjectToSelect">Object to select.</param>
		public void SelectObject(ISelectable ObjectToSelect)
		{
            // Selection needs the game UI and an object whose CanSelect is true. Either way, the
            // mission list is rebuilt afterwards.
            if (GameUI.InstanceExists && ObjectToSelect != null && ObjectToSelect.CanSelect)
			{
                PopupOptions Options = this.DoSelectObject(ObjectToSelect);
                if (TutorialState != TutorialState.None && TutorialState != TutorialState.Finished)
                {
                    // During the tutorial, the object's popup options are intersected with the set
                    // allowed for the current step.
                    Options &= GetTutorialActionFilters();
                }

                GameUI.Instance.OnSelection(ObjectToSelect, Options);
                
				if (SelectionCircle != null)
				{
					Unit Unit = ObjectToSelect as Unit;
					if (Unit != null)
					{
						SelectionCircle.gameObject.SetActive(true);
						SelectionCircle.transform.position = Unit.transform.position;
						// The circle is lifted 0.02 units above the unit's position.
						SelectionCircle.transform.Translate(0, 0.02f, 0);
					}
				}
			}
			UpdateMissionUnits();
		}
		
		/// <summary>
		/// Hover an object, turning off the highlight on the previously hovered one
		/// </summary>
		/// <param name="ObjectToHover">Object to hover, or null for none.</param>
		public void HoverObject(ISelectable ObjectToHover)
		{
			// Only one object keeps the hover highlight: switching targets turns the old one off
			// first. Hovering the same object again calls OnHover again without OnHoverOff.
			if (ObjectToHover != null)
			{
				// If we are hovering a different thing now, turn off highlight on other thing
				if (HoveredObject != ObjectToHover && HoveredObject != null)
				{
					HoveredObject.OnHoverOff();
				}
				HoveredObject = ObjectToHover;
				HoveredObject.OnHover();
			}
			else
			{
				// Otherwise, if we're going nowhere, turn off highlight on old thing
				if (HoveredObject != null)
				{
					HoveredObject.OnHoverOff();
				}
				HoveredObject = null;
			}
		}
		
		/// <summary>
		/// Remove the current selected object
		/// </summary>
		public void DeselectObject()
		{
			// Camera tracking stops even when nothing is selected, and the mission list is rebuilt
			// either way.
			if (CameraController.InstanceExists && CameraController.Instance.TrackingUnit != null)
			{
				CameraController.Instance.StopTracking();
			}
			
			if (SelectedObject != null)
			{
				SelectedObject.OnDeselect();
				GameUI.Instance.HidePopup();
				GameUI.Instance.OnDeselect();
                UpdateBuildingVisibility(null);
			}
			
			SelectedObject = null;
			if (SelectionCircle != null)
			{
				SelectionCircle.gameObject.SetActive(false);
			}
			
			UpdateMissionUnits();
		}

		/// <summary>
		/// Get the USAUnit at the current mouse position, or null
		/// </summary>
		/// <returns>The unit by ray.</returns>
		/// <param name="PointerRay">The ray to use to retrieve what is under, if anything</param>
		public TileObject GetTileObjectByRay(Ray PointerRay)
		{
			// Physics.Raycast reports the nearest hit on ObjectMask. A collider without a
			// TileObject component yields null, which the input handlers treat as a miss and fall
			// back to the floor plane.
			TileObject UnitUnderMouse = null;
			
			RaycastHit Hit;
			if (Physics.Raycast(PointerRay, out Hit, Mathf.Infinity, ObjectMask))
			{
				UnitUnderMouse = Hit.collider.GetComponent<TileObject>();
			}
			return UnitUnderMouse;
		}
		
		/// <summary>
		/// Get the map tile at the current mouse position, or null (unlike GetObjectByRay, which
		/// returns an object)
		/// </summary>
		/// <returns>The tile by ray.</returns>
		/// <param name="PointerRay">The ray to use when determining by ray position</param>
		public MapTile GetTileByRay(Ray PointerRay)
		{
			if (!MapManager.InstanceExists)
			{
				Debug.LogError("No MapManager. Cannot get tiles");
				return null;
			}
			
			float distance;
		
			// The floor plane passes through the origin with an upward normal, so this finds where
			// the ray meets height zero. A ray parallel to the plane or pointing away from it
			// gives no tile.
			if (FloorPlane.Raycast(PointerRay, out distance))
			{
				// Handle click logic, including map checks
                PointyHexPoint pointerWorldPoint = MapManager.Instance.Map[PointerRay.GetPoint(distance)];
		
				// Hex points outside the playable area return null, as if the tap missed the map.
				if (MapManager.Instance.IsPointOnPlayableMap(pointerWorldPoint))
				{
					return MapManager.Instance.Grid[pointerWorldPoint];
				}
			}
			return null;
		}
        

		/// <summary>
		/// Spawn a new unit of the specified type of base
		/// </summary>
		public Unit SpawnUnit(SavableObjectType UnitToSpawn, PointyHexPoint StartPosition)
		{
			// Returns null when either manager is missing or when the prefab is not a Unit.
			if (!MapManager.InstanceExists)
			{
				Debug.LogError("Trying to spawn units without a map");
				return null;
			}
			
			if (!SavablePrefabManager.InstanceExists)
			{
				Debug.LogError("Trying to spawn objects without a savable prefab manager");
				return null;
			}
			
			//// Add the unit to our main list. All other script should only deal with the
			//// player or enemy list
			SavableObject NewObject = SavablePrefabManager.Instance.SpawnNewPrefab(UnitToSpawn);
			Unit NewUnit = NewObject as Unit;
			
			if (NewUnit == null)
			{
				Debug.Log("Spawning " + UnitToSpawn + " as a unit, but it's not a Unit type");
				Destroy(NewObject);
				return null;
			}
			
			// OnSpawn receives the tile first, so the unit has a position before fog is recomputed
			// around it.
			NewUnit.OnSpawn(MapManager.Instance.Grid[StartPosition]);
            
            USAUnit PlayerUnit = NewUnit as USAUnit;
			if (PlayerUnit != null)
			{
                // Only player units clear fog on spawn; enemy units are just added to their list.
                PlayerUnits.Add(PlayerUnit);
				UpdateFogOfWar(PlayerUnit);
            }
			else
			{
				EnemyUnit EnemyUnit = NewUnit as EnemyUnit;
				if (EnemyUnit != null)
				{
					EnemyUnits.Add(EnemyUnit);
				}
			}
			
			// Parented under the controller, like every other spawned or loaded object.
			NewUnit.transform.parent = this.transform;
			return NewUnit;
		}
		
		
		/// <summary>
		/// When a tile object is destroyed, React to that situation here
		/// </summary>
		/// <param name="TileObject">USAUnit that was destroyed</param>
		public void OnTileObjectDestroyed(TileObject TileObject)
		{
			// Deselection comes first, so the UI releases the object before it leaves the lists.
			if (TileObject == SelectedObject) { this.DeselectObject(); }
			
			if (TileObject is USATransportHelicopter && PlayerStats.InstanceExists)
			{
				PlayerStats.Instance.ModifyLocalValue(LocalStatType.HelicoptersLost, 1);
			}

			USAUnit PlayerUnit = TileObject as USAUnit;
			if (PlayerUnit != null)
            {
                UpdateBuildingVisibility(null);
                // Removed before the fog update, so the area around the lost unit is recomputed
                // without it as a detector.
                PlayerUnits.Remove(PlayerUnit);
				
				//// Update fog of war
				this.UpdateFogOfWar(PlayerUnit);
			}
			else
			{
				EnemyUnit HostileUnit = TileObject as EnemyUnit;
				if (HostileUnit != null)
				{
					EnemyUnits.Remove(HostileUnit);

					// Intel still current when the enemy is destroyed is kept as an IntelEvent.
					// Detected on turn 5 for 3 turns and destroyed on turn 7 gives 8 > 7, so an
					// event is kept, and StartPlayerTurn drops it at turn 8.
					if (HostileUnit.LastDetectedTurnNumber + HostileUnit.IntelDuration > TurnNumber)
					{
		                IntelEvent evt = new IntelEvent
					    {
					        EventType = HostileUnit.IntelligenceEventType,
					        IntelDuration = HostileUnit.IntelDuration,
					        TurnNumber = HostileUnit.LastDetectedTurnNumber,
					        Position = HostileUnit.LastDetectedPosition 
					    };

					    IntelEvents.Add(evt);
					}
				}
                else
                {
                    USATargetableBuilding ForwardBase = TileObject as USATargetableBuilding;
                    if (ForwardBase != null)
                    {
                        // IndexOf and RemoveAt remove only the first matching entry.
                        int Index = ForwardBases.IndexOf(ForwardBase);
                        if (Index >= 0)
                        {
                            ForwardBases.RemoveAt(Index);
                        }

						foreach (Village v in Villages)
						{
							// Integer Random.Range excludes its maximum, so each village loses
							// between 5 and 10 points.
							int Amount = UnityEngine.Random.Range(-10, -4);
							v.ModifyHeartsAndMinds(Amount);
						}
                    }
                }
			}
		}

		/// <summary>
		/// Affect the hearts and minds of the closest village to the specified position
		/// </summary>
		/// <param name="Position">Position around which to haze influence</param>
		/// <param name="Amount">Amount to affect by</param>
		public void AffectHeartsAndMindsOfNearestVillage(PointyHexPoint Position, int Amount)
		{
			// The signed amount goes to the single village that GetNearestVillage returns.
			Village V = this.GetNearestVillage(Position);
			V.ModifyHeartsAndMinds(Amount);
		}
		
		/// <summary>
		/// Get a range of enemy targets near the specified unit
		/// </summary>
		/// <param name="Unit">Unit round which to check for enemies</param>
		/// <param name="Range">Range within which to check</param>
		public IEnumerable<Unit> GetEnemiesInRange(Unit Unit, int Range)
		{
			// This shouldn't ever fail
			if (Unit.ContainingTile != null)
			{
				// Lazy iterator: allies get enemy units, any other faction gets player units, each
				// within Range inclusive by hex distance. Nothing runs until the result is
				// enumerated, and the lists are read at that point.
				if (Unit.Faction == Faction.Ally)
				{
					foreach (Unit enemyUnit in EnemyUnits)
					{
						if (enemyUnit.ContainingTile != null)
						{
							if (enemyUnit.ContainingTile.Position.DistanceFrom(Unit.ContainingTile.Position) <= Range)
							{
								yield return enemyUnit;
							}
						}
					}
				}
				else
				{
					foreach (Unit playerUnit in PlayerUnits)
					{
						if (playerUnit.ContainingTile != null)
						{
							if (playerUnit.ContainingTile.Position.DistanceFrom(Unit.ContainingTile.Position) <= Range)
							{
								yield return playerUnit;
							}
						}
					}
				}
			}
		}

		public void OnUnitKilled(Unit Unit)
		{
			// The village nearest the dead unit takes the local effect.
			Village V = this.GetNearestVillage(Unit.ContainingTile.Position);
			
			// Only APPLIES hearts and minds to player units for a kill
			USAUnit USAUnit = Unit as USAUnit;
			if (USAUnit != null)
			{
				// Losing a player unit costs that village 5 to 10 points, and a helicopter costs
				// another 2 to 5, since integer Random.Range excludes its maximum.
				int Amount = UnityEngine.Random.Range(-10, -4);
				V.ModifyHeartsAndMinds(Amount);
				
				if (USAUnit.ObjectClass == TileObjectClass.Helicopter)
				{
					int AmountToChange = UnityEngine.Random.Range(-5, -1);
					V.ModifyHeartsAndMinds(AmountToChange);
				}
				
				if (USAUnit.UnitLossPenalty > 0)
				{
					this.SpendMoney(USAUnit.UnitLossPenalty);
				}
				
				//// We killed a unit, so now check enemy detection again
				this.UpdateEnemyDetection();
			}
			
			EnemyUnit HostileUnit = Unit as EnemyUnit;
			if (HostileUnit != null)
			{
				// Give us a bonus for killing enemy unit
				this.AddMoney(this.EnemyUnitCashBonus);
				
				// Enemy kills add 5 to 10 points scaled by the unit's modifier and truncated: a
				// roll of 7 with modifier 1.5 gives 10. Province-wide units roll separately for
				// every village; other units affect only the nearest one.
				if (HostileUnit.DestructionAffectsProvinceHM)
                {
                    foreach (Village v in this.Villages)
                    {
                        int Amount = (int)(UnityEngine.Random.Range(5, 11) * HostileUnit.HeartsAndMindsModifier);
                        v.ModifyHeartsAndMinds(Amount);
                    }
                }
                else
				{
					int Amount = (int)(UnityEngine.Random.Range(5, 11) * HostileUnit.HeartsAndMindsModifier);
					V.ModifyHeartsAndMinds(Amount);
				}

                // Kills are split by subfaction, and anything not NVA counts as Vietcong. The
                // global stat call passes whether the AI is Easy.
                if (HostileUnit.SubFaction == SubFaction.NVA)
                {
                    NVAKills++;
                    if (PlayerStats.InstanceExists)
                    {
                        PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.NVAKills, 1, AIDifficulty == GameSettings.AISetting.Easy);
                    }
                }
                else
                {
                    VietcongKills++;
                    if (PlayerStats.InstanceExists)
                    {
                        PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.VCKills, 1, AIDifficulty == GameSettings.AISetting.Easy);
                    }
                }
			}
		}
		
		/// <summary>
		/// Return the nearest village to the specified hex position
		/// </summary>
		/// <returns>The nearest village.</returns>
		/// <param name="MapPoint">Point we want to know the nearest village to</param>
		public Village GetNearestVillage(PointyHexPoint MapPoint)
		{
			// Only a strictly shorter distance replaces the best, so the earlier village in the
			// list wins ties. With no villages the result is null.
			int ShortestDist = int.MaxValue;
			Village ClosestVillage = null;
				
			foreach (Village V in Villages)
			{
				int Magnitude = (V.ContainingTile.Position - MapPoint).Magnitude();
				if (Magnitude < ShortestDist)
				{
					ShortestDist = Magnitude;
					ClosestVillage = V;
				}
			}

			return ClosestVillage;
		}
		
		/// <summary>
		/// Get the cost of purchasing a unit ina programmer friendly way (which admittedly
		/// is more verbose to type) than looping all the time
		/// </summary>
		/// <param name="UnitType">The unit type to query</param>
		public int GetUnitCost(SavableObjectType UnitType)
		{
			// The first entry for the type wins, and types missing from Units cost 0.
			foreach (UnitPurchaseInfo Unit in Units)
			{
                if (Unit.UnitType == UnitType)
                {
                    return Unit.FinalCost;
                }			
			}
			
			return 0;
		}

		/// <summary>
		/// Base Cost, which random startup refunds and charges, as opposed to the FinalCost charged
		/// by PurchaseUnit.
		/// </summary>
		public int GetUnitBaseCost(SavableObjectType UnitType)
        {
            foreach (UnitPurchaseInfo Unit in Units)
            {
                if (Unit.UnitType == UnitType)
                {
                    return Unit.Cost;
                }
            }

            return 0;
        }
		
		/// <summary>
		/// Update whether any of the enemy units are detectable.
        /// ALWAYS update this when an enemy unit's detectability or the distance between it
        /// and a friendly unit changes
		/// </summary>
		public void UpdateEnemyDetection()
		{
			// Each enemy re-checks its detection. OnUnitMove and OnUnitKilled call this for player
			// units.
			foreach (EnemyUnit HostileUnit in EnemyUnits)
			{
				HostileUnit.ConfirmDetection();
			}
		}
		
		/// <summary>
		/// Register a game event at the specified hex point. This shows up to the player the
		/// next time they scan in the CIA map, or in the minimap view.
		/// </summary>
		/// <param name="HexPos">Location of the event</param>
		/// <param name="EventType">Type of event that occurred here</param>
		public void RegisterContactEvent(PointyHexPoint HexPos, IntelligenceEventType EventType)
		{
            // None events are dropped silently; off-map points are logged and dropped.
            if (EventType == IntelligenceEventType.None) { return; }

			if (!MapManager.InstanceExists)
			{
				Debug.LogError("Cannot save game event without map manager");
				return;
			}

			MapManager M = MapManager.Instance;
			if (M.IsPointOnPlayableMap(HexPos))
			{
				MapTile Tile = M.Grid[HexPos];
				Tile.RegisterContactEvent(EventType);
			}
			else
			{
				Debug.LogError("Event point is not on the playable game map");
			}			
		}

		/// <summary>
		/// A different current selection is deselected first. Reselecting the same object skips
		/// OnDeselect but calls OnSelect again.
		/// </summary>
		private PopupOptions DoSelectObject(ISelectable ObjectToSelect)
		{
            if (SelectedObject != null && ObjectToSelect != SelectedObject)
			{
				DeselectObject();
			}
			
			ObjectToSelect.OnSelect();
			SelectedObject = ObjectToSelect;
			
			return ObjectToSelect.GetSelectionUI();
		}
		
		/// <summary>
		/// Update game controller state
		/// </summary>
		private void SetState(GameState NewState)
		{
			// Entering WaitingForPlayer refreshes the mission list and shows the end-turn hint;
			// entering EndGame scores the result below.
			State = NewState;
			if (NewState == GameState.WaitingForPlayer)
			{
				UpdateMissionUnits();
                if (GameUI.InstanceExists)
                {
                    GameUI.Instance.ShowEndTurnHint();
                }
			}
			
			if (NewState == GameState.EndGame)
			{
				switch(GameData.Settings.VictoryMode)
				{
					case GameSettings.VictorySetting.Default:
						// In Default mode, 55 is a victory but not decisive, 60 or more is
						// decisive, and under 50 is neither.
						EndGameState.Decisive = HeartsAndMinds >= 60;
						EndGameState.Victory = HeartsAndMinds >= 50;
						break;
					case GameSettings.VictorySetting.HM:
						EndGameState.Victory = HeartsAndMinds >= 65;
						// In HM mode the game ends early once the average reaches 65 or falls
						// below 35, so Victory follows the same 65 threshold. A victory is
						// decisive when it came by turn 45.
						EndGameState.Decisive = EndGameState.Victory && TurnNumber <= 45;
						break;
				}
				
                // The negative-money defeat overrides either mode's result.
                if (GameData.Settings.AlternateDefeat && 
                    GameData.NegativePPTurns >= NegativePPForDefeat)
				{
					EndGameState.Victory = false;
					EndGameState.Decisive = false;
				}

                // Custom-mode games and tutorials still count toward stats and rank, but they do
                // not reach the achievement checks below.
                bool AchievementsAllowed = TutorialState == TutorialState.None && GameData.Settings.Mode != GameSettings.GameMode.Custom;

				if (PlayerStats.InstanceExists)
				{
					bool HardMode = AIDifficulty == GameSettings.AISetting.Hard;
					// Global stats are kept per difficulty via the HardMode flag. A loss resets
					// the victory streak, and any result that is not decisive resets the decisive
					// streak.
					PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.GamesCompleted, 1, HardMode);
					if (EndGameState.Victory)
					{
						PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.GameVictories, 1, HardMode);
						PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.ConsecutiveVictories, 1, HardMode);
					}
					else
					{
						PlayerStats.Instance.SetGlobalValue(GlobalStatType.ConsecutiveVictories, 0, HardMode);
					}
					if (EndGameState.Decisive)
					{
						PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.DecisiveVictories, 1, HardMode);
						PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.ConsecutiveDecisiveVictories, 1, HardMode);
					}
					else
					{
						PlayerStats.Instance.SetGlobalValue(GlobalStatType.ConsecutiveDecisiveVictories, 0, HardMode);
					}
					
					// NVA 20 and VC 30 kills with 15 casualties give 35; an average of 62 adds 6;
					// victory adds 10 for 51; and Easy AI halves that to 25. Only a positive
					// result is added.
					int Rank = Mathf.Max(0, NVAKills + VietcongKills - USCasualties);
					int RankBonus = Rank + (int)(HeartsAndMinds * 0.1f);
					if (EndGameState.Victory) { RankBonus += 10; }
					if (AIDifficulty == GameSettings.AISetting.Easy) { RankBonus /= 2; }
					
					if (RankBonus > 0)
					{
						PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.Rank, RankBonus, false);
					}
                    
                    // Check achievements
                    if (Achievements.InstanceExists && AchievementsAllowed)
                    {
                        Achievements Achieve = Achievements.Instance;
						// The MaxValue of the low and high streak stats gates two medals: at least
						// one low turn in a decisive Hard win, and at least one high turn in a
						// game that was not won.
						int MaxLowHMTurns = PlayerStats.Instance.LocalStats.Stat[(int)LocalStatType.LowHMTurns].MaxValue;
						int MaxHighHMTurns = PlayerStats.Instance.LocalStats.Stat[(int)LocalStatType.HighHMTurns].MaxValue;
                        // Check medal of honour
						if (MaxLowHMTurns >= 1 && EndGameState.Decisive && AIDifficulty == GameSettings.AISetting.Hard)
                        {
							Achieve[Achievements.MoH].FireSwitch();
                        }
						
						// Check POW medal
						if (MaxHighHMTurns >= 1 && !EndGameState.Victory)
						{
							
							Achieve[Achievements.POWM].FireSwitch();
						}
						
						// Check distinguished service cross
                        if ((NVAKills + VietcongKills) > 100 && AIDifficulty == GameSettings.AISetting.Hard)
                        {
                            Achieve[Achievements.DSC].FireSwitch();
                        }
						
						// Check silver star
						if ((NVAKills > 50 || VietcongKills > 50) && AIDifficulty == GameSettings.AISetting.Hard)
                        {
                            Achieve[Achievements.SS].FireSwitch();
                        }

                        // Check air assault. 4 hueys, chinook, gunshipe
                        int NumInfantry = 0;
                        // Counts units still in PlayerUnits at the end by saved type. The counts
                        // feed the AirAssault, DrillInstructor and GeneralStaff checks, and three
                        // forward bases fire Pathfinder.
                        int NumMechs = 0;
                        int NumArty = 0;
                        int NumArmour = 0;
                        int NumGunship = 0;
                        int NumHueys = 0;
                        int NumChinook = 0;
                        int NumARVN = 0;
                        for (int i = 0; i < PlayerUnits.Count; i++)
                        {
                            switch (PlayerUnits[i].SaveData.ObjectType)
                            {
                                case SavableObjectType.Infantry: NumInfantry++; break;
                                case SavableObjectType.MechInfantry: NumMechs++; break;
                                case SavableObjectType.Artillery: NumArty ++; break;
                                case SavableObjectType.Armour: NumArmour ++; break;
                                case SavableObjectType.Gunship: NumGunship ++; break;
                                case SavableObjectType.Huey: NumHueys ++; break;
                                case SavableObjectType.Chinook: NumChinook ++; break;
                                case SavableObjectType.ARVNUnit: NumARVN ++; break;
                            }
                        }

                        if (NumHueys >= 4 && NumChinook >= 1 && NumGunship >= 1)
                        {
                            Achievements.Instance[Achievements.AirAssault].FireSwitch();
                        }

                        if (NumARVN >= 6)
                        {
                            Achievements.Instance[Achievements.DrillInstructor].FireSwitch();
                        }

                        if (NumInfantry >= 6 && 
                            NumMechs >= 2 && 
                            NumArty >= 2 && 
                            NumArmour >= 1 &&
                            NumGunship >= 1)
                        {
                            Achievements.Instance[Achievements.GeneralStaff].FireSwitch();
                        }

                        if (ForwardBases.Count >= 3)
                        {
                            Achievements.Instance[Achievements.Pathfinder].FireSwitch();
                        }
                    }

					// Global data is saved immediately after scoring.
					PlayerStats.Instance.SaveGlobalData();
				}
			}
		}
		
		/// <summary>
		/// Check if any units that we know can act, have any missions in their mission queue
		/// and update our listing of them
		/// </summary>
		private void UpdateMissionUnits()
		{
			// Rebuilt from scratch on each call. A unit qualifies only if it can act this turn, is
			// active, is not dying, and has a current mission that can continue.
			if (MissionUnits == null)
			{
                MissionUnits = new List<USAUnit>();
			}
			else
			{
				MissionUnits.Clear();
			}
			
			for (int i = 0; i < PlayerUnits.Count; i++)
			{
				USAUnit Unit = PlayerUnits[i];
				if (Unit.CanActThisTurn() && Unit.Active && Unit.CurrentMission != null && Unit.CurrentMission.CanContinue() && Unit.State != UnitState.Dying)
				{				
					MissionUnits.Add(Unit);
				}
			}
		}
		
		/// <summary>
		/// Continue carrying out the autoplay on missions until player chooses for it to stop.
		/// called when we press the end turn/resume missions button, and after each time a unit 
		/// returns if autoplaying
		/// </summary>
		private void ContinueAutoplay()
		{
			// The previously autoplayed unit is taken and its slot cleared before any branch, so
			// each call handles at most one finished unit.
			Unit LastUnit = AutoplayingUnit;
			AutoplayingUnit = null;

            // If we were interrupted, stop missions and immediately take control if appropriate
            if (InterruptAutoplay)
			{
                InterruptAutoplay = false;

				SetState(GameState.WaitingForPlayer);

				// After an interrupt, the last unit is selected only if it can still act and is
				// idle.
				if (LastUnit != null && LastUnit.CanActThisTurn() && LastUnit.Active && LastUnit.State == UnitState.Idle)
				{
					SelectObject(LastUnit);
				}
				return;
			}

			// If we had a unit, but it didn't complete its mission OR got new orders, let the player select it
			if (LastUnit != null && LastUnit.CanActThisTurn() && LastUnit.Active && LastUnit.CurrentMission == null && LastUnit.State == UnitState.Idle)
			{
				SetState(GameState.WaitingForPlayer);
				SelectObject(LastUnit);
				return;
			}
			
			UpdateMissionUnits();
			
			if (MissionUnits.Count > 0)
			{
				// Takes the last unit in the rebuilt list, selects it, points the camera at it and
				// resumes its mission. AutoplayTimer then delays the next step by AutoplayWaitTime
				// once no units are being waited on.
				int Index = MissionUnits.Count - 1;
				AutoplayingUnit = MissionUnits[Index];
				MissionUnits.RemoveAt(Index);
				
				SelectObject(AutoplayingUnit);
				
				if (CameraController.InstanceExists)
				{
					CameraController.Instance.TrackUnit(AutoplayingUnit);
				}
				
				AutoplayingUnit.ResumeMission();
				
				if (GameUI.InstanceExists)
				{
					GameUI UI = GameUI.Instance;
					UI.HidePopup();
					UI.OnStartActing();
				}
				
				AutoplayTimer = AutoplayWaitTime;
			}
			else
			{
				// With no missions left, control returns to the player. The selection is kept only
				// for non-units or for units with moves left, the same rule Update applies after
				// waits.
				SetState(GameState.WaitingForPlayer);
				if (SelectedObject != null)
				{
					Unit Unit = SelectedObject as Unit;
					if (Unit == null || Unit.MovesLeft > 0)
					{
						this.SelectObject(SelectedObject);
					}
					else
					{
						this.DeselectObject();
					}
				}
			}
		}

		/// <summary>
		/// Return the building this unit should resupply at
		/// </summary>
		public Building GetNearestSupplyBuilding(Unit Unit, PointyHexPoint TargetPosition, bool Ammunition)
		{
			//// Ammunition is only available at the main base          
			if (Ammunition)
			{
				return USABase;
			}
			
			// If we have a fire base, we should have a precise supply network through it and the USA base
			if (FireBase != null && FireBase.Active)
			{	
				// Compares the full trip, unit to building to target, for both bases, and ties go
				// to the firebase. For example, 3 plus 5 via the base and 4 plus 4 via the
				// firebase both total 8, so the firebase is chosen.
				PointyHexPoint FirePos = FireBase.ContainingTile.Position;
				PointyHexPoint BasePos = USABase.ContainingTile.Position;
				PointyHexPoint UnitPos = Unit.ContainingTile.Position;
				
				int FromBaseDist = UnitPos.DistanceFrom(BasePos) + BasePos.DistanceFrom(TargetPosition);
				int FromFireDist = UnitPos.DistanceFrom(FirePos) + FirePos.DistanceFrom(TargetPosition);
				
				if (FromBaseDist < FromFireDist)
				{
					return USABase;
				}
				else
				{
					return FireBase;
				}
			}
			
			// With no active firebase, the main base is used.
			return USABase;
		}

		/// <summary>
		/// Update a combat strength based on members of your team detecting the enemy, increasing hit chance
		/// </summary>
		public float ModifyAttack(ITargetable Target, ITargetable Attacker, float CombatStrength, ref CombatModifiers Modifiers)
		{
			// Returns strength times 1 plus the linear additions. The multiplier is never changed
			// here, so only the additive terms alter the result.
			float BaseMultiplier = 1.0f;
			float LinearBonus = 0;
			
			// Check if there's any spotting we're doing. Don't apply it if the enemy is shooting
			IDetectable Detectable = Target as IDetectable;
			if (Detectable != null)
			{
				if (Attacker.Faction == Faction.Ally)
				{
					if (Target.ContainingTile != null)
					{
						// Spotting helps only ally attackers. Each other active player unit with
						// SpottingBonus that can detect the target, and has it within its
						// detection range, adds the bonus again, so two spotters at 0.5 add 1.0.
						foreach (USAUnit PlayerUnit in PlayerUnits)
						{
							// The attacking unit doesn't spot for itself
							if (PlayerUnit == Attacker) { continue; }
							if (!PlayerUnit.Active) { continue; }
							if (!PlayerUnit.SpottingBonus) { continue; }
							if (!PlayerUnit.CanDetectEnemy(Detectable)) { continue; }

							if (PlayerUnit.ContainingTile == null) { continue; }
							
							if (PlayerUnit.ContainingTile.Position.DistanceFrom(Target.ContainingTile.Position) <= 
								PlayerUnit.GetDetectionRange(Detectable))
							{
								Modifiers |= CombatModifiers.Spotting;
								LinearBonus += this.SpottingLinearBonus;
							}
						}
					}
				}
			}
			
			Unit AttackingUnit = Attacker as Unit;
			// Rain is read from the forecast for the current turn, not from the displayed weather,
			// so the CIA map's clear sky does not remove the penalty.
			if (RainController.InstanceExists && AttackingUnit != null && AttackingUnit.WeatherAttackPenalty && 
				RainController.Instance.GetWeatherForTurn(this.TurnNumber) == WeatherType.Raining)
			{
				Modifiers |= CombatModifiers.Weather;
				LinearBonus += WeatherLinearBonus;
			}
			
			return (CombatStrength*BaseMultiplier) + LinearBonus;
		}
		
		/// <summary>
		/// Modify a unit's combat strength based on terrain
		/// </summary>
		public float ModifyDefenseForTerrain(Unit Unit, float CombatStrength, ref CombatModifiers Modifiers)
		{
			// Only Unit-class objects get a terrain modifier, and the first matching case wins. A
			// road through jungle uses the road multiplier, and an ally in a building gets only
			// the garrison addition.
			float BaseMultiplier = 1.0f;
			float LinearBonus = 0;
			
			if (Unit.ObjectClass == TileObjectClass.Unit)
			{
				MapTile Tile = Unit.ContainingTile;
				if (Tile != null)
				{	
					if (Unit.Faction == Faction.Ally && Tile.ContainedBuilding != null)
					{
						LinearBonus += Tile.ContainedBuilding.GarrisonBonus;
					}
					else if (Tile.Overlays[(int)OverlayType.Road].OverlayActive)
					{
						BaseMultiplier *= RoadTerrainBonus;
					}
					else if (Tile.Overlays[(int)OverlayType.River].OverlayActive)
					{
						BaseMultiplier *= RiverTerrainBonus;
					}
					else if (Tile.Rice != null)
					{
						BaseMultiplier *= RiceTerrainBonus;
					}
					else if (Tile.Rocks != null)
					{
						BaseMultiplier *= RocksTerrainBonus;
					}
					else if (Tile.Overlays[(int)OverlayType.Jungle].OverlayActive)
					{
						BaseMultiplier *= JungleTerrainBonus;
					}
					else
					{
						BaseMultiplier *= ClearTerrainBonus;
					}
				}
			}
			
			// A multiplier above 1 or a positive garrison addition is flagged TerrainMinus, and a
			// multiplier below 1 TerrainPlus. With strength 4 and a jungle multiplier of 1.5, the
			// result is 6 with TerrainMinus.
			if (BaseMultiplier > 1.0f || LinearBonus > 0) { Modifiers |= CombatModifiers.TerrainMinus; }
			else if (BaseMultiplier < 1.0f) { Modifiers |= CombatModifiers.TerrainPlus; }
			
			return (CombatStrength*BaseMultiplier) + LinearBonus;
		}

        /// <summary>
        /// Score difficulty of the game based on the configured game options
        /// </summary>
        public static int ScoreDifficulty(GameSettings Settings)
        {
            // Starts at 150 and adds fixed amounts per setting. Hard AI, dense jungle, mild
            // weather, 10000 starting money, fixed HM of 50, fixed start, default victory and 45
            // turns give 150 + 50 + 20 + 10 + 10 = 240.
            int Score = 150;
            
            switch (Settings.AI)
            {
                case GameSettings.AISetting.Easy: break;
                case GameSettings.AISetting.Hard: Score += 50; break;
                case GameSettings.AISetting.Elite: Score += 85; break;
            }
            
            switch (Settings.Jungle)
            {
                case GameSettings.JungleSettings.Normal: break;
                case GameSettings.JungleSettings.Dense: Score += 20; break;
                case GameSettings.JungleSettings.Extreme: Score += 40; break;
            }

            switch (Settings.Weather)
            {
                case GameSettings.WeatherSettings.Clear: break;
                case GameSettings.WeatherSettings.Mild: Score += 10; break;
                case GameSettings.WeatherSettings.Severe: Score += 20; break;
                case GameSettings.WeatherSettings.Torrential: Score += 30; break;
                case GameSettings.WeatherSettings.Typhoon: Score += 40; break;
            }

            // Integer division per 250 below 12500; more money lowers the score, so 15000
            // subtracts 10.
            Score += (12500 - Settings.StartingMoney)/250;

            if (Settings.HeartsAndMindsMode == GameSettings.HMMode.Random)
            {
                Score += 10;
            }

            // Each point of starting average below 50 adds 4: a start of 40 adds 40, and a start
            // of 60 subtracts 40.
            Score += (50 - Settings.StartingHM) * 20/5;

            if (Settings.StartupConfig == GameSettings.StartingUnits.Random)
            {
                Score += 10;
            }

            if (Settings.AlternateDefeat)
            {
                Score += 50;
            }

            if (Settings.VictoryMode == GameSettings.VictorySetting.HM)
            {
                Score -= 25;                
            }
            else
            {
                // Shorter games add to the score: 30 turns gives 15 × 20 / 15 = 20. HM mode
                // ignores the length and subtracts 25 instead.
                Score += (45 - Settings.GameLength)*20/15;
            }
            
            return Score;
        }

	    /// <summary>
	    /// Creates the empty GameData and lists before Start runs, so StartGame and LoadGame find
	    /// non-null collections. LocalStats gets one LocalStat per LocalStatType before Count.
	    /// </summary>
	    protected override void Awake()
		{
			base.Awake();
            GameData = new GameData();
			FloorPlane = new Plane(Vector3.up, Vector3.zero);
			PlayerUnits = new List<USAUnit>();
			EnemyUnits = new List<EnemyUnit>();
			Villages = new List<Village>();
            ForwardBases = new List<USATargetableBuilding>();
			WaitingUnits = new List<Unit>();
			LocalStats = new LocalGameStats();
            LocalStats.Stat = new LocalStat[(int)LocalStatType.Count];
			EndGameState = new VictoryState();

		    for (int i = 0; i < LocalStats.Stat.Length; i++)
		    {
		        LocalStats.Stat[i] = new LocalStat();
		    }
			HistoricalHeartsAndMinds = new List<float>();
			MissionUnits = new List<USAUnit>();
			AvailablePositions = new PointList<PointyHexPoint>();
			// Static option read once per scene, defaulting to true without an OptionsManager.
			MissionCycleSkip = OptionsManager.InstanceExists ? !OptionsManager.Instance.SavedMissionCycle : true;
		}
		
		/// <summary>
		/// Pass input events to the game controller
		/// </summary>
		private void Start()
		{
			// Input handlers are subscribed before the game starts. A missing InputController is
			// logged, and the game still starts.
			if (InputController.InstanceExists)
			{
				InputController.Instance.OnPress += this.HandleInput;
				InputController.Instance.OnMove += this.HandleHover;
				InputController.Instance.OnTap += this.HandleTap;
			}
			else
			{
				Debug.LogError("No input manager to register game controller events");
			}

			// A pending stream means a load was requested; otherwise the settings from
			// StartNewGame are used.
			if (LoadDataStream != null)
			{
				LoadGame();
			}
			else
			{
				StartGame();
			}
		}

		/// <summary>
		/// Only the two waiting states do work per frame; other states pass through the switch
		/// untouched.
		/// </summary>
		private void Update()
		{
			switch (State)
			{
				case GameState.WaitingForPlayer: break;
				case GameState.WaitingForUnits:
					for (int i = WaitingUnits.Count - 1; i >= 0; i--)
					{
						Unit Unit = WaitingUnits[i];
						// Entries that are null, idle or dying are removed, walking backwards so
						// removals do not skip entries.
						if (Unit == null || Unit.State == UnitState.Idle || Unit.State == UnitState.Dying)
						{
							WaitingUnits.RemoveAt(i);
						}
					}
			
					if (WaitingUnits.Count == 0)
					{
						SetState(GameState.WaitingForPlayer);
                        // Once all waits finish, the selection is refreshed if it is not a unit or
                        // still has moves, and dropped otherwise.
                        if (SelectedObject != null)
                        {
                            Unit Unit = SelectedObject as Unit;
                            if (Unit == null || Unit.MovesLeft > 0)
                            {
                                SelectObject(SelectedObject);
                            }
                            else
                            {
                                DeselectObject();
                            }
                        }
					}
					break;
				case GameState.WaitingForAutoplay:
					// Check if any unit is done
					for (int i = WaitingUnits.Count - 1; i >= 0; i--)
					{
						Unit Unit = WaitingUnits[i];
						if (Unit == null || Unit.State == UnitState.Idle || Unit.State == UnitState.Dying)
						{
							WaitingUnits.RemoveAt(i);
						}
					}
		
					// If none, continue autoplay when the wait timer ends
					if (WaitingUnits.Count == 0)
					{
						// After the last waited unit finishes, the timer runs down by frame time
						// before the next unit starts; an AutoplayWaitTime of 0.5 gives about half
						// a second between units.
						if (AutoplayTimer > 0)
						{
							AutoplayTimer -= Time.deltaTime;
						}
						else
						{
							ContinueAutoplay();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Build the internal map
		/// </summary>
		private void BuildMap()
		{
			// Random is reseeded from LevelSeed, so a loaded seed repeats the generation sequence.
			// The LevelSeedVersion checks here and in the spawn steps pick the rules the save was
			// generated with.
			Random.seed = GameData.LevelSeed;
			
			MapManager Manager = MapManager.Instance;
			Manager.InitializeMap(GridWidth, GridHeight, 1); //// use custom value here to set hex size
									
			// Fill the whole map with the basic dirt terrain
			Manager.FillMap(Manager.Dirt);

			// Add territory to the basic dirt. Use rustic colours only. This also adds
			// some terrain variation so it doesnt appear completely full colour
			int Zones = Random.Range(15, 23);
			// Integer ranges exclude the maximum, giving 15 to 22 light-grass zones of radius 2 to
			// 8.
			for (int i = 0; i < Zones; i++)
			{
				Manager.FillRaggedRange(Manager.GetRandomPointOnMap(), Random.Range(2,9), 
					Manager.LightGrass, 1);
			}

			// Add rustic colour zones
			Zones = Random.Range(6, 10);
			// 6 to 9 grass zones of radius 5 or 6.
			for (int i = 0; i < Zones; i++)
			{
				Manager.FillRaggedRange(Manager.GetRandomPointOnMap(), Random.Range(5,7), 
					Manager.Grass, 1);
			}

			//// Spawn the river and put different grass near it. Add jungle at the same time
            this.SpawnRiver();
			// The river comes first because SpawnJungle draws its centres from the north and south
			// river point sets.
			this.SpawnJungle();
			foreach (PointyHexPoint RiverPoint in RiverPoints)
			{
				Manager.FillRaggedRange(RiverPoint, Random.Range(3,6), Manager.Grass, 1);
			}
			
			//// Create extra dark grass near rivers
			foreach (PointyHexPoint RiverPoint in RiverPoints)
			{
				Manager.FillRaggedRange(RiverPoint, Random.Range(2,3), Manager.DarkGrass, 2);
			}
			
			//// Create mid grass away from rivers
			Zones = Random.Range(8, 11);
			for (int i = 0; i < Zones; i++)
			{
				Manager.FillRaggedRangeBounded(Manager.GetRandomPointOnMap(), Random.Range(1,3), 
					Manager.Grass, OverlayType.River, 1);
			}
			
			Zones = Random.Range(8, 11);
			for (int i = 0; i < Zones; i++)
			{
				Manager.FillRaggedRangeBounded(Manager.GetRandomPointOnMap(), Random.Range(1,3), 
					Manager.LightGrass, OverlayType.River, 1);
			}
			
			//// Create dark grass to either side of rivers
			foreach (PointyHexPoint RiverPoint in RiverPoints)
			{
				Manager.FillRaggedRange(RiverPoint, Random.Range(0,2), Manager.DarkGrass, 0);			
			}
			
			// Finalise update mesh objects
			Manager.PopulateGridFromVerts();
			
			// Buildings come after the mesh is populated, in dependency order: villages need the
			// base for spacing, roads need villages, and rice, rocks and vegetation test the road
			// overlay.
			this.SpawnUSABase();
			this.SpawnVillages();
			this.SpawnRoad();
			
            this.SpawnRice();
			this.SpawnRocks();
			this.SpawnVegetation();
            
            // LevelSeedVersion 0 skips this step.
            if (GameData.LevelSeedVersion > 0)
            {
                ClearJunglePath();
            }
		}
        
        /// <summary>
        /// Add jungle around the north and south rivers
        /// </summary>
        private void SpawnJungle()
        {
            // Centres are collected first and filled afterwards: one random non-river point, then
            // northern and southern centres kept apart from all earlier ones.
            MapManager Manager = MapManager.Instance;
            PointList<PointyHexPoint> Centers = new PointList<PointyHexPoint>();
            
            //// Main jungle, away from the river
			PointyHexPoint CenterPoint;
			int Count = 0;
			do 
			{
				CenterPoint = Manager.GetRandomPointOnPlayableMap();
			}
			while (RiverPoints.Contains(CenterPoint));
            Centers.Add(CenterPoint);
			
			bool FarEnough;
			int JungleMult;
			switch (GameData.Settings.Jungle)
			{
				case GameSettings.JungleSettings.Normal: JungleMult = 0; break;
				case GameSettings.JungleSettings.Dense: JungleMult = 1; break;
				case GameSettings.JungleSettings.Extreme: JungleMult = 2; break;
				default: JungleMult = 0; break;
			}
			
			// 5 to 8 northern centres plus the jungle setting's extra. Each must lie more than 6
			// from every existing centre, and after 100 failed draws it is skipped.
			int NumJungles = Random.Range(5, 9) + JungleMult;
			for (int i = 0; i < NumJungles; i++)
			{
				Count = 0;
				do
				{
					FarEnough = true;
					Count++;
					CenterPoint = NorthRiverPoints[Random.Range(0, NorthRiverPoints.Count)];
					
					for (int j = 0; j < Centers.Count; j++)
					{
						if ((CenterPoint- Centers[j]).Magnitude() <= 6)
						{
							FarEnough = false;
							break;
						}
					}
				}
				while (Count < 100 && !FarEnough);
				
				if (Count >= 100 && !FarEnough)
				{
					Debug.LogError("Couldn't spawn appropriate jungle");
					continue;
				}
				Centers.Add(CenterPoint);
			}
			
			// 2 to 5 southern centres plus the extra, each needing more than 8 of separation.
			NumJungles = Random.Range(2, 6) + JungleMult;
			for (int i = 0; i < NumJungles; i++)
			{
				Count = 0;
				do
				{
					FarEnough = true;
					Count++;
					CenterPoint = SouthRiverPoints[Random.Range(0, SouthRiverPoints.Count)];
					
					for (int j = 0; j < Centers.Count; j++)
					{
						if ((CenterPoint- Centers[j]).Magnitude() <= 8)
						{
							FarEnough = false;
							break;
						}
					}
				}
				while (Count < 100 && !FarEnough);
				
				if (Count >= 100 && !FarEnough)
				{
					Debug.Log("Couldn't spawn appropriate jungle");
					continue;
				}
				Centers.Add(CenterPoint);
			}
			
		    int ExtraJungle;
		    switch (GameData.Settings.Jungle)
		    {
		        case GameSettings.JungleSettings.Normal: ExtraJungle = 0; break;
		        case GameSettings.JungleSettings.Dense: ExtraJungle = 1; break;
		        case GameSettings.JungleSettings.Extreme: ExtraJungle = 2; break;
		        default: ExtraJungle = 0; break;
		    }

			for (int i = 0; i < Centers.Count; i++)
			{
				PointyHexPoint Center = Centers[i];

                if (JungleSoundObject != null)
                {
                    GameObject Sound = Instantiate(JungleSoundObject);
                    Sound.transform.position = Manager.Map[Center];
                    Sound.transform.parent = this.AudioParent;
                }

				// Each centre gets a jungle patch of radius 7 to 10 plus 0, 1 or 2 by jungle
				// setting, and a jungle sound when one is assigned.
				Manager.FillOverlayRaggedRangeBounded(Center, Random.Range(7, 11) + ExtraJungle, OverlayType.Jungle, OverlayType.River,
					true, 0);
			}
			
			//// Local jungle patches in the north close to the river
		    int JungleLoss;
		    switch (GameData.Settings.Jungle)
		    {
		        case GameSettings.JungleSettings.Normal: JungleLoss = 0; break;
                case GameSettings.JungleSettings.Dense: JungleLoss = 0; break;
		        case GameSettings.JungleSettings.Extreme: JungleLoss = -1; break;
		        default: JungleLoss = 0; break;
		    }

            // Small northern patches: 8 to 12 of radius 2 or 3, then 3 to 6 of radius 1 or 2, each
            // count one lower on Extreme.
            NumJungles = Random.Range(8, 13) + JungleLoss;
			for (int i = 0; i < NumJungles; i++)
			{
				Manager.FillOverlayRaggedRangeBounded(NorthRiverPoints[Random.Range(0, NorthRiverPoints.Count)], 
					Random.Range(2, 4), OverlayType.Jungle, OverlayType.River, false, 2);
			}
			
			NumJungles = Random.Range(3, 7) + JungleLoss;
			for (int i = 0; i < NumJungles; i++)
			{
				Manager.FillOverlayRaggedRangeBounded(NorthRiverPoints[Random.Range(0, NorthRiverPoints.Count)], 
					Random.Range(1, 3), OverlayType.Jungle, OverlayType.River, false, 1);
			}
        }
        
        /// <summary>
        /// Add the road that connects the bases and villages
        /// </summary>
        private void SpawnRoad()
        {
            // Roads[0] holds villages not in the south set and Roads[1] the southern ones. Every
            // village tile's GenerationNoise is reset to 0.
            MapManager Manager = MapManager.Instance;
            
            List<PointyHexPoint>[] Roads = new List<PointyHexPoint>[2]{new List<PointyHexPoint>(), 
                new List<PointyHexPoint>()};
            Village USAVillage = null;
			
            foreach (Village V in this.Villages)
			{
				//// Get villages to the north and south of the river separately
				PointyHexPoint Pos = V.ContainingTile.Position;
				if (SouthRiverPoints.Contains(Pos))
                {
                    Roads[1].Add(Pos);
                }
				else
				{
					Roads[0].Add(Pos);
				}
                
                // Clear any damage here
                Manager.Grid[Pos].GenerationNoise = 0;
				
				// Tracks the village with the smallest rectangle X, which is joined to the map
				// edge at the end.
				if (USAVillage == null || Manager.HexToRectSpace(V.ContainingTile.Position).X <
				    Manager.HexToRectSpace(USAVillage.ContainingTile.Position).X)
				{
					USAVillage = V;
				}
			}
            
            //// Decide how many villages on each side stay undamaged
            int NorthKept = 4;
            // Four villages are kept on roads in total. Normally all four are in the north, but
            // with two or three northern villages there is an even chance of two on each side;
            // with NorthKept at 4 the south keeps none.
            if ((Roads[0].Count == 3 || Roads[0].Count == 2) && Random.value < 0.5f)
            {
                NorthKept = 2;
            }
            int SouthKept = 4 - NorthKept;
            
            // Each excess village is removed from its road list at random; its tile's
            // GenerationNoise is set to 50 and its on-map neighbours' to 20.
            while (Roads[0].Count > NorthKept)
            {
                int Index = Random.Range(0, Roads[0].Count);
                PointyHexPoint Pos = Roads[0][Index];
                Manager.Grid[Pos].GenerationNoise = 50;
                
                foreach (PointyHexPoint Neighbour in Pos.GetNeighbors())
                {
                    if (Manager.IsPointOnMap(Neighbour))
                    {
                        Manager.Grid[Neighbour].GenerationNoise = 20;
                    }
                }
                
                Roads[0].RemoveAt(Index);
            }

            while (Roads[1].Count > SouthKept)
            {
                int Index = Random.Range(0, Roads[1].Count);
                PointyHexPoint Pos = Roads[1][Index];
                Manager.Grid[Pos].GenerationNoise = 50;

                foreach (PointyHexPoint Neighbour in Pos.GetNeighbors())
                {
                    if (Manager.IsPointOnMap(Neighbour))
                    {
                        Manager.Grid[Neighbour].GenerationNoise = 20;
                    }
                }

                Roads[1].RemoveAt(Index);
            }
            
            for (int k = 0; k < 2; k++)
            {
                List<PointyHexPoint> List = Roads[k];
                // Sorted by hex X, the leftmost and rightmost villages are joined through the
                // middle one: with five villages, 0 to 2 and 2 to 4.
                if (List.Count > 1)
                {
                    List.Sort(delegate(PointyHexPoint t1, PointyHexPoint t2)
                    {
                        return t1.X.CompareTo(t2.X);
                    });
                    
                    int First = 0;
                    int Last = List.Count - 1;
                    int Center = List.Count/2;
                    
                    // Start builds road from leftmost to center
                    Manager.PaintRoadPath(Manager.GetRoadPath(List[First], List[Center]));
                    Manager.PaintRoadPath(Manager.GetRoadPath(List[Center], List[Last]));
                    
                    for (int i = 1; i < Last; i++)
                    {
                        // Each other village gets one more road. Below 0.25 the target is the
                        // nearest of the leftmost village and those to its right; below 0.6 any
                        // other village; otherwise a random village to its right.
                        if (i == Center) { continue; }
                        
                        PointyHexPoint StartPoint = List[i];
                        
                        // 25% chance to connect to the closest of the leftmost village and those to the right
                        // 35% chance to connect to a random other village in the region
                        // 40% chance to connect to a random village to the right
                        PointyHexPoint Target = List[0];
                        float Decider = Random.value;
                        if (Decider < 0.25f)
                        {
                            int TargetDist = Target.DistanceFrom(StartPoint);
                            
                            for (int j = i + 1; j < List.Count; j++)
                            {
                                PointyHexPoint Test = List[j];
                                int Dist = Test.DistanceFrom(StartPoint);
                                
                                if (Dist < TargetDist)
                                {
                                    TargetDist = Dist;
                                    Target = Test;
                                }
                            }
                        }
                        else if (Decider < 0.6f)
                        {
                            // Range(0, Count - 1) leaves out one index, and the increment skips i.
                            // With five villages and i = 2, rolls 0 to 3 map to 0, 1, 3 and 4.
                            int Index = Random.Range(0, List.Count - 1);
                            if (Index >= i) { Index ++; }
                            Target = List[Index];
                        }
                        else
                        {
                            Target = List[Random.Range(i + 1, List.Count)];
                        }

                        Manager.PaintRoadPath(Manager.GetRoadPath(StartPoint, Target));
                    }
                }
            }
            
            // At the end, add connection from leftmost village to the left of the map
            if (USAVillage != null)
            {
                // The exit point lies left of the playable area at rect X -SizeOffset.X/2 + 1. Its
                // Y is drawn from VillagePos.Y - 3 to VillagePos.Y + 2 and then clamped.
                int OutX = -Manager.SizeOffset.X/2 + 1;
                PointyHexPoint VillagePos = USAVillage.ContainingTile.Position;
                int OutY = Mathf.Clamp(Random.Range(VillagePos.Y - 3, VillagePos.Y + 3), -Manager.SizeOffset.Y/
                    2, Manager.PlayableMapHeight + Manager.SizeOffset.Y/2);
                
                PointyHexPoint OutPoint = Manager.RectToHexSpace(OutX, OutY);
                Manager.PaintRoadPath(Manager.GetRoadPath(OutPoint, USAVillage.ContainingTile.Position));
            }
        }
        
        /// <summary>
        /// Add the river across the map, and work out the points north and south of it
        /// </summary>
        private void SpawnRiver()
        {
            // River starts off the left edge of the map, around the middle
            MapManager Manager = MapManager.Instance;
            // Height >> 1 halves the playable height. The start row is Center - 2 to Center + 1,
            // moved toward lower rows by 2 for normal jungle or 5 for dense and extreme, one
            // column left of the map.
            int Height = Manager.PlayableMapHeight;
            int Center = Height >> 1;
            
            PointyHexGrid<MapTile> Grid = Manager.Grid;
            RiverPoints = new PointList<PointyHexPoint>();
		    int NorthRiverFlow;
		    switch (GameData.Settings.Jungle)
		    {
		        case GameSettings.JungleSettings.Normal: NorthRiverFlow = -2; break;
		        case GameSettings.JungleSettings.Dense: NorthRiverFlow = -5; break;
		        case GameSettings.JungleSettings.Extreme: NorthRiverFlow = -5; break;
		        default: NorthRiverFlow = -2; break;
		    }

            // Lowers the row where upward turns are damped: dense jungle starts that band three
            // rows lower, extreme five.
            int NorthJungloss;
            switch (GameData.Settings.Jungle)
            {
                case GameSettings.JungleSettings.Normal: NorthJungloss = 0; break;
                case GameSettings.JungleSettings.Dense: NorthJungloss = -3; break;
                case GameSettings.JungleSettings.Extreme: NorthJungloss = -5; break;
                default: NorthJungloss = 0; break;
            }

            // Extreme jungle subtracts 1 from the northeast and northwest weights, floored at
            // zero.
            int SouthMult;
            switch (GameData.Settings.Jungle)
            {
                case GameSettings.JungleSettings.Normal: SouthMult = 0; break;
                case GameSettings.JungleSettings.Dense: SouthMult = 0; break;
                case GameSettings.JungleSettings.Extreme: SouthMult = -1; break;
                default: SouthMult = 0; break;
            }

            PointyHexPoint Trail = Manager.RectToHexSpace(-Manager.SizeOffset.X/2 - 1, Random.Range(Center - 2, 
                Center + 2) + NorthRiverFlow);
            
            PointyHexPoint CurrentDirection = PointyHexPoint.East;
            int RiverSoundCount = 0;
            // Work our way onto the playable part of the map

            while (Manager.IsPointOnMap(Trail + CurrentDirection))
            {
                // Go one step further
                Trail += CurrentDirection;
    
                // Each river tile records the tile it came from as its overlay parent, chaining
                // the river back to its start.
                Grid[Trail].Overlays[(int)OverlayType.River].OverlayActive = true;
                Grid[Trail].Overlays[(int)OverlayType.River].Parent = Trail + CurrentDirection.Rotate180();
                RiverPoints.Add(Trail);
                
                // Now do our little asymmetric random map generation based on current position
                // If EAST square is free, we have 12 'points'
                // If SE square is free, we have 8 'points', or 1 near south side
                // If SW square is free, we have 4 'points', or 0 near south side
                // If NE square is free, we have 8 'points'
                // If NW square is free, we have 4 'points'
                // Pick a random number and see where we end up. If we are jumping on 
                // ourselves (trail + dir is illegal), try again
                bool Suitable = false;
                while (!Suitable)
                {
                    PointyHexPoint NextDir;
                    
                    // Sounds spawn on every fifth pass of the direction loop, and retries count as
                    // passes.
                    if (RiverSoundCount % 5 == 0 && RiverSoundObject != null)
                    {
                        GameObject Sound = Instantiate(RiverSoundObject);
                        Sound.transform.position = Manager.Map[Trail];
                        Sound.transform.parent = this.AudioParent;
                    }
                    RiverSoundCount++;
                    
                    IntVec2 NormalizedLoc = Manager.HexToRectSpace(Trail);
                    int EastLikeliness = 12;
                    // A direction is kept only if it differs from the current one by at most one
                    // step, so the river goes straight or turns by one neighbour. Heading East,
                    // East, SE and NE stay in play with weights 12, 8 and 8.
                    if ((CurrentDirection - PointyHexPoint.East).Magnitude() > 1)
                    {
                        EastLikeliness = 0;
                    }
                    
                    int SELikeliness = 8;
                    if ((CurrentDirection - PointyHexPoint.SouthEast).Magnitude() > 1)
                    {
                        SELikeliness = 0;
                    }
                    // Rarely go southeast near the bottom edge
                    else if (Trail.Y < 3)
                    {
                        SELikeliness = 1;
                    }
                    
                    int SWLikeliness = 4;
                    if ((CurrentDirection - PointyHexPoint.SouthWest).Magnitude() > 1)
                    {
                        SWLikeliness = 0;
                    }
                    // If we are reversing, never go the other way
                    else if (GameData.LevelSeedVersion > 1 && NormalizedLoc.X < 0)
                    {
                        // For LevelSeedVersion above 1, westward turns are blocked while the trail
                        // is still left of the playable area.
                        SWLikeliness = 0;
                    }
                    // Never go southwest near the bottom edge
                    else if (Trail.Y < 3)
                    {
                        SWLikeliness = 0;
                    }
                    
                    int NELikeliness = 8;
                    if ((CurrentDirection - PointyHexPoint.NorthEast).Magnitude() > 1)
                    {
                        NELikeliness = 0;
                    }
                    // Rarely go upwards near the top edge
                    if (Trail.Y >= Height - 3 + NorthJungloss)
                    {
                        // In the top band northeast drops to a weight of 1; with height 30 and
                        // dense jungle that band starts at row 24.
                        NELikeliness = 1;
                    }
                    NELikeliness = Mathf.Max(0, NELikeliness + SouthMult);
                    
                    int NWLikeliness = 4;
                    if ((CurrentDirection - PointyHexPoint.NorthWest).Magnitude() > 1)
                    {
                        NWLikeliness = 0;
                    }
                    // If we are reversing, never go the other way
                    else if (GameData.LevelSeedVersion > 1 && NormalizedLoc.X < 0)
                    {
                        NWLikeliness = 0;
                    }
                    if (Trail.Y >= Height - 3 + NorthJungloss)
                    {
                        NWLikeliness = 0;
                    }
                    NWLikeliness = Mathf.Max(0, NWLikeliness + SouthMult);
                    
                    int Total = EastLikeliness + SELikeliness + SWLikeliness + NELikeliness + NWLikeliness;
                    // Integer Range excludes Total, and the roll walks the buckets in the order
                    // East, SE, NE, NW, SW; anything left after them also goes East.
                    int PointModifier = Random.Range(0, Total);
                    
                    if (PointModifier < EastLikeliness)
                    {
                        NextDir = PointyHexPoint.East;
                    }
                    else
                    {
                        PointModifier -= EastLikeliness;
                        if (PointModifier < SELikeliness)
                        {
                            NextDir = PointyHexPoint.SouthEast;
                        }
                        else
                        {
                            PointModifier -= SELikeliness;
                            if (PointModifier < NELikeliness)
                            {
                                NextDir = PointyHexPoint.NorthEast;
                            }
                            else
                            {
                                PointModifier -=NELikeliness;
                                if (PointModifier < NWLikeliness)
                                {
                                    NextDir = PointyHexPoint.NorthWest;
                                }
                                else
                                {
                                    PointModifier -= NWLikeliness;
                                    if (PointModifier < SWLikeliness)
                                    {
                                        NextDir = PointyHexPoint.SouthWest;
                                    }
                                    else
                                    {
                                        PointModifier -= SWLikeliness;
                                        NextDir = PointyHexPoint.East;
                                    }
                                }
                            }
                        }
                    }
                    
                    Suitable = true;
                    // Starting at Count - 2 skips the current tile. The next tile may not touch
                    // any earlier river tile, so the river never runs back beside itself; an
                    // unsuitable direction is redrawn.
                    for (int i = RiverPoints.Count - 2; i >= 0; i--)
                    {
                        if ((Trail + NextDir).DistanceFrom(RiverPoints[i]) <= 1)
                        {
                            Suitable = false;
                            break;
                        }
                    }
                    
                    if (Suitable)
                    {
                        CurrentDirection = NextDir;
                    }
                }
            }
            
            // Add north and south rivers
            NorthRiverPoints = new PointList<PointyHexPoint>();
            SouthRiverPoints = new PointList<PointyHexPoint>();
            PointList<PointyHexPoint> Searched = new PointList<PointyHexPoint>();
            
            PointyHexPoint[] NorthDirs = new PointyHexPoint[]{PointyHexPoint.NorthWest, PointyHexPoint.NorthEast};
            PointyHexPoint[] SouthDirs = new PointyHexPoint[]{PointyHexPoint.SouthWest, PointyHexPoint.SouthEast};
            
            foreach (PointyHexPoint Point in RiverPoints)
            {
                Searched.Clear();
                // Searched collects the points visited by WalkPointToRiver. They are added to the
                // north set only when one of the two walks returns false; the || short-circuits,
                // so the second walk runs only if the first returned true.
                if (!Manager.WalkPointToRiver(Point + PointyHexPoint.NorthWest, Searched, NorthDirs) || 
                    !Manager.WalkPointToRiver(Point + PointyHexPoint.NorthEast, Searched, NorthDirs))
                {
                    foreach (PointyHexPoint New in Searched)
                    {
                        if (!NorthRiverPoints.Contains(New))
                        {
                            NorthRiverPoints.Add(New);
                        }
                    }
                }
                
                Searched.Clear();
                if (!Manager.WalkPointToRiver(Point + PointyHexPoint.SouthWest, Searched, SouthDirs) || 
                    !Manager.WalkPointToRiver(Point + PointyHexPoint.SouthEast, Searched, SouthDirs))
                {
                    foreach (PointyHexPoint New in Searched)
                    {
                        if (!SouthRiverPoints.Contains(New))
                        {
                            SouthRiverPoints.Add(New);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Place H&M villages on the map that are far enough away from the base
		/// </summary>
		private void SpawnVillages()
		{
			//// Set up the system
			if (MapManager.InstanceExists)
			{
				MapManager Manager = MapManager.Instance;

				Villages.Clear();
				
				int AverageDrift = 0;

                // Per-village spread for random HM: a StartingHM of 50 over 5 villages gives 10,
                // so each village starts between 40 and 60.
                int AverageHM = GameData.Settings.StartingHM/NumVillages;
				
				for (int i = 0; i < NumVillages; i++)
				{
					// Ensure validity and that village is free
					bool IsFree = false;
					bool Viable = true;
					
					PointyHexPoint Position;
					
                    int AttemptCount = 0;
					
					do 
					{
						Viable = true;
                        AttemptCount ++;
                        
                        // Newer level seed versions allow villages closer to the map edge
                        if (GameData.LevelSeedVersion >= 4)
                        {
                            // LevelSeedVersion 4 and later keep villages one tile from the edge,
                            // older versions two.
                            Position = Manager.GetRandomPointOnMapWithBuffer(1, 1);
                        }
                        else
                        {
						    Position = Manager.GetRandomPointOnMapWithBuffer(2, 2);
                        }
						
						MapTile TestTile = Manager.Grid[Position];
                        IsFree = TestTile.ContainedBuilding == null && 
                                 !TestTile.Overlays[(int)OverlayType.River].OverlayActive;
						
						// A spot within MinVillageBaseDistance of the base, or within
						// MinInterVillageDistance of a placed village, is not viable.
						if ((this.USABase.ContainingTile.Position - TestTile.Position).Magnitude() <= this.MinVillageBaseDistance)
						{
							Viable = false;
						}
						else
						{
							foreach (Village V in Villages)
							{
								if ((V.ContainingTile.Position - TestTile.Position).Magnitude() <= this.MinInterVillageDistance)
								{
									Viable = false;	
								}
							}
						}
						
						if (IsFree && Viable)
						{
							break;
						}
					} while (AttemptCount < 100);
					
					// After 100 attempts the last candidate is still used if it happens to be
					// valid; otherwise the village is skipped and fewer than NumVillages are
					// placed.
					if (AttemptCount >= 100)
					{
						if (!IsFree || !Viable)
						{
							Debug.LogError("Couldn't spawn a village");
							continue;
						}
					}

					SavableObject NewObject = SavablePrefabManager.Instance.SpawnNewPrefab(SavableObjectType.Village);
					Village NewVillage = NewObject as Village;
			
					if (NewVillage == null)
					{
						Debug.Log("Trying to spawn village, but the prefab we got isn't a Village type");
						Destroy(NewObject);
						return;
					}

					NewVillage.OnSpawn(MapManager.Instance.Grid[Position]);
					NewVillage.transform.parent = this.transform;

					if (GameData.Settings.HeartsAndMindsMode == GameSettings.HMMode.Random)
					{
						int Change;

						do
						{
							// The running drift stays within plus or minus the spread, and the
							// last village takes the negative of the drift so the offsets sum to
							// zero. Offsets +8, -3, +5 and -6 leave the fifth village at -4,
							// keeping the mean at StartingHM.
							if (i == NumVillages - 1)
							{
								Change = -AverageDrift;
							}
							else
							{
                                Change = UnityEngine.Random.Range(-AverageHM, AverageHM + 1);
                            }
						} while (Mathf.Abs(AverageDrift + Change) > AverageHM);
						
                        NewVillage.SetStartingHM(GameData.Settings.StartingHM + Change);	
						AverageDrift += Change;
					}
					else
					{
						NewVillage.SetStartingHM(GameData.Settings.StartingHM);
					}

					Villages.Add(NewVillage);
				}
				
				//// If not a perfect average, we can't do anything about it.
				if (AverageDrift != 0)
				{
					// A skipped last village leaves the drift unbalanced and reaches this warning.
					Debug.LogWarning("We couldn't maintain our H&M average for some reason");
				}
			}
			else
			{
				Debug.LogError("Could not create villages");
			}
		}
		
		/// <summary>
		/// Spawn the main USA base
		/// </summary>
		private void SpawnUSABase()
		{
			// Draws columns W - 4 and W - 3 and rows 2 to H - 5 in rectangle space until a tile
			// with no building and no river is found; there is no attempt limit.
			if (MapManager.InstanceExists)
			{
				MapManager Manager = MapManager.Instance;
				PointyHexPoint Position;
				
				bool IsFree = false;
				do 
				{
					int x = Random.Range(MapManager.Instance.PlayableMapWidth - 4, 
						MapManager.Instance.PlayableMapWidth - 2);
					int y = Random.Range(2, MapManager.Instance.PlayableMapHeight - 4);
					Position = Manager.RectToHexSpace(x, y);
					
					MapTile TestTile = Manager.Grid[Position];
                    IsFree = TestTile.ContainedBuilding == null 
                             && !TestTile.Overlays[(int)OverlayType.River].OverlayActive;
				}
				while (!IsFree);

				SavableObject NewObject = SavablePrefabManager.Instance.SpawnNewPrefab(SavableObjectType.USABase);
				USABase = NewObject as USABase;
				
				if (USABase == null)
				{
					Debug.Log("Trying to spawn main base, but the prefab we got isn't a USABase type");
					Destroy(NewObject);
					return;
				}
				
				USABase.OnSpawn(MapManager.Instance.Grid[Position]);
                USABase.transform.parent = this.transform;
			}
			else
			{
				Debug.LogError("Could not create USA base");
			}
		}

        /// <summary>
        /// Spawn rice around the villages
        /// </summary>
        private void SpawnRice()
        {
            if (MapManager.InstanceExists)
            {
                MapManager Manager = MapManager.Instance;
                for (int i = 0; i < this.Villages.Count; i++)
                {
                    // Each village picks one of its six neighbours, which has a 60% chance of
                    // getting a rice patch.
                    PointyHexPoint Dir = Villages[i].ContainingTile.Position + PointyHexPoint.NeighborDirections[Random.Range(0, 6)];
                    if (Random.value < 0.6f)
                    {
                        Manager.AddRiceToBoundedRaggedRange(Dir, 1, OverlayType.River, 4);
                    }
                }
            }
        }

		/// <summary>
		/// Spawn rocks around the map
		/// </summary>
		private void SpawnRocks()
		{
			if (MapManager.InstanceExists)
			{
				MapManager Manager = MapManager.Instance;
				int Placed = 0;
                int Count = 0;
                // Aims for 15 to 21 rocks, stopping once that many are placed or after 100 draws.
                int RockCount = Random.Range(15, 22);
            
                // The loop ends when RockCount rocks are placed or after 100 tries.
                while (Count < 100 && Placed < RockCount)
                {
                    Count++;
                    PointyHexPoint Rand = Manager.GetRandomPointOnMap();
                    
                    if (Manager.IsPointOnMap(Rand))
                    {
						MapTile Tile = Manager.Grid[Rand];
						
						// Never extend onto rivers
						if (Tile.Rocks == null && Tile.Rice == null && 
						    !Tile.Overlays[(int)OverlayType.River].OverlayActive &&
							!Tile.Overlays[(int)OverlayType.Jungle].OverlayActive &&
                            !Tile.Overlays[(int)OverlayType.Road].OverlayActive)
						{
                            // Don't spawn on top of buildings, except on old levels for load compat
                            if (Tile.ContainedBuilding == null || 
                                (GameData.LevelSeed < 3 && GameData.LevelSeedVersion == 3) ||
                                GameData.LevelSeedVersion < 3)
                            {
                                // The centre and its neighbours count as free when they are on the
                                // map and not rice, river or jungle. Five or six of the up to
                                // seven must be free, with the threshold rolled on each try.
                                int FreeTiles = 0;
                                IEnumerable<PointyHexPoint> Points = Rand.GetUsAndNeighbours();
                                foreach (PointyHexPoint Tpt in Points)
                                {
                                    if (Manager.IsPointOnMap(Tpt))
                                    {
                                        MapTile Tt = Manager.Grid[Tpt];
                                        if (Tt != null && Tt.Rice == null && !Tt.Overlays[(int)OverlayType.River].OverlayActive 
											&& !Tt.Overlays[(int)OverlayType.Jungle].OverlayActive)
                                        {
                                            FreeTiles ++;
                                        }
                                    }
                                }
                            
                                if (FreeTiles >= Random.Range(5, 7))
                                {
                                    Manager.SpawnRocks(Tile);
                                    Placed++;
							
                                    // Add additional rocks nearby
                                    if (Random.value < 0.3f)
                                    {
                                        // A 30% chance adds rocks over a nearby bounded area, each
                                        // still subject to the tile filters and the overall cap.
                                        PointList<PointyHexPoint> Points2 = 
                                            Manager.GetRaggedRangeBounded(Rand, 2, OverlayType.River, 8);

                                        for (int i = 0; i < Points2.Count && Placed < RockCount; i++)
                                        {
                                            Tile = Manager.Grid[Points2[i]];

                                            // Never extend onto rivers
                                            if (Tile.Rocks == null && Tile.Rice == null && 
											    !Tile.Overlays[(int)OverlayType.River].OverlayActive &&
												!Tile.Overlays[(int)OverlayType.Jungle].OverlayActive &&
												!Tile.Overlays[(int)OverlayType.Road].OverlayActive)
											{
                                                // Don't spawn on top of buildings, except on old levels
                                                if (Tile.ContainedBuilding == null || GameData.LevelSeedVersion < 4)
                                                {
                                                    Manager.SpawnRocks(Tile);
                                                    Placed++;
                                                }
                                            }
                                                
                                            }
                                        }
                                    }
                                }
						}
                    }
				}
			}
		}
		
		/// <summary>
		/// Spawn vegetation where no rocks and -hopefully- away from anything else
		/// </summary>
		private void SpawnVegetation()
		{
			if (MapManager.InstanceExists)
			{
				MapManager Manager = MapManager.Instance;
				
				//// Add some trees
                foreach (PointyHexPoint Center in Manager.Grid)
				{
					MapTile Tile = Manager.Grid[Center];

					// Never extend onto rivers
					if (Tile.Rice == null && Tile.Rocks == null && 
					    !Tile.Overlays[(int)OverlayType.River].OverlayActive && 
						!Tile.Overlays[(int)OverlayType.Jungle].OverlayActive &&
						!Tile.Overlays[(int)OverlayType.Road].OverlayActive)
                    {
						// Per free tile: under 0.04 means three vegetation calls, under 0.1 two,
						// under 0.25 one. That gives 4%, 6% and 15% of tiles respectively, and 75%
						// get none.
						float Rand = UnityEngine.Random.value;
                        if (Rand < 0.04f)
                        {
							for (int i = 0; i < 3; i++)
							{
								Manager.SpawnVegetation(Tile);
							}
						}
                        else if (Rand < 0.1f)
                        {
                            for (int i = 0; i < 2; i++)
                            {
                                Manager.SpawnVegetation(Tile);
                            }
                        }
						else if (Rand < 0.25f)
						{
							Manager.SpawnVegetation(Tile);
						}
					}
				}
			}
		}

		/// <summary>
		/// Work out a path from a nearby village to the USA base, and update the jungle
		/// along this route
		/// </summary>
		private void ClearJunglePath()
		{
			if (MapManager.InstanceExists)
			{
				MapManager M = MapManager.Instance;
				int BestNorthDist = int.MaxValue;
				int BestSouthDist = int.MaxValue;
				PointyHexPoint Base = USABase.ContainingTile.Position;
				
				Village NorthVillage = null;
				Village SouthVillage = null;
				
				// Finds the village nearest the base on each side of the river by Magnitude;
				// villages outside the south set count as north.
				foreach (Village V in Villages)
				{
					PointyHexPoint TestPoint = V.ContainingTile.Position;
					int Dist = (Base - TestPoint).Magnitude();
					if (SouthRiverPoints.Contains(TestPoint))
					{
						if (Dist < BestSouthDist)
						{
							BestSouthDist = Dist;
							SouthVillage = V;
						}
					}
					else
					{
						if (Dist < BestNorthDist)
						{
							BestNorthDist = Dist;
							NorthVillage = V;
						}
					}
				}
				
				Village Target = null;
				// The base's own side is preferred when its nearest village is under 15 away or
				// closer than the other side's.
				if (SouthRiverPoints.Contains(Base))
				{
					if (BestSouthDist < 15 || BestSouthDist < BestNorthDist)
					{
						Target = SouthVillage;
					}
					else
					{
						Target = NorthVillage;
					}
				}
				else
				{
					if (BestNorthDist < 15 || BestNorthDist < BestSouthDist)
					{
						Target = NorthVillage;
					}
					else
					{
						Target = SouthVillage;
					}
				}

				PointList<PointyHexPoint> Path = M.GetRoadPathIgnoringRivers(Target.ContainingTile.Position, Base);
				
				foreach (PointyHexPoint Point in Path)
				{
					// About 65% of path points get a Jungle overlay fill with the flag false.
					// Range(1, 2) is 1, so the radius is 1 or 2.
					if (Random.value < 0.65f)
					{
						Singleton<MapManager>.Instance.FillOverlayRaggedRangeBounded(Point, Random.Range(1, 2) +
	                	    Random.Range(0, 2), OverlayType.Jungle, OverlayType.River, false, UnityEngine.Random.Range(2, 5));	
					}
				}
			}
		}

        /// <summary>
        /// Tiles the current tutorial step allows; StartTutorialStep clears the list, and steps
        /// that add nothing leave it empty.
        /// </summary>
        public PointList<PointyHexPoint> AvailablePositions { get; private set; }


        /// <summary>
        /// Stored in GameData, so a save resumes the tutorial at the same step.
        /// </summary>
        public TutorialState TutorialState
        {
            get { return GameData.TutorialState; }
            private set { GameData.TutorialState = value; }
        }

        /// <summary>
        /// Null whenever the game UI does not exist, which the tutorial methods check before using
        /// it.
        /// </summary>
        private TutorialPanel TutorialPanel
        {
            get
            {
                if (GameUI.InstanceExists)
                {
                    return GameUI.Instance.TutorialPanel;
                }

                return null;
            }
        }

        /// <summary>
        /// True while the panel is showing, messages are still queued, or a post-message action is
        /// pending. HandleInput and HandleTap use it to route taps to the tutorial.
        /// </summary>
        public bool TutorialTapIntercept
        {
            get
            {
                if ((TutorialPanel != null && TutorialPanel.Showing) || 
                    (RemainingText != null && RemainingText.Count > 0) || PostTutTextScript != null)
                {
                    return true;
                }

                return false;
            }
        }

		/// <summary>
		/// Advance the tutorial forward to the next step, and apply modifiers
		/// </summary>
		public void AdvanceTutorial()
		{
            // Moves to the next enum value, so the declaration order of TutorialState is the step
            // order. Some steps spawn a helper unit at a fixed hex point on entry.
            TutorialState += 1;

            switch (TutorialState)
            {
                case TutorialState.BuildFirebase:
                    SpawnUnit(SavableObjectType.Engineer, new PointyHexPoint(10, 15));
                    break;
                case TutorialState.RangerScout:
                    SpawnUnit(SavableObjectType.Ranger, new PointyHexPoint(8, 16));
                    break;
                case TutorialState.Artillery:
                    SpawnUnit(SavableObjectType.Artillery, new PointyHexPoint(8, 16));
                    break;
                case TutorialState.Finished:
                    DisplayTutorialMessage(null, String.Format(Strings.PostTutorial1, GameDuration),
                        String.Format(Strings.PostTutorial2, GameDuration));
                    break;
            }

            StartTutorialStep();
		}

        private void StartTutorialStep()
        {
            // Cleared first, so only the new step's tiles remain allowed.
            AvailablePositions.Clear();

            switch (TutorialState)
            {
                // May only click in (15, 13)
                // pan camera to (17, 12)
                case TutorialState.GatherIntel:
                    // The camera pans to the base now, and after the last message to hex (17, 12).
                    if (CameraController.InstanceExists && MapManager.InstanceExists && GameController.InstanceExists)
                    {
                        CameraController.Instance.PanTo(GameController.Instance.USABase.transform.position);
                    }

                    AvailablePositions.Add(new PointyHexPoint(15, 13));
                    Action act1 = delegate()
                                  {
                                      if (CameraController.InstanceExists && MapManager.InstanceExists)
                                      {
                                          CameraController.Instance.PanTo(MapManager.Instance.Grid[new PointyHexPoint(17, 12)].transform.position);
                                      }
                                  };

                    DisplayTutorialMessage(act1, Strings.GatherIntel1, Strings.GatherIntel2, Strings.GatherIntel3);
                    break;
                    
                // May only buy infantry
                case TutorialState.BuildInfantry:
                    DeselectObject();
					Action act2 = delegate() 
					{ 
						if (GameUI.InstanceExists) { GameUI.Instance.PanToMainBase(); }
					};
                    DisplayTutorialMessage(act2, Strings.BuildInfantry1, Strings.BuildInfantry2, Strings.BuildInfantry3);
                    break;
                     
                // Pickup infantry
                case TutorialState.PickUpInfantry:
                    DeselectObject();
                    DisplayTutorialMessage(null, Strings.PickupUnit1, Strings.PickupUnit2);
                    break;
                 
                // Offload on square to west
                case TutorialState.TransportInfantry:
                    AvailablePositions.Add(new PointyHexPoint(10, 21));
                    DisplayTutorialMessage(null, Strings.Offload1);
                    break;
                    
                //  Can attack enemy
                case TutorialState.EngageEnemy:
                    AvailablePositions.Add(new PointyHexPoint(9, 21));
                    DisplayTutorialMessage(null, Strings.Combat1);
                    break;
                    
                // One unit with no action left
                case TutorialState.EndTurn1:
                    DeselectObject();
                    // Each player unit that could still act skips its turn, leaving ending the
                    // turn as the remaining action; StartPlayerTurn advances EndTurn1 when the
                    // next turn begins.
                    for (int i = 0; i < PlayerUnits.Count; i++)
                    {
                        USAUnit Unit = PlayerUnits[i];
                        if (Unit.CanActThisTurn() && Unit.Active)
                        {
                            Unit.SkipTurn();
                        }
                    }
                    DisplayTutorialMessage(null, Strings.EndTurn1, Strings.EndTurn2, Strings.EndTurn3);
                    break;
                    
                // Can resupply
                case TutorialState.Resupply:
                    AvailablePositions.Add(new PointyHexPoint(15, 13));
                    DisplayTutorialMessage(null, Strings.Supply1, Strings.Supply2, Strings.Supply3);
                    break;
                    
                // Can build firebase
                case TutorialState.BuildFirebase:
                    AvailablePositions.Add(new PointyHexPoint(8, 16));
                    Action act4 = delegate()
                                  {
                                      if (CameraController.InstanceExists && MapManager.InstanceExists)
                                      {
                                          CameraController.Instance.PanTo(MapManager.Instance.Grid[new PointyHexPoint(8, 15)].transform.position);
                                      }
                                  };
                    DisplayTutorialMessage(act4, Strings.Firebase1, Strings.Firebase2);
                    break;

                // Rangers can move into village
                case TutorialState.RangerScout:
                    AvailablePositions.Add(new PointyHexPoint(5, 18));
                    DisplayTutorialMessage(null, Strings.Rangers1, Strings.Rangers2);
                    break;
                    
                // Can attack NVA base
                case TutorialState.Artillery:
                    AvailablePositions.Add(new PointyHexPoint(2, 18));
                    // The artillery text has its {0} filled with NVABaseCost.
                    DisplayTutorialMessage(null, String.Format(Strings.Artillery, NVABaseCost), Strings.Artillery2, Strings.Artillery3);
                    break;
            }
        }
        
        /// <summary>
        /// Replaces any queued text. With a panel, the messages queue, the first one shows and
        /// input is locked until ShowNextTutorialMessage empties the queue; without one, the action
        /// runs at once.
        /// </summary>
        public void DisplayTutorialMessage(Action PostMessageScript, params string[] Messages)
        {
            if (RemainingText == null)
            {
                RemainingText = new Queue<string>();
            }
            else
            {
                RemainingText.Clear();
            }
            
            if (Messages != null && TutorialPanel != null)
            {
                for (int i = 0; i < Messages.Length; i++)
                {
                    RemainingText.Enqueue(Messages[i]);
                }

                PostTutTextScript = PostMessageScript;
                ShowNextTutorialMessage();
                UIManager.instance.LockInput();
            }
            else
            {   
                if (PostMessageScript != null)
                {
                    PostMessageScript();
                }
            }
        }

        private void ShowNextTutorialMessage()
        {
            if (RemainingText != null && TutorialPanel != null)
            {
                // Each tap shows the next queued message. A tap after the queue is empty runs the
                // post action once, hides the panel and unlocks input.
                if (TutorialPanel.CanAdvance)
                {
                    if (RemainingText.Count > 0)
                    {
						if (TutorialPanel != null)
						{
							TutorialPanel.Show(RemainingText.Dequeue());
						}
                    }
                    else
                    {
                        if (PostTutTextScript != null)
                        {
                            PostTutTextScript();
                            PostTutTextScript = null;
                        }

						if (TutorialPanel != null)
						{
	                        TutorialPanel.Hide();
						}
						UIManager.instance.UnlockInput();
                    }    
                }
            }
            else
            {
                // Without the text queue or the panel, the pending action still runs and input is
                // unlocked.
                if (PostTutTextScript != null)
                {
                    PostTutTextScript();
                    PostTutTextScript = null;
                }
                UIManager.instance.UnlockInput();
            }
        }

        /// <summary>
        /// Return the available actions in a popup for a given tutorial state
        /// </summary>
        /// <returns>The tutorial action filters.</returns>
        public PopupOptions GetTutorialActionFilters()
        {
            // Each step allows a fixed set of popup actions, which SelectObject ANDs with the
            // object's own options.
            switch (TutorialState)
            {
                case TutorialState.GatherIntel:
                    return PopupOptions.Move;
                case TutorialState.BuildInfantry:
                    return PopupOptions.BuildUnits;
                case TutorialState.PickUpInfantry:
                    return PopupOptions.Pickup;
                case TutorialState.TransportInfantry:
                    return PopupOptions.Move | PopupOptions.DropOff;
                case TutorialState.EngageEnemy:
                    return PopupOptions.Move | PopupOptions.Attack;
                case TutorialState.EndTurn1:
                    return PopupOptions.None;
                case TutorialState.Resupply:
                    return PopupOptions.Resupply;
                case TutorialState.BuildFirebase:
                    return PopupOptions.ConstructFireBase;
                case TutorialState.RangerScout:
                    return PopupOptions.Move;
                case TutorialState.Artillery:
                    return PopupOptions.Attack;
                default:
                    return (PopupOptions)0xfffffff;
            }
        }

        /// <summary>
        /// Serialized text defaults, editable through the Strings field. Entries containing {0} are
        /// formatted with GameDuration or NVABaseCost before display.
        /// </summary>
        [Serializable]
        private class TutorialStrings
        {
            [Multiline] public string GatherIntel1 = "Welcome to Vietnam.\n" +
                "You are tasked with securing this province and maintaining relations with the local populace. Every mission is unique, but you always begin with a base near the eastern edge of the map.";
            [Multiline] public string GatherIntel2 = "Your first objective should be to establish a foothold in the region. Vietcong operatives advance from randomly scattered invisible points on the map, towards local villages in attempts to sway their support. Intercepting these units is critical to victory.";
            [Multiline] public string GatherIntel3 = "Friendly infantry can visit local villages in order to attempt to extract information about active enemy operatives.\n" +
                "Select your infantry unit and order him to move to the nearest village.";
            [Multiline] public string BuildInfantry1 = "An enemy has been spotted! Enemy units move two tiles per turn. This unit will arrive at the village and influence its hearts and minds score if we do not act immediately. Ground units cannot move very far in one turn, but helicopters can transport infantry greater distances.";
            [Multiline] public string BuildInfantry2 = "We already control a Huey transport helicopter, so all we require is an additional infantry unit. New units can be trained at your main base.\n" +
                "Select it and train a new infantry unit to engage the enemy. You can pan straight to your main base using the icon on the right of the screen.";
            [Multiline] public string BuildInfantry3 = "We already control a Huey transport helicopter, so all we require is an additional infantry unit. New units can be trained at your main base.\n" +
                "Select it and train a new infantry unit to engage the enemy. You can pan straight to your main base using the icon on the right of the screen.";
            [Multiline] public string PickupUnit1 = "The USA infantry unit is a cheap unit but an above average-combatant. They are well suited to fighting ordinary Vietcong infantry. However, they cannot move very far, and like all US units are hampered by difficult terrain.";
            [Multiline] public string PickupUnit2 = "Select your Huey helicopter inside your base, then order it to pick up your newly constructed infantry unit.";
            [Multiline] public string Offload1 = "Hueys can only transport one unit or item at a time. Once carrying cargo, their interactions change in order to allow you to transport it to its destination. Order your Huey to offload your infantry unit next to the enemy to the north-west.";
            [Multiline] public string Combat1 = "Units automatically enter combat when entering tiles occupied by hostile units. Different units have different strengths that affect their chance of success. Order your infantry to move into the enemy tile to engage them.";
            [Multiline] public string EndTurn1 = "Congratulations! Your infantry has successfully neutralised the enemy. Defeating enemy units positively impacts the hearts and minds score of the nearest village, and awards you with \u00A0 1 000";
            [Multiline] public string EndTurn2 = "Your units recover movement points at the beginning of every new turn. At the end of every turn, new enemy units will appear and existing ones will proceed with their operations.\n" +
                "End your turn now by pressing the button in the lower-right of the screen.";
            [Multiline] public string EndTurn3 = "Your units recover movement points at the beginning of every new turn. At the end of every turn, new enemy units will appear and existing ones will proceed with their operations.\n" +
                "End your turn now by pressing the button in the lower-right of the screen.";
            [Multiline] public string Supply1 = "Units consume supply points for every turn they spend outside of a friendly base. If units run out of supply points, they are destroyed. The blue dot appearing over your infantry indicates it is running low on supply.";
            [Multiline] public string Supply2 = "Units can resupply by returning to a main base or firebase. Alternatively, Hueys and Chinooks can transport supplies from a base to units in the field. Select your Huey and order it to resupply the infantry unit in the village.";
            [Multiline] public string Supply3 = "Units can resupply by returning to a main base or firebase. Alternatively, Hueys and Chinooks can transport supplies from a base to units in the field. Select your Huey and order it to resupply the infantry unit in the village.";
            [Multiline] public string Firebase1 = "Your huey cannot complete the mission in one turn. Complex missions will continue over multiple turns if they have to, and units will remember their targets.";
            [Multiline] public string Firebase2 = "Having good response time across the map is very tactically important, and the position of your firebase is critical. You have been provided with an Engineer unit. Select it and construct a firebase at the marked tile.";
            [Multiline] public string Rangers1 = "Rangers are excellent scouting units with further detection ranges than any of your other units. They are also stealthed and will not be intercepted by enemies, and have a high supply threshold and can remain active for many turns.";
            [Multiline] public string Rangers2 = "You have been provided with a free Ranger unit in your new firebase.\n" +
                "Select it and move it towards the jungle to the north-west.";
            [Multiline] public string Artillery = "Your rangers have detected an NVA base camp. These footholds into the territory are very dangerous, and cost you \u00A0 {0} every turn they are active. They are usually established near villages that are under NVA control.";
            [Multiline] public string Artillery2 = "You have been provided with a free Howitzer unit in your new firebase. Artillery is a long range weapon that can only be deployed in US bases, and needs to be restocked regularly with ammunition from your main base.";
            [Multiline] public string Artillery3 = "Select your artillery. Its range will be displayed. Attack the NVA base to destroy it.";
            [Multiline] public string PostTutorial1 = "This concludes basic training. Enemy AI has now been enabled. You can continue playing this scenario to its conclusion on turn {0}. You win if the final hearts and minds score is 50 or higher. Good luck!";
            [Multiline] public string PostTutorial2 = "This concludes basic training. Enemy AI has now been enabled. You can continue playing this scenario to its conclusion on turn {0}. You win if the final hearts and minds score is 50 or higher. Good luck!";
        }

        [SerializeField]
        private TutorialStrings Strings;

        /// <summary>
        /// Action to run after the last queued message; it is cleared once run.
        /// </summary>
        private Action PostTutTextScript;
        /// <summary>
        /// Queued tutorial text, created on first use and cleared by each new message set.
        /// </summary>
        Queue<string> RemainingText;
    }
}
