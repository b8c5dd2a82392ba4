/*
 * Lets the player target a map tile with an air strike that acts as an allied combat participant
 * with no tile of its own. CanInteract enables the strike only on playable-map tiles that hold a
 * visible enemy. Interact queues voice-over, notifies the GameController, plays the sound and then
 * rolls combat against each unit on the tile through Engage. Engage turns GetCombatChance into a
 * random hit roll, updates the consecutive-strike stat and hands the unit a CombatInfo, which the
 * unit then plays out from its side. When the tile has no units, the Hit coroutine only emits the
 * hit effect after HitTime seconds.
 */
using UnityEngine;
using System.Collections;
using Vietnam.Units;
using Vietnam.Terrain;
using Vietnam.UI;
using Vietnam.Audio;
using Vietnam.Effects;

namespace Vietnam.GameSystems
{
  public class AirStrike : MonoBehaviour, ISelectable, ITargetable
  {
    /// <summary>
    /// Seconds the Hit coroutine waits before emitting the effect on an empty tile; engaged units
    /// use their own HitTime instead.
    /// </summary>
    public float HitTime = 1f;
    /// <summary>
    /// Base attack value fed into GetCombatChance, and also reported as CombatStrength and as the
    /// strike's defensive strength.
    /// </summary>
    public int Strength = 40;
    public string Effect = "AirStrike";
    /// <summary>
    /// Sound played at the tile position as soon as a strike is launched.
    /// </summary>
    public string SFX = "AirStrike";

    #region ITargetable implementation

    public Faction Faction
    {
      get
      {
        return Faction.Ally;
      }
    }

    public int CombatStrength
    {
      get { return Strength; }
    }

    /// <summary>
    /// The strike occupies no tile, so Engage takes the target tile from the unit rather than from
    /// here.
    /// </summary>
    public MapTile ContainingTile
    {
      get
      {
        return null;
      }
    }

    public TileObjectClass ObjectClass
    {
      get
      {
        return TileObjectClass.Special;
      }
    }

    public Texture2D Thumbnail
    {
      get
      {
        return null;
      }
    }

    public string EnemyHitEffectName
    {
      get
      {
        return Effect;
      }
    }

    public string EnemyHitSoundName
    {
      get
      {
        return string.Empty;
      }
    }

    public void EnterCombat(CombatInfo Info)
    {
    }

    public void TakeHit()
    {
    }

    public void Heal()
    {
    }

    public void HitByProjectile()
    {
    }

    #endregion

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
      return PopupOptions.AirStrike;
    }

    /// <summary>
    /// Walks the tile's units from the end and enables the strike at the first visible enemy;
    /// hidden enemies, non-enemy units, a missing MapManager or a point off the playable map all
    /// leave it disabled.
    /// </summary>
    public InteractionType CanInteract(MapTile Tile, PopupOptions Action)
    {
      if (Action == PopupOptions.AirStrike && Singleton<MapManager>.InstanceExists)
      {
        if (Singleton<MapManager>.Instance.IsPointOnPlayableMap(Tile.Position))
        {
          for (int i = Tile.ContainedUnits.Count - 1; i >= 0; i--)
          {
            Unit u = Tile.ContainedUnits[i];
            if (u.Faction == Faction.Enemy && u.Visible)
            {
              return InteractionType.CanInteractWithTile;
            }
          }
        }
      }
      return InteractionType.CannotInteract;
    }

    public void Interact(Vietnam.Units.TileObject Tile, PopupOptions Action)
    {
    }

    public System.Collections.Generic.IEnumerable<Vietnam.Units.TileObject> GetInteractionUnits(MapTile Tile, PopupOptions Action)
    {
      yield break;
    }

    /// <summary>
    /// Each unit listed on the tile gets its own independent roll through Engage, and the delayed
    /// effect through Hit starts only when the tile held no units.
    /// </summary>
    public void Interact(MapTile Tile, PopupOptions Action)
    {
      if (Action == PopupOptions.AirStrike)
      {
        VOQueue.EnqueueSound("VOAirstrike");
        Singleton<GameController>.Instance.DoAirstrike(Tile);
        SoundBank.PlaySound(SFX, Tile.transform.position);

        bool bHit = false;
        for (int i = Tile.ContainedUnits.Count - 1; i >= 0; i--)
        {
          Unit u = Tile.ContainedUnits[i];
          Engage(u);
          bHit = true;
        }

        if (!bHit)
        {
          StartCoroutine(Hit(Tile));
        }
      }
    }

    public virtual float GetCombatChance(ITargetable Target, bool Indirect, bool NoDefensiveBonus)
    {
      CombatModifiers activeModifiers = CombatModifiers.None;
      return this.GetCombatChance(Target, Indirect, NoDefensiveBonus, out activeModifiers);
    }

    /// <summary>
    /// Returns attack / (defense + attack). Example: Strength 40 with no GameController change,
    /// against a defensive strength of 60, gives 40 / 100 = 0.4.
    /// </summary>
    public virtual float GetCombatChance(ITargetable Target, bool Indirect, bool NoDefensiveBonus, out CombatModifiers ActiveModifiers)
    {
      ActiveModifiers = CombatModifiers.None;
      float attack = this.Strength;
      if (Singleton<GameController>.InstanceExists)
      {
        // The attack is adjusted only when a GameController exists; any modifier flags it sets in
        // ActiveModifiers are passed on into the target's defence call.
        attack = Singleton<GameController>.Instance.ModifyAttack(Target, this, attack, ref ActiveModifiers);
      }
      float defense = Target.GetDefensiveCombatStrength(ref ActiveModifiers, NoDefensiveBonus) + attack;
      return attack / defense;
    }

    /// <summary>
    /// The strike's defence is its raw Strength, with the modifier and bonus arguments ignored.
    /// </summary>
    public virtual float GetDefensiveCombatStrength(ref CombatModifiers ActiveModifiers, bool NoDefensiveBonus)
    {
      return this.CombatStrength;
    }

    private void Engage(Unit unit)
    {
      float chance = this.GetCombatChance(unit, false, false);
      // Random.value lies in [0,1], so a chance of 0.4 hits on roughly 40% of rolls.
      bool willHit = Random.value < chance;
      // A hit extends the consecutive-strike streak by one and a miss resets it to zero; with no
      // PlayerStats the streak is not tracked.
      if (Singleton<PlayerStats>.InstanceExists)
      {
        if (willHit)
        {
          Singleton<PlayerStats>.Instance.ModifyLocalValue(LocalStatType.ConsecutiveF4Strikes, 1);
        }
        else
        {
          Singleton<PlayerStats>.Instance.SetLocalValue(LocalStatType.ConsecutiveF4Strikes, 0);
        }
      }

      // The unit is told it is defending against this strike. Victorious is the inverse of
      // willHit, so the unit wins exactly when the roll missed, and the hit and combat timings
      // come from the unit itself.
      unit.EnterCombat(new CombatInfo
        {
          IndirectCombat = true,
          TargetTile = unit.ContainingTile,
          TargetUnit = this,
          WillTakeHit = willHit,
          HitTime = unit.HitTime,
          CombatTime = unit.CombatTime,
          Victorious = !willHit,
          Defending = true,
          TileEdgeToStandOn = Gamelogic.Grids.PointyHexPoint.Zero
        });
    }

    /// <summary>
    /// Runs only for an empty tile: after HitTime seconds it emits the effect at the tile, and
    /// skips it if no EffectsManager exists.
    /// </summary>
    private IEnumerator Hit(MapTile Tile)
    {
      yield return new WaitForSeconds(HitTime);
      if (Singleton<EffectsManager>.InstanceExists)
      {
        Singleton<EffectsManager>.Instance.Emit(EnemyHitEffectName, Tile.transform.position);
      }
    }
    #endregion
  }
}
