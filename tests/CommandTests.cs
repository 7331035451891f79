/*
 * Tests the chat commands: /help lists the commands and emotes, a wrong argument count is reported
 * and the line is not sent to chat, and other plug-ins can add commands and emotes through
 * Commands only under names that are still free.
 */
using AppearancePlus;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class CommandTests(GameFixture game)
    {
        [Fact]
        public void HelpListsEveryCommandAndEmote()
        {
            string output = game.Type("/help");

            Assert.Contains("[A+] Commands:\n", output);
            Assert.Contains("\nreload textures: Reloads Textures in CustomTextures", output);
            Assert.Contains("\nsalute: Emote command to play Salute\n", output);
        }

        [Fact]
        public void WrongParameterCountIsReportedAndNotSentToChat()
        {
            string output = game.Type("/size 1 2");

            // "/size 1 2" passes two arguments where one is expected, so the command is refused
            // and the line does not reach chat.
            Assert.Contains("Command size was called with 2 parameter(s) instead of 1.", output);
            Assert.DoesNotContain("[Chat]", output);
        }

        [Fact]
        public void OtherPluginsAddCommandsAndEmotesUnderFreeNames()
        {
            // The command is added as "/Greet" and runs on "/greet", and CommandExists finds "bow"
            // without a slash, so names are matched without case and without a leading slash.
            Assert.True(Commands.Add(new CommandInfo("/Greet", "Greets.", "Hello!", () => true)));
            Assert.Contains("[Chat] <color=#ea8e09>[A+] Hello!</color>", game.Type("/greet"));
            Assert.True(Commands.AddEmote(new EmoteInfo("Bow", "/bow", "present", "Bows", false)));
            Assert.True(Commands.CommandExists("bow"));
            Assert.Contains("[Chat] <color=#ea8e09>[A+] Alice Bows</color>", game.Type("/bow"));
            Assert.True(Commands.PlayEmote("bow"));

            // "help" and "Salute" are already taken, and "/wave" is one of the game's own emote
            // commands from SpawnPlayer's emote list, so all three adds fail.
            Assert.False(Commands.Add(new CommandInfo("help", "Again.", "", () => true)));
            Assert.False(Commands.AddEmote(new EmoteInfo("Salute", "/salute", "salute", "Salutes", false)));
            Assert.False(Commands.AddEmote(new EmoteInfo("Wave", "/wave", "salute", "Waves", false)));
            Assert.Contains("Cannot add /wave as it already exists", game.Output);
        }
    }
}
