/*
 * Runs a hex-grid combat unit through each turn as a state machine that Update advances every
 * frame. Each player turn refills its movement points, and following a path spends them one step
 * at a time. It also handles fights it starts on its own or is ordered into, and the death
 * sequence. SetState is the one place the state changes. Leaving Moving, OnMission or Fighting
 * re-checks the current tile for enemies and interceptions, which can start a new fight at once.
 * Engage settles the outcome with one random roll, then gives each side a CombatInfo that Update
 * plays out as positioning, shooting, taking hits and approaching. Most turn data lives in
 * SaveData so it survives save and load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Grids;
using Vietnam.Audio;
using Vietnam.Effects;
using Vietnam.Terrain;
using Vietnam.GameSystems;
using Vietnam.UI;

namespace Vietnam.Units
{
	/// <summary>
	/// Subclasses supply TakeHit, which runs whenever a combat enters the TakingHit stage. State
	/// and CombatInfo are kept on the object only, not in SaveData.
	/// </summary>
	public abstract class Unit : TileObject, ITargetable
	{
		/// <summary>
		/// Rate at which MovementInfo.MovementProgress grows per second; progress runs from 0 to 1
		/// for each tile, so a speed of 2 crosses a tile in half a second.
		/// </summary>
		public float MovementSpeed = 1;
		/// <summary>
		/// Tiles a unit may cross per turn: MovesLeft is reset to three times this and each step
		/// costs three by default, so a range of 2 gives 6 points and two steps.
		/// </summary>
		public int MovementRange = 1;
		public Animation AnimatorToUse;
		public bool CanAttackHelicopters = false;
		public bool CanGatherIntelligence = false;
		/// <summary>
		/// Passed unchanged to Village.GatherIntelligence when this unit tries to gather on a
		/// village.
		/// </summary>
		public float IntelligenceChanceModifier = 1.0f;
		/// <summary>
		/// Optional aim point; incoming projectiles and the explosion in HitByProjectile use it
		/// instead of the unit's own transform.
		/// </summary>
		public Transform ProjectileTarget;
		public string FireSound;
		/// <summary>
		/// When true, the AudioSource kept in FiringSound is stopped as soon as the unit leaves the
		/// Fighting combat stage or the Fighting unit state.
		/// </summary>
		public bool LoopFireSound;
		public float FireSoundDelay = 0;
		public bool WeatherAttackPenalty;
		public string HitSound;
		public string DieEffect;
		public string DieSound;
		/// <summary>
		/// Turned toward the opponent during combat stages, while ordinary movement turns the whole
		/// transform.
		/// </summary>
		public Transform CombatFaceTransform;
		public string Projectile;
		public bool SpottingBonus = false;

		/// <summary>
		/// Remaining movement points, spent three per step by default and clamped at zero; held in
		/// SaveData so it persists across saves.
		/// </summary>
		public int MovesLeft
		{
			get
			{
				return ((UnitSavableData)SaveData).MovesLeft;
			}
			set
			{
				((UnitSavableData)SaveData).MovesLeft = value;
			}
		}

		public UnitMission CurrentMission
		{
			get
			{
				return ((UnitSavableData)SaveData).CurrentMission;
			}
			set
			{
				((UnitSavableData)SaveData).CurrentMission = value;
			}
		}

		/// <summary>
		/// An inactive unit never starts combat through CheckForCombat.
		/// </summary>
		public bool Active
		{
			get
			{
				return ((UnitSavableData)SaveData).Active;
			}
			set
			{
				((UnitSavableData)SaveData).Active = value;
			}
		}

		/// <summary>
		/// Path progress used while Moving or Fleeing; FollowPath loads a path into it and Update
		/// advances it.
		/// </summary>
		private MovementInfo MovementInfo;
		/// <summary>
		/// Describes the fight in progress; only meaningful while State is Fighting, and replaced
		/// whole by each EnterCombat call.
		/// </summary>
		protected CombatInfo CombatInfo;
		/// <summary>
		/// Source returned when the fire sound starts, kept so a looping sound can be stopped
		/// later.
		/// </summary>
		protected AudioSource FiringSound;

		/// <summary>
		/// Change this only through SetState so the exit and entry hooks run.
		/// </summary>
		private UnitState _State;
		public UnitState State
		{
			get
			{
				return _State;
			}
		}

		public bool HasAttacked
		{
			get
			{
				return ((UnitSavableData)SaveData).HasAttacked;
			}
			set
			{
				((UnitSavableData)SaveData).HasAttacked = value;
			}
		}

		public bool MovingForFree
		{
			get
			{
				return ((UnitSavableData)SaveData).MovingForFree;
			}
			set
			{
				((UnitSavableData)SaveData).MovingForFree = value;
			}
		}

		public bool SuppressCombat
		{
			get
			{
				return ((UnitSavableData)SaveData).SuppressCombat;
			}
			set
			{
				((UnitSavableData)SaveData).SuppressCombat = value;
			}
		}

		public bool SkippedTurn
		{
			get
			{
				return ((UnitSavableData)SaveData).SkippedTurn;
			}
			set
			{
				((UnitSavableData)SaveData).SkippedTurn = value;
			}
		}

		public AnimationState CurrentlyPlayingAnimationState { get; private set; }

		/// <summary>
		/// Subclasses may return a different Animation; every clip check in this class goes through
		/// this property.
		/// </summary>
		public virtual Animation CurrentAnimation
		{
			get
			{
				return AnimatorToUse;
			}
		}

		/// <summary>
		/// Maximum hex distance for ordered and indirect attacks; zero removes the Attack option
		/// and any chance to act by attacking.
		/// </summary>
		public int CombatRange = 1;
		/// <summary>
		/// Seconds spent walking into the combat stance before shooting, and again walking forward
		/// or back after shooting ends.
		/// </summary>
		public float PositioningTime = 0.3f;
		/// <summary>
		/// Seconds from combat start until shooting ends; in direct combat both sides use the
		/// larger of their two values.
		/// </summary>
		public float CombatTime = 1.50f;
		/// <summary>
		/// Seconds into combat when hit effects play and a pending hit lands; in direct combat both
		/// sides use the smaller of their two values.
		/// </summary>
		public float HitTime = 1.00f;
		public bool CanAttackBuildings = true;
		/// <summary>
		/// Multiplier on attack strength for indirect fire, e.g. a strength of 6 becomes 4.02.
		/// </summary>
		public float IndirectFirePenalty = 0.67f;

		public override bool HasStats
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// True only when no points have been spent this turn, e.g. range 2 with all 6 points left.
		/// </summary>
		public bool FullMoves
		{
			get
			{
				return MovesLeft == MovementRange * 3;
			}
		}


		[SerializeField]
		Faction faction;
		public Faction Faction
		{
			get
			{
				return faction;
			}
		}

		[SerializeField]
		int combatStrength;
		/// <summary>
		/// Virtual so subclasses can adjust it; combat odds and the choice of target read this
		/// property.
		/// </summary>
		public virtual int CombatStrength
		{
			get
			{
				return combatStrength;
			}
		}

		[SerializeField]
		public string enemyHitEffectName;
		[SerializeField]
		public string enemyHitSoundName;
		/// <summary>
		/// The effect and sound named here are played by the opponent, at the opponent's position,
		/// when its combat reaches HitTime.
		/// </summary>
		public string EnemyHitEffectName
		{
			get { return enemyHitEffectName; }
		}
		public string EnemyHitSoundName
		{
			get { return enemyHitSoundName; }
		}

		/// <summary>
		/// Starts from the base options and adds Move when the unit can move at all, ResumeMission
		/// when a stored mission can still continue, and Attack when it has not attacked this turn
		/// and has some range.
		/// </summary>
		public override PopupOptions GetSelectionUI()
		{
			PopupOptions Result = base.GetSelectionUI();
			if (MovementRange > 0)
				Result |= PopupOptions.Move;
			if (CurrentMission != null && CurrentMission.CanContinue())
				Result |= PopupOptions.ResumeMission;
			if (!HasAttacked && CombatRange > 0)
				Result |= PopupOptions.Attack;
			return Result;
		}
			
		/// <summary>
		/// Only ResumeMission and Move are handled here, each after queuing its own voice sound;
		/// every action is still passed on to the base implementation.
		/// </summary>
		public override void Interact(MapTile Tile, PopupOptions Action)
		{
			switch (Action)
			{
				case PopupOptions.ResumeMission:
					VOQueue.EnqueueSound("VOResume");
					ResumeMission();
					break;
				case PopupOptions.Move:
					VOQueue.EnqueueSound("VOMove");
					MoveTo(Tile.Position, false);
					break;
				default:
					//Don't intercept
					break;
			}
			base.Interact(Tile, Action);
		}

		/// <summary>
		/// Ordered attacks always take the indirect path, so the attacker stays on its tile, range
		/// is checked against CombatRange and IndirectFirePenalty applies. A target that is not a
		/// Unit arrives as null, and Engage logs an error.
		/// </summary>
		public override void Interact(TileObject TileObject, PopupOptions Action)
		{
			switch (Action)
			{
				case PopupOptions.Attack:
					VOQueue.EnqueueSound("VOAttack");
					Engage(TileObject as Unit, true, false);
					break;
			}

			base.Interact(TileObject, Action);
		}
			
		/// <summary>
		/// Move asks the map manager and, if none exists, logs an error and falls back to the base
		/// answer. Attack is allowed only within CombatRange and only when the tile holds a visible
		/// unit of another faction, whatever that unit's state.
		/// </summary>
		public override InteractionType CanInteract(MapTile Tile, PopupOptions Action)
		{
			switch (Action)
			{
				case PopupOptions.ResumeMission:
					return InteractionType.CanInteractWithTile;
				case PopupOptions.Move:
					if (MapManager.InstanceExists)
						return MapManager.Instance.CanUnitEnterTile(this, Tile, true) ? InteractionType.CanInteractWithTile : InteractionType.CannotInteract;
					Debug.LogError("Can't handle move action without map manager");
					break;
				case PopupOptions.Attack:
					var DistanceFromTile = Tile.Position.DistanceFrom(ContainingTile.Position);
					if (DistanceFromTile <= CombatRange)
						//Direct Fire
						foreach (var OtherUnit in Tile.ContainedUnits)
							if (OtherUnit != this && OtherUnit.Visible && OtherUnit.Faction != Faction)
								return InteractionType.CanInteractWithUnitsOnTile;
					return InteractionType.CannotInteract;
					
			}

			return base.CanInteract(Tile, Action);
		}

		/// <summary>
		/// Yields the same visible enemy units that made CanInteract allow Attack; any other action
		/// yields nothing, and the base is not consulted.
		/// </summary>
		public override IEnumerable<TileObject> GetInteractionUnits(MapTile Tile, PopupOptions Action)
		{
			switch (Action)
			{
				case PopupOptions.Attack:
					foreach (var OtherUnit in Tile.ContainedUnits)
						if (OtherUnit != this && OtherUnit.Visible && OtherUnit.Faction != Faction)
							yield return OtherUnit;
					break;
			}
		}

		/// <summary>
		/// Refills movement points to three per tile of range and clears the attack and skip flags.
		/// A gatherer that starts its turn on a village also gets another try.
		/// </summary>
		public override void OnPlayerTurnStart()
		{
			base.OnPlayerTurnStart();

			MovesLeft = MovementRange * 3;
			HasAttacked = false;
			SkippedTurn = false;

			TryGatherIntelligence();
		}

		/// <summary>
		/// The death effect and sound are optional and are skipped when their names are empty; both
		/// play before the base removal.
		/// </summary>
		public override void Kill()
		{
			if (!string.IsNullOrEmpty(DieEffect)) 
				EffectsManager.Instance.Emit(DieEffect, transform.position);
			if (!string.IsNullOrEmpty(DieSound))
				SoundBank.PlaySound(DieSound, transform.position);
			base.Kill();
		}

		/// <summary>
		/// Paths need at least two points and must start on the unit's tile. Only the first step is
		/// paid for here; Update pays for each later step as it begins. So a range 1 unit with 3
		/// points pays 3, reaches the next tile with 0 left and stops there.
		/// </summary>
		public virtual void FollowPath(PointList<PointyHexPoint> Path)
		{
			if (Path == null || Path.Count < 2)
				return;

			if (Path[0] != ContainingTile.Position)
			{
				Debug.LogError("Trying to move a unit with a path that doesn't start at that unit's position");
				return;
			}

			//Deduct movement cost for first movement tile in path
			if (!MovingForFree)
				MovesLeft = Mathf.Max(MovesLeft - GetMovementCost(Path[0], Path[1]), 0);

			MovementInfo.UpdateForPath(Path);
		}

		/// <summary>
		/// Movement is always issued as a MoveMission and started through ResumeMission; FreeMove
		/// makes every step of it cost nothing.
		/// </summary>
		public virtual void MoveTo(PointyHexPoint Position, bool FreeMove)
		{
			MovingForFree = FreeMove;
			CurrentMission = new MoveMission(this, Position, false);
			ResumeMission();
		}

		protected virtual float GetMovementSpeed()
		{
			return MovementSpeed;
		}

		public override void Initialize(MapTile StartTile)
		{
			base.Initialize(StartTile);

			SetState(UnitState.Idle);
		}

		/// <summary>
		/// A unit that appears on a tile with enemies fights at once, and interceptors get their
		/// chance at the new tile too.
		/// </summary>
		public override void OnSpawn(MapTile StartTile)
		{
			base.OnSpawn(StartTile);

			CheckForCombat(StartTile);

			GameController.Instance.CheckForInterception(this);	//In case there are units that can intercep at the new tile
		}

		/// <summary>
		/// Does nothing when the mission says it cannot continue; otherwise the state returned by
		/// Continue becomes the unit's state.
		/// </summary>
		public virtual void ResumeMission()
		{
			if (CurrentMission == null)
			{
				Debug.LogError("Trying to resume a mission when one does not exist");
				return;
			}
			if (CurrentMission.CanContinue())
				SetState(CurrentMission.Continue());
		}

		/// <summary>
		/// Uses the same enemy filter as CheckForCombat, only idle units of another faction, but
		/// skips the activity, suppression and strength checks.
		/// </summary>
		public virtual bool IsEnemyOnTile(MapTile TargetTile)
		{
			foreach (Unit unit in TargetTile.ContainedUnits)
				if (unit != this && unit.Faction != Faction && unit.State == UnitState.Idle)
					return true;
			if (CanAttackHelicopters)
			{
				foreach (var unit in TargetTile.ContainedHelicopters)
					if (unit != this && unit.Faction != Faction && unit.State == UnitState.Idle)
						return true;
			}
			return false;
		}

		/// <summary>
		/// Finds enemies on the given tile. If there are any, starts combat and returns true.
		/// If there are no enemies on that tile, return false
		/// </summary>
		protected virtual bool CheckForCombat(MapTile TargetTile)
		{
			// Fleeing, inactive or suppressed units and those with no strength never start a
			// fight.
			if (!Active || State == UnitState.Fleeing)
				return false;
			
			if (SuppressCombat)
				return false;

			if (CombatStrength <= 0)
				return false;
			
			// Picks the strongest idle enemy. The strict comparison keeps the first one found on
			// ties, and ground units are scanned before helicopters.
			Unit TargetEngagementUnit = null;

			//Check direct fire engagements
			foreach (Unit unit in TargetTile.ContainedUnits)
				if (unit != this && unit.Faction != Faction && unit.State == UnitState.Idle)
				{
					if (TargetEngagementUnit == null || unit.CombatStrength > TargetEngagementUnit.CombatStrength)
						TargetEngagementUnit = unit;
				}

			if (CanAttackHelicopters)
			{
				foreach (var unit in TargetTile.ContainedHelicopters)
					if (unit != this && unit.Faction != Faction && unit.State == UnitState.Idle)
					{
						if (TargetEngagementUnit == null || unit.CombatStrength > TargetEngagementUnit.CombatStrength)
							TargetEngagementUnit = unit;
					}
			}

			if (TargetEngagementUnit != null)
			{
				Engage(TargetEngagementUnit, false, false);
				return true;
			}
			//Then check for enemy buildings
			if (CanAttackBuildings)
			{
				// Buildings are considered only when no enemy unit was found, and only if they
				// implement ITargetable and belong to another faction.
				var TargetableBuilding = TargetTile.ContainedBuilding as ITargetable;
				if (TargetableBuilding != null && TargetableBuilding.Faction != Faction)
				{
					Engage(TargetableBuilding, false, false);
					return true;
				}
			}

			//No enemies nearby
			return false;
		}

		/// <summary>
		/// True when no interception stopped the unit on the tile it just entered.
		/// </summary>
		protected virtual bool ArrivedAtNewTile()
		{
			return !GameController.Instance.CheckForInterception(this);	//In case there are units that can intercep at the new tile
		}

		//Indirect means that this unit is sitting on a tile and throwing something at a target (i.e. artillery) rather than directly engaging an enemy
		//Defender's bonus occurs if we are the one who was first attacked this turn
		public virtual float GetCombatChance(ITargetable Target, bool Indirect, bool NoDefensiveBonus)
		{
			CombatModifiers tempModifiers = CombatModifiers.None;
			return GetCombatChance(Target, Indirect, NoDefensiveBonus, out tempModifiers);
		}
		/// <summary>
		/// The chance of winning is attack divided by attack plus defense. Attack 6 against defense
		/// 4 gives 0.6, and an indirect 4.02 against 4 gives about 0.50. The controller may rescale
		/// attack and terrain may raise defense, and both record what applied in ActiveModifiers.
		/// </summary>
		public virtual float GetCombatChance(ITargetable Target, bool Indirect, bool NoDefensiveBonus, out CombatModifiers ActiveModifiers)
		{

			ActiveModifiers = CombatModifiers.None;
			float AttackerStrength = Indirect ? CombatStrength * IndirectFirePenalty : CombatStrength;
			if (GameController.InstanceExists)
				AttackerStrength = GameController.Instance.ModifyAttack(Target, this, AttackerStrength, ref ActiveModifiers);
			float DefenderStrength = Target.GetDefensiveCombatStrength(ref ActiveModifiers, NoDefensiveBonus) + AttackerStrength;
			return AttackerStrength / DefenderStrength;
		}

		/// <summary>
		/// Unless NoDefensiveBonus is set, terrain may adjust defense through the controller.
		/// Otherwise the serialized base strength field is returned directly, not the virtual
		/// CombatStrength property.
		/// </summary>
		public virtual float GetDefensiveCombatStrength(ref CombatModifiers ActiveModifiers, bool NoDefensiveBonus)
		{
			if (GameController.InstanceExists && !NoDefensiveBonus)
				return GameController.Instance.ModifyDefenseForTerrain(this, CombatStrength, ref ActiveModifiers);
			return combatStrength;
		}

		//Indirect means that this unit is sitting on a tile and throwing something at a target (i.e. artillery) rather than directly engaging an enemy
		public virtual void Engage(ITargetable Target, bool Indirect, bool NoDefensiveBonus)
		{
			if (Target == null)
			{
				Debug.LogError("Trying to enter combat with a null unit");
				return;
			}
			// Hex distance between the two tiles: indirect fire may reach up to CombatRange,
			// direct fire only the same or an adjacent tile.
			int EngagementDistance = (Target.ContainingTile.Position - ContainingTile.Position).Magnitude();
			if (Indirect && EngagementDistance > CombatRange)
			{
				Debug.LogError("Trying to enter combat with a unit that's out of range");
				return;
			}
			if (!Indirect && EngagementDistance > 1)
			{
				Debug.LogError("Trying to engage in direct combat with a unit that's not adjacent or in our tile");
				return;
			}

			// The whole outcome is settled by this one roll before any animation plays; while a
			// tutorial is running the attacker always wins.
			float CombatChance = GetCombatChance(Target, Indirect, NoDefensiveBonus);
			bool Victory = UnityEngine.Random.value < CombatChance;
			if (GameController.InstanceExists && GameController.Instance.TutorialState != TutorialState.Finished && GameController.Instance.TutorialState != TutorialState.None)
				Victory = true;

			// EnemyTileEdgeToStandOn goes to this unit and TileEdgeToStandOn to the target. On a
			// shared tile the attacker stands toward the east neighbour and the defender toward
			// the west. From an adjacent tile the attacker's offset points from the target's tile
			// back to its own, and the defender gets Zero and stays put. Indirect combat uses Zero
			// for both, so neither side moves.
			PointyHexPoint TileEdgeToStandOn;
			PointyHexPoint EnemyTileEdgeToStandOn;
			if (Indirect)
				TileEdgeToStandOn = EnemyTileEdgeToStandOn = PointyHexPoint.Zero;
			else if (Target.ContainingTile == ContainingTile)
			{
				EnemyTileEdgeToStandOn = PointyHexPoint.East;
				TileEdgeToStandOn = PointyHexPoint.West;
			}
			else
			{
				EnemyTileEdgeToStandOn = ContainingTile.Position - Target.ContainingTile.Position;
				TileEdgeToStandOn = PointyHexPoint.Zero;
			}

			// Set before any animation runs, so the unit cannot be ordered to attack again this
			// turn.
			HasAttacked = true;

			// A projectile is fired only at Unit targets, and only when a projectile name and the
			// effects manager both exist; it aims a little above the target's aim point.
			ProjectileEffect ProjectileEffect = null;
			var TargetAsUnit = Target as Unit;
			if (!string.IsNullOrEmpty(Projectile) && EffectsManager.InstanceExists && TargetAsUnit != null)
			{
				Transform ProjectileAim = TargetAsUnit.transform;
				if (TargetAsUnit.ProjectileTarget != null)
					ProjectileAim = TargetAsUnit.ProjectileTarget;
				ProjectileEffect = EffectsManager.Instance.EmitProjectileEffect(Projectile, transform.position, ProjectileAim.position + Vector3.up * 0.25f);
			}

			// Direct combat keeps both sides in step: the earlier hit time and the longer combat
			// time win. Hit times 1.0 and 0.6 give 0.6, and combat times 1.5 and 2.0 give 2.0.
			float hitTime = HitTime;
			float combatTime = CombatTime;
			if (TargetAsUnit != null)
			{
				if (!Indirect && TargetAsUnit.HitTime != HitTime)
					hitTime = Mathf.Min(HitTime, TargetAsUnit.HitTime);
				if (!Indirect && TargetAsUnit.CombatTime != CombatTime)
					combatTime = Mathf.Max(CombatTime, TargetAsUnit.CombatTime);
			}

			// The attacker takes a hit only when it loses a direct fight. The defender takes one
			// whenever the attacker wins; if a projectile was fired, that hit waits for the
			// projectile to land instead of HitTime.
			EnterCombat(new CombatInfo()
				{
					IndirectCombat = Indirect,
					TargetTile = Target.ContainingTile,
					TargetUnit = Target,
					HitTime = hitTime,
					CombatTime = combatTime,
					WillTakeHit = !Victory && !Indirect,
					Victorious = Victory,
					TileEdgeToStandOn = EnemyTileEdgeToStandOn
				});
			Target.EnterCombat(new CombatInfo()
				{
					IndirectCombat = Indirect,
					TargetTile = ContainingTile,
					TargetUnit = this,
					WillTakeHit = Victory,
					HitTime = hitTime,
					CombatTime = combatTime,
					WaitForProjectile = ProjectileEffect != null,
					Victorious = !Victory,
					Defending = true,
					TileEdgeToStandOn = TileEdgeToStandOn
				});
			// When the projectile lands it calls HitByProjectile on the target, which applies the
			// held-back hit.
			if (ProjectileEffect != null)
				ProjectileEffect.OnNextProjectileHit += (t) => Target.HitByProjectile();

		}

		/// <summary>
		/// Picks the attack clip: Shoot by default, ShootUp against helicopters and ShootRPG
		/// against mechanical USA units when those clips exist. Direct fighters start in
		/// Positioning with the timer at minus PositioningTime, so reaching zero ends the walk.
		/// Indirect fighters skip that and start at zero, the attacker shooting and the defender
		/// waiting.
		/// </summary>
		public virtual void EnterCombat(CombatInfo Info)
		{
			CombatInfo = Info;
			CombatInfo.AttackAnimation = "Shoot";

			// The else below pairs with the helicopter test, so ShootRPG is tried only for targets
			// that are not helicopters.
			if (Info.TargetUnit != null)
			if (Info.TargetUnit.ObjectClass == TileObjectClass.Helicopter)
			{
				if (CurrentAnimation != null && CurrentAnimation["ShootUp"] != null)
					CombatInfo.AttackAnimation = "ShootUp";
			}
			else
			{
				var tu = Info.TargetUnit as USAUnit;
				if (tu != null && tu.UnitClass == UnitClass.Mechanical && CurrentAnimation != null && CurrentAnimation["ShootRPG"] != null)
					CombatInfo.AttackAnimation = "ShootRPG";


			}
			
			SetState(UnitState.Fighting);
			//Attacker can position
			if (!CombatInfo.IndirectCombat)
			{
				ChangeCombatState(CombatInfo.State.Positioning);
				CombatInfo.CombatTimer = -PositioningTime;
			}
			//Indirect attackers don't move
			else
			{
				if (Info.Defending)
					ChangeCombatState(CombatInfo.State.Waiting);
				else
					ChangeCombatState(CombatInfo.State.Fighting);
				CombatInfo.CombatTimer = 0;
			}
		}

		/// <summary>
		/// Flat cost per step, matching the three points granted per tile of range.
		/// </summary>
		public virtual int GetMovementCost(PointyHexPoint StartPoint, PointyHexPoint DestinationPoint)
		{
			return 3;
		}

		/// <summary>
		/// A unit still has something to do if it has points left, or if it may attack, has no
		/// mission and sees an enemy within range.
		/// </summary>
		public virtual bool CanActThisTurn()
		{
			return MovesLeft > 0 || (!HasAttacked && CombatRange > 0 && CurrentMission == null && VisibleEnemyInRange());
		}

		public virtual bool VisibleEnemyInRange()
		{
			if(CombatRange > 0)
			{
				if (GameController.Instance.GetEnemiesInRange(this, CombatRange).Any(u=>u.Visible))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Drops the current mission as well as marking the skip; the next turn start clears the
		/// flag.
		/// </summary>
		public virtual void SkipTurn()
		{
			SkippedTurn = true;
			CurrentMission = null;
		}

		/// <summary>
		/// The unit is removed later, in Update, once the Die clip has finished or at once if there
		/// is no animation.
		/// </summary>
		protected virtual void Die()
		{
			SetState(UnitState.Dying);
			PlayAnimation("Die");
		}

		/// <summary>
		/// The unit looks for trouble on its tile only when it has not ended up fighting, dying or
		/// fleeing. State already holds the new value here, because SetState assigns it first. Both
		/// checks always run, and intelligence is gathered only if neither combat nor interception
		/// began.
		/// </summary>
		protected virtual void OnEndMoving()
		{
			if (State != UnitState.Fighting && State != UnitState.Dying && State != UnitState.Fleeing)
			{
				bool NoEvents = true;
				NoEvents &= !CheckForCombat(ContainingTile);
				NoEvents &= !GameController.Instance.CheckForInterception(this);
				if (CanGatherIntelligence && NoEvents)
					TryGatherIntelligence();
			}
			SkippedTurn = false;
		}
		/// <summary>
		/// Runs the same checks as OnEndMoving when a mission step ends.
		/// </summary>
		protected virtual void OnEndMission()
		{
			if (State != UnitState.Fighting && State != UnitState.Dying && State != UnitState.Fleeing)
			{
				bool NoEvents = true;
				NoEvents &= !CheckForCombat(ContainingTile);
				NoEvents &= !GameController.Instance.CheckForInterception(this);
				if (CanGatherIntelligence && NoEvents)
					TryGatherIntelligence();
			}
			SkippedTurn = false;
		}
		/// <summary>
		/// Stops a looping fire sound, then runs the same checks as OnEndMoving. So a winner that
		/// has moved onto a tile with more idle enemies starts its next fight right away.
		/// </summary>
		protected virtual void OnEndFighting()
		{
			//Don't play the shooting sound again after the unit has finished shooting
			if (FiringSound != null && LoopFireSound)
				FiringSound.Stop();
			FiringSound = null;
			if (State != UnitState.Fighting && State != UnitState.Dying && State != UnitState.Fleeing)
			{
				bool NoEvents = true;
				NoEvents &= !CheckForCombat(ContainingTile);
				NoEvents &= !GameController.Instance.CheckForInterception(this);
				if (CanGatherIntelligence && NoEvents)
					TryGatherIntelligence();
			}
			SkippedTurn = false;
		}
		protected virtual void OnEndFleeing()
		{
			SkippedTurn = false;
		}
		protected virtual void OnEndDisbanding()
		{
			SkippedTurn = false;
		}

		protected virtual void OnKilled()
		{
			if (GameController.InstanceExists) 
				GameController.Instance.OnUnitKilled(this);
		}

		/// <summary>
		/// Each tile change is reported to the game controller after the base bookkeeping.
		/// </summary>
		protected override void MoveToTile(MapTile NewTile)
		{
			base.MoveToTile(NewTile);
			GameController.Instance.OnUnitMove(this);
		}

		/// <summary>
		/// Returns true when the clip for the requested kind exists, starting it only if it is not
		/// already playing, so calling this every frame does not restart the clip. False lets
		/// callers fall back to another clip.
		/// </summary>
		protected virtual bool PlayAnimationForState(AnimationType Animation)
		{
			if (CurrentAnimation != null)
			{
				switch (Animation)
				{
					case AnimationType.Moving:
						if (CurrentAnimation.GetClip("Move") != null)
						{
							if (!CurrentAnimation.IsPlaying("Move"))
								PlayAnimation("Move");
							return true;
						}
						break;
					case AnimationType.Idle:
						if (CurrentAnimation.GetClip("Idle") != null)
						{
							if (!CurrentAnimation.IsPlaying("Idle"))
								PlayAnimation("Idle");
							return true;
						}
						break;
					case AnimationType.Dying:
						if (CurrentAnimation.GetClip("Die") != null)
						{
							if (!CurrentAnimation.IsPlaying("Die"))
								PlayAnimation("Die");
							return true;
						}
						break;
				}
			}
			return false;
		}
		/// <summary>
		/// The new state is stored before any hook runs, so a hook that starts combat re-enters
		/// SetState cleanly and sees the new state. The entry switch still acts on the NewState
		/// argument even if a hook has already moved the unit on. Entering Idle drops a mission
		/// with no steps left.
		/// </summary>
		protected virtual void SetState(UnitState NewState)
		{
			var OldState = State;
			if (OldState != NewState)
			{
				_State = NewState;
				switch (OldState)
				{
					case UnitState.Moving:
						OnEndMoving();
						GameController.Instance.OnUnitEndMovement(this);
						break;
					case UnitState.OnMission:
						OnEndMission();
						GameController.Instance.OnUnitEndMission(this);
						break;
					case UnitState.Fighting:
						OnEndFighting();
						GameController.Instance.OnUnitEndFighting(this);
						break;
					case UnitState.Fleeing:
						OnEndFleeing();
						break;
					case UnitState.Disbanding:
						OnEndDisbanding();
						break;
				}
				switch (NewState)
				{
					case UnitState.Idle:
						if (CurrentMission != null && !CurrentMission.HasMoreSteps())
							CurrentMission = null;
						break;
					case UnitState.Moving:
						GameController.Instance.OnUnitStartMovement(this);
						break;
					case UnitState.Fighting:
						GameController.Instance.OnUnitEnterCombat(this);
						break;
					case UnitState.OnMission:
						GameController.Instance.OnUnitStartMission(this);
						break;
					case UnitState.Dying:
						GameController.Instance.OnUnitStartDying(this);
						break;
				}
			}
		}

		/// <summary>
		/// Applies a hit that was held back for a projectile; clearing WillTakeHit keeps the hit
		/// from being applied twice.
		/// </summary>
		public void HitByProjectile()
		{
			if (State == UnitState.Fighting && CombatInfo.WillTakeHit)
			{

				if (EffectsManager.InstanceExists)
				{
					Transform Target = transform;
					if (ProjectileTarget != null)
						Target = ProjectileTarget;
					EffectsManager.Instance.Emit("ExplodeHit", Target.position);
				}
				ChangeCombatState(CombatInfo.State.TakingHit);
				CombatInfo.WillTakeHit = false;
			}
		}

		/// <summary>
		/// Leaving the Fighting stage stops a looping fire sound. Entering a stage sets up its
		/// animation and sound, or the start and end points that Update moves between.
		/// </summary>
		protected virtual void ChangeCombatState(CombatInfo.State NewState)
		{

			switch (CombatInfo.CurrentState)
			{
				case CombatInfo.State.Fighting:
					if (FiringSound != null && LoopFireSound)
						FiringSound.Stop();
					FiringSound = null;
					break;
			}

			CombatInfo.CurrentState = NewState;

			var map = MapManager.Instance.Map;
			Transform TargetTransform = null;
			var TargetUnitAsTileObject = CombatInfo.TargetUnit as TileObject;
			if (TargetUnitAsTileObject != null)
				TargetTransform = TargetUnitAsTileObject.transform;

			switch (NewState)
			{
				case CombatInfo.State.TakingHit:
					TakeHit();
					SoundBank.PlaySound(HitSound, transform.position);
					if (CombatInfo.TargetUnit != null && !CombatInfo.IndirectCombat && TargetTransform != null && CombatFaceTransform != null)
						CombatFaceTransform.LookAt(TargetTransform.position);
					break;
				case CombatInfo.State.Fighting:
					if (CurrentAnimation != null && !CurrentAnimation.IsPlaying(CombatInfo.AttackAnimation)
						&& CurrentAnimation.GetClip(CombatInfo.AttackAnimation) != null)
						PlayAnimation(CombatInfo.AttackAnimation);
					if (TargetTransform != null && CombatFaceTransform != null)
						CombatFaceTransform.LookAt(TargetTransform.position);
					FiringSound = SoundBank.PlaySound(FireSound, transform.position, LoopFireSound, FireSoundDelay);
					break;
				case CombatInfo.State.Waiting:
					PlayAnimationForState(AnimationType.Idle);
					break;
				case CombatInfo.State.Positioning:
					CombatInfo.StartPosition = transform.position;
					// The stance point lies three quarters of the way from the target tile's
					// centre to the map position at TargetTile plus the edge offset. For an
					// adjacent attacker that position is its own tile, so it advances a quarter of
					// the way toward the enemy.
					CombatInfo.TargetPosition = CombatInfo.TargetTile.transform.position * 0.25f + map[CombatInfo.TargetTile.Position + CombatInfo.TileEdgeToStandOn] * 0.75f;
					break;
				case CombatInfo.State.Approaching:
					CombatInfo.StartPosition = transform.position;
					// A loser walks back to the centre of its own tile; a winner walks onto the
					// target tile.
					if (!CombatInfo.Victorious)
						CombatInfo.TargetTile = ContainingTile;
					CombatInfo.TargetPosition = CombatInfo.TargetTile.transform.position;
					break;
			}
		}

		/// <summary>
		/// Empty here so subclasses can override it.
		/// </summary>
		public virtual void Heal()
		{
		}

		/// <summary>
		/// Only a Village on the unit's current tile can yield intelligence.
		/// </summary>
		protected virtual void TryGatherIntelligence()
		{
			if (CanGatherIntelligence && ContainingTile != null && ContainingTile.ContainedBuilding != null)
			{
				var TargetVillage = ContainingTile.ContainedBuilding as Village;
				if (TargetVillage != null)
					TargetVillage.GatherIntelligence(IntelligenceChanceModifier);
			}
		}

		/// <summary>
		/// Does nothing and returns false when the clip is missing; on success, records the clip's
		/// state in CurrentlyPlayingAnimationState.
		/// </summary>
		protected virtual bool PlayAnimation(string animName)
		{
			if (CurrentAnimation != null && CurrentAnimation.GetClip(animName) != null)
			{
				CurrentAnimation.Play(animName);
				CurrentlyPlayingAnimationState = CurrentAnimation[animName];
				return true;
			}
			return false;
		}

		/// <summary>
		/// Busy units keep animating even when their renderers are off screen, so the clip checks
		/// below keep progressing; idle units may be culled.
		/// </summary>
		protected virtual void Update()
		{
			if (CurrentAnimation != null)
			{
				if (State != UnitState.Idle)
					CurrentAnimation.cullingType = AnimationCullingType.AlwaysAnimate;
				else
					CurrentAnimation.cullingType = AnimationCullingType.BasedOnRenderers;
			}

			switch (State)
			{
				case UnitState.Moving:
				case UnitState.Fleeing:
					if (!PlayAnimationForState(AnimationType.Moving))
						PlayAnimationForState(AnimationType.Idle);

					// Before leaving a tile the unit checks the next one; if that starts a fight,
					// this frame's step is abandoned.
					if (MovementInfo.MovementProgress == 0)
						if (CheckForCombat(MapManager.Instance.Grid[MovementInfo.NextPoint]))
							break;

					MovementInfo.MovementProgress += Time.deltaTime * GetMovementSpeed();
					Vector3 Position = MovementInfo.GetPosition();
					//Look at our target, but don't tilt us back in the air
					transform.LookAt(Position, Vector3.up);
					//Move await from the tile center we're on now
					transform.position = Position;

					//Arrived at the next node in our path
					if (MovementInfo.MovementProgress >= 1 - Mathf.Epsilon)
					{
						// On reaching a node the unit moves onto that tile. It then stops for an
						// interception, goes on to the next node if points remain, or ends its
						// movement for the turn.
						var NodePoint = MovementInfo.NextPoint;
						var TargetTile = MapManager.Instance.Grid[NodePoint];
						//Rotate properly for the next path
						MoveToTile(TargetTile);

						//If somehow we moved to a tile that has stuff that wants to stop us, handle that
						if (!ArrivedAtNewTile())
						{
							// Only a unit still Moving is snapped to the tile centre and idled;
							// one drawn into combat by the interception keeps its new state.
							if (State == UnitState.Moving)
							{
								transform.position = TargetTile.transform.position;
								SetState(UnitState.Idle);
							}
						}
						//There are nodes left to progress to on the path
						else if (MovesLeft > 0)
						{
							// False means the path is finished, and a mission with further steps
							// then takes over instead of idling.
							if (!MovementInfo.ProgressToNextNode())
							{
								//If I'm on a mission which has more steps, continue the mission
								if (CurrentMission != null && CurrentMission.HasMoreSteps() && CurrentMission.CanContinue())
									ResumeMission();
								else
								{
									transform.position = TargetTile.transform.position;
									SetState(UnitState.Idle);
								}
							}
							else
							{
								//Decrement moves remaining
								if (!MovingForFree)
									MovesLeft = Mathf.Max(MovesLeft - GetMovementCost(ContainingTile.Position, MovementInfo.NextPoint), 0);
								// Points for the next step are paid as it begins. The next tile is
								// checked right away so a fight can start before the unit walks
								// in.
								CheckForCombat(MapManager.Instance.Grid[MovementInfo.NextPoint]);
							}
						}
						//Otherwise, we're done for this turn
						else
						{
							// Out of points: stop on the tile centre, though a mission with
							// further steps may still resume.
							transform.position = TargetTile.transform.position;
							if (CurrentMission != null && CurrentMission.HasMoreSteps() && CurrentMission.CanContinue())
								ResumeMission();
							else
								SetState(UnitState.Idle);
						}
					}
					break;
				case UnitState.OnMission:
				case UnitState.Disbanding:
					// Mission and disband actions wait until their clip is over, or back to Idle,
					// before moving on.
					if (CurrentAnimation == null || !CurrentAnimation.isPlaying || CurrentAnimation.IsPlaying("Idle"))
					{
						if (CurrentMission != null && CurrentMission.HasMoreSteps() && CurrentMission.CanContinue())
							ResumeMission();
						else
							SetState(UnitState.Idle);
					}
					break;
				case UnitState.Fighting:
					// One timer drives every combat stage: it is negative while positioning, then
					// compared with HitTime, CombatTime and CombatTime plus PositioningTime.
					CombatInfo.CombatTimer += Time.deltaTime;
					switch (CombatInfo.CurrentState)
					{
						case CombatInfo.State.Waiting:
							PlayAnimationForState(AnimationType.Idle);
							if (CombatInfo.CombatTimer >= CombatInfo.CombatTime)
								SetState(UnitState.Idle);
							break;
						case CombatInfo.State.Positioning:
							PlayAnimationForState(AnimationType.Moving);
							//Target position, pointing towards the enemy unit

							if (CombatInfo.TileEdgeToStandOn != PointyHexPoint.Zero)
							{
								// Progress runs from 0 to 1 as the timer climbs from minus
								// PositioningTime to zero; at -0.15 with 0.3 it is 0.5.
								float LerpProgress = Mathf.Clamp01((CombatInfo.CombatTimer + PositioningTime) / PositioningTime);
								Vector3 LerpedPosition = Vector3.Lerp(CombatInfo.StartPosition, CombatInfo.TargetPosition, LerpProgress);
								//Keep our face pointed to the enemy position
								if (CombatFaceTransform != null)
									CombatFaceTransform.LookAt(LerpedPosition);
								//Move
								transform.position = LerpedPosition;
							}

							if (CombatInfo.CombatTimer >= 0)
								ChangeCombatState(CombatInfo.State.Fighting);
							break;
						case CombatInfo.State.Fighting:
							if (CurrentAnimation != null && !CurrentAnimation.IsPlaying(CombatInfo.AttackAnimation)
								&& CurrentAnimation.GetClip(CombatInfo.AttackAnimation) != null)
								PlayAnimation(CombatInfo.AttackAnimation);
							if (CombatInfo.CombatTimer >= CombatInfo.CombatTime)
							{
								// Only a direct attacker walks forward afterwards; defenders and
								// indirect attackers go straight back to Idle.
								if (!CombatInfo.Defending && !CombatInfo.IndirectCombat)
									ChangeCombatState(CombatInfo.State.Approaching);
								else
									SetState(UnitState.Idle);
							}
							break;
						case CombatInfo.State.TakingHit:
							// Once the Hit clip ends, or at once with no animation, the unit goes
							// back to shooting. A defender under indirect fire just waits out the
							// fight instead.
							if (CurrentAnimation == null || !CurrentAnimation.IsPlaying("Hit"))
							{
								//If we're defending against indirect combat, don't hop out of our tile
								ChangeCombatState(CombatInfo.Defending && CombatInfo.IndirectCombat ? CombatInfo.State.Waiting : CombatInfo.State.Fighting);
							}
							break;
						case CombatInfo.State.Approaching:
							PlayAnimationForState(AnimationType.Moving);
							// The walk lasts PositioningTime after CombatTime: with combat 1.5 and
							// positioning 0.3 it ends at 1.8.
							float ApproachProgress = Mathf.Clamp01((CombatInfo.CombatTimer - CombatInfo.CombatTime) / PositioningTime);
							Vector3 ApproachPosition = Vector3.Lerp(CombatInfo.StartPosition, CombatInfo.TargetPosition, ApproachProgress);
							//Keep our face pointed towards our target
							transform.LookAt(ApproachPosition);
							//Move
							transform.position = ApproachPosition;

							// A winner is moved onto the conquered tile before going idle, so
							// OnEndFighting runs its checks there.
							if (CombatInfo.CombatTimer >= CombatInfo.CombatTime + PositioningTime)
							{
								//Move the unit to a different tile if it was victorious and conquered a tile
								if (CombatInfo.TargetTile != ContainingTile)
									MoveToTile(CombatInfo.TargetTile);
								SetState(UnitState.Idle);
							}
							break;
					}

					// At HitTime the hit effects play once per fight, only for direct fighters or
					// the defender, so an indirect attacker never shows them. They use the
					// opponent's effect and sound names, over this unit if it is being hit,
					// otherwise at a random point within two units of it. A pending hit is then
					// applied unless it waits for a projectile.
					if (CombatInfo.CombatTimer >= CombatInfo.HitTime)
					{
						//We know real combat is happening when it's not an indirect engagement or we're defending
						if (!CombatInfo.PlayedEffects)
						if (!CombatInfo.IndirectCombat || CombatInfo.Defending)
						{
							//If we're taking a hit, play the hit effect over us and not nearby where the enemy is staged to improve visibility of what's happening \o/
							Vector3 hitPosition = CombatInfo.WillTakeHit ? transform.position : transform.position + Vector2Transforms.XZTo3D(UnityEngine.Random.insideUnitCircle * 2);

							if (EffectsManager.InstanceExists)
								EffectsManager.Instance.Emit(CombatInfo.TargetUnit.EnemyHitEffectName, hitPosition);
							SoundBank.PlaySound(CombatInfo.TargetUnit.EnemyHitSoundName, hitPosition);
							CombatInfo.PlayedEffects = true;
						}

						if (CombatInfo.WillTakeHit && !CombatInfo.WaitForProjectile)
						{
							ChangeCombatState(CombatInfo.State.TakingHit);
							CombatInfo.WillTakeHit = false;
						}
					}
					break;
				case UnitState.Idle:
					// A unit without an Idle clip has its animation stopped rather than left on
					// its last clip.
					if (CurrentAnimation != null && !PlayAnimationForState(AnimationType.Idle))
						CurrentAnimation.Stop();
					break;

				case UnitState.Dying:
					// OnKilled reports the death to the controller before Kill plays the death
					// effects and removes the unit.
					if (CurrentAnimation == null || !CurrentAnimation.IsPlaying("Die"))
					{
						OnKilled();
						Kill();
					}
					break;

			}
		}

		/// <summary>
		/// Every property above casts SaveData to UnitSavableData, so the data object created here
		/// must be of that type.
		/// </summary>
		protected override SavableObjectData CreateSavableData()
		{
			return base.CreateSavableData();
		}

		protected override void PopulateInitialSavableData(SavableObjectType ObjectType)
		{
			base.PopulateInitialSavableData(ObjectType);

			var UnitData = (UnitSavableData)SaveData;
			// New units start active with full movement points.
			UnitData.MovesLeft = MovementRange * 3;
			UnitData.Active = true;
		}

		/// <summary>
		/// Stores the current yaw and lets a mission prepare for saving. It logs an error for a
		/// unit that is not idle, since neither State nor CombatInfo is part of SaveData.
		/// </summary>
		public override void OnPreSave(List<SavableObject> AllSavedObjects)
		{
			base.OnPreSave(AllSavedObjects);

			if (CurrentMission != null)
				CurrentMission.OnPreSave(AllSavedObjects);
			((UnitSavableData)SaveData).Orientation = transform.eulerAngles.y;

			if (State != UnitState.Idle)
				Debug.LogError("Trying to save but a unit is not idle");
		}

		public override void OnPostLoad(List<SavableObject> AllLoadedObjects)
		{
			// After base loading, passes this unit and the loaded objects to a saved mission, then
			// restores the saved yaw.
			base.OnPostLoad(AllLoadedObjects);
			if (CurrentMission != null)
				CurrentMission.OnPostLoad(this, AllLoadedObjects);
			float Orientation = ((UnitSavableData)SaveData).Orientation;
			transform.eulerAngles = new Vector3(0, Orientation, 0);
		}




		/// <summary>
		/// These explicit ITargetable members expose the inherited tile, object class and
		/// thumbnail.
		/// </summary>
		MapTile ITargetable.ContainingTile
		{ get { return ContainingTile; } }

		TileObjectClass ITargetable.ObjectClass
		{ get { return ObjectClass; } }

		Texture2D ITargetable.Thumbnail
		{ get { return Thumbnail; } }



		// |||||||||||||||||||||||||||||
		// vvvvv ABSTRACT METHODS vvvvv



		public abstract void TakeHit();
	}
}
