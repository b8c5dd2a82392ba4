using Gamelogic.Grids;
using UnityEngine;
using Vietnam.Terrain;

namespace Vietnam.Units
{
  /// <summary>
  /// A mission for removing a number of hearts and minds from a village.
  /// </summary>
  public class HeartsAndMindsMission : MoveThenActMission
  {
    public HeartsAndMindsMission() { }
    public HeartsAndMindsMission(Unit Unit, PointyHexPoint Target)
      : base(Unit, Target, false, false, true) { }

    public override UnitState Continue()
    {
      // Don't allow combat right now.
      Unit.SuppressCombat = true;
      return base.Continue();
    }

    protected override UnitState DoMission()
    {
      EnemyUnit EnemyUnit = (EnemyUnit)Unit;
      // The unit is removed once its mission finishes, even when no village was found.
      EnemyUnit.DestroyAfterMission = true;
      Village Village = Unit.ContainingTile.ContainedBuilding as Village;
      if (Village == null)
      {
        Debug.LogError("Trying to influence hearts and minds but we're not on a tile with a village.");
      }
      else
      {
        // Takes 10 to 12 hearts and minds, since the integer Random.Range excludes its upper bound
        // of -9.
        Village.ModifyHeartsAndMinds(Random.Range(-12, -9));
      }
      return UnitState.Idle;
    }
  }
}
