using System.Linq;
using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.UI;
using VietnamHost;
using Xunit;
using Xunit.Abstractions;

namespace Vietnam.Tests
{
    public class DebugTmp : GameTest
    {
        private readonly ITestOutputHelper O;
        public DebugTmp(ITestOutputHelper o) { O = o; }
        void P(string s) { var c = CameraController.Instance; O.WriteLine(s + " look " + c.LookPosition + " cur " + c.CurrentLookPosition + " campos " + c.transform.position + " zoom " + c.ZoomDist + " bounds " + c.LookBounds.xMin + ".." + c.LookBounds.xMax + " / " + c.LookBounds.yMin + ".." + c.LookBounds.yMax + " frame " + Time.frameCount); }

        [Fact]
        public void Debug()
        {
            GameController game = NewGame.Start();
            P("start");
            Run("key M"); P("M");
            Run("key Home"); P("Home");
            O.WriteLine("base " + game.USABase.transform.position + " screen " + Driver.ScreenPointOf(game.USABase.transform.position));
            Run("key RightArrow"); P("right");
            Run("move 0 360"); P("edge");
            Run("move 640 360"); P("center");
            Run("scroll 0.5"); P("scroll");
            Run("key Alpha2");
            Run("tap USABase(Clone)");
            O.WriteLine(Driver.Look());
            O.WriteLine(string.Join("\n", Engine.LogLines.Where(l => !l.StartsWith("   at"))));
        }
    }
}
