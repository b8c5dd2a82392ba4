/*
 * Data containers for game setup and save state, with no behaviour beyond one computed cost.
 * GameSettings groups the chosen options as nested enums, and GameData collects the state held for
 * a running game, from settings, money, kill counts and cooldowns to the map, objects and AI data.
 * UnitPurchaseInfo tracks how a unit type's price climbs with each purchase. VictoryState and
 * IntelEvent are small records for outcome flags and for intelligence tied to a hex, a turn and a
 * duration.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Vietnam.GameSystems;
using Vietnam.AI;
using Vietnam.Terrain;

namespace Vietnam.GameSystems
{
  public class VictoryState
  {
    public bool Victory;
    public bool Decisive;
  }
  
  public class IntelEvent
  {
    public Gamelogic.Grids.PointyHexPoint Position;
    public IntelligenceEventType EventType;
    public int TurnNumber;
    public int IntelDuration;
  }
  
  [Serializable]
  public class GameSettings
  {
    /// <summary>
    /// The explicit values fix the integer each option is stored as, so renumbering members would
    /// change how saved settings read back.
    /// </summary>
    [Serializable]
    public enum AISetting
    {
      Easy = 0,
      Hard = 1,
      Elite = 2
    }
    
    [Serializable]
    public enum StartingUnits
    {
      Fixed = 0,
      Random = 1
    }
    
    [Serializable]
    public enum GameMode
    {
      Normal = 0,
      Veteran = 1,
      Elite = 2,
      Custom = 3
    }
    
    [Serializable]
    public enum VictorySetting
    {
      Default = 0,
      HM = 1
    }
    
    [Serializable]
    public enum WeatherSettings
    {
      Clear = 0,
      Mild = 1,
      Severe = 2,
      Torrential = 3,
      Typhoon = 4
    }
    
    [Serializable]
    public enum JungleSettings
    {
      Normal = 0,
      Dense = 1,
      Extreme = 2
    }

    [Serializable]
    public enum HMMode
    {
      Fixed = 0,
      Random = 1,
    }
    
    public AISetting AI;
    public StartingUnits StartupConfig;
    public GameMode Mode;
    public VictorySetting VictoryMode;
    public WeatherSettings Weather;
    public JungleSettings Jungle;
    public HMMode HeartsAndMindsMode;
    public int StartingHM;
    public int StartingMoney;
    public int GameLength;
    public bool AlternateDefeat;
  }

  [Serializable]
  public class UnitPurchaseInfo
  {
    public SavableObjectType UnitType;
    public int Cost;
    public int CostInflation;
    public int SelectionWeightModifier;

    /// <summary>
    /// Hidden from the Inspector; it drives the price increase in FinalCost.
    /// </summary>
    [UnityEngine.HideInInspector]
    public int NumPurchased;

    /// <summary>
    /// The price grows linearly with purchases: Cost 100, CostInflation 20 and 3 already bought
    /// give 100 + 3 × 20 = 160.
    /// </summary>
    public int FinalCost
    {
      get
      {
        return Cost + (NumPurchased * CostInflation);
      }
    }

    public int RandomSelectionWeight = 10;

    public int GuaranteedUnits;
  }

  [Serializable]
  public class GameData
  {
    public string Name;
    public int LevelSeedVersion;
    public int SaveDataVersion;
    public int LevelSeed;
    
    public GameSettings Settings;
    
    public bool EasyMode;
    public int Money;
    
    public int USKills;
    public int NVAKills;
    public int VCKills;
    
    public List<float> HistoricalHeartsAndMinds;

    public int TurnNumber;
    public int AirSupplyCooldown;
    public int AirStrikeCooldown;
    public int NegativePPTurns;
    
    public TutorialState TutorialState;
    public List<SavableObjectData> SavableObjects;
    public AIData AIData;
    public NameData NameData;
    public GameTileSaveInfo[] MapInfo;

    public LocalGameStats Stats;

    public List<IntelEvent> IntelEvents;

    public int[] UnitPurchaseCount;
  }
}
