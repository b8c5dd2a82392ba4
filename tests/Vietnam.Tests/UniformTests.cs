/*
 * Checks the uniform screen against the player's stats and achievements. The tests raise global
 * stats through the same calls the end of a game makes, or fire medal achievements directly. They
 * then open the screen and read its decoration rows, rank insignia and medal positions. Other
 * tests enter a surname and restart the game, to show that the name and the earned levels are read
 * back from saved data.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.UI;
using VietnamHost;
using Xunit;

namespace Vietnam.Tests
{
    public class UniformTests : GameTest
    {
        private static DecorationsItem Row(string achievement)
        {
            // First throws when no active row shows the achievement, so a missing row fails the
            // test here rather than at a later assert.
            return Driver.ActiveComponents<DecorationsItem>().First(i => i.DisplayedAchievement.Name == achievement);
        }

        /// <summary>What the end of a game does: the global stats change, then they are kept.</summary>
        private static void FinishGames(int victories, int rankPoints)
        {
            PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.GameVictories, victories, false);
            PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.Rank, rankPoints, false);
            // Saving right after the changes is what lets a later Restart read the resulting
            // achievement levels back.
            PlayerStats.Instance.SaveGlobalData();
        }

        [Fact]
        public void ListShowsEveryAchievementAndTheUniformItsMedals()
        {
            Load("MainMenu");
            // The stats are raised before the screen opens, so it builds its rows from the new
            // values.
            FinishGames(5, 60);
            Run("click MainMenu.Uniform");

            // There is one row for each achievement in the full list, whether earned or not.
            Assert.Equal(Achievements.Instance.AllAchievements.Length, Driver.ActiveComponents<DecorationsItem>().Count());
            DecorationsItem rank = Row(Achievements.Rank);
            Assert.Equal("MAJOR", rank.Name.Text);
            // The third argument compares to three decimal places, so float rounding in the
            // progress value does not fail the test.
            Assert.Equal(0.4f, rank.ProgressIcon.Value, 3);
            DecorationsItem leader = Row(Achievements.LeaderInsignia);
            Assert.Equal("LEADER INSIGNIA", leader.Name.Text);
            Assert.Equal(1f, leader.ProgressIcon.Value, 3);
            Assert.StartsWith("Accumulate rank points", rank.Subtitle.Text);

            // Only the insignia for the current rank level is active; the other two stay hidden.
            Assert.True(Find("Rank2").activeSelf);
            Assert.False(Find("Rank1").activeSelf);
            Assert.False(Find("Rank3").activeSelf);
            // Medals earned: the Vietnam campaign medal only (the others need veteran games), in the first row.
            Assert.True(Find(Achievements.RVCM).activeSelf);
            Assert.False(Find(Achievements.MoH).activeSelf);
            Assert.Equal(new Vector3(-0.3f, 0.4f, 0), Find(Achievements.RVCM).transform.position);
            // Badges in their line: the leader insignia takes the first position.
            Assert.Equal(new Vector3(-0.45f, 0.1f, 0), Find(Achievements.LeaderInsignia).transform.position);
            Assert.False(Find("Tabs").activeSelf);
        }

        [Fact]
        public void MedalsFillTheRowsFromTheLastListed()
        {
            Load("MainMenu");
            foreach (string medal in new[] { Achievements.MoH, Achievements.DSC, Achievements.SS, Achievements.BSM, Achievements.POWM })
                Achievements.Instance[medal].FireSwitch();
            Run("click MainMenu.Uniform");

            // Reversed: POW, BSM, SS fill the first row of three; DSC, MoH are centred in the second row of three.
            Assert.Equal(-0.4f, Find(Achievements.POWM).transform.position.x, 3);
            Assert.Equal(-0.3f, Find(Achievements.BSM).transform.position.x, 3);
            Assert.Equal(-0.2f, Find(Achievements.SS).transform.position.x, 3);
            Assert.Equal(0.4f, Find(Achievements.SS).transform.position.y, 3);
            Assert.Equal(-0.35f, Find(Achievements.DSC).transform.position.x, 3);
            Assert.Equal(-0.25f, Find(Achievements.MoH).transform.position.x, 3);
            Assert.Equal(0.35f, Find(Achievements.MoH).transform.position.y, 3);

            // A row made to hold one medal holds it at the row's centre.
            AchievementItemArranger medals = Find("Medals").GetComponent<AchievementItemArranger>();
            // Lowering the first row's capacity and calling Start again reruns the arrangement on
            // the medals already shown. POW then sits alone at the spot RVCM takes in the first
            // test.
            medals.Rows[0].NumItems = 1;
            medals.Start();
            Assert.Equal(new Vector3(-0.3f, 0.4f, 0), Find(Achievements.POWM).transform.position);
        }

        [Fact]
        public void SurnameIsEnteredKeptAndShownAtTheNextStart()
        {
            Load("Uniform");
            Assert.True(Find("NameEntryRoot").activeSelf);
            // The tag is empty before any name is entered.
            Assert.Equal("", Driver.FindControl("NameTag").GetComponentInChildren<SpriteText>().Text);
            Run("type TextEntry Smith");
            Run("press NameOK");
            Assert.False(Find("NameEntryRoot").activeSelf);
            // The tag shows the name in upper case, while the pref keeps it as typed.
            Assert.Equal("SMITH", Driver.FindControl("NameTag").GetComponentInChildren<SpriteText>().Text);
            Assert.Equal("Smith", PlayerPrefs.GetString("surname"));
            // Confirming the name also writes the achievements save file under the data path.
            Assert.True(File.Exists(Path.Combine(DataPath, "achievements.sav")));

            // Restart reloads the scene with the saved prefs and files in place, so with a name
            // already kept the entry panel stays closed.
            Restart("Uniform");
            Assert.False(Find("NameEntryRoot").activeSelf);
            Assert.Equal("SMITH", Driver.FindControl("NameTag").GetComponentInChildren<SpriteText>().Text);
            // Pressing the tag reopens name entry with the kept name already filled in.
            Run("press NameTag");
            Assert.True(Find("NameEntryRoot").activeSelf);
            Assert.Equal("Smith", Find("TextEntry").GetComponent<UITextField>().Text);
        }

        [Fact]
        public void BackLoadsTheMainMenu()
        {
            Load("Uniform");
            Run("press Back");
            Assert.Equal("MainMenu", Application.loadedLevelName);
            Assert.True(Find("PCMain").activeInHierarchy);
        }

        [Fact]
        public void LevelsEarnedAreReadBackAtTheNextStart()
        {
            Load("MainMenu");
            FinishGames(5, 80);
            // The level is checked before the restart as well, so the later assert shows it was
            // read back from the save.
            Assert.Equal(3, Achievements.Instance[Achievements.Rank].Level);

            Restart("MainMenu");
            Assert.Equal(3, Achievements.Instance[Achievements.Rank].Level);
            Assert.Equal(1, Achievements.Instance[Achievements.RVCM].Level);
            // As in the first test, RVCM is earned and MoH, which needs veteran games, stays at 0.
            Assert.Equal(0, Achievements.Instance[Achievements.MoH].Level);
            Run("click MainMenu.Uniform");
            Assert.True(Find("Rank3").activeSelf);
            // The stats themselves are not kept without the platform: progress to the next rank starts again.
            Assert.Equal(0f, Row(Achievements.Rank).ProgressIcon.Value, 3);
        }
    }
}
