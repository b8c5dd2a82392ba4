using Gamelogic.Grids;

namespace Vietnam.Units
{
  public abstract class EvasiveMoveThenActMission : MoveThenActMission
  {
    public bool ExtraMovementPoint { get; protected set; }
    
    public EvasiveMoveThenActMission() { }
    public EvasiveMoveThenActMission(Unit Unit, bool RequireExtra, PointyHexPoint Target, bool Adjacent) :
      base(Unit, Target, Adjacent)
    {
      ExtraMovementPoint = RequireExtra;
      GetMoveMission();
    }

    public EvasiveMoveThenActMission(Unit Unit, bool RequireExtra, PointyHexPoint Target, bool Adjacent,
      bool AvoidCombat, bool IgnoreBuildings) :
      base(Unit, Target, Adjacent, AvoidCombat, IgnoreBuildings)
    {
      ExtraMovementPoint = RequireExtra;
      GetMoveMission();
    }

    /// <summary>
    /// Use an evasive move mission for the movement component.
    /// </summary>
    protected override void GetMoveMission()
    {
      // Uses the refreshed target. The constructors call this after ExtraMovementPoint is set,
      // because it is read below.
      UpdateTarget();
      if (Target.DistanceFrom(Unit.ContainingTile.Position) > (Adjacent ? 1 : 0))
      {
        // If already exists then save the work.
        EvasiveMoveMission MoveMission = this.MoveMission as EvasiveMoveMission;
        // An existing move keeps its cached path when neither the target nor the extra-point rule
        // has changed.
        if (MoveMission != null && MoveMission.Target == Target && MoveMission.ExtraMovementPoint == ExtraMovementPoint)
        {
          return;
        }
        this.MoveMission = new EvasiveMoveMission(Unit, ExtraMovementPoint, Target, Adjacent, AvoidCombat,
          IgnoreBuildings);
      }
      else // No movement needed if already adjacent to or on the target.
      {
        MoveMission = null;
      }
    }
  }
}
