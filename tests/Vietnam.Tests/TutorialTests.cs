using System;
using System.Globalization;
using System.Linq;
using Gamelogic.Grids;
using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;
using Vietnam.Units;
using VietnamHost;
using Xunit;

namespace Vietnam.Tests
{
    /// <summary>
    /// The tutorial: the main menu's Training loads the "tutorial" resource, a saved game
    /// at the first step, and the player plays each step from its messages to Finished.
    /// </summary>
    public class TutorialTests : GameTest
    {
        // The tiles the tutorial's steps name (GameController.StartTutorialStep and AdvanceTutorial),
        // and where the resource puts the main base and the first infantry.
        private static readonly PointyHexPoint Infantry = new PointyHexPoint(17, 12);
        private static readonly PointyHexPoint Village = new PointyHexPoint(15, 13);
        private static readonly PointyHexPoint Base = new PointyHexPoint(12, 16);
        private static readonly PointyHexPoint LandingZone = new PointyHexPoint(10, 21);
        private static readonly PointyHexPoint Enemy = new PointyHexPoint(9, 21);
        private static readonly PointyHexPoint EngineerStart = new PointyHexPoint(10, 15);
        private static readonly PointyHexPoint Firebase = new PointyHexPoint(8, 16);
        private static readonly PointyHexPoint JungleEdge = new PointyHexPoint(5, 18);
        private static readonly PointyHexPoint NVACamp = new PointyHexPoint(2, 18);

        private static GameController Game
        {
            get { return GameController.Instance; }
        }

        private static string Message
        {
            get { return GameUI.Instance.TutorialPanel.Showing ? GameUI.Instance.TutorialPanel.Label.Text : null; }
        }

        private static USAUnit Unit(SavableObjectType type)
        {
            return Game.PlayerUnits.Single(u => u.SaveData.ObjectType == type && u.Active);
        }

        /// <summary>Each message of the step in turn: a tap shows the next, and the last tap closes the panel.</summary>
        private static void Read(params string[] openings)
        {
            foreach (string opening in openings)
            {
                Assert.StartsWith(opening, Message);
                Run("tap 640 360");
            }
            Assert.Null(Message);
            // The camera pans where the step's closing action sends it.
            Run("wait 0.5");
        }

        /// <summary>A click on the tile where the camera shows it now.</summary>
        private static void TapTile(PointyHexPoint point)
        {
            Vector3 screen = Driver.ScreenPointOf(MapManager.Instance.Grid[point].transform.position);
            Run(string.Format(CultureInfo.InvariantCulture, "tap {0:0} {1:0}", screen.x, screen.y));
        }

        /// <summary>A click on the tile, then on the object's row when the selection menu lists the tile's objects.</summary>
        private static void Select(PointyHexPoint point, TileObject target)
        {
            TapTile(point);
            if (Game.SelectedObject != (ISelectable)target)
                Run("press " + target.CustomName);
            Assert.Same(target, Game.SelectedObject);
        }

        [Fact]
        public void TrainingPlaysEveryStepOnItsTriggerToFinished()
        {
            Load("MainMenu");
            Run("click MainMenu.TutorialPage");
            Run("click MainMenu.Training");

            // The saved game opens at its first step: the panel instead of the CIA map, no AI.
            Assert.Equal("GameScene", Application.loadedLevelName);
            Assert.Equal(TutorialState.GatherIntel, Game.TutorialState);
            Assert.False(GameUI.Instance.CIAMapMode);
            // While a message shows, a tap on the map only turns to the next message.
            Assert.StartsWith("Welcome to Vietnam.", Message);
            USAUnit infantry = Unit(SavableObjectType.Infantry);
            TapTile(Infantry);
            Assert.Null(Game.SelectedObject);
            Read("Your first objective", "Friendly infantry can visit");

            // Gather intel: the infantry may move only into the village, which reveals the enemy.
            EnemyUnit vc = Game.EnemyUnits.Single(e => e.SaveData.ObjectType == SavableObjectType.VCUnit);
            Assert.False(vc.Visible);
            Select(Infantry, infantry);
            Assert.Equal(PopupOptions.Move, GameUI.Instance.State);
            TapTile(new PointyHexPoint(16, 12));
            OrdersPlay.Settle();
            Assert.Equal(Infantry, infantry.ContainingTile.Position);
            TapTile(Village);
            OrdersPlay.Settle();
            Assert.Equal(Village, infantry.ContainingTile.Position);
            Assert.True(vc.Visible);
            Assert.Equal(TutorialState.BuildInfantry, Game.TutorialState);
            Read("An enemy has been spotted!", "We already control a Huey", "We already control a Huey");

            // Build infantry: the base offers only its build menu.
            USATransportHelicopter huey = (USATransportHelicopter)Unit(SavableObjectType.Huey);
            Select(Base, Game.USABase);
            Assert.Equal(PopupOptions.None, GameUI.Instance.CurrentTools);
            Run("press BuildInfantry");
            Assert.Equal(TutorialState.PickUpInfantry, Game.TutorialState);
            USAUnit second = Game.PlayerUnits.Single(u => u.SaveData.ObjectType == SavableObjectType.Infantry && u != infantry);
            Assert.Equal(Base, second.ContainingTile.Position);
            Read("The USA infantry unit", "Select your Huey");

            // Pick up: of the Huey's cargo orders only Pickup is offered.
            Select(Base, huey);
            Assert.Equal(PopupOptions.Pickup, GameUI.Instance.CurrentTools);
            Run("press Pickup");
            TapTile(Base);
            OrdersPlay.Settle();
            Assert.Same(second, huey.CarriedUnit);
            Assert.Equal(TutorialState.TransportInfantry, Game.TutorialState);
            Read("Hueys can only transport");

            // Transport: dropped off only on the marked tile beside the enemy.
            Select(Base, huey);
            Assert.Equal(PopupOptions.DropOff, GameUI.Instance.CurrentTools);
            Run("press DropOff");
            TapTile(LandingZone);
            OrdersPlay.Settle();
            Assert.Null(huey.CarriedUnit);
            Assert.Equal(LandingZone, second.ContainingTile.Position);
            Assert.Equal(TutorialState.EngageEnemy, Game.TutorialState);
            Read("Units automatically enter combat");

            // Engage: the fight is won whatever its chance.
            Select(LandingZone, second);
            int moneyBefore = Game.Money;
            TapTile(Enemy);
            OrdersPlay.Settle();
            Assert.DoesNotContain(vc, Game.EnemyUnits);
            Assert.True(Game.Money > moneyBefore);
            Assert.Equal(TutorialState.EndTurn1, Game.TutorialState);
            Read("Congratulations!", "Your units recover", "Your units recover");

            // End turn: the AI's turn is skipped; the next turn starts the resupply step.
            int logged = Engine.LogLines.Count();
            Run("press EndTurnButton");
            Assert.Contains("Skipping enemy turn due to tutorial", Engine.LogLines.Skip(logged));
            Assert.Equal(2, Game.TurnNumber);
            Assert.Equal(SavableObjectType.NVABase, Game.EnemyUnits.Single().SaveData.ObjectType);
            Assert.Equal(TutorialState.Resupply, Game.TutorialState);
            Assert.Equal(2, infantry.Supply);
            Read("Units consume supply", "Units can resupply", "Units can resupply");

            // Resupply: the Huey takes supplies from the base for the infantry in the village.
            if (GameUI.Instance.CIAMapMode)
                Run("press MapButton");
            Run("wait 0.5");
            Select(LandingZone, huey);
            Assert.Equal(PopupOptions.Resupply, GameUI.Instance.CurrentTools);
            Run("press Resupply");
            TapTile(Village);
            OrdersPlay.Settle();
            Assert.True(huey.CarryingSupplies);
            Assert.Equal(TutorialState.BuildFirebase, Game.TutorialState);
            Read("Your huey cannot complete", "Having good response time");

            // Build a firebase: the engineer given at this step builds it on the marked tile.
            USAUnit engineer = Unit(SavableObjectType.Engineer);
            Select(EngineerStart, engineer);
            Assert.Equal(PopupOptions.ConstructFireBase, GameUI.Instance.CurrentTools);
            Run("press ConstructFireBase");
            TapTile(Firebase);
            OrdersPlay.Settle();
            Assert.Equal(Firebase, Game.FireBase.ContainingTile.Position);
            Assert.Equal(TutorialState.RangerScout, Game.TutorialState);
            Read("Rangers are excellent", "You have been provided with a free Ranger");

            // Ranger scout: the ranger given in the firebase moves to the jungle's edge and spots the NVA camp.
            USAUnit ranger = Unit(SavableObjectType.Ranger);
            EnemyUnit camp = Game.EnemyUnits.Single();
            Assert.False(camp.Visible);
            Select(Firebase, ranger);
            TapTile(JungleEdge);
            OrdersPlay.Settle();
            Assert.Equal(JungleEdge, ranger.ContainingTile.Position);
            Assert.True(camp.Visible);
            Assert.Equal(TutorialState.Artillery, Game.TutorialState);
            Read("Your rangers have detected", "You have been provided with a free Howitzer", "Select your artillery");

            // Artillery: the howitzer given in the firebase destroys the camp, which ends the tutorial.
            USAUnit artillery = Unit(SavableObjectType.Artillery);
            Select(Firebase, artillery);
            Assert.Equal(PopupOptions.Attack, GameUI.Instance.State);
            TapTile(NVACamp);
            OrdersPlay.Settle();
            Assert.Empty(Game.EnemyUnits);
            Assert.Equal(TutorialState.Finished, Game.TutorialState);
            string end = "This concludes basic training. Enemy AI has now been enabled. You can continue playing this scenario to its conclusion on turn " + Game.GameDuration + ".";
            Read(end, end);

            // Nothing of the tutorial counts towards the player's stats.
            Assert.All(PlayerStats.Instance.GlobalStats.Stat, s => Assert.Equal(0, s.Value + s.VeteranValue));
            Assert.All(PlayerStats.Instance.LocalStats.Stat, s => Assert.Equal(0, s.Value));
        }
    }
}
