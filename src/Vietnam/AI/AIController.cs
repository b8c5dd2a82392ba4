using Gamelogic.Grids;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.Units;

namespace Vietnam.AI
{
  /// <summary>
  /// Enemy turn driver: spawns this turn's raids one at a time in a coroutine, then Update steps
  /// each enemy unit's missions until all are done and the wait timer has run out.
  /// </summary>
  public class AIController : Singleton<AIController>
  {
    private AIData AIData;

    private int LastNVAAttack
    {
      get
      {
        return AIData.LastNVAAttack;
      }
      set
      {
        AIData.LastNVAAttack = value;
      }
    }

    public void OnGameStart()
    {
      AIData = new AIData();
      // -1 lets the TET check pass as soon as TurnNumber reaches NVAAttackInterval - 1, so the
      // interval never blocks the first offensive.
      LastNVAAttack = -1;
    }

    /// <summary>
    /// A null save falls back to fresh data, which leaves LastNVAAttack at whatever AIData defaults
    /// to rather than the -1 set at game start.
    /// </summary>
    public void OnGameLoad(AIData Data)
    {
      if (Data != null)
      {
        AIData = Data;
      }
      else
      {
        AIData = new AIData();
      }
    }
    
    public AIData GetSaveData()
    {
      return AIData;
    }
    
    public int MinDistanceFromBuildings = 2;
    public int NumTrailPoints;
    public int TrailVerticalBuffer;
    public float AIWaitTime = 0.5f;
    public int NVAAttackInterval = 2;

    private float AIWaitTimer;

    private List<PointyHexPoint> Trail;
    private List<PointyHexPoint> TrailSubset;
    private int UnitIndex;
    private Unit LastSpawnedUnit;
    private bool Spawning;

    /// <summary>
    /// Lays out NumTrailPoints tunnel points in evenly spaced columns with random rows. A column
    /// that finds no legal row within 100 tries is skipped, so Trail can end up shorter than
    /// NumTrailPoints or even empty.
    /// </summary>
    public void PositionTrail()
    {
      if (!MapManager.InstanceExists)
      {
        Debug.LogError("No map manager to use to get trail points");
      }

      if (Trail == null)
      {
        Trail = new List<PointyHexPoint>(NumTrailPoints);
      }
      else
      {
        Trail.Clear();
      }

      List<Village> Villages = GameController.Instance.Villages;
      USABase USA = GameController.Instance.USABase;

      for (int i = 0; i < NumTrailPoints; i++)
      {
        // Pick next trail point at an evenly spaced x with a random y.
        bool TooClose = true;
        PointyHexPoint NewTrailPoint = PointyHexPoint.Zero;
        int Attempts = 0;
        while (TooClose && Attempts < 100)
        {
          TooClose = false;
          Attempts++;
          // Integer division spaces the columns. For example, width 30 with 4 points gives a step
          // of 30 / 5 = 6, so the columns are 6, 12, 18 and 24, and no point lands on either map
          // edge.
          int xPos = (MapManager.Instance.PlayableMapWidth / (NumTrailPoints + 1)) * (i + 1);
          int yPos = Random.Range(0, MapManager.Instance.PlayableMapHeight);
          NewTrailPoint = MapManager.Instance.RectToHexSpace(xPos, yPos);

          // Make sure it's not too close to the enemy base.
          if ((USA.ContainingTile.Position - NewTrailPoint).Magnitude() <= MinDistanceFromBuildings)
          {
            TooClose = true;
          }

          // Make sure it's not too close to a village.
          foreach (Village Village in Villages)
          {
            if ((Village.ContainingTile.Position - NewTrailPoint).Magnitude() <= MinDistanceFromBuildings)
            {
              TooClose = true;
              break;
            }
          }
        }

        if (TooClose)
        {
          Debug.LogWarning("Broke out of loop, unable to find acceptable trail position. We will have fewer trail points than we should. This may be okay anyway");
          continue;
        }

        Trail.Add(NewTrailPoint);
      }
    }

    /// <summary>
    /// Units are walked from the end of EnemyUnits down, so units added or removed during the turn
    /// don't shift the ones still waiting. The index is taken before the spawn coroutine has added
    /// anything, and new units run their own first steps inside that coroutine.
    /// </summary>
    public void DoAITurn()
    {
      Spawning = false;
      LastSpawnedUnit = null;
      UnitIndex = GameController.Instance.EnemyUnits.Count - 1;
      StartCoroutine(DoNewUnitSpawns());
      AIWaitTimer = AIWaitTime;
    }

    /// <summary>
    /// This function has been modified to include its own waits because it needs to wait for new
    /// units to be spawned and then wait again for them to finish doing their moves. The spawning
    /// has to happen in this order or there's a chance that the first unit to move in the normal update
    /// order could kill the one we just spawned before it has a chance to do its task.
    /// </summary>
    private IEnumerator DoNewUnitSpawns()
    {
      Spawning = true;
      GameController GC = GameController.Instance;
      // Higher player hearts and minds means fewer raids. For example, 30 gives 1 - 0.3 = 0.7, and
      // Elite raises it to 0.75. At 100 or above only the Elite bonus is left, and the chance can
      // go above 1.
      float spawnChance = 1 - GC.HeartsAndMinds * 0.01f;
      if (GC.AIDifficulty == GameSettings.AISetting.Elite)
      {
        spawnChance += 0.05f;
      }
      // Spawn heart and mind mission.
      if (UnityEngine.Random.value < spawnChance)
      {
        Debug.Log("H&M mission launched");
        LastSpawnedUnit = DoHeartsAndMindsMission();
        // Waits for the spawned unit to finish its first steps before the next spawn. A spawn that
        // returned null skips the wait.
        while (LastSpawnedUnit != null && LastSpawnedUnit.State != UnitState.Idle)
          yield return null;
      }
      // Hearts and minds second chance.
      if (UnityEngine.Random.value < (GC.AIDifficulty == GameSettings.AISetting.Easy ? spawnChance * 0.5f : spawnChance))
      {
        Debug.Log("Second chance H&M mission launched");
        LastSpawnedUnit = DoHeartsAndMindsMission();
        while (LastSpawnedUnit != null && LastSpawnedUnit.State != UnitState.Idle)
          yield return null;
      }
      // Spawn RPG mission.
      if (UnityEngine.Random.value < spawnChance)
      {
        Debug.Log("RPG mission launched");
        LastSpawnedUnit = DoRPGMission();
        while (LastSpawnedUnit != null && LastSpawnedUnit.State != UnitState.Idle)
          yield return null;
      }
      // Spawn mine mission.
      if (UnityEngine.Random.value < spawnChance)
      {
        Debug.Log("Mine mission launched");
        LastSpawnedUnit = DoMinesMission();
        while (LastSpawnedUnit != null && LastSpawnedUnit.State != UnitState.Idle)
          yield return null;
      }
      // Spawn mine mission second chance.
      if (GC.AIDifficulty == GameSettings.AISetting.Elite && UnityEngine.Random.value < spawnChance * 0.5f)
      {
        Debug.Log("Second chance mines mission launched");
        LastSpawnedUnit = DoMinesMission();
        while (LastSpawnedUnit != null && LastSpawnedUnit.State != UnitState.Idle)
          yield return null;
      }
      // Spawn NVA ambush mission or NVA base assault.
      if (UnityEngine.Random.value < spawnChance * 0.5f)
      {
        if (UnityEngine.Random.value < 0.5f)
        {
          Debug.Log("NVA ambush mission launched");
          LastSpawnedUnit = DoNVAAmbushMission();
          while (LastSpawnedUnit != null && LastSpawnedUnit.State != UnitState.Idle)
            yield return null;
        }
        else
        {
          Debug.Log("NVA base attack mission launched");
          LastSpawnedUnit = DoNVABaseAttackMission();
          while (LastSpawnedUnit != null && LastSpawnedUnit.State != UnitState.Idle)
            yield return null;
        }
      }
      // Spawn NVA TET offensive mission once if conditions are met.
      int TurnNumber = GC.TurnNumber;
      // The TET offensive needs hearts and minds to have dropped on each of the last three turns,
      // and at least NVAAttackInterval turns since the last one. TurnNumber must be a valid index
      // into HistoricalHeartsAndMinds.
      if (TurnNumber >= 3
        && GC.HistoricalHeartsAndMinds[TurnNumber] < GC.HistoricalHeartsAndMinds[TurnNumber - 1]
        && GC.HistoricalHeartsAndMinds[TurnNumber - 1] < GC.HistoricalHeartsAndMinds[TurnNumber - 2]
        && GC.HistoricalHeartsAndMinds[TurnNumber - 2] < GC.HistoricalHeartsAndMinds[TurnNumber - 3]
        && TurnNumber >= LastNVAAttack + NVAAttackInterval)
      {
        LastNVAAttack = TurnNumber;
        Debug.Log("Launching NVA TET offensive");
        LastSpawnedUnit = DoTETOffensiveMission();
        while (LastSpawnedUnit != null && LastSpawnedUnit.State != UnitState.Idle)
          yield return null;
      }
      // See if any Villages need new guards.
      List<Village> Villages = GameController.Instance.Villages;
      for (int i = 0; i < Villages.Count; i++)
      {
        Village Village = Villages[i];
        // At most one guard per village is spawned. DoNVABaseMission sets GuardingUnit, which
        // keeps this check from spawning another next turn.
        if (Village.HeartsAndMinds < 40 && Village.GuardingUnit == null)
        {
          Debug.Log("Launching NVA base mission");
          LastSpawnedUnit = DoNVABaseMission(Village);
          while (LastSpawnedUnit != null && LastSpawnedUnit.State != UnitState.Idle)
            yield return null;
        }
      }
      Spawning = false;
    }

    public PointyHexPoint GetRandomTrail()
    {
      // Throws if the trail is empty.
      return Trail[Random.Range(0, Trail.Count)];
    }

    /// <summary>
    /// Returns null when the tile already holds a mine, so callers must allow for a null unit.
    /// </summary>
    public Mine SpawnMine(MapTile Target)
    {
      if (Target.ContainedMine != null)
      {
        Debug.LogError("Trying to spawn a mine on a location where there is already one.");
        return null;
      }
      return (Mine)GameController.Instance.SpawnUnit(SavableObjectType.Mine, Target.Position);
    }

    public EnemyUnit SpawnRPG(MapTile Target)
    {
      return (EnemyUnit)GameController.Instance.SpawnUnit(SavableObjectType.RPGUnit, Target.Position);
    }

    public EnemyUnit SpawnNVAAmbush(MapTile Target, SavableObjectType AmbushType)
    {
      return (EnemyUnit)GameController.Instance.SpawnUnit(AmbushType, Target.Position);
    }

    public EnemyUnit SpawnNVABase(MapTile Target)
    {
      return (EnemyUnit)GameController.Instance.SpawnUnit(SavableObjectType.NVABase, Target.Position);
    }

    /// <summary>
    /// This is a linear scan over Trail, so it costs one comparison per trail point.
    /// </summary>
    public bool TileHasTunnel(MapTile Tile)
    {
      for (int i = 0; i < Trail.Count; i++)
      {
        PointyHexPoint TrailPoint = Trail[i];
        if (TrailPoint == Tile.Position)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Looks for a free tile in column 0 that has no building, no units and no river. After
    /// 100 failed tries it returns PointyHexPoint.Zero, which is not checked for being free.
    /// </summary>
    private PointyHexPoint GetNVASpawnPoint()
    {
      int iter = 0;
      int xLoc = 0; // Always use a col on the border of the map.
      MapManager MapManager = MapManager.Instance;
      while (iter < 100)
      {
        iter++;
        int yLoc = Random.Range(0, MapManager.PlayableMapHeight);
        PointyHexPoint Point = MapManager.RectToHexSpace(xLoc, yLoc);
        MapTile Tile = MapManager.Grid[Point];
        // Make sure the border tile is something we can spawn on.
        if (Tile.ContainedBuilding == null
          && Tile.ContainedUnits.Count == 0
          && !Tile.Overlays[(int)OverlayType.River].OverlayActive)
        {
          return Point;
        }
      }
      return PointyHexPoint.Zero;
    }

    /// <summary>
    /// Picks randomly among the free trail points within 3 of the closest free one, so spawns stay
    /// near the target without being fully predictable. Two passes are needed because the minimum
    /// must be known before the filter can be applied. For example, with a minimum of 5, distances
    /// 5 through 8 qualify.
    /// </summary>
    private PointyHexPoint GetTunnelToUse(PointyHexPoint TargetDestination)
    {
      if(TrailSubset == null)
      {
        TrailSubset = new List<PointyHexPoint>();
      }
      else
      {
        TrailSubset.Clear();
      }
      // Construct list of trail points that are closest to the tile. From this list the one that
      // will be used will be randomly selected.
      int MinDistance = int.MaxValue;
      for (int i = 0; i < Trail.Count; i++)
      {
        PointyHexPoint TrailPoint = Trail[i];
        MapTile TrailTile = MapManager.Instance.Grid[TrailPoint];
        // Make sure this tile is unoccupied and has no units on it.
        if (TrailTile.ContainedUnits.Count > 0 || TrailTile.ContainedHelicopters.Count > 0 || TrailTile.ContainedBuilding != null)
        {
          continue;
        }

        int Dist = (TrailPoint - TargetDestination).Magnitude();
        if (Dist < MinDistance)
        {
          MinDistance = Dist;
        }
      }

      for (int i = 0; i < Trail.Count; i++)
      {
        PointyHexPoint TrailPoint = Trail[i];
        MapTile TrailTile = MapManager.Instance.Grid[TrailPoint];
        // Make sure this tile is unoccupied and has no units on it.
        if (TrailTile.ContainedUnits.Count > 0 || TrailTile.ContainedHelicopters.Count > 0 || TrailTile.ContainedBuilding != null)
        {
          continue;
        }

        int Dist = (TrailPoint - TargetDestination).Magnitude();
        if (Dist < MinDistance + 4)
        {
          TrailSubset.Add(TrailPoint);
        }
      }

      if (TrailSubset.Count > 0)
      {
        return TrailSubset[Random.Range(0, TrailSubset.Count)];
      }
      else // Fall back to any random trail point.
      {
        Debug.LogWarning("Picking random trail point because we couldn't find a viable one");
        // This fallback can return an occupied trail point, and it throws if Trail is empty.
        return Trail[Random.Range(0, Trail.Count)];
      }
    }

    private EnemyUnit DoHeartsAndMindsMission()
    {
      List<Village> Villages = GameController.Instance.Villages;
      // Pick random village to influence.
      Village Target = Villages[Random.Range(0, Villages.Count)];

      // See if the village has player units nearby.
      bool PlayerUnitExists = false;
      foreach (Unit Unit in Target.ContainingTile.ContainedUnits)
      {
        if (Unit.Faction == Faction.Ally && Unit.State != UnitState.Idle)
        {
          PlayerUnitExists = true;
          break;
        }
      }
      // When active player units share the village tile, half of these missions become an RPG
      // attack on that village instead.
      if (PlayerUnitExists && Random.value < 0.5f)
      {
        return DoRPGMission(Target);
      }

      // Otherwise pick a trail point to start from.
      PointyHexPoint SpawnPoint = GetTunnelToUse(Target.ContainingTile.Position);

      // Set mission for that village.
      EnemyUnit VCUnit = (EnemyUnit)GameController.Instance.SpawnUnit(SavableObjectType.VCUnit,
        SpawnPoint);
      VCUnit.DoHeartsAndMindsMission(Target);

      return VCUnit;
    }

    private EnemyUnit DoMinesMission()
    {
      GameController GC = GameController.Instance;
      List<Village> Villages = GameController.Instance.Villages;
      // Pick random village to use as the center of the mine field.
      Village CenterOfMineField = Villages[Random.Range(0, Villages.Count)];
      MapManager MapManager = MapManager.Instance;
      var Grid = MapManager.Grid;
      var TargetCandidates = new Gamelogic.Grids.PointList<PointyHexPoint>();

      if (Random.value < 0.6f)// Generally target units traveling on a connection between villages.
      {
        Debug.Log("VC mines targeting roads");
        // Find connections between two villages. This includes connections where one of the
        // villages has been destroyed by the enemy.
        foreach (PointyHexPoint Position in Grid)
        {
          if (MapManager.IsPointOnPlayableMap(Position))
          {
            MapTile Tile = Grid[Position];
            int DistanceFromCenter = (Tile.Position - CenterOfMineField.ContainingTile.Position).Magnitude();
            if (Tile.Overlays[(int)OverlayType.Road].OverlayActive && DistanceFromCenter <= 5 && Tile.ContainedMine == null && Tile.ContainedBuilding == null && !Tile.Overlays[(int)OverlayType.River].OverlayActive)
            {
              // On Easy, occupied tiles can be picked because a unit has to walk there first. On
              // other settings the mine appears at once, so tiles with units on them are left out.
              if (GC.AIDifficulty == GameSettings.AISetting.Easy || Tile.ContainedUnits.Count == 0)
              {
                TargetCandidates.Add(Tile.Position);
              }
            }
          }
        }
      }
      else // Generally target units on/near a specific village.
      {
        Debug.Log("VC mines targeting village");
        // Get all tiles adjacent to the chosen village.
        foreach (PointyHexPoint Position in CenterOfMineField.ContainingTile.Position.GetNeighbors())
        {
          if (MapManager.IsPointOnPlayableMap(Position))
          {
            MapTile Tile = Grid[Position];
            if (Tile.ContainedMine == null && Tile.ContainedBuilding == null && !Tile.Overlays[(int)OverlayType.River].OverlayActive)
            {
              if (GC.AIDifficulty == GameSettings.AISetting.Easy || Tile.ContainedUnits.Count == 0)
              {
                TargetCandidates.Add(Tile.Position);
              }
            }
          }
        }
      }

      if (TargetCandidates.Count > 0)
      {
        // Pick randomly between those tiles.
        PointyHexPoint PickedTile = TargetCandidates[Random.Range(0, TargetCandidates.Count)];
        if (GC.AIDifficulty == GameSettings.AISetting.Easy)
        {
          // Pick a trail point to start from.
          PointyHexPoint SpawnPoint = GetTunnelToUse(PickedTile);

          // Set the mission.
          EnemyUnit Unit = (EnemyUnit)GameController.Instance.SpawnUnit(SavableObjectType.VCUnit,
            SpawnPoint);
          Unit.DoMinesMission(PickedTile);
          return Unit;
        }
        // Above Easy, the mine is placed directly with no walking unit. A mine is cast to
        // EnemyUnit here, so it is treated as the spawned unit.
        return SpawnMine(Grid[PickedTile]);
      }
      Debug.LogWarning("VC mines mission failed to find target");
      return null;
    }

    private EnemyUnit DoRPGMission()
    {
      // Pick a random village to RPG.
      List<Village> Villages = GameController.Instance.Villages;
      Village Target = Villages[Random.Range(0, Villages.Count)];
      return DoRPGMission(Target);
    }

    private EnemyUnit DoRPGMission(Village Village)
    {
      MapManager MapManager = MapManager.Instance;
      var Grid = MapManager.Grid;
      var TargetCandidates = new PointList<PointyHexPoint>();

      // Find all tiles that are 2 or 3 away from the chosen village.
      foreach (PointyHexPoint Position in Grid)
      {
        MapTile Tile = Grid[Position];
        int Distance = (Tile.Position - Village.ContainingTile.Position).Magnitude();
        if (Distance <= 3 && Distance >= 2 && Tile.ContainedBuilding == null && Tile.ContainedMine == null && !Tile.Overlays[(int)OverlayType.River].OverlayActive)
        {
          TargetCandidates.Add(Tile.Position);
        }
      }

      // Pick randomly between those tiles.
      PointyHexPoint PickedTile = TargetCandidates[Random.Range(0, TargetCandidates.Count)];
      // Get point to use.
      PointyHexPoint SpawnPoint = GetTunnelToUse(PickedTile);

      // Set the mission.
      EnemyUnit Unit = (EnemyUnit)GameController.Instance.SpawnUnit(SavableObjectType.VCUnit,
        SpawnPoint);
      Unit.DoRPGMission(PickedTile);

      return Unit;
    }

    private EnemyUnit DoNVAAmbushMission()
    {
      PointyHexPoint AmbushPoint = GetAmbushPosition();

      // Pick tile on the border to spawn on.
      PointyHexPoint SpawnPoint = GetNVASpawnPoint();
      // Spawn a new NVA unit there.
      EnemyUnit Unit = (EnemyUnit)GameController.Instance.SpawnUnit(SavableObjectType.NVAInfantry, SpawnPoint);
      // Decides what the infantry unit becomes once it sets up its ambush.
      Unit.AmbushPrefab = SavableObjectType.NVAAmbush;
      Unit.DoNVAAmbushMission(AmbushPoint);
      return Unit;
    }

    private EnemyUnit DoNVABaseAttackMission()
    {
      // Pick tile on the border to spawn on.
      PointyHexPoint SpawnPoint = GetNVASpawnPoint();
      // Spawn a new NVA unit there.
      EnemyUnit Unit = (EnemyUnit)GameController.Instance.SpawnUnit(SavableObjectType.NVAInfantry, SpawnPoint);
      Unit.AmbushPrefab = SavableObjectType.NVAAmbush;
      Unit.DoNVABaseAssaultMission();
      return Unit;
    }

    private EnemyUnit DoTETOffensiveMission()
    {
      // Pick tile on the border to spawn on.
      PointyHexPoint SpawnPoint = GetNVASpawnPoint();
      // Spawn a new NVA unit there.
      EnemyUnit Unit = (EnemyUnit)GameController.Instance.SpawnUnit(SavableObjectType.NVAArmour, SpawnPoint);
      Unit.AmbushPrefab = SavableObjectType.NVAArmourAmbush;
      Unit.DoNVABaseAssaultMission();
      return Unit;
    }

    private EnemyUnit DoNVABaseMission(Village Village)
    {
      MapManager MapManager = MapManager.Instance;
      var Grid = MapManager.Grid;
      var TargetCandidates = new Gamelogic.Grids.PointList<PointyHexPoint>();

      // Find all tiles that are 2 or 3 away from the chosen village.
      foreach (PointyHexPoint Position in Grid)
      {
        MapTile Tile = Grid[Position];
        int Distance = (Tile.Position - Village.ContainingTile.Position).Magnitude();
        if (Distance <= 3 && Distance >= 2 && Tile.ContainedBuilding == null && Tile.ContainedMine == null && !Tile.Overlays[(int)OverlayType.River].OverlayActive)
        {
          TargetCandidates.Add(Tile.Position);
        }
      }

      // Pick randomly between those tiles.
      PointyHexPoint PickedTile = TargetCandidates[Random.Range(0, TargetCandidates.Count)];

      // Find a spawn point on the map edge.
      PointyHexPoint SpawnPosition = GetNVASpawnPoint();

      // Set the mission.
      EnemyUnit Unit = (EnemyUnit)GameController.Instance.SpawnUnit(SavableObjectType.NVAInfantry, SpawnPosition);
      Unit.DoNVABaseMission(PickedTile, Village);
      // Recording the guard stops DoNewUnitSpawns from sending another one to this village.
      Village.GuardingUnit = Unit;

      return Unit;
    }

    public static PointyHexPoint GetAmbushPosition()
    {
      // Pick a random village.
      List<Village> Villages = GameController.Instance.Villages;
      Village AmbushVillage = Villages[Random.Range(0, Villages.Count)];

      MapManager MapManager = MapManager.Instance;
      var Grid = MapManager.Grid;
      var TargetCandidates = new Gamelogic.Grids.PointList<PointyHexPoint>();

      // Find all tiles that are 1 or 2 away from the chosen village.
      foreach (PointyHexPoint Position in Grid)
      {
        MapTile Tile = Grid[Position];
        int Distance = (Tile.Position - AmbushVillage.ContainingTile.Position).Magnitude();
        // Distance 0 is also allowed, but the village tile itself drops out because it holds a
        // building.
        if (Distance <= 2 && Tile.ContainedBuilding == null && Tile.ContainedMine == null && !Tile.Overlays[(int)OverlayType.River].OverlayActive)
        {
          TargetCandidates.Add(Tile.Position);
        }
      }

      // Pick randomly between those tiles.
      return TargetCandidates[Random.Range(0, TargetCandidates.Count)];
    }

    private void Update()
    {
      if (GameController.Instance.State == GameState.EnemyTurn)
      {
        // Units wait until all spawns are finished, so the order of spawn steps and their waits
        // holds.
        if (Spawning)
        {
          return;
        }

        AIWaitTimer -= Time.deltaTime;
        if (UnitIndex >= 0)
        {
          List<EnemyUnit> EnemyUnits = GameController.Instance.EnemyUnits;
          // Units killed during the turn can shrink the list below the index, so step down until
          // the index is valid again.
          if (UnitIndex >= EnemyUnits.Count)
          {
            UnitIndex--;
          }
          else
          {
            EnemyUnit Unit = EnemyUnits[UnitIndex];
            if (Unit.State == UnitState.Idle)
            {
              if (Unit.CurrentMission != null && Unit.CurrentMission.HasMoreSteps())
              {
                if (Unit.CurrentMission.CanContinue())
                {
                  Unit.ResumeMission();
                }
                else
                { // Continue doesn't go back to idle in cases where it can't move because of terrain so it adds
                  // a second mission iteration if we don't fix it here.
                  UnitIndex--;
                }
              }
              else if (Unit.HasMoreMissions())
              {
                // The unit stays at the same index, so on later frames it runs any further
                // missions it still has.
                Unit.ResumePrimeDirective();
              }
              else
              {
                if (Unit.DestroyAfterMission)
                {
                  Debug.Log("AI unit destroyed after successful mission");
                  Unit.Kill();
                }
                UnitIndex--;
              }
            }
          }
        }
        else if (AIWaitTimer <= 0)
        {
          GameController.Instance.EndEnemyTurn();
        }
      }
    }
  }
}
