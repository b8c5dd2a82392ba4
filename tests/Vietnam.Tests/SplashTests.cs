using System.Linq;
using UnityEngine;
using VietnamHost;
using Xunit;

namespace Vietnam.Tests
{
    public class SplashTests : GameTest
    {
        [Fact]
        public void SpritesRunInOrderThenLoadingOpensTheMainMenu()
        {
            Load(Scenes.Splash);
            GameObject first = Engine.AllGameObjects.First(g => g.name == "SplashLogo1");
            GameObject second = Engine.AllGameObjects.First(g => g.name == "SplashLogo2");
            Assert.True(first.activeSelf);
            Assert.False(second.activeSelf);

            // Escape skips the first logo and brings up the second.
            Run("key Escape");
            Assert.False(first.activeSelf);
            Assert.True(second.activeSelf);

            // The wait outlasts the second logo; loading then opens the main menu with its options
            // manager.
            Run("wait 4.1");
            Assert.Equal("MainMenu", Vietnam.Helpers.LoadingManager.SceneToLoad);
            Assert.Equal("MainMenu", Application.loadedLevelName);
            Assert.True(Engine.AllGameObjects.First(g => g.name == "PCMain").activeInHierarchy);
            Assert.Single(Driver.ActiveComponents<Vietnam.GameSystems.OptionsManager>());
        }
    }
}
