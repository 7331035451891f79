/*
 * Checks the startup log for the plugin's folder, its config path, and the numbers of asset
 * bundles and animation clips loaded at launch.
 */
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class StartTests(GameFixture game)
    {
        [Fact]
        public void LoaderStartsThePluginFromItsFolder()
        {
            Assert.Contains("[Info: Appearance+] A* Location: " + GameFixture.PluginFolder, game.Output);
            Assert.Contains("Found config file at: " + GameFixture.ConfigPath, game.Output);
            Assert.Contains("Loaded 1 AssetBundles", game.Output);
            Assert.Contains("Total loaded AnimationClips: 4", game.Output);
        }
    }
}
