/*
 * Tests how the plug-in reads its config: zoom, console, race slider and bone directives, which
 * bad lines are reported and skipped, partial reloads, and empty or missing files. Dispose
 * restores the config after each test because these tests overwrite or delete the file.
 */
using System;
using System.IO;
using AppearancePlus;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class ConfigTests(GameFixture game) : IDisposable
    {
        public void Dispose() => GameFixture.RestoreConfig();

        [Fact]
        public void EachDirectiveIsReadAndBadLinesAreReportedAndSkipped()
        {
            // The // line is skipped and nothing after "end" is read, so Chang never appears. The
            // two imp lines are merged into height and voice; width 1,5 fails to parse. For Poon
            // only chest is kept: tail has no slider and width is not stored. Elf is not a race.
            // Breast damping 1.5 lies outside 0 to 1, so breast stays with an empty list, while
            // the two tail lines merge into damping and inert.
            string output = game.Reload("""
                disable console
                zoom true:3/30
                zoom maybe:1/2
                // character chang height:9/9
                character imp height:0.2/3
                character elf height:1/2
                character poon chest:0.1/2 tail:1/2 width:1/2
                character imp voice:0.8/1.2 width:1,5/2
                bone tail damping:0.6
                bone breast damping:1.5
                bone tail inert:0.5
                end
                character chang height:9/9
                """);

            Assert.False(Configuration.IngameConsole);
            // The "true" in "zoom true:3/30" sets ShowPlayerAlways, and 3/30 become Zoom's x and
            // y. "zoom maybe:1/2" is the line reported as bad syntax.
            Assert.True(Configuration.ShowPlayerAlways);
            Assert.Equal((3f, 30f), (Configuration.Zoom.x, Configuration.Zoom.y));
            Assert.Equal(new[] { "imp", "poon" }, Configuration.RaceDisplayValues.Keys);
            Assert.Equal(new[] { ("chest", (0.1f, 2f)) }, Configuration.RaceDisplayValues["poon"]);
            Assert.Equal(new[] { ("height", (0.2f, 3f)), ("voice", (0.8f, 1.2f)) }, Configuration.RaceDisplayValues["imp"]);
            Assert.Equal(new[] { ("damping", 0.6f), ("inert", 0.5f) }, Configuration.DynamicBoneValues["tail"]);
            Assert.Empty(Configuration.DynamicBoneValues["breast"]);
            Assert.Contains("Incorrect syntax for zoom.", output);
            Assert.Contains("Cannot parse min/max value 1,5/2 of width.", output);
            Assert.Contains("elf isn't a valid race. Skipping.", output);
            Assert.Contains("No matching race slider properties found for tail.", output);
            Assert.Contains("Invalid value 1.5 of damping. Value should be between 0 and 1.", output);
        }

        [Fact]
        public void PartialReloadsKeepTheOtherSection()
        {
            // The file changes both bone damping and the imp voice range, but /reload sliders
            // rereads only the slider section, so damping stays 0.6 while voice becomes 0.7 to
            // 1.3.
            game.Reload(GameFixture.Config.Replace("damping:0.6", "damping:0.9").Replace("0.8/1.2", "0.7/1.3"), "/reload sliders");

            Assert.Equal(new[] { ("damping", 0.6f) }, Configuration.DynamicBoneValues["tail"]);
            Assert.Contains(("voice", (0.7f, 1.3f)), Configuration.RaceDisplayValues["imp"]);
        }

        [Fact]
        public void BlankFileTurnsTheConsoleOffAndMissingFileIsReported()
        {
            // A file of only blank and whitespace lines counts as empty and turns the in-game
            // console off.
            Assert.Contains("Config is empty, disabling console.", game.Reload("\n   \n\n"));
            Assert.False(Configuration.IngameConsole);

            File.Delete(GameFixture.ConfigPath);
            Assert.Contains("Could not find config file!", game.Type("/reload config"));
        }
    }
}
