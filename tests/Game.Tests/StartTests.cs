using Xunit;

namespace Game.Tests
{
    /// <summary>Start, consent and navigation, played through host/.</summary>
    public class StartTests
    {
        [Fact]
        public void J01_LaunchReachesTheCoverList()
        {
            string run = HostRun.Play("wait 8", "show", "pref key_game_loaded");
            Assert.Contains("== scene ChooseGame", run);
            Assert.DoesNotContain("== scene AgeGate", run);
            Assert.Contains("key_game_loaded = 1", run);
        }
    }
}
