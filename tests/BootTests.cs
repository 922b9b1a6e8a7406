using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    // J1: the boot scene's token check and the install sentinel.
    public class BootTests
    {
        [Fact]
        public void NoStoredTokenEndsInLoginSceneWithAuthCleared()
        {
            using var world = new World();
            PlayerPrefs.SetString("lormelin_pxjr_global_name", "Léa");
            world.Boot("LoginScene");
            Assert.False(PlayerPrefs.HasKey("lormelin_pxjr_global_name"));
        }

        [Fact]
        public void ValidStoredTokenOpensMainMenu()
        {
            // Logs in through the app's own call, then boots again with the stored token.
            using var world = World.AtMainMenu();
        }

        [Fact]
        public void LoginCheckerOnFreshInstallWipesTokenAndWritesSentinel()
        {
            using var world = new World(server: false);
            PlayerPrefs.SetString("lormelin_pxjr_global_token", "stale");
            world.Boot();
            new GameObject("Checker").AddComponent<LoginChecker>();
            Engine.Frame();
            Assert.False(PlayerPrefs.HasKey("lormelin_pxjr_global_token"));
            Assert.True(File.Exists(PlayerDataUtility.GetSentinelPath()));
        }
    }
}
