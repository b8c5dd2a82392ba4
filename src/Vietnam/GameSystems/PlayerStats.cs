using System;
using System.IO;
using JsonFx.Json;
using UnityEngine;
using Steamworks;

namespace Vietnam.GameSystems
{
    /// <summary>
    /// Keeps the player's global stats (across campaigns, with veteran variants, mirrored to Steam)
    /// and raises events when a global or local stat changes.
    /// </summary>
    public class PlayerStats : Singleton<PlayerStats>
    {
        public event Action<GlobalStatType,int> OnGlobalStatChanged;
        public event Action<LocalStatType,int> OnLocalStatChanged;

        public GlobalGameStats GlobalStats;

        //Stat names as stored in Steam for the global stats.
        private SteamStatDefinition[] SteamStats;

        //Steamworks callbacks
        protected Callback<UserStatsReceived_t> statsReceivedCallback;

        //App ID needed to identify correct game for users that also have the original free Battle of Vietnam game.
        private AppId_t steamAppID;

        /// <summary>
        /// Returns null whenever no GameController exists, so the local-stat methods below need a
        /// running game.
        /// </summary>
        public LocalGameStats LocalStats
        {
            get
            {
               if (GameController.InstanceExists)
                  return Singleton<GameController>.Instance.LocalStats;
               else return null;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            //Create a global stats block
            GlobalStats = new GlobalGameStats();
            // Fourteen slots, one per entry in the Steam table below. Both arrays are indexed by
            // the same GlobalStatType value, and OnStatsReceived reads this array at every index
            // of that table.
            GlobalStats.Stat = new GlobalStat[(int)GlobalStatType.Count];
            for (int StatIndex = 0; StatIndex < GlobalStats.Stat.Length; ++StatIndex)
               GlobalStats.Stat[StatIndex] = new GlobalStat();
            // The surname is kept in PlayerPrefs rather than Steam. SaveGlobalData writes it back
            // under the same key.
            GlobalStats.Surname = PlayerPrefs.GetString("surname");

            //Define the stats as they appear in Steam. The ID must match the names of the stats stored in Valve's system
            SteamStats = new SteamStatDefinition[]
            {
               new SteamStatDefinition { StatName = "GamesCompleted", VeteranStatName = "GamesCompletedV" },
               new SteamStatDefinition { StatName = "GameVictories", VeteranStatName = "GameVictoriesV" },
               new SteamStatDefinition { StatName = "DecisiveVictories", VeteranStatName = "DecisiveVictoriesV" },
               new SteamStatDefinition(),
               new SteamStatDefinition { VeteranStatName = "ConsecutiveDecisiveVictoriesV" },
               new SteamStatDefinition { StatName = "NVAKills" },
               new SteamStatDefinition(),
               new SteamStatDefinition { StatName = "MinesCleared" },
               new SteamStatDefinition { StatName = "InfantryVictories"  },
               new SteamStatDefinition { StatName = "ArtilleryVictories" },
               new SteamStatDefinition { StatName = "MechInfantryVictories" },
               new SteamStatDefinition { StatName = "ArmourVictories" },
               new SteamStatDefinition { StatName = "InfantryHeals" },
               new SteamStatDefinition { StatName = "Rank" },
            };

            //Setup the Steam callbacks for retrieving and storing stats and achievements.
            if (SteamManager.Initialized)
            {
               // The callback is registered before RequestCurrentStats so the reply can be
               // handled. Without Steam, the stats stay at zero apart from the surname.
               statsReceivedCallback = Callback<UserStatsReceived_t>.Create(OnStatsReceived);
               // Kept so that OnStatsReceived can ignore replies for any other app ID.
               steamAppID = SteamUtils.GetAppID();
               SteamUserStats.RequestCurrentStats();
            }
        }

        /// <summary>
        /// SteamUserStats.SetStat only changes Steam's local copy. StoreStats here is what uploads
        /// the values set by ModifyGlobalValue.
        /// </summary>
        public void SaveGlobalData()
        {
            JsonWriterSettings writerSettings = new JsonWriterSettings();
            writerSettings.TypeHintName = "__typeHint";

            PlayerPrefs.SetString("surname", GlobalStats.Surname);

            //Store the global stats in Steam.
            if (SteamManager.Initialized)
               SteamUserStats.StoreStats();

            //Always save the current achievement levels.
            if (Achievements.InstanceExists)
               Achievements.Instance.SaveLevels();
        }

        /// <summary>
        /// Older saves may hold fewer than 13 local stats. For example, a save with 10 gets three
        /// new zeroed LocalStat entries at indices 10 to 12. Longer arrays are left as they are.
        /// </summary>
        public void OnLoadLocalData()
        {
            //Statistics
            //If loading an old save game the number of stats in the recently loaded local stats might not match the current LocalStatType stat count
            //Resize the stats list as necessary and reinitialize the new stats
            if(LocalStats.Stat.Length < (int)LocalStatType.Count)
            {
                int OldStatLength = LocalStats.Stat.Length;
                Array.Resize(ref LocalStats.Stat, (int)LocalStatType.Count);
                for (int StatIndex = OldStatLength; StatIndex < LocalStats.Stat.Length; ++StatIndex)
                    LocalStats.Stat[StatIndex] = new LocalStat();
            }
        }

        /// <summary>
        /// Overwrites a global stat. Max values only ever rise. Unlike ModifyGlobalValue, this
        /// still runs in custom games and never writes to Steam.
        /// </summary>
        public void SetGlobalValue(GlobalStatType Stat, int Value, bool Veteran)
        {
            //Never collect these stats in the tutorial, we don't want the player to be able to game their stats
            if (GameController.InstanceExists && GameController.Instance.TutorialState != TutorialState.None) return;

            int Index = (int)Stat;
            // An enum value beyond the array is logged and ignored.
            if (GlobalStats.Stat.Length > Index)
            {
                //Check for veteran stats only wants a veteran achievement when the player plays as a veteran.
                //Not every stat produces a veteran achievement.
                if (Veteran == true && GlobalStats.Stat[Index].VeteranValue != Value)
                {
                    GlobalStats.Stat[Index].VeteranValue = Value;
                    if (Value > GlobalStats.Stat[Index].MaxVeteranValue)
                       GlobalStats.Stat[Index].MaxVeteranValue = Value;
                    // With Veteran set, listeners can get this event and the one below for a
                    // single call, both carrying Value.
                    if (OnGlobalStatChanged != null)
                        OnGlobalStatChanged(Stat, Value);
                }

                if (GlobalStats.Stat[Index].Value != Value)
                {
                    GlobalStats.Stat[Index].Value = Value;
                    if (Value > GlobalStats.Stat[Index].MaxValue)
                       GlobalStats.Stat[Index].MaxValue = Value;
                    if (OnGlobalStatChanged != null)
                        OnGlobalStatChanged(Stat, Value);
                }
            }
            else Debug.LogError("Stats array is not big enough for " + Stat.ToString());
        }

        /// <summary>
        /// Adds Change to a global stat (and its veteran value if Veteran is set), then pushes the
        /// named values to Steam.
        /// </summary>
        public void ModifyGlobalValue(GlobalStatType Stat, int Change, bool Veteran)
        {
            // A zero change returns before any event or Steam write.
            if (Change == 0) return;

            //Never collect these stats in the tutorial.
            if (GameController.InstanceExists)
            {
               //Don't collect stats while playing the tutorial or a custom game.
               if (GameController.Instance.TutorialState != TutorialState.None || GameController.Instance.GameMode == GameSettings.GameMode.Custom)
                  return;
            }

            int Index = (int)Stat;
            if (GlobalStats.Stat.Length > Index)
            {
                GlobalStat ChangeStat = GlobalStats.Stat[Index];

                //No checks for veteran value because the original code modified it regardless of game mode and the achievements
                //are only available in veteran mode.
                if (Veteran == true)
                {
                    ChangeStat.VeteranValue += Change;
                    if (ChangeStat.VeteranValue > ChangeStat.MaxVeteranValue)
                       ChangeStat.MaxVeteranValue = ChangeStat.VeteranValue;
                    if (OnGlobalStatChanged != null)
                        OnGlobalStatChanged(Stat, ChangeStat.VeteranValue);
                }

                ChangeStat.Value += Change;
                if (ChangeStat.Value > ChangeStat.MaxValue)
                    ChangeStat.MaxValue = ChangeStat.Value;

                // When Veteran is set, this is the second event for the call. The first carried
                // the veteran total and this one carries the normal total.
                if (OnGlobalStatChanged != null)
                    OnGlobalStatChanged(Stat, GlobalStats.Stat[Index].Value);

                //Store the value in Steam as well.
                SteamStatDefinition SteamStat = SteamStats[Index];

                // Table entries without a name are skipped. Empty entries (indices 3 and 6) are
                // never sent, and index 4 sends only its veteran value.
                if (SteamStat.StatName != null) SteamUserStats.SetStat(SteamStat.StatName, ChangeStat.Value);
                if (SteamStat.VeteranStatName != null) SteamUserStats.SetStat(SteamStat.VeteranStatName, ChangeStat.VeteranValue);
                if (SteamStat.MaxStatName != null) SteamUserStats.SetStat(SteamStat.MaxStatName, ChangeStat.MaxValue);
                if (SteamStat.MaxVeteranStatName != null) SteamUserStats.SetStat(SteamStat.MaxVeteranStatName, ChangeStat.MaxVeteranValue);
            }
            else Debug.LogError("Stats array is not big enough for " + Stat.ToString());
        }

        /// <summary>
        /// Overwrites a stat of the current game's LocalStats. Like SetGlobalValue, it is blocked
        /// only in the tutorial.
        /// </summary>
        public void SetLocalValue(LocalStatType Stat, int Value)
        {
            //Never collect these stats in the tutorial, we don't want the player to be able to game their stats
            if (GameController.InstanceExists && GameController.Instance.TutorialState != TutorialState.None) return;

            int Index = (int)Stat;
            if (LocalStats.Stat.Length > Index)
            {
                LocalStat StatData = LocalStats.Stat[Index];
                if (StatData.Value != Value)
                {
                    StatData.Value = Value;
                    if (Value > StatData.MaxValue)
                       StatData.MaxValue = Value;
                    if (OnLocalStatChanged != null)
                        OnLocalStatChanged(Stat, Value);
                }
            }
            else Debug.LogError("Stats array is not big enough for " + Stat.ToString());
        }

        /// <summary>
        /// Adds Change to a local stat. A zero change raises no event.
        /// </summary>
        public void ModifyLocalValue(LocalStatType Stat, int Change)
        {
            //Never collect these stats in the tutorial, we don't want the player to be able to game their stats
            if (GameController.InstanceExists && GameController.Instance.TutorialState != TutorialState.None) return;


            if (Change == 0) return;

            int Index = (int)Stat;
            if (LocalStats.Stat.Length > Index)
            {
                LocalStat StatData = LocalStats.Stat[Index];

                StatData.Value += Change;
                if (StatData.Value > StatData.MaxValue)
                    StatData.MaxValue = StatData.Value;

                if (OnLocalStatChanged != null)
                    OnLocalStatChanged(Stat, StatData.Value);
            }
            else Debug.LogError("Stats array is not big enough for " + Stat.ToString());
        }

        /// <summary>
        /// Unregistering stops Steam from calling into this object after it is disabled.
        /// </summary>
        private void OnDisable()
        {
            if (statsReceivedCallback != null)
                statsReceivedCallback.Unregister();
        }

        /// <summary>
        /// Replaces the in-memory global stats with Steam's copy. A stat that fails to read is
        /// logged and keeps its current value. The achievement check runs only after every stat has
        /// been read.
        /// </summary>
        private void OnStatsReceived(UserStatsReceived_t StatsCallback)
        {
            //Check to ensure stats request is for our game.
            if (StatsCallback.m_nGameID != steamAppID.m_AppId)
               return;

            if (StatsCallback.m_eResult == EResult.k_EResultOK)
            {
                //Fetch the global stats from Steamworks into our own stats variables.  They must always be values that have already been stored from a previous acheivement or stat update.
                for (int StatIndex = 0; StatIndex < SteamStats.Length; ++StatIndex)
                {
                    SteamStatDefinition SteamStat = SteamStats[StatIndex];
                    // Requires GlobalStats.Stat to be at least as long as SteamStats.
                    GlobalStat GlobalStat = GlobalStats.Stat[StatIndex];

                    int Value;
                    if (!string.IsNullOrEmpty(SteamStat.StatName))
                    {
                        if (SteamUserStats.GetStat(SteamStat.StatName, out Value))
                        {
                            GlobalStat.Value = Value;
                        }
                        else Debug.LogError("Error getting stat " + SteamStat.StatName);
                    }

                    if (!string.IsNullOrEmpty(SteamStat.VeteranStatName))
                    {
                        if (SteamUserStats.GetStat(SteamStat.VeteranStatName, out Value))
                        {
                            GlobalStat.VeteranValue = Value;
                        }
                        else Debug.LogError("Error getting stat " + SteamStat.VeteranStatName);
                    }

                    if (!string.IsNullOrEmpty(SteamStat.MaxStatName))
                    {
                        if (SteamUserStats.GetStat(SteamStat.MaxStatName, out Value))
                        {
                            GlobalStat.MaxValue = Value;
                        }
                        else Debug.LogError("Error getting stat " + SteamStat.MaxStatName);
                    }

                    if (!string.IsNullOrEmpty(SteamStat.MaxVeteranStatName))
                    {
                        if (SteamUserStats.GetStat(SteamStat.MaxVeteranStatName, out Value))
                        {
                            GlobalStat.MaxVeteranValue = Value;
                        }
                        else Debug.LogError("Error getting stat " + SteamStat.MaxVeteranStatName);
                    }
                }

                //Check the achievement status once stats have been loaded.
                if (Achievements.InstanceExists)
                    Achievements.Instance.OnSteamStatsData();
            }
            else Debug.LogError("Retrieve Steam stats error " + StatsCallback.m_eResult);
        }
    }
}
