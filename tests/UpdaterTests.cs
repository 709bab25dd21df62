using Sydenor.Backend.Updater;
using Xunit;

namespace Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void VersionsCompareNumericallyPartByPart()
        {
            Assert.True(VersionComparer.Compare("1.8.0", "1.10.0") < 0);
            Assert.True(VersionComparer.Compare("1.2", "1.2.0") < 0);
            Assert.Equal(0, VersionComparer.Compare("1.2", "1.2.0", forceAllParts: false));
            Assert.True(VersionComparer.Compare("10", "9a") < 0);
        }
    }
}
