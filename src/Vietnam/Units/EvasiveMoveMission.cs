/*
 * Moves a unit along the base mission's path. When the target tile holds an enemy and the unit
 * lacks the moves to reach it, the last step is cut, so the unit stops short instead of stepping
 * onto it. When ExtraMovementPoint is set, one more move is held back first. UpdatePath builds
 * this trimmed path, and CanContinue and Continue use only it.
 */
using Gamelogic.Grids;
using JsonFx.Json;
using Vietnam.GameSystems;
using Vietnam.Terrain;

namespace Vietnam.Units
{
  public class EvasiveMoveMission : MoveMission
  {
    public bool ExtraMovementPoint { get; private set; }

    public EvasiveMoveMission() { }
    public EvasiveMoveMission(Unit Unit, bool RequireExtra, PointyHexPoint Target, bool Adjacent)
      : base(Unit, Target, Adjacent)
    {
      ExtraMovementPoint = RequireExtra;
    }

    public EvasiveMoveMission(Unit Unit, bool RequireExtra, PointyHexPoint Target, bool Adjacent,
      bool AvoidCombat)
      : base(Unit, Target, Adjacent, AvoidCombat)
    {
      ExtraMovementPoint = RequireExtra;
    }

    public EvasiveMoveMission(Unit Unit, bool RequireExtra, PointyHexPoint Target, bool Adjacent,
      bool AvoidCombat, bool IgnoreBuildings)
      : base(Unit, Target, Adjacent, AvoidCombat, IgnoreBuildings) 
    {
      ExtraMovementPoint = RequireExtra;
    }

    [JsonIgnore]
    protected PointList<PointyHexPoint> TrimmedPath;

    public override bool CanContinue()
    {
      // The base result is ignored. The trimmed path needs at least two points, the start and one
      // step, plus moves left or free movement.
      base.CanContinue();
      return TrimmedPath != null && TrimmedPath.Count >= 2 && (Unit.MovesLeft > 0 || Unit.MovingForFree);
    }

    public override UnitState Continue()
    {
      Unit.FollowPath(TrimmedPath);
      return UnitState.Moving;
    }

    protected override void UpdatePath()
    {
      base.UpdatePath();
      if (Path != null && Path.Count >= 2)
      {
        if(MapManager.InstanceExists)
        {
          MapManager MapManager = MapManager.Instance;
          // Number of moves allowed is the moves left divided by three, rounded up so a partial
          // move still counts.
          int MovesAllowed = (Unit.MovesLeft / 3);
          // Moves left are counted in threes, rounded up. Example: 7 moves left gives 7 / 3 = 2
          // with remainder 1, so 3 moves are allowed; 6 moves left gives exactly 2.
          if (Unit.MovesLeft % 3 > 0)
          {
            MovesAllowed++;
          }
          int NumMovesRequired = Path.Count - 1;
          bool Attacking = Unit.IsEnemyOnTile(MapManager.Grid[Target]);
          if (Attacking)
          {
            // Example: a 4-point path needs 3 moves. With 3 allowed and ExtraMovementPoint set, 3
            // > 2, so the final tile, the one holding the enemy, is dropped.
            if (NumMovesRequired > MovesAllowed - (ExtraMovementPoint ? 1 : 0))
            {
              TrimmedPath = new PointList<PointyHexPoint>(Path);
              TrimmedPath.RemoveAt(TrimmedPath.Count - 1); // Don't step onto the tile.
            }
            else
            {
              TrimmedPath = Path;
            }
          }
          else
          {
            TrimmedPath = Path;
          }
        }
        else // Fall back.
        {
          TrimmedPath = Path;
        }
      }
      else
      {
        TrimmedPath = null;
      }
    }
  }
}
