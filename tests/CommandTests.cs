using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class CommandTests(GameFixture game)
    {
        [Fact]
        public void WrongParameterCountIsReportedAndNotSentToChat()
        {
            string output = game.Type("/size 1 2");

            Assert.Contains("Command size was called with 2 parameter(s) instead of 1.", output);
            Assert.DoesNotContain("[Chat]", output);
        }
    }
}
