/*
 * Runs a fixed array of sub-missions as one mission, handing step checks and execution to the
 * first sub-mission that still has steps. HasMoreSteps moves a shared index past finished
 * sub-missions, so CanContinue and Continue act on whichever one is current; Continue does not
 * advance the index itself. Save and load hooks go to every sub-mission before the base class.
 */
using JsonFx.Json;
using System.Collections.Generic;
using Vietnam.GameSystems;

namespace Vietnam.Units
{
  /// <summary>
  /// A combined mission will do each mission in the array in order, moving on to the next one
  /// once the current one has no more steps.
  /// </summary>
  public class CombinedMission : UnitMission
  {
    public UnitMission[] Missions { get; private set; }
    private int MissionIndex;

    public CombinedMission() { }
    public CombinedMission(Unit Unit, UnitMission[] Missions)
      : base(Unit)
    {
      this.Missions = Missions;
      MissionIndex = 0;
    }

    public override bool HasMoreSteps()
    {
      while (MissionIndex < Missions.Length)
      {
        if (Missions[MissionIndex].HasMoreSteps())
        {
          return true;
        }
        // The index only moves forward, so a finished sub-mission is skipped for good. Example:
        // with three sub-missions and the first reporting no steps, the index becomes 1 and the
        // second is checked next.
        MissionIndex++;
      }
      return false;
    }

    public override bool CanContinue()
    {
      if (HasMoreSteps() && MissionIndex < Missions.Length)
      {
        return Missions[MissionIndex].CanContinue();
      }
      return false;
    }

    public override UnitState Continue()
    {
      if (MissionIndex < Missions.Length)
      {
        return Missions[MissionIndex].Continue();
      }
      return UnitState.Idle;
    }

    public override void OnPreSave(List<SavableObject> AllSavedObjects)
    {
      for(int i = 0; i < Missions.Length; i++)
      {
        Missions[i].OnPreSave(AllSavedObjects);
      }

      base.OnPreSave(AllSavedObjects);
    }

    public override void OnPostLoad(Unit Unit, List<SavableObject> AllLoadedObjects)
    {
      for (int i = 0; i < Missions.Length; i++)
      {
        Missions[i].OnPostLoad(Unit, AllLoadedObjects);
      }

      base.OnPostLoad(Unit, AllLoadedObjects);
    }
  }
}
