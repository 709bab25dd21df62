/*
 * Checks that Once returns the logger the first time a class name and hash pair is seen, null for
 * a repeated pair, and null when given no arguments.
 */
using NLog;
using PeldaRia.Logging;
using Xunit;

namespace Sydenor.Tests
{
    public class PeldariaMoreTests
    {
        [Fact]
        public void LogOnceLetsEachHashThroughOncePerRun()
        {
            var log = LogManager.GetLogger("PeldariaMoreTests");

            Assert.Same(log, log.Once("PeldariaMoreTests", 7));
            Assert.Null(log.Once("PeldariaMoreTests", 7));
            Assert.Same(log, log.Once("PeldariaMoreTests", 8));
            Assert.Null(log.Once());
        }
    }
}
