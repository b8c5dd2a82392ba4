/*
 * Lets the player drop supplies on a tile through the same selection interface that the other map
 * actions use. CanInteract and Interact apply one test: a unit on the tile must be a USAUnit whose
 * resupply mode is Engineers or Infantry. Interact first notifies the GameController and queues
 * voice-over, then resupplies each matching unit, and finally emits a parachute effect at the tile
 * when an EffectsManager exists.
 */
using UnityEngine;
using Vietnam.UI;
using Vietnam.Terrain;
using Vietnam.Units;

namespace Vietnam.GameSystems
{
  /// <summary>
  /// Handles default behaviour for an object which is selectable 
  /// </summary>
  public class AirSupply : MonoBehaviour, ISelectable
  {
    #region ISelectable implementation
    public bool CanSelect
    {
      get
      {
        return true;
      }
    }
    
    public bool ShouldAutoDeselect
    {
      get
      {
        return true;
      }
    }
    
    public virtual void OnSelect()
    {
    }

    public virtual void OnDeselect()
    {
    }
    
    public virtual void OnHover()
    {
    }
    
    public virtual void OnHoverOff()
    {
    }
    
    public PopupOptions GetSelectionUI()
    {
      return PopupOptions.AirSupplyDrop;
    }
    
    /// <summary>
    /// A drop is allowed only when some USA unit on the tile accepts Engineers or Infantry resupply.
    /// Other units and modes never enable it.
    /// </summary>
    public InteractionType CanInteract (MapTile Tile, PopupOptions Action)
    {
      if(Action == PopupOptions.AirSupplyDrop)
      {
        for(int i = Tile.ContainedUnits.Count - 1; i >= 0; i--)
        {
          USAUnit u = Tile.ContainedUnits[i] as USAUnit;
          if(u != null)
          {
            if(u.ResupplyBehaviour == UnitResupplyMode.Engineers || u.ResupplyBehaviour == UnitResupplyMode.Infantry)
            {
              return InteractionType.CanInteractWithTile;
            }
          }
        }
      }
      return InteractionType.CannotInteract;
    }

    /// <summary>
    /// This overload and GetInteractionUnits do nothing, so a supply drop acts only through the
    /// MapTile overload of Interact.
    /// </summary>
    public void Interact (Vietnam.Units.TileObject Tile, PopupOptions Action)
    {
    }

    public System.Collections.Generic.IEnumerable<Vietnam.Units.TileObject> GetInteractionUnits(MapTile Tile, PopupOptions Action)
    {
      yield break;
    }
    
    /// <summary>
    /// Nothing here repeats the CanInteract check, so DoAirsupply and the voice-over run even when
    /// no unit on the tile qualifies.
    /// </summary>
    public void Interact (MapTile Tile, PopupOptions Action)
    {
      if(Action == PopupOptions.AirSupplyDrop)
      {
        Singleton<GameController>.Instance.DoAirsupply();
        Vietnam.Audio.VOQueue.EnqueueSound("VOAirsupply");
        for(int i = Tile.ContainedUnits.Count - 1; i >= 0; i--)
        {
          USAUnit u = Tile.ContainedUnits[i] as USAUnit;
          if(u != null)
          {
            if(u.ResupplyBehaviour == UnitResupplyMode.Engineers || u.ResupplyBehaviour == UnitResupplyMode.Infantry)
            {
              // Both flags are passed as true for each qualifying unit, while units in other
              // resupply modes on the same tile are left untouched.
              u.Resupply(true, true);
            }
          }
        }
        if(Singleton<Vietnam.Effects.EffectsManager>.InstanceExists)
        {
          Singleton<Vietnam.Effects.EffectsManager>.Instance.Emit("SupplyParachute", Tile.transform.position);
        }
      }
    }
    #endregion
  }
}
