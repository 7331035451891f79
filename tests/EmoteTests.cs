using System.Collections.Generic;
using AppearancePlus;
using Example;
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class EmoteTests(GameFixture game)
    {
        /// <summary>
        /// The graph is reached through the model's race animator, which becomes the graph's target
        /// when the plug-in creates its animation output.
        /// </summary>
        private static Animator Animator(Player player) => player.GetComponentInChildren<PlayerRaceModel>()._raceAnimator;

        /// <summary>
        /// The message goes straight to Send_ChatMessage with no frames after it, so each test
        /// steps frames itself, and Run gives back the output the call produces.
        /// </summary>
        private string Send(string message) => game.Run(() => Game.Player.GetComponent<ChatBehaviour>().Send_ChatMessage(message));

        [Fact]
        public void EmotePlaysItsClipAndIsAnnouncedWithoutThePackage()
        {
            string output = Send("/salute");
            var graph = Animator(Game.Player).playableGraph;
            var mixer = graph.GetOutput(0).GetSourcePlayable();
            // Input 1 of the mixer holds the emote clip; the checks below read its weight there.
            var clip = mixer.GetInput(1);
            Assert.Equal("salute", clip.GetAnimationClip().name);

            var weights = new List<float>();
            double endTime = 0;
            // The clip time is read before each frame, so endTime ends as the time at which the
            // graph stopped; the loop stops after 200 frames if the graph keeps playing.
            for (int i = 0; i < 200 && graph.IsPlaying(); i++)
            {
                endTime = clip.GetTime();
                Game.Frames(1);
                weights.Add(mixer.GetInputWeight(1));
            }

            Assert.False(graph.IsPlaying());
            Assert.Contains(1f, weights);
            // The last weight read after the graph stops is 0, so the emote ends with the clip
            // weighted out of the mixer.
            Assert.Equal(0f, weights[^1]);
            Assert.InRange(endTime, 1.75, 1.999);
            Assert.Contains("[Chat] <color=#ea8e09>[A+] Alice Salutes</color>\n", output);
            Assert.DoesNotContain("AppearancePlus.Command", output);
            Assert.Contains("[Chat] Alice: hello", Send("hello"));
        }

        [Fact]
        public void MovingCutsTheEmote()
        {
            Send("/present");
            var graph = Animator(Game.Player).playableGraph;
            Game.Frames(20);
            Assert.True(graph.IsPlaying());

            // Movement is set for one frame only and then cleared, so the emote is cut while later
            // frames and tests see the player standing still.
            Animator(Game.Player).SetBool("_inMovement", true);
            Game.Frames(1);
            Animator(Game.Player).SetBool("_inMovement", false);

            Assert.False(graph.IsPlaying());
            Assert.Equal(0f, graph.GetOutput(0).GetSourcePlayable().GetInputWeight(1));
        }

        [Fact]
        public void AnotherPlayersPackagePlaysOnTheirModel()
        {
            var bob = Game.SpawnPlayer("Bob", false);
            var chat = bob.GetComponent<ChatBehaviour>();
            Game.Frames(1);

            // The package is "AppearancePlus.Command:<emote>_<netId>;<text>"; the text after the
            // semicolon is announced in chat and the emote plays on the player with that id.
            string output = game.Run(() => chat.Cmd_SendChatMessage($"AppearancePlus.Command:victory_{bob.netId};Bob Celebrates victory", chat._setChatChannel));

            Assert.Contains("[Chat] <color=#ea8e09>[A+] Bob Celebrates victory</color>", output);
            Assert.Contains($"Emote: Victory on Player({bob.netId}).", output);
            Assert.Equal("victory", Animator(bob).playableGraph.GetOutput(0).GetSourcePlayable().GetInput(1).GetAnimationClip().name);
            Assert.True(Commands.AddEmote(new EmoteInfo("Big Wave", "/big_wave", "victory", "Waves", false)));
            // big_wave holds an underscore of its own and still resolves to Big Wave on Bob.
            Assert.Contains($"Emote: Big Wave on Player({bob.netId}).", game.Run(() => chat.Cmd_SendChatMessage($"AppearancePlus.Command:big_wave_{bob.netId};Bob Waves", chat._setChatChannel)));
            Assert.Contains("Couldn't find Player with ID 4000000", game.Run(() => chat.Cmd_SendChatMessage("AppearancePlus.Command:victory_4000000;Nobody", chat._setChatChannel)));
        }

        [Fact]
        public void EachPlayerHasAnAppearanceAndTheMainOnesHandlerLogsEmoteMessages()
        {
            var bob = Game.SpawnPlayer("Bob", false);
            Assert.Same(bob, bob.GetComponent<Appearance>().player);

            // The log line gives the emote's name, clip and command joined by "|".
            string output = game.Run(() => NetworkServer.SendToAll(new EmoteInfo("Wave", "/wave", "wave", "waves", false)));

            Assert.Contains("Emote:Wave|wave|/wave", output);
        }

        [Fact]
        public void UnknownClipIsReportedAndNothingPlays()
        {
            // The emote can be added, but no "dance" clip exists, so sending it reports the
            // missing clip and the announcement is never sent.
            Assert.True(Commands.AddEmote(new EmoteInfo("Dance", "/dance", "dance", "Dances", false)));

            string output = Send("/dance");

            Assert.Contains("Couldn't find animation dance.", output);
            Assert.DoesNotContain("Dances", output);
        }
    }
}
