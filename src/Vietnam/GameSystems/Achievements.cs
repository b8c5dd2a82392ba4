/*
 * Builds a fixed table of 35 achievements in Awake and indexes them by their string IDs. Each
 * achievement has ordered levels, and each level's conditions either read player stats or act as
 * switches that only advance when fired. Progress is one integer Level per achievement. It is
 * restored from a JSON int array in the persistent data folder at startup and written back by
 * SaveLevels, and an entry's position in the array ties it to an achievement. Once Start has
 * subscribed to PlayerStats, every stat change rechecks all achievements, and each level gained
 * calls OnAchievementLevelUp, which raises OnEarnLevel, unlocks the Steam achievement and
 * re-evaluates the combined marksman badges. OnSteamStatsData reconciles local levels with Steam's
 * stored achievements in both directions.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;

namespace Vietnam.GameSystems
{
    /// <summary>
    /// Handles the unlocking of achievements.
    /// </summary>
    public class Achievements : Singleton<Achievements>
    {
        // Legacy ID strings- don't change these.

        /// <summary>
        /// Achievements used to track the player's rank.
        /// </summary>
        public static string Rank = "rank";

        /// <summary>
        /// The medal of honour.
        /// </summary>
        public static string MoH = "medalofHonour";

        /// <summary>
        /// The POW medal.
        /// </summary>
        public static string POWM = "pow";

        /// <summary>
        /// Distinguished service cross.
        /// </summary>
        public static string DSC = "dsc";

        /// <summary>
        /// Distinguished service medal.
        /// </summary>
        public static string DSM = "dsm";

        /// <summary>
        /// Distinguished flying cross.
        /// </summary>
        public static string DFC = "dfc";

        /// <summary>
        /// Silver star.
        /// </summary>
        public static string SS = "ss";

        /// <summary>
        /// Bronze star.
        /// </summary>
        public static string BSM = "bsm";

        /// <summary>
        /// Purple heart.
        /// </summary>
        public static string PH = "ph";

        /// <summary>
        /// Air medal.
        /// </summary>
        public static string AM = "am";

        /// <summary>
        /// National defense service medal.
        /// </summary>
        public static string NDSM = "ndsm";

        /// <summary>
        /// Armed forces expeditionary medal.
        /// </summary>
        public static string AFEM = "afem";

        /// <summary>
        /// Vietnam service medal.
        /// </summary>
        public static string VSM = "vsm";

        /// <summary>
        /// Vietnam gallantry cross.
        /// </summary>
        public static string RVGC = "rvgc";

        /// <summary>
        /// Vietnam campaign medal.
        /// </summary>
        public static string RVCM = "rvcm";

        /// <summary>
        /// Vietnam civil action citation.
        /// </summary>
        public static string RVCAC = "rvcac";

        /// <summary>
        /// Leader insignia.
        /// </summary>
        public static string LeaderInsignia = "leaderInsignia";

        /// <summary>
        /// Competency achievements.
        /// </summary>
        public static string Competency = "competency";

        /// <summary>
        /// Air assault badge achievements.
        /// </summary>
        public static string AirAssault = "airassault";

        /// <summary>
        /// Marksmanship favors the bold.
        /// </summary>
        public static string MarksmanInf = "marksinf";

        /// <summary>
        /// Marksmanship favors the bold.
        /// </summary>
        public static string MarksmanArt = "marksart";

        /// <summary>
        /// Marksmanship favors the bold.
        /// </summary>
        public static string MarksmanMech = "marksmech";

        /// <summary>
        /// Marksmanship favors the bold.
        /// </summary>
        public static string MarksmanArmour = "marksarm";

        /// <summary>
        /// Field ordinance badge.
        /// </summary>
        public static string Ordinance = "ordinance";

        /// <summary>
        /// Field Medical Badge achievements.
        /// </summary>
        public static string FieldMedical = "fieldmedical";

        /// <summary>
        /// Presidential Citation achievement.
        /// </summary>
        public static string PresCitation = "prescitation";

        /// <summary>
        /// Army Meritorious Unit Citation.
        /// </summary>
        public static string ArmyMeritCitation = "armmeritcitation";

        /// <summary>
        /// Army Superior Unit Citation achievement.
        /// </summary>
        public static string ArmySuperiorCitation = "armsupcitation";

        /// <summary>
        /// Army Vietnam Citation achievement.
        /// </summary>
        public static string ArmyVietnamCitation = "armvncitation";

        /// <summary>
        /// Foreign Service Citation achievement.
        /// </summary>
        public static string ForeignService = "foreignservice";

        /// <summary>
        /// Lanyard achievement.
        /// </summary>
        public static string Lanyard = "lanyard";

        /// <summary>
        /// Achievement for earning a decent number of kills with Rangers.
        /// </summary>
        public static string SpecialForces = "specops";

        /// <summary>
        /// Achievement for finishing a game with several active forward bases.
        /// </summary>
        public static string Pathfinder = "pathfinder";

        /// <summary>
        /// Achievement for having a mixed unit composition by the end of a game.
        /// </summary>
        public static string GeneralStaff = "generalstaff";

        /// <summary>
        /// Achievement for having a lot of ARVN units by the end of the game.
        /// </summary>
        public static string DrillInstructor = "drillinstructor";

        /// <summary>
        /// Called when an achievement levels up.
        /// </summary>
        public event System.Action<Achievement, AchievementLevel> OnEarnLevel;

        /// <summary>
        /// Flat array reference to all achievements.
        /// </summary>
        public Achievement[] AllAchievements { get; private set; }

        /// <summary>
        /// Dictionary reference to all achievements.
        /// </summary>
        private Dictionary<string, Achievement> AchievementsLookup;

        /// <summary>
        /// Indexer to get achievements by name.
        /// </summary>
        public Achievement this[string index]
        {
            // Looks the name up in the dictionary built in Awake. A name that was never registered
            // throws KeyNotFoundException rather than returning null, so the public static ID
            // strings above are the keys to use.
            get
            {
                // AchievementsLookup is only created in Awake, so every use of this indexer,
                // including CheckMarksmanBadges, depends on Awake having run first.
                return AchievementsLookup[index];
            }
        }

        /// <summary>
        /// Filled only from Steam's stored state in OnSteamStatsData. While it is false,
        /// CheckMarksmanBadges may unlock ACH_MARKSMAN once the infantry, artillery and mech.
        /// infantry marksman achievements have all reached Level 1.
        /// </summary>
        private bool MarksmanBadgeEarned;

        /// <summary>
        /// Same role as the marksman flag, but for ACH_SHARPSHOOTER, which needs Level 2 in each of
        /// the three marksman achievements that CheckMarksmanBadges reads.
        /// </summary>
        private bool SharpshooterBadgeEarned;

        /// <summary>
        /// Same role for ACH_EXPERT, which needs Level 3, meaning the top tier of each of the three
        /// marksman achievements has been completed.
        /// </summary>
        private bool ExpertBadgeEarned;

        /// <summary>
        /// Builds all achievements and loads any saved levels.
        /// </summary>
        protected override void Awake()
        {
            // Base Awake runs before the table is built. Everything below only constructs data and
            // assigns saved Level values, so no level-up callback fires during Awake.
            base.Awake();

            // Initialize all achievements
            AllAchievements = new Achievement[35];

            #region Rank

            // Slots are filled by fixed index, and that index is also this achievement's position
            // in the saved achievements.sav array. Reordering or reusing slots would attach saved
            // levels to the wrong achievement.
            AllAchievements[0] = new Achievement()
            {
                Name = Rank,
                Levels = new AchievementLevel[10]
                {
                    new AchievementLevel()
                    {
                        // The rank levels climb in Target order: 30, 50, 75, 100, 145, 180, 220,
                        // 250, 300, 365. CheckLevelUp only tests the level at the current Level
                        // index and then moves to the next one, so this ascending order lets a
                        // large jump in rank award several levels in one call.
                        AchievementDescription = "Accumulate rank points by completing games",
                        AchievementName = "First Lieutenant",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                // MaxValue makes GlobalStatAchievementCondition compare the stat's
                                // MaxValue field instead of Value. Veteran is unset, so the
                                // non-veteran fields are read. Rank is therefore judged by the
                                // highest recorded value.
                                MaxValue = true,
                                Stat = GlobalStatType.Rank,
                                Target = 30
                            }
                        },
                        SteamAchievementID = "ACH_RANK1",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Accumulate rank points by completing games\n(Reduces airstrike cooldown to 4)",
                        AchievementName = "Captain",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                // Worked progress for this level: GetProgress subtracts the
                                // previous level's Target when Stat, MaxValue and Veteran all
                                // match. A rank MaxValue of 40 gives (40 - 30) / (50 - 30) = 0.5.
                                MaxValue = true,
                                Stat = GlobalStatType.Rank,
                                Target = 50
                            }
                        },
                        SteamAchievementID = "ACH_RANK2",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Accumulate rank points by completing games",
                        AchievementName = "Major",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                // CheckComplete compares with >= Target, so a MaxValue of exactly
                                // 75 completes this level.
                                MaxValue = true,
                                Stat = GlobalStatType.Rank,
                                Target = 75
                            }
                        },
                        SteamAchievementID = "ACH_RANK3",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Accumulate rank points by completing games\n(Reduces airstrike cooldown to 3)",
                        AchievementName = "Lieutenant Colonel",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                MaxValue = true,
                                Stat = GlobalStatType.Rank,
                                Target = 100
                            }
                        },
                        SteamAchievementID = "ACH_RANK4",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Accumulate rank points by completing games",
                        AchievementName = "Colonel",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                MaxValue = true,
                                Stat = GlobalStatType.Rank,
                                Target = 145
                            }
                        },
                        SteamAchievementID = "ACH_RANK5",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Accumulate rank points by completing games\n(Reduces airstrike cooldown to 2)",
                        AchievementName = "Brigadier General",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                // GetProgress here uses the Colonel target as its base. A MaxValue
                                // of 163 gives (163 - 145) / (180 - 145), about 0.51.
                                MaxValue = true,
                                Stat = GlobalStatType.Rank,
                                Target = 180
                            }
                        },
                        SteamAchievementID = "ACH_RANK6",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Accumulate rank points by completing games",
                        AchievementName = "Major General",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                MaxValue = true,
                                Stat = GlobalStatType.Rank,
                                Target = 220
                            }
                        },
                        SteamAchievementID = "ACH_RANK7",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Accumulate rank points by completing games\n(Reduces airstrike cooldown to 1)",
                        AchievementName = "Lieutenant General",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                MaxValue = true,
                                Stat = GlobalStatType.Rank,
                                Target = 250
                            }
                        },
                        SteamAchievementID = "ACH_RANK8",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Accumulate rank points by completing games",
                        AchievementName = "General",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                MaxValue = true,
                                Stat = GlobalStatType.Rank,
                                Target = 300
                            }
                        },
                        SteamAchievementID = "ACH_RANK9",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Accumulate rank points by completing games",
                        AchievementName = "General of the Army",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                // Final rank level. Once it is earned, Level becomes 10, which
                                // equals Levels.Length. AtMaxLevel is then true, GetProgress
                                // returns 1 and CheckLevelUp stops at its bounds test.
                                MaxValue = true,
                                Stat = GlobalStatType.Rank,
                                Target = 365
                            }
                        },
                        SteamAchievementID = "ACH_RANK10",
                    },
                },
            };

            #endregion

            // Switch achievement. SwitchAchievementCondition.CheckComplete always returns false,
            // so stat-driven rechecks never award it. It only advances through
            // Achievement.FireSwitch, which accepts the level because every condition in it is a
            // switch.
            AllAchievements[1] = new Achievement()
            {
                Name = MoH,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        // Nothing in this table tests the Hearts & Minds score or the victory. The
                        // description is display text only, and the award depends entirely on a
                        // FireSwitch call made with the MoH key.
                        AchievementDescription = "Have a Hearts & Minds score of less than 40 at the end of a turn, then achieve a decisive victory. (Veteran only)",
                        AchievementName = "Medal of Honor",
                        Conditions = new AchievementCondition[]
                        {
                            new SwitchAchievementCondition(),
                        },
                        SteamAchievementID = "ACH_MOH",
                    },
                },
            };

            // A single switch level, so stat rechecks can neither award it nor undo it.
            // OnSteamStatsData can still lower a saved Level 1 back to 0 when Steam does not
            // report ACH_POWM, because its switch condition never checks complete.
            AllAchievements[2] = new Achievement()
            {
                Name = POWM,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Have a Hearts & Minds score of greater than 60 at the end of a turn, then suffer a defeat.",
                        AchievementName = "Prisoner of War Medal",
                        Conditions = new AchievementCondition[]
                        {
                            new SwitchAchievementCondition(),
                        },
                        SteamAchievementID = "ACH_POWM",
                    },
                },
            };

            // Combines Veteran and MaxValue, so the check reads MaxVeteranValue of the consecutive
            // decisive victories stat. A recorded MaxVeteranValue of 2 passes regardless of the
            // stat's current VeteranValue.
            AllAchievements[3] = new Achievement()
            {
                Name = DSM,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Achieve 2 consecutive decisive victories. (Veteran only)",
                        AchievementName = "Distinguished Service Medal",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                MaxValue = true,
                                Target = 2,
                                Stat = GlobalStatType.ConsecutiveDecisiveVictories,
                                Veteran = true
                            }
                        },
                        SteamAchievementID = "ACH_DSM",
                    },
                },
            };

            // Another one-level switch. Like every switch level, it has a Steam ID, so
            // OnSteamStatsData keeps it only while Steam reports ACH_DSC as achieved.
            AllAchievements[4] = new Achievement()
            {
                Name = DSC,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "End a game with the combined body count (NVA + VC) higher than 100. (Veteran only)",
                        AchievementName = "Distinguished Service Cross",
                        Conditions = new AchievementCondition[]
                        {
                            new SwitchAchievementCondition()
                        },
                        SteamAchievementID = "ACH_DSC",
                    },
                },
            };

            // One-level switch, awarded only through FireSwitch with the SS key. The body count
            // threshold in the text is not checked here.
            AllAchievements[5] = new Achievement()
            {
                Name = SS,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "End a game with one body count (NVA/VC) higher than 50. (Veteran only)",
                        AchievementName = "Silver Star",
                        Conditions = new AchievementCondition[]
                        {
                            new SwitchAchievementCondition()
                        },
                        SteamAchievementID = "ACH_SS",
                    },
                },
            };

            // Checks a per-game stat through LocalStatAchievementCondition. Each local stat change
            // reaches OnLocalStatChange, which rechecks every achievement, not just this one.
            AllAchievements[6] = new Achievement()
            {
                Name = DFC,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Achieve 6 consecutive successful air strikes with the F4 jet.",
                        AchievementName = "Distinguished Flying Cross",
                        Conditions = new AchievementCondition[]
                        {
                            new LocalStatAchievementCondition()
                            {
                                MaxValue = true,
                                Target = 6,
                                Stat = LocalStatType.ConsecutiveF4Strikes
                            }
                        },
                        SteamAchievementID = "ACH_DFC",
                    },
                },
            };

            // One-level switch. The six-turn streak in the description is decided wherever
            // FireSwitch is called with the BSM key.
            AllAchievements[7] = new Achievement()
            {
                Name = BSM,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Have a positive H&M movement for 6 consecutive turns.",
                        AchievementName = "Bronze Star Medal",
                        Conditions = new AchievementCondition[]
                        {
                            new SwitchAchievementCondition()
                        },
                        SteamAchievementID = "ACH_BSM",
                    },
                },
            };

            // Same shape as the F4 achievement, with a target of 4 on the Cobra strike streak stat
            // and MaxValue set.
            AllAchievements[8] = new Achievement()
            {
                Name = AM,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Achieve 4 consecutive successful air strikes with the Cobra attack helicopter.",
                        AchievementName = "Air Medal",
                        Conditions = new AchievementCondition[]
                        {
                            new LocalStatAchievementCondition()
                            {
                                MaxValue = true,
                                Target = 4,
                                Stat = LocalStatType.ConsecutiveCobraStrikes
                            }
                        },
                        SteamAchievementID = "ACH_AM",
                    },
                },
            };

            // Target is 3 for 'more than two' losses, which holds when the count is compared with
            // >= Target. MaxValue is left false here, unlike the streak-based local conditions.
            AllAchievements[9] = new Achievement()
            {
                Name = PH,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Lose more than two hueys and/or chinooks in a single game",
                        AchievementName = "Purple Heart",
                        Conditions = new AchievementCondition[]
                        {
                            new LocalStatAchievementCondition() 
                            {
                                Target = 3,
                                Stat = LocalStatType.HelicoptersLost,
                            }
                        },
                        SteamAchievementID = "ACH_PH",
                    },
                },
            };

            // A per-game streak condition with MaxValue set and a target of 3 on the consecutive
            // infantry victories stat.
            AllAchievements[10] = new Achievement()
            {
                Name = NDSM,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Achieve 3 consecutive kills with infantry units.",
                        AchievementName = "National Defence Service Medal",
                        Conditions = new AchievementCondition[]
                        {
                            new LocalStatAchievementCondition()
                            {
                                MaxValue = true,
                                Target = 3,
                                Stat = LocalStatType.ConsecutiveInfantryVictories
                            }
                        },
                        SteamAchievementID = "ACH_NDSM",
                    },
                },
            };

            // Veteran without MaxValue reads VeteranValue of GameVictories, so 10 counted veteran
            // victories complete it. RVCM and LeaderInsignia read the same stat through its Value
            // field instead.
            AllAchievements[11] = new Achievement()
            {
                Name = AFEM,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Achieve 10 victories. (Veteran only)",
                        AchievementName = "Armed Forces Expeditionary Medal",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition() 
                            { 
                                Target = 10,
                                Stat = GlobalStatType.GameVictories,
                                Veteran = true,
                            }
                        },
                        SteamAchievementID = "ACH_AFEM",
                    },
                },
            };

            // Same stat and Veteran flag as AFEM but with Target 1. Each achievement keeps its own
            // Level, so when VeteranValue reaches 10, one UpdateAchievements pass can advance
            // both.
            AllAchievements[12] = new Achievement()
            {
                Name = VSM,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Achieve a victory. (Veteran only)",
                        AchievementName = "Vietnam Service Medal",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition() 
                            { 
                                Target = 1,
                                Stat = GlobalStatType.GameVictories,
                                Veteran = true,
                            }
                        },
                        SteamAchievementID = "ACH_VSM",
                    },
                },
            };

            // Counts ARVN victories within a game against a target of 5, with MaxValue left false.
            AllAchievements[13] = new Achievement()
            {
                Name = RVGC,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Achieve 5 kills with ARVN units in one game.",
                        AchievementName = "Vietnam Gallantry Cross",
                        Conditions = new AchievementCondition[]
                        {
                            new LocalStatAchievementCondition() 
                            { 
                                Target = 5,
                                Stat = LocalStatType.ARVNVictories,
                            }
                        },
                        SteamAchievementID = "ACH_RVGC",
                    },
                },
            };

            // Non-veteran GameVictories with Target 5. Because LeaderInsignia uses the same stat
            // with Target 3, a Value of 5 completes both in the same recheck.
            AllAchievements[14] = new Achievement()
            {
                Name = RVCM,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Achieve 5 victories.",
                        AchievementName = "Vietnam Campaign Medal",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition() 
                            { 
                                Target = 5,
                                Stat = GlobalStatType.GameVictories,
                            }
                        },
                        SteamAchievementID = "ACH_RVCM",
                    },
                },
            };

            // One-level switch. The village condition is not evaluated here and is awarded only
            // through FireSwitch.
            AllAchievements[15] = new Achievement()
            {
                Name = RVCAC,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "End a turn with two villages at maximum H&M.",
                        AchievementName = "Vietnam Civil Action Citation",
                        Conditions = new AchievementCondition[]
                        {
                            new SwitchAchievementCondition()
                        },
                        SteamAchievementID = "ACH_RVCAC",
                    },
                },
            };

            // Target 3 on GameVictories Value. Each achievement is checked independently, so its
            // place in AllAchievements relative to RVCM does not change when either is awarded.
            AllAchievements[16] = new Achievement()
            {
                Name = LeaderInsignia,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Win 3 games.",
                        AchievementName = "Leader Insignia",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Stat = GlobalStatType.GameVictories,
                                Target = 3,
                            }
                        },
                        SteamAchievementID = "ACH_INSIGNIA",
                    },
                },
            };

            // Four NVAKills levels at 25, 75, 150 and 300. If Value jumps from 20 to 160, one
            // CheckLevelUp raises Level from 0 to 3 and calls OnAchievementLevelUp three times, in
            // level order.
            AllAchievements[17] = new Achievement()
            {
                Name = Competency,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 25 NVA units.",
                        AchievementName = "Infantry Competency Class 1",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition() 
                            {
                                Stat = GlobalStatType.NVAKills,
                                Target = 25,
                            }
                        },
                        SteamAchievementID = "ACH_COMP1",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 75 NVA units.",
                        AchievementName = "Infantry Competency Class 2",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition() 
                            {
                                Stat = GlobalStatType.NVAKills,
                                Target = 75,
                            }
                        },
                        SteamAchievementID = "ACH_COMP2",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 150 NVA units.",
                        AchievementName = "Infantry Competency Class 3",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition() 
                            {
                                Stat = GlobalStatType.NVAKills,
                                Target = 150,
                            }
                        },
                        SteamAchievementID = "ACH_COMP3",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 300 NVA units.",
                        AchievementName = "Infantry Competency Class 4",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition() 
                            {
                                Stat = GlobalStatType.NVAKills,
                                Target = 300,
                            }
                        },
                        SteamAchievementID = "ACH_COMP4",
                    },
                },
            };

            // One-level switch whose unit-mix requirement is checked outside this table, when
            // FireSwitch is called with the AirAssault key.
            AllAchievements[18] = new Achievement()
            {
                Name = AirAssault,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "End a game with at least 4 Hueys, 1 Chinook and 1 Cobra. (Veteran only)",
                        AchievementName = "Air Assault Badge",
                        Conditions = new AchievementCondition[]
                        {
                            new SwitchAchievementCondition()
                        },
                        SteamAchievementID = "ACH_AIRASSAULT",
                    },
                },
            };

            // Marksman levels carry no SteamAchievementID, so OnAchievementLevelUp unlocks nothing
            // on Steam for them directly. Their Level values instead feed the combined badges in
            // CheckMarksmanBadges.
            AllAchievements[19] = new Achievement()
            {
                Name = MarksmanInf,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 40 enemies with infantry.",
                        AchievementName = "Marksman (Infantry)",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                // Level indexes 0, 1 and 2 here match the Level >= 1, >= 2 and >=
                                // 3 tests in CheckMarksmanBadges. Reaching 40 infantry victories
                                // sets Level to 1, which counts toward ACH_MARKSMAN.
                                Target = 40,
                                Stat = GlobalStatType.InfantryVictories
                            }
                        }
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 100 enemies with infantry.",
                        AchievementName = "Sharpshooter (Infantry)",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 100,
                                Stat = GlobalStatType.InfantryVictories
                            }
                        }
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 200 enemies with infantry.",
                        AchievementName = "Expert (Infantry)",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 200,
                                Stat = GlobalStatType.InfantryVictories
                            }
                        }
                    },
                },
            };

            // Artillery thresholds are 30, 75 and 125. This is one of the three achievements
            // CheckMarksmanBadges requires at the same tier.
            AllAchievements[20] = new Achievement()
            {
                Name = MarksmanArt,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 30 enemies with artillery.",
                        AchievementName = "Marksman (Artillery)",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 30,
                                Stat = GlobalStatType.ArtilleryVictories
                            }
                        }
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 75 enemies with artillery.",
                        AchievementName = "Sharpshooter (Artillery)",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 75,
                                Stat = GlobalStatType.ArtilleryVictories
                            }
                        }
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 125 enemies with artillery.",
                        AchievementName = "Expert (Artillery)",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 125,
                                Stat = GlobalStatType.ArtilleryVictories
                            }
                        }
                    },
                },
            };

            // Mech. infantry thresholds are 25, 60 and 125. This is the third achievement read by
            // CheckMarksmanBadges.
            AllAchievements[21] = new Achievement()
            {
                Name = MarksmanMech,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 25 enemies with mechanized infantry.",
                        AchievementName = "Marksman (Mech. Infantry)",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 25,
                                Stat = GlobalStatType.MechInfantryVictories
                            }
                        }
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 60 enemies with mechanized infantry.",
                        AchievementName = "Sharpshooter (Mech. Infantry)",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 60,
                                Stat = GlobalStatType.MechInfantryVictories
                            }
                        }
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 125 enemies with mechanized infantry.",
                        AchievementName = "Expert (Mech. Infantry)",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 125,
                                Stat = GlobalStatType.MechInfantryVictories
                            }
                        }
                    },
                },
            };

            // The armour tiers at 15, 30 and 50 follow the same pattern. CheckMarksmanBadges reads
            // only the infantry, artillery and mech. infantry entries, so this Level has no effect
            // on the combined badges.
            AllAchievements[22] = new Achievement()
            {
                Name = MarksmanArmour,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 15 enemies with armor.",
                        AchievementName = "Marksman (Armor)",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 15,
                                Stat = GlobalStatType.ArmourVictories
                            }
                        }
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 30 enemies with armor.",
                        AchievementName = "Sharpshooter (Armor)",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 30,
                                Stat = GlobalStatType.ArmourVictories
                            }
                        }
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Kill 50 enemies with armor.",
                        AchievementName = "Expert (Armor)",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 50,
                                Stat = GlobalStatType.ArmourVictories
                            }
                        }
                    },
                },
            };

            // Reads the plain Value of MinesCleared, with neither MaxValue nor Veteran set, and
            // completes at 30.
            AllAchievements[23] = new Achievement()
            {
                Name = Ordinance,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Clear 30 mines.",
                        AchievementName = "Ordinance Badge",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Stat = GlobalStatType.MinesCleared,
                                Target = 30
                            }
                        },
                        SteamAchievementID = "ACH_ORDINANCE",
                    },
                },
            };

            // Single-level count of InfantryHeals. It completes on the first recheck after Value
            // reaches 50.
            AllAchievements[24] = new Achievement()
            {
                Name = FieldMedical,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Heal 50 US infantry at the HQ.",
                        AchievementName = "Field Medical Badge",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Stat = GlobalStatType.InfantryHeals,
                                Target = 50
                            }
                        },
                        SteamAchievementID = "ACH_FIELDMEDICAL",
                    },
                },
            };

            // Per-game streak of consecutive victories with MaxValue set and a target of 10.
            AllAchievements[25] = new Achievement()
            {
                Name = PresCitation,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Achieve 10 consecutive kills.",
                        AchievementName = "Presidential Citation",
                        Conditions = new AchievementCondition[]
                        {
                            new LocalStatAchievementCondition()
                            {
                                MaxValue = true,
                                Stat = LocalStatType.ConsecutiveVictories,
                                Target = 10
                            }
                        },
                        SteamAchievementID = "ACH_PRESCITATION",
                    },
                },
            };

            // Streak of NVA kills by infantry with a target of 5. The VC variant follows with the
            // same shape.
            AllAchievements[26] = new Achievement()
            {
                Name = ArmyMeritCitation,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Achieve 5 consecutive kills of NVA units by US infantry.",
                        AchievementName = "Army Meritorious Citation",
                        Conditions = new AchievementCondition[]
                        {
                            new LocalStatAchievementCondition()
                            {
                                MaxValue = true,
                                Stat = LocalStatType.ConsecutiveNVAKillsByInfantry,
                                Target = 5
                            }
                        },
                        SteamAchievementID = "ACH_ARMYMERIT",
                    },
                },
            };

            // Same structure as the meritorious citation, on the VC-by-infantry streak stat.
            AllAchievements[27] = new Achievement()
            {
                Name = ArmySuperiorCitation,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Achieve 5 consecutive kills of VC units by US infantry.",
                        AchievementName = "Army Superior Unit Citation",
                        Conditions = new AchievementCondition[]
                        {
                            new LocalStatAchievementCondition()
                            {
                                MaxValue = true,
                                Stat = LocalStatType.ConsecutiveVCKillsByInfantry,
                                Target = 5
                            }
                        },
                        SteamAchievementID = "ACH_ARMYSUPERIOR",
                    },
                },
            };

            // Streak of ARVN victories with a target of 3 and MaxValue set.
            AllAchievements[28] = new Achievement()
            {
                Name = ArmyVietnamCitation,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Achieve 3 consecutive kills with ARVN infantry.",
                        AchievementName = "Army Vietnam Citation",
                        Conditions = new AchievementCondition[]
                        {
                            new LocalStatAchievementCondition()
                            {
                                MaxValue = true,
                                Stat = LocalStatType.ConsecutiveARVNVictories,
                                Target = 3
                            }
                        },
                        SteamAchievementID = "ACH_ARMYVIETNAM",
                    },
                },
            };

            // Six levels at 3, 8, 13, 18, 23 and 28, five apart after the first. For the second
            // level with a Value of 5, GetProgress gives (5 - 3) / (8 - 3) = 0.4, because the
            // previous condition has the same Stat, MaxValue and Veteran.
            AllAchievements[29] = new Achievement()
            {
                Name = ForeignService,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Play 3 games.",
                        AchievementName = "Foreign Service 1",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                // Stat is not assigned in any ForeignService condition. Each one
                                // therefore reads the GlobalStatType whose underlying value is 0,
                                // which is entry 0 of GlobalStats.Stat.
                                Target = 3,
                            }
                        },
                        SteamAchievementID = "ACH_SERVICE1",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Play 8 games.",
                        AchievementName = "Foreign Service 2",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 8,
                            }
                        },
                        SteamAchievementID = "ACH_SERVICE2",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Play 13 games.",
                        AchievementName = "Foreign Service 3",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 13,
                            }
                        },
                        SteamAchievementID = "ACH_SERVICE3",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Play 18 games.",
                        AchievementName = "Foreign Service 4",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 18,
                            }
                        },
                        SteamAchievementID = "ACH_SERVICE4",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Play 23 games.",
                        AchievementName = "Foreign Service 5",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 23,
                            }
                        },
                        SteamAchievementID = "ACH_SERVICE5",
                    },
                    new AchievementLevel()
                    {
                        AchievementDescription = "Play 28 games.",
                        AchievementName = "Foreign Service 6",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Target = 28,
                            }
                        },
                        SteamAchievementID = "ACH_SERVICE6",
                    },
                },
            };

            // Veteran without MaxValue, so one counted decisive victory in VeteranValue of
            // DecisiveVictories completes it.
            AllAchievements[30] = new Achievement()
            {
                Name = Lanyard,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Achieve a decisive victory. (Veteran only)",
                        AchievementName = "Lanyard",
                        Conditions = new AchievementCondition[]
                        {
                            new GlobalStatAchievementCondition()
                            {
                                Stat = GlobalStatType.DecisiveVictories,
                                Target = 1,
                                Veteran = true,
                            }
                        },
                        SteamAchievementID = "ACH_LANYARD",
                    },
                },
            };

            // Per-game RangerKills with a target of 5 and MaxValue left false.
            AllAchievements[31] = new Achievement()
            {
                Name = SpecialForces,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Achieve 5 kills with Green Berets in one game.",
                        AchievementName = "Special Forces",
                        Conditions = new AchievementCondition[]
                        {
                            new LocalStatAchievementCondition()
                            {
                                Stat = LocalStatType.RangerKills,
                                Target = 5,
                            }
                        },
                        SteamAchievementID = "ACH_SPECIALFORCES",
                    },
                },
            };

            // Slots 32 to 34 are not in the order the static IDs are declared. Only the slot index
            // matters for saving, and the lookup key comes from Name.
            AllAchievements[32] = new Achievement()
            {
                Name = DrillInstructor,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "End a game with 6 or more active ARVN units.",
                        AchievementName = "Drill Instructor",
                        Conditions = new AchievementCondition[]
                        {
                            new SwitchAchievementCondition()
                        },
                        SteamAchievementID = "ACH_DRILLINSTRUCTOR",
                    }
                },
            };

            // One-level switch. The unit composition in the text is checked wherever FireSwitch is
            // called with the GeneralStaff key.
            AllAchievements[33] = new Achievement()
            {
                Name = GeneralStaff,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "End a game with at least 6 active infantry, 2 mech. infantry, 2 artillery, 1 armor and 1 cobra.",
                        AchievementName = "General Staff",
                        Conditions = new AchievementCondition[]
                        {
                            new SwitchAchievementCondition()
                        },
                        SteamAchievementID = "ACH_GENERALSTAFF",
                    }
                },
            };

            // Last slot, index 34, matching the array length of 35. Every slot must be filled
            // because the lookup loop below reads Name from each entry.
            AllAchievements[34] = new Achievement()
            {
                Name = Pathfinder,
                Levels = new AchievementLevel[]
                {
                    new AchievementLevel()
                    {
                        AchievementDescription = "Finish a game with at least 3 active forward bases",
                        AchievementName = "Path Finder",
                        Conditions = new AchievementCondition[]
                        {
                            new SwitchAchievementCondition()
                        },
                        SteamAchievementID = "ACH_PATHFINDER",
                    }
                },
            };

            // Add to lookup
            AchievementsLookup = new Dictionary<string, Achievement>();
            // Dictionary.Add throws ArgumentException on a duplicate key, so every Name in the
            // table must be distinct. A slot left null would fail here with
            // NullReferenceException.
            for (int i = 0; i < AllAchievements.Length; i++)
            {
                Achievement Achievement = AllAchievements[i];
                AchievementsLookup.Add(Achievement.Name, Achievement);
            }

            // Check for save file exists
            string LevelSaveFile = Path.Combine(Application.persistentDataPath, "achievements.sav");
            // The save file is only created by SaveLevels. On a first run it does not exist, and
            // every Level keeps its default of 0.
            if (File.Exists(LevelSaveFile))
            {
                // Runs after the table and lookup are built because LoadLevels writes into
                // AllAchievements by index. It assigns Level directly, so OnEarnLevel and Steam
                // unlocks do not fire for restored levels.
                LoadLevels();
            }
        }

        /// <summary>
        /// Subscribes to stat changes so achievements are rechecked.
        /// </summary>
        protected virtual void Start()
        {
            // Unity runs Start after Awake, so the table exists before any stat event can arrive.
            // If no PlayerStats instance exists at this point, no stat change ever triggers a
            // recheck.
            if (PlayerStats.InstanceExists)
            {
                // Both handlers ignore which stat changed and recheck every achievement.
                PlayerStats.Instance.OnGlobalStatChanged += OnGlobalStatChange;
                PlayerStats.Instance.OnLocalStatChanged += OnLocalStatChange;
            }
        }

        /// <summary>
        /// Called when a local (game) stat changes.
        /// </summary>
        /// <param name="Stat">The stat that changed.</param>
        /// <param name="NewValue">The new value of the stat.</param>
        private void OnLocalStatChange(LocalStatType Stat, int NewValue)
        {
            // The stat and new value are not used; any local change triggers the same full recheck
            // as a global one.
            UpdateAchievements();
        }

        /// <summary>
        /// Called when a global stat (overall game stat) changes.
        /// </summary>
        /// <param name="Stat">The stat that changed.</param>
        /// <param name="NewValue">The new value of the stat.</param>
        private void OnGlobalStatChange(GlobalStatType Stat, int NewValue)
        {
            // Same full recheck as the local handler. A single stat change can therefore award
            // levels in several unrelated achievements.
            UpdateAchievements();
        }

        /// <summary>
        /// Rechecks all the achievements since a significant stat change has probably occurred.
        /// </summary>
        private void UpdateAchievements()
        {
            // Update achievements to see if any have been earned
            for (int i = 0; i < AllAchievements.Length; i++)
            {
                // CheckLevelUp loops while the current level's conditions all pass, so one call
                // can award several levels. Switch levels never pass here, and achievements
                // already at max level fail the Level < Levels.Length test and do nothing.
                AllAchievements[i].CheckLevelUp();
            }
        }

        /// <summary>
        /// Callback for when an achievement levels up.
        /// </summary>
        /// <param name="Achievement">The achievement.</param>
        /// <param name="NewLevel">The new level.</param>
        public void OnAchievementLevelUp(Achievement Achievement, AchievementLevel NewLevel)
        {
            // Call level up event for achievements screen
            if (OnEarnLevel != null)
                OnEarnLevel(Achievement, NewLevel);

            // Achievement calls this method before incrementing its Level, so OnEarnLevel handlers
            // see Level still equal to NewLevel's index. When Steam is not initialized, only the
            // Steam unlock is skipped, and the caller still raises the local Level.
            if (SteamManager.Initialized)
            {
                string SteamAchievementID = NewLevel.SteamAchievementID;
                // Levels without an ID, such as the marksman tiers, are tracked locally only and
                // never set on Steam here.
                if (!string.IsNullOrEmpty(SteamAchievementID))
                    Steamworks.SteamUserStats.SetAchievement(SteamAchievementID);
            }

            // Runs after every level-up of any achievement, because the combined badges depend on
            // three achievements together.
            CheckMarksmanBadges();
        }

        /// <summary>
        /// Save achievemnt level progress to disk.
        /// </summary>
        public void SaveLevels()
        {
            // Get levels
            int[] Levels = new int[AllAchievements.Length];
            // Levels are written in AllAchievements order as a plain int array. For example, [3,
            // 0, 1, ...] means Rank is at Level 3. LoadLevels relies on that same order.
            for (int i = 0; i < AllAchievements.Length; i++)
            {
                Levels[i] = AllAchievements[i].Level;
            }

            // Save
            JsonWriterSettings Settings = new JsonWriterSettings();
            // Writes to the same achievements.sav path that Awake checks and LoadLevels reads. The
            // writer is disposed at the end of the using block.
            using (JsonWriter Writer = new JsonWriter(Path.Combine(Application.persistentDataPath, "achievements.sav"), Settings))
            {
                Writer.Write(Levels);
            }
        }

        /// <summary>
        /// Called when Steam returns achievement data.
        /// </summary>
        public void OnSteamStatsData()
        {
            // Without Steam there is nothing to reconcile, so local levels stay as loaded from the
            // save file.
            if (!SteamManager.Initialized)
            {
                return;
            }

            // Reused as the out target for every GetAchievement call, including the three badge
            // reads after the loop.
            bool Achieved;
            // Set whenever a local Level is lowered or a locally held level is pushed to Steam. It
            // decides whether PlayerStats is asked to save at the end.
            bool NeedsSave = false;

            // Populate achievement progress
            for (int i = 0; i < AllAchievements.Length; i++)
            {
                Achievement Achievement = AllAchievements[i];
                // Levels are walked from lowest to highest, so a correction at a lower index
                // limits what the higher indexes can change.
                for (int j = 0; j < Achievement.Levels.Length; j++)
                {
                    AchievementLevel Level = Achievement.Levels[j];
                    string SteamAchievementID = Level.SteamAchievementID;
                    bool IsSteamAchievement = false;
                    // Reset for each level, so a level without an ID or with a failed Steam read
                    // counts as not achieved.
                    Achieved = false;

                    // Only levels with a Steam ID are queried. The rest keep Achieved false and
                    // fall through to the local check.
                    if (!string.IsNullOrEmpty(SteamAchievementID))
                    {
                        // A failed read is logged and leaves both Achieved and IsSteamAchievement
                        // false, so the level is then treated like a local-only one.
                        if (!Steamworks.SteamUserStats.GetAchievement(SteamAchievementID, out Achieved))
                        {
                            Debug.LogError("Could not get data for steam achievement " + SteamAchievementID);
                        }
                        else
                        {
                            // Steam has a readable entry for this ID, which is required before a
                            // locally earned level can be pushed to Steam below.
                            IsSteamAchievement = true;
                        }
                    }

                    // If Steam belives this is complete, update
                    if (Achieved)
                    {
                        // Steam wins when it reports completion. With a local Level of 0 and Steam
                        // reporting index 2 achieved, Level becomes 3, which also covers the lower
                        // levels. A Level already above j is left unchanged.
                        if (Achievement.Level <= j)
                        {
                            Achievement.Level = j + 1;
                        }
                    }

                    // Otherwise, make sure we have correct data
                    else if (Achievement.Level > j)
                    {
                        // Try to fix the level
                        if (Level.CheckComplete())
                        {
                            // If this is a steam achievement, mark it
                            if (IsSteamAchievement)
                            {
                                // The level is earned locally and its condition still holds but
                                // Steam lacks it, so it is set on Steam. NeedsSave is raised even
                                // though the local Level is unchanged.
                                Steamworks.SteamUserStats.SetAchievement(SteamAchievementID);
                                NeedsSave = true;
                            }
                        }
                        else
                        {
                            // Neither Steam nor the current condition backs this level, so
                            // progress drops to j. For example, with a saved Level of 3, Steam
                            // achieved only at index 0 and the condition failing at index 1, Level
                            // ends at 1 and index 2 is skipped because 1 > 2 is false. Switch
                            // levels land here whenever Steam does not report them.
                            Achievement.Level = j;
                            NeedsSave = true;
                        }
                    }
                }
            }

            // The three combined badges are not levels of any achievement in the table. Their
            // Steam state is read separately into the flags that CheckMarksmanBadges consults.
            if (Steamworks.SteamUserStats.GetAchievement("ACH_MARKSMAN", out Achieved))
            {
                MarksmanBadgeEarned = Achieved;
            }
            else
            {
                // On a failed read the flag keeps its previous value, which is false unless an
                // earlier sync set it.
                Debug.LogError("Could not get data for steam achievement ACH_MARKSMAN");
            }

            if (Steamworks.SteamUserStats.GetAchievement("ACH_SHARPSHOOTER", out Achieved))
            {
                SharpshooterBadgeEarned = Achieved;
            }
            else
            {
                Debug.LogError("Could not get data for steam achievement ACH_SHARPSHOOTER");
            }

            // Same read pattern for the top badge. Each of the three reads succeeds or fails
            // independently of the others.
            if (Steamworks.SteamUserStats.GetAchievement("ACH_EXPERT", out Achieved))
            {
                ExpertBadgeEarned = Achieved;
            }
            else
            {
                Debug.LogError("Could not get data for steam achievement ACH_EXPERT");
            }

            // Runs after all levels have been reconciled, so the badges are judged on the
            // corrected Level values.
            CheckMarksmanBadges();

            // Need to save progress?
            if (NeedsSave && PlayerStats.InstanceExists)
                PlayerStats.Instance.SaveGlobalData();
        }

        /// <summary>
        /// Checks if the player should get the marksman badges.
        /// </summary>
        private void CheckMarksmanBadges()
        {
            // These lookups run before the Steam check and would throw if the names were missing.
            // All three are registered in Awake.
            Achievement Inf = this[MarksmanInf];
            Achievement Art = this[MarksmanArt];
            Achievement Mech = this[MarksmanMech];

            // Without the platform there is nothing to unlock.
            if (!SteamManager.Initialized)
                return;
            // Each tier needs the same level count in all three achievements. With Inf 3, Art 2
            // and Mech 2, Marksman and Sharpshooter qualify but Expert does not, while Inf 2, Art
            // 1 and Mech 0 unlocks nothing.
            if (!MarksmanBadgeEarned && Inf.Level >= 1 && Art.Level >= 1 && Mech.Level >= 1)
            {
                Steamworks.SteamUserStats.SetAchievement("ACH_MARKSMAN");
            }
            // Requires Level 2 in all three, meaning the Sharpshooter tier of each has been
            // completed. The flag is read only from Steam and is not changed here.
            if (!SharpshooterBadgeEarned && Inf.Level >= 2 && Art.Level >= 2 && Mech.Level >= 2)
            {
                Steamworks.SteamUserStats.SetAchievement("ACH_SHARPSHOOTER");
            }
            // Requires Level 3 in all three, which is the length of each marksman Levels array, so
            // all three must be at their final tier.
            if (!ExpertBadgeEarned && Inf.Level >= 3 && Art.Level >= 3 && Mech.Level >= 3)
            {
                Steamworks.SteamUserStats.SetAchievement("ACH_EXPERT");
            }
        }

        /// <summary>
        /// Loads saved achievement levels.
        /// </summary>
        private void LoadLevels()
        {
            // Load levels
            string FullSaveName = Path.Combine(Application.persistentDataPath, "achievements.sav");
            // Mirrors SaveLevels: the file is parsed as a single JSON int array.
            JsonReaderSettings Settings = new JsonReaderSettings();
            using (StreamReader Reader = new StreamReader(FullSaveName))
            {
                JsonReader JsonReader = new JsonReader(Reader, Settings);
                int[] LevelsData = JsonReader.Deserialize<int[]>();

                // Entry i goes to AllAchievements[i], so the array order fixed in Awake defines
                // the save format. A file with fewer entries leaves the remaining achievements at
                // Level 0.
                for (int i = 0; i < LevelsData.Length; i++)
                {
                    // Values are assigned as stored and no level-up event is fired. A stored value
                    // equal to Levels.Length makes AtMaxLevel true.
                    AllAchievements[i].Level = LevelsData[i];
                }
            }
        }
    }
}
