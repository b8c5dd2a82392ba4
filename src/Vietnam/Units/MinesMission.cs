/*
 * Places a mine on the unit's current tile in one step through the AI controller, then reports no
 * more steps. It also marks the unit, cast to EnemyUnit, for destruction after the mission.
 */
using Vietnam.AI;
using Vietnam.GameSystems;

namespace Vietnam.Units
{
  /// <summary>
  /// Places a mine on the unit's current tile.
  /// </summary>
  public class MinesMission : UnitMission
  {
    private bool Done;

    public MinesMission() { }
    public MinesMission(Unit Unit) :
      base(Unit) { }

    public override bool HasMoreSteps()
    {
      return !Done;
    }

    public override bool CanContinue()
    {
      return true;
    }

    public override UnitState Continue()
    {
      EnemyUnit EnemyUnit = (EnemyUnit)Unit;
      EnemyUnit.DestroyAfterMission = true;
      AIController.Instance.SpawnMine(Unit.ContainingTile);
      Done = true;
      return UnitState.Idle;
    }
  }
}
