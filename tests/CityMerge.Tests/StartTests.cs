using Xunit;

namespace CityMerge.Tests {
    public class StartTests {
        [Fact]
        public void BootShowsTheHudOfTheThreeWorldsAndTheGrid() {
            using (HostSession game = HostSession.Start()) {
                string screen = game.Run("show");
                Assert.Contains("First: coins", screen);
                Assert.Contains("Second: coins", screen);
                Assert.Contains("Third: coins", screen);
                Assert.Contains("grid First 6x6", screen);
            }
        }
    }
}
