using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Sydenor.Backend.Common.Misc.CustomerCare;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Http.DeepLink.Resolver;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Updater;
using Sydenor.Backend.Updater.Api;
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

        /// <summary>
        /// The installer that the versions file names for Windows downloads to a file, as the
        /// update screen's download does.
        /// </summary>
        [Fact]
        public void TheInstallerThatTheVersionsFileNamesIsDownloaded()
        {
            using var server = new TestServer();
            var requests = server.SignIn(out _).GetInstance<HttpRequestManager>();
            var versions = TestEngine.Run(new AppVersionInfoApiGatewayOperation().SendAsync(requests, QueueId.ServiceRequests));
            var path = Path.Combine(Path.GetTempPath(), "installer-" + Guid.NewGuid().ToString("N") + ".exe");

            var result = TestEngine.Run(new DownloaderToFile(versions.Windows.InstallUrl, path).DownloadAsync());
            Assert.Equal(DownloaderResultStatus.Downloaded, result.Status);
            Assert.True(new FileInfo(path).Length > 0);
        }

        /// <summary>
        /// The new features' links resolve, through the program's resolver, to the screens that the
        /// new-features screen opens: the workouts or the garage.
        /// </summary>
        [Fact]
        public void TheNewFeaturesLinksOpenScreensTheFeaturesScreenHandles()
        {
            using var server = new TestServer();
            var requests = server.SignIn(out _).GetInstance<HttpRequestManager>();
            var features = TestEngine.Run(new FeatureListApiGatewayOperation("1.1").SendAsync(requests, QueueId.ServiceRequests)).Features;
            var links = features.Where(f => f.DeeplinkUrl != null).Select(f => new SydenorDeepLinkResolver().ResolveDeepLink(new Uri(f.DeeplinkUrl)));

            Assert.NotEmpty(links);
            Assert.All(links, m => Assert.True(m is ShowWorkoutsDeepLinkMessage || m is ShowGarageDeepLinkMessage));
        }

        /// <summary>
        /// The About screen reads two phone numbers and the opening hours of customer care.
        /// </summary>
        [Fact]
        public void CustomerCareHasTheTwoPhonesAndTheHoursTheAboutScreenShows()
        {
            using var server = new TestServer();
            var json = new HttpClient().GetStringAsync(server.Url + "/customer-care/contact").Result;
            var contact = fastJSON.JSON.ToObject<CustomerCareContactData>(json);

            Assert.True(contact.Phone.Count >= 2);
            Assert.NotNull(contact.GetLocalTimeFrom());
            Assert.NotNull(contact.GetLocalTimeTo());
        }
    }
}
