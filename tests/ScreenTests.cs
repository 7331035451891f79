/*
 * Drives the running game through the shared fixture to check on-screen behaviour: the menu
 * marker, the in-game message console and its command, wheel zoom and clickable chat links. Tests
 * set input or game state, advance frames, then assert on GUI.OnScreen text, on captured output,
 * or on camera and renderer state.
 */
using System;
using System.Linq;
using AppearancePlus.Utils;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using PluginConsole = AppearancePlus.Console;

namespace Tests
{
    [Collection("Game")]
    public class ScreenTests(GameFixture game) : IDisposable
    {
        /// <summary>
        /// Runs after each test so that a leftover wheel axis, chat flag or changed config can't
        /// leak into later tests that share the fixture.
        /// </summary>
        public void Dispose()
        {
            Input.SetAxis("Mouse ScrollWheel", 0);
            Game.Player._inChat = false;
            GameFixture.RestoreConfig();
        }

        private static float CameraDistance => Game.Camera.transform.localPosition.magnitude;

        private static bool ModelRendered => Game.Player.GetComponentInChildren<Renderer>().enabled;

        private static void Scroll(float axis, int frames)
        {
            Input.SetAxis("Mouse ScrollWheel", axis);
            Game.Frames(frames);
        }

        [Fact]
        public void MenuShowsTheMarker()
        {
            Assert.Equal("1.4.2 w/ A+", Game.Menu._versionDisplayText.text);
            Assert.Contains("[Info: Appearance+] Loaded AppearancePlus!", game.Output);
        }

        [Fact]
        public void ConsoleShowsTheNewestTenMessages()
        {
            Assert.Contains("[Screen] A* Location: " + GameFixture.PluginFolder, game.Output);

            // Logs messages 0 to 10, and only the newest ten (1 to 10) should show. Comparing sets
            // ignores display order.
            for (int i = 0; i <= 10; i++)
                PluginConsole.Info("message " + i, AppearancePlus.LogLocation.Ingame);
            Game.Frames(1);

            Assert.Equal(Enumerable.Range(1, 10).Select(i => "message " + i).ToHashSet(), GUI.OnScreen.ToHashSet());
        }

        [Fact]
        public void MessagesLeaveAfterTheirLevelsTime()
        {
            PluginConsole.Debug("a debug message", AppearancePlus.LogLocation.Ingame);
            PluginConsole.Error("an error message", AppearancePlus.LogLocation.Ingame);
            Game.Frames(1);
            Assert.Contains("a debug message", GUI.OnScreen);

            // 505 frames later the debug message is gone but the error stays; 500 more frames and
            // the error leaves too.
            Game.Frames(505);
            Assert.DoesNotContain("a debug message", GUI.OnScreen);
            Assert.Contains("an error message", GUI.OnScreen);

            Game.Frames(500);
            Assert.DoesNotContain("an error message", GUI.OnScreen);
        }

        [Fact]
        public void ConsoleCommandStopsNewMessagesAndRefusesABadValue()
        {
            Assert.Contains("[A+] Disabled ingame console.", game.Type("/console false"));
            PluginConsole.Info("hidden", AppearancePlus.LogLocation.Ingame);
            Game.Frames(1);
            Assert.DoesNotContain("hidden", GUI.OnScreen);

            string output = game.Type("/console 1");
            Assert.Contains("Couldn't parse parameter. Use true or false.", output);
            // A rejected value must not fall through to chat as ordinary text.
            Assert.DoesNotContain("[Chat]", output);
            Assert.Contains("[A+] Enabled ingame console.", game.Type("/console true"));
        }

        [Fact]
        public void CameraDistanceFollowsTheWheelWithinTheZoomRange()
        {
            // Full wheel stops at the upper bound of 10, and reversed it stops at 1, where the
            // player model is hidden.
            Scroll(1, 3);
            Assert.Equal(10, CameraDistance, 4);
            Scroll(-1, 3);
            Assert.Equal(1, CameraDistance, 4);
            Assert.False(ModelRendered);

            // While chatting the wheel is ignored, so the distance stays at 1.
            Game.Player._inChat = true;
            Scroll(1, 3);
            Assert.Equal(1, CameraDistance, 4);
            Game.Player._inChat = false;

            // The command raises the upper bound to 20.
            game.Type("/zoom 20");
            Scroll(1, 3);
            Assert.Equal(20, CameraDistance, 4);

            // With the config's zoom flag switched, the model stays rendered even at the closest
            // distance.
            game.Reload(GameFixture.Config.Replace("zoom false:1/10", "zoom true:1/10"));
            Scroll(-1, 3);
            Assert.Equal(1, CameraDistance, 4);
            Assert.True(ModelRendered);
        }

        [Fact]
        public void ClickOnAChatLinkOpensIt()
        {
            var chatText = Game.Player.GetComponent<ChatBehaviour>()._chatText;
            // Counts newlines before sending, so the new message sits on this zero-based line.
            int line = chatText.text.Count(c => c == '\n');
            AppearancePlus.Commands.SendMessage("See the <link=\"https://example.org/guide\">guide</link>.");
            var handler = chatText.GetComponent<IPointerClickHandler>();
            Assert.IsType<LinkHandler>(handler);

            string Click(int column) => game.Run(() => handler.OnPointerClick(new PointerEventData { position = new Vector2(column * 10 + 5, line * 20 + 5) }));

            Assert.Contains("[Browser] opens https://example.org/guide", Click(15));
            Assert.DoesNotContain("[Browser]", Click(5));
        }
    }
}
