/*
 * Checks texture replacement in the running game: PNGs from the textures folder stand in for game
 * textures of the same name, reloads put originals back, and the filter setting is applied on
 * reload. Custom test textures are recognised by their width of 8.
 */
using System;
using System.IO;
using System.Linq;
using AppearancePlus;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class TextureTests(GameFixture game)
    {
        private static SkinTextureGroup ImpSkin => Game.Races[0]._skinTextureGroups[0];

        private static bool IsCustom(Texture texture) => texture.width == 8;

        [Fact]
        public void CustomTexturesReplaceTheGamesOfTheSameName()
        {
            // Of the 5 loaded textures, 1 matched a game texture and 4 did not; the unmatched
            // names are listed one per line.
            Assert.Contains("Loaded 5 custom textures successfully!", game.Output);
            Assert.Contains("Replaced 1 textures successfully!", game.Output);
            Assert.Contains("Didn't find a match (in active entities) for 4 textures.", game.Output);
            Assert.Contains("- unknownTexture\n", game.Output);

            Assert.True(IsCustom(ImpSkin._headTexture));
            Assert.Equal("impHead", ImpSkin._headTexture.name);
            Assert.True(IsCustom(Game.Npc.GetComponent<Renderer>().material.mainTexture));
            Assert.True(IsCustom(Game.Creep.GetComponent<Renderer>().material.mainTexture));
            Assert.All(Game.Creep.GetComponent<TextureChangeAnimEvent>()._textureStructs, s => Assert.True(IsCustom(s._texture)));
        }

        [Fact]
        public void FilesThatAreNotPngsOrAreIgnoredArePassedOver()
        {
            // The broken file is reported and skipped, so the body texture stays the game's own.
            Assert.Contains("Failed to load texture: " + Path.Combine(GameFixture.TexturesPath, "broken.png"), game.Output);
            Assert.False(IsCustom(ImpSkin._bodyTexture));
        }

        [Fact]
        public void ReloadPutsBackTheTextureOfARemovedPng()
        {
            string png = Path.Combine(GameFixture.TexturesPath, "impHead.png");
            File.Delete(png);
            try
            {
                string output = game.Type("/reload textures");

                // With impHead.png deleted, 4 textures still load and the head is still replaced,
                // now by the game's original texture under the same name.
                Assert.Contains("Loaded 4 custom textures successfully!", output);
                Assert.Contains("Replaced 1 textures successfully!", output);
                Assert.False(IsCustom(ImpSkin._headTexture));
                Assert.Equal("impHead", ImpSkin._headTexture.name);
            }
            finally
            {
                // Restores the file and reloads, so later tests on the shared fixture see the
                // custom head again.
                File.WriteAllBytes(png, GameFixture.Png(8, 4));
                game.Type("/reload textures");
            }
            Assert.True(IsCustom(ImpSkin._headTexture));
        }

        [Fact]
        public void FilterModeFollowsTheSettingsAndDumpInfoListsTheOriginals()
        {
            var profile = SettingsManager._current._settingsProfile;
            // Setting 1 gives point filtering; setting 0 gives bilinear filtering with anisotropic
            // level 16.
            profile._textureFilterSetting = 1;
            game.Type("/reload textures");
            Assert.Equal(FilterMode.Point, ImpSkin._headTexture.filterMode);

            profile._textureFilterSetting = 0;
            game.Type("/reload textures");
            Assert.Equal((FilterMode.Bilinear, 16), (ImpSkin._headTexture.filterMode, ImpSkin._headTexture.anisoLevel));

            // The dump reports the original texture's filter and format, here Bilinear and RGBA32,
            // followed by 1.
            Assert.Contains(" impHead: Bilinear|RGBA32|1\n", game.Run(TextureLoader.DumpInfo));
        }
    }
}
