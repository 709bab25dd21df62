/*
 * Drives the test server over HTTP as one rider per test, with a bearer token from
 * TestServer.Token on every Send, and reads each reply with the program's own parsers and models,
 * so the assertions check what the client would make of it. Refusals are read through Code, which
 * also requires status 422. One test stops its server and starts AppServer on the same URL and
 * data directory to see what the profile kept. Two tests reach into the engine: one builds the
 * subscription manager on an Android configuration and restores the test configuration afterwards,
 * the other opens a dialog in a running program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using PeldaRia.Configurations;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using Sydenor.Backend.Platform;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.Backend.User.Subscription.ReturningUserBonus;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.Backend.User.Subscription.Store.Exceptions;
using Sydenor.Backend.User.Subscription.TrialExtension;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.UI.Common;
using Sydenor.UI.Dialog.Marketing;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rules of the server stand-in's accounts, billing and wallet, read as the program reads them.
    /// </summary>
    public class AccountServerTests
    {
        [Fact]
        public void NewUserCompletesTheProfileAndIsKnownAfterARestart()
        {
            var server = new TestServer();
            var http = new HttpClient { BaseAddress = new Uri(server.Url) };
            var token = TestServer.Token("uid-new", "new@rider.test");
            // A fresh token starts with no completed account, the state the later AccountSet check
            // must see changed.
            Assert.False(Profile(http, token).AccountSet);

            // Every value goes as form text; lastupdate is sent as 0, yet a positive LastUpdate is
            // required later, so the stored time stamp cannot be the one sent.
            var form = new Dictionary<string, string> { ["username"] = "newrider", ["weight"] = "68.5", ["sex"] = "female", ["ftp"] = "250", ["lastupdate"] = "0" };
            Send(http, HttpMethod.Put, "/user/profile", token, new FormUrlEncodedContent(form));
            Send(http, HttpMethod.Put, "/user/socials/activateaccount", token);
            Send(http, HttpMethod.Post, "/user/segmentation", token, new StringContent("{\"sport\":1}", Encoding.UTF8, "application/json"));
            // Disposed by hand rather than by using, so this server is stopped before the second
            // one starts on its URL and data directory.
            server.Dispose();

            var app = AppServer.Server.Create(server.Url, server.DataDir);
            app.StartAsync().Wait();
            // Same client and token as before, now answered by the restarted server, so the
            // assertions below check what was kept in the data directory.
            UserData user = Profile(http, token);
            // Stopped before the assertions run, so a failing check does not leave it running.
            app.StopAsync().Wait();
            Assert.Equal(1, user.Id);
            Assert.Equal("newrider", user.Username);
            Assert.Equal(68.5f, user.Weight);
            Assert.Equal(UserGender.Female, user.Gender);
            Assert.True(user.AccountSet && user.SegmentationDone);
            Assert.True(user.LastUpdate > 0);
            // The ride's activity detail counts time in zones: zones follow the FTP, the heart-rate ones are there too.
            Assert.Equal(2, Sydenor.Backend.Activity.ActivityHelper.GetZone(user.PowerZones, 200));
            Assert.NotEmpty(user.HrZones);
        }

        [Fact]
        public void BillingRefusesWithTheProgramsReasonsAndLeavesTheUserUnpaid()
        {
            using var server = new TestServer();
            var http = new HttpClient { BaseAddress = new Uri(server.Url) };
            var token = TestServer.Token("uid-unpaid", "unpaid@rider.test");

            // Code requires status 422 before the refusal's code is mapped through the program's
            // own parser to its failure reason.
            var voucher = Send(http, HttpMethod.Post, "/subscription/campaigns/spring/voucher-apply", token);
            Assert.Equal(ExtendTrialFailureReason.SubscriptionNotInTrial, ExtendTrialFailureReasonExtension.ParseString(Code(voucher)));
            var bonus = Send(http, HttpMethod.Post, "/subscription/users/subscriptions/create-reactivation-subscription", token);
            Assert.Equal(ActivateBonusFailureReason.UserNotInCampaign, ActivateBonusFailureReasonExtension.ParseString(Code(bonus)));
            // Its response is not checked; the test only requires that the user is still unpaid
            // afterwards.
            Send(http, HttpMethod.Post, "/subscription/receipts", token, new StringContent("{\"authority\":1,\"receipt\":\"r\"}", Encoding.UTF8, "application/json"));

            // The subscription is wrapped in the program's UserSubscription with the shared clock,
            // so IsValid, DeviceAllowed and IsTrialMode are judged as the client judges them.
            var data = fastJSON.JSON.ToObject<UserSubscriptionData>(Send(http, HttpMethod.Get, "/subscription/me?deviceId=d1", token).Content.ReadAsStringAsync().Result);
            var subscription = new UserSubscription(data, Clock.ClockInstance, TimeSpan.Zero);
            Assert.False(subscription.IsValid);
            Assert.True(subscription.DeviceAllowed);
            Assert.False(subscription.IsTrialMode);
        }

        /// <summary>
        /// On a phone the program's subscription manager sets up the store with the product the
        /// catalog sells on Google Play; buying it there fails as cancelled.
        /// </summary>
        [Fact]
        public void APhoneOffersTheCatalogsStoreProductAndItsPurchaseFails()
        {
            using var server = new TestServer();
            var container = server.SignIn(out _);
            var src = Path.Combine(TestEngine.RepositoryRoot, "src");
            // Configures the engine as an Android device for the store set up below; the finally
            // block re-configures it even when an assertion fails, so this setup is not left in
            // place.
            EngineHost.Configure(src, Application.persistentDataPath, Path.Combine(src, "Resources"), RuntimePlatform.Android, "Program", "Sydenor", "1.0.0");
            try
            {
                var manager = new UserSubscriptionManager(container.GetInstance<HttpRequestManager>(), container.GetInstance<IOAuthTokenProvider>(),
                    new InAppStoreFactory(BuildConfig.GetInstance()), new AndroidPlatformMethods(BuildConfig.GetInstance()), new RealDateTimeProvider(),
                    null, Clock.ClockInstance, new AnalyticEventManager(null, null, null));

                // RunUntil keeps the engine running until store setup makes the condition true; a
                // false result fails the test.
                Assert.True(TestEngine.RunUntil(() => manager.CanPurchaseSubscriptionInApp));
                // Assert.Equal compares the sequences in order, so exactly one plan, with that id,
                // must be offered.
                Assert.Equal(new[] { "premium_monthly" }, manager.InAppSubscriptionPlans.Select(p => p.Id));
                // Assert.Throws needs the purchase failure to surface from TestEngine.Run itself
                // as an InAppNativePurchaseException.
                var failure = Assert.Throws<InAppNativePurchaseException>(() => TestEngine.Run(manager.PurchasePlan(manager.InAppSubscriptionPlans.First())));
                Assert.Equal(PurchaseFailureReason.UserCancelled, failure.FailureReason);
            }
            finally
            {
                TestEngine.Configure(Application.persistentDataPath);
            }
        }

        [Fact]
        public void ChargeIsRefusedWhenTheBalanceIsTooLowAndNothingIsBought()
        {
            using var server = new TestServer();
            var http = new HttpClient { BaseAddress = new Uri(server.Url) };
            var token = TestServer.Token("uid-poor", "poor@rider.test");

            var charge = Send(http, HttpMethod.Post, "/wallet/charges/charge", token,
                new StringContent("{\"resourceId\":\"jersey-pro-m\",\"resourceType\":\"Part\"}", Encoding.UTF8, "application/json"));
            Assert.Equal("insufficient_balance", Code(charge));
            // A refused charge must not grant the part, so the owned list of its category is read
            // back and must not contain it.
            var owned = Send(http, HttpMethod.Get, "/avatars/parts/categories/jersey", token).Content.ReadAsStringAsync().Result;
            Assert.DoesNotContain("jersey-pro-m", fastJSON.JSON.ToObject<Sydenor.Backend.Avatar.Model.AvatarUserCategoryPartsData>(owned).Parts);
        }

        [Fact]
        public void NewUserGetsRouteTileRecommendationsAndAColourForEveryAvatarPart()
        {
            using var server = new TestServer();
            var http = new HttpClient { BaseAddress = new Uri(server.Url) };
            var token = TestServer.Token("uid-tile", "tile@rider.test");

            var json = Send(http, HttpMethod.Get, "/route/recommended", token).Content.ReadAsStringAsync().Result;
            // The reply must be a JSON array, since it is cast to a list before the program's
            // parser reads it; a top-level object throws here.
            var recommended = Sydenor.Backend.Route.RouteDataFactory.ParseRecommended((IList<object>)fastJSON.JSON.Parse(json));
            Assert.Contains(recommended, r => r.Reason == Sydenor.Backend.Route.Recommendation.RecommendationType.Challenge && r.ReasonAttributes.Challenge.ChallengeId > 0);
            var setup = fastJSON.JSON.ToObject<Sydenor.Backend.Avatar.Model.UserAvatarSetup>(Send(http, HttpMethod.Get, "/avatars/uid-tile", token).Content.ReadAsStringAsync().Result);
            // Each part's colour only has to convert without throwing; the converted colour is
            // discarded, and an empty part list passes as well.
            Assert.All(setup.Parts, p => Sydenor.Backend.Avatar.Model.AvatarColorExtension.ToUnityColor(p.Color));
        }

        [Fact]
        public void TheAvatarCatalogHasThePresetGroupAndColoursForEveryPart()
        {
            using var server = new TestServer();
            var http = new HttpClient { BaseAddress = new Uri(server.Url) };
            var token = TestServer.Token("uid-avatar", "avatar@rider.test");

            // The avatar setup screen puts its preset button in the group of the type "avatar" and
            // reads every part's colours.
            var types = Send(http, HttpMethod.Get, "/avatars/parts/category-types", token).Content.ReadAsStringAsync().Result;
            Assert.Contains(fastJSON.JSON.ToObject<Sydenor.Backend.Avatar.Model.AvatarCategoryTypesData>(types).Types, t => t.Id == "avatar");
            var parts = Send(http, HttpMethod.Get, "/avatars/parts", token).Content.ReadAsStringAsync().Result;
            // Every part must offer at least one colour; as with any Assert.All, an empty part
            // list also passes.
            Assert.All(fastJSON.JSON.ToObject<Sydenor.Backend.Avatar.Model.AllAvatarPartsData>(parts).Parts, p => Assert.NotEmpty(p.AvailableColors.Colors));
        }

        /// <summary>
        /// A category lists the owned parts of the avatar's gender; the body category those of each gender.
        /// </summary>
        [Fact]
        public void ACategoryListsTheOwnedPartsOfTheAvatarsGender()
        {
            using var server = new TestServer();
            var http = new HttpClient { BaseAddress = new Uri(server.Url) };
            var token = TestServer.Token("uid-gender", "gender@rider.test");
            // Reads one category's owned part ids; the lists below are compared in order, so
            // body-m must come before body-f.
            List<string> Owned(string category) => fastJSON.JSON.ToObject<Sydenor.Backend.Avatar.Model.AvatarUserCategoryPartsData>(
                Send(http, HttpMethod.Get, "/avatars/parts/categories/" + category, token).Content.ReadAsStringAsync().Result).Parts;

            Assert.Equal(new[] { "jersey-m" }, Owned("jersey"));
            // The body screen lists each gender's body and switches to the other's default preset.
            Assert.Equal(new[] { "body-m", "body-f" }, Owned("body"));
            // The request body is an empty JSON object, so only the path names the preset;
            // afterwards the jersey category must list only jersey-f.
            Send(http, HttpMethod.Put, "/avatars/presets/2", token, new StringContent("{}", Encoding.UTF8, "application/json"));
            Assert.Equal(new[] { "jersey-f" }, Owned("jersey"));
        }

        /// <summary>
        /// The limited-access dialog that an unpaid rider gets instead of a ride loads its picture
        /// from the CDN.
        /// </summary>
        [Fact]
        public void TheLimitedAccessDialogLoadsItsPicture()
        {
            var server = new TestServer();
            try
            {
                server.StartProgram("program-dialog-test");
                var dialog = PeldaRia.UI.UIRect.Create<MarketingDialogDesktop>(null, "MarketingDialogDesktop");
                dialog.SetData(BasicMarketingDialogViewModel.CreateLimitedAccessDialog());

                // RunUntil keeps the engine going until the first UICachedRawImageView in the
                // dialog reports IsLoaded; the test fails if it never does.
                Assert.True(TestEngine.RunUntil(() => dialog.GetComponentInChildren<UICachedRawImageView>().IsLoaded));
                UnityEngine.Object.Destroy(dialog.gameObject);
            }
            finally
            {
                // Dispose runs in a task handed to TestEngine.Run, which waits for it as it waits
                // for other tasks here; the lambda returns true only so that Task.Run yields a
                // Task<bool>.
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        /// <summary>
        /// Blocks on the response and returns it whatever its status, so callers check success or
        /// refusal themselves; a null body sends no content.
        /// </summary>
        private static HttpResponseMessage Send(HttpClient http, HttpMethod method, string path, string token, HttpContent body = null)
        {
            var request = new HttpRequestMessage(method, path) { Content = body };
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            return http.SendAsync(request).Result;
        }

        /// <summary>
        /// The cast requires the reply to be a JSON object and throws InvalidCastException
        /// otherwise.
        /// </summary>
        private static UserData Profile(HttpClient http, string token)
        {
            var json = Send(http, HttpMethod.Get, "/user/profile", token).Content.ReadAsStringAsync().Result;
            return UserDataFactory.ParseUser((IDictionary<string, object>)fastJSON.JSON.Parse(json));
        }

        /// <summary>The code of a gateway refusal (422), as the program reads it.</summary>
        private static string Code(HttpResponseMessage response)
        {
            // Any other status fails the test before the body is read; a body without a code key
            // then throws KeyNotFoundException.
            Assert.Equal((HttpStatusCode)422, response.StatusCode);
            return ((IDictionary<string, object>)fastJSON.JSON.Parse(response.Content.ReadAsStringAsync().Result))["code"].ToString();
        }
    }
}
