using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootsAndAnswersAConsoleCommand()
        {
            Booted.Start();
            Host.Program.Run("help");
            Assert.Contains("createnewprofile - Creates new profile and switches to it.", Booted.ConsoleText());
        }
    }
}
