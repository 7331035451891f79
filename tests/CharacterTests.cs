/*
 * Checks the plug-in's character features in the running game: race slider ranges read from the
 * config, dynamic bone values set when a model wakes and on reload, the /size and /print commands,
 * and the saved profile copied on scene loads. The tests share the "Game" collection, so they
 * share Game's player, races and config file, and Dispose restores the config after each test so
 * an edited value does not carry into the next one.
 */
using System;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class CharacterTests(GameFixture game) : IDisposable
    {
        /// <summary>
        /// The model is looked up again on every read, so after the player is respawned it follows
        /// the new player.
        /// </summary>
        private static PlayerRaceModel Model => Game.Player.GetComponentInChildren<PlayerRaceModel>();

        public void Dispose() => GameFixture.RestoreConfig();

        /// <summary>
        /// Single fails if a name matches no bone or more than one, so each call also checks that
        /// the player has exactly one bone of that name.
        /// </summary>
        private static DynamicBone Bone(Player player, string name) =>
            player.GetComponentsInChildren<DynamicBone>().Single(b => b.name == name);

        [Fact]
        public void RaceRangesComeFromTheConfigAndProfilesAreNotClampedBack()
        {
            // Game.Race sets every range to (0.5, 1.5), so a range that differs from it, such as
            // Poon's (0, 2) chest range or race 0's (0.8, 1.2) pitch, was set by the plug-in,
            // while Poon's height keeps the default.
            var poon = Game.Races[1]._raceDisplayParams;
            Assert.Equal(new Vector2(0, 2), poon._boobRange);
            Assert.Equal(new Vector2(0.1f, 0.9f), poon._headModRange);
            Assert.Equal(new Vector2(0.5f, 1.5f), poon._heightRange);
            Assert.Equal(new Vector2(0.8f, 1.2f), Game.Races[0]._raceDisplayParams._pitchRange);

            // The range is spoiled on purpose so the test can see /reload sliders write the
            // configured (0, 2) back.
            poon._boobRange = new Vector2(5, 5);
            game.Type("/reload sliders");
            Assert.Equal(new Vector2(0, 2), poon._boobRange);

            // A weight of 7 lies outside Poon's (0, 2) range and still comes back as 7, so
            // Init_ParamsCheck keeps a profile value rather than clamping it.
            Assert.Equal(7, Game.Races[1].Init_ParamsCheck(new PlayerAppearance_Profile { _boobWeight = 7 })._boobWeight);
        }

        [Fact]
        public void BonesOfBothSidesTakeTheirPartsValuesWhenAModelWakes()
        {
            // Bob is not local and never gets OnStartAuthority, so his bone values can only come
            // from his model waking.
            var bob = Game.SpawnPlayer("Bob", false);

            foreach (var side in new[] { "Breast.L Base", "Breast.R Base" })
            {
                var bone = Bone(bob, side);
                Assert.Equal((0.2f, 0.05f, 0.3f, 0.4f), (bone.m_Damping, bone.m_Elasticity, bone.m_Stiffness, bone.m_Inert));
            }
            Assert.Equal(0.6f, Bone(bob, "Tail Base").m_Damping);
            Assert.Equal(0.1f, Bone(bob, "Ear.L").m_Damping);
        }

        [Fact]
        public void ReloadDbonesReachesEveryTrackedModel()
        {
            var bob = Game.SpawnPlayer("Bob", false);

            // Changing tail damping from 0.6 to 0.9 and reloading dbones must reach both Bob and
            // the local player.
            game.Reload(GameFixture.Config.Replace("damping:0.6", "damping:0.9"), "/reload dbones");

            Assert.Equal(0.9f, Bone(bob, "Tail Base").m_Damping);
            Assert.Equal(0.9f, Bone(Game.Player, "Tail Base").m_Damping);
        }

        [Fact]
        public void SizeScalesHeightAndWidthTogetherAndWidensTheRanges()
        {
            var model = Model;
            var imp = Game.Races[0]._raceDisplayParams;
            // The ratio is taken before the command so the new width can be checked: with height
            // 1.1 and width 0.9, /size 4 gives width 4 × 0.9 / 1.1 ≈ 3.27.
            float ratio = model._widthWeight / model._heightWeight;

            string output = game.Type("/size 4");

            Assert.Equal(4, model._heightWeight);
            // Float division can differ in the last digits, so the check allows 4 decimal places.
            Assert.Equal(4 * ratio, model._widthWeight, 4);
            var sent = Game.Player._pVisual._playerAppearanceStruct;
            Assert.Equal((4f, model._widthWeight), (sent._heightWeight, sent._widthWeight));
            // The upper bounds are raised to the new height and width, so the sliders can show the
            // sizes /size sets.
            Assert.Equal(new Vector2(0.2f, 4), imp._heightRange);
            Assert.Equal(model._widthWeight, imp._widthRange.y);
            Assert.Contains("Updated height to 4 and width to " + model._widthWeight, output);
        }

        [Fact]
        public void PrintCommandsShowTheModelAndTheConfig()
        {
            string sliders = game.Type("/print sliders");
            Assert.Contains($"Voice: {Game.Player._pVisual._playerAppearanceStruct._voicePitch}\n", sliders);
            Assert.Contains($"Muzzle: {Model._muzzleWeight}\n", sliders);
            Assert.Contains($"Height: {Model._heightWeight}\n", sliders);

            string bones = game.Type("/print dbones");
            Assert.Contains("breast:\n damping:0.2\n elasticity:0.05\n stiffness:0.3\n inert:0.4\n", bones);
            Assert.Contains("tail:\n damping:0.6\n", bones);
        }

        [Fact]
        public void SceneLoadCopiesTheSavedProfileOnceForEachNewVisual()
        {
            var profile = ProfileDataManager._current._characterFile._appearanceProfile;
            (profile._heightWeight, profile._voicePitch, profile._bellyWeight) = (1.3f, 0.9f, 0.25f);
            // Destroying the old player and spawning a new one gives a new visual that has not yet
            // received the profile.
            UnityEngine.Object.Destroy(Game.Player.gameObject);
            Game.Player = Game.SpawnPlayer("Alice", true);

            SceneManager.LoadScene("Crescent Road");

            var sent = Game.Player._pVisual._playerAppearanceStruct;
            Assert.Equal((1.3f, 0.9f, 0.25f), (sent._heightWeight, sent._voicePitch, sent._bellyWeight));
            Assert.Equal((1.3f, 0.25f), (Model._heightWeight, Model._bellyWeight));

            // After the first load the visual keeps 1.3 even though the saved height is now 1.4,
            // which shows the copy happens only once for each visual.
            profile._heightWeight = 1.4f;
            SceneManager.LoadScene("Outer Sanctum");
            Assert.Equal(1.3f, Game.Player._pVisual._playerAppearanceStruct._heightWeight);
        }
    }
}
