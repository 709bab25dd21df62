using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Firebase;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SignInTests
    {
        /// <summary>
        /// The program's LoginManager against the server stand-in: a new user signs up, signs out,
        /// signs in again with the same email and password, and a wrong password or a used email
        /// gets the program's own message.
        /// </summary>
        [Fact]
        public void AUserSignsUpSignsInAgainAndIsRefusedAWrongPassword()
        {
            var server = new TestServer();
            try
            {
                server.StartProgram("program-signin-test");
                var login = IoC.Get<ILoginManager>();
                var tokens = IoC.Get<IOAuthTokenProvider>();

                var signedUp = TestEngine.Run(login.SignUpAsync("new.rider@example.com", "secret1", false));
                Assert.True(login.IsLogged);
                Assert.Equal("new.rider@example.com", signedUp.Data.Email);
                Assert.Equal(AppServer.Users.Claims(TestEngine.Run(tokens.GetAccessTokenAsync(CancellationToken.None)))["user_id"].ToString(), tokens.FirebaseUid);
                login.Logout();
                Assert.False(login.IsLogged);

                var signedIn = TestEngine.Run(login.LoginByPassword("new.rider@example.com", "secret1", false));
                Assert.Equal(signedUp.Data.Id, signedIn.Data.Id);
                login.Logout();

                var wrongPassword = Assert.Throws<BackendException>(() => TestEngine.Run(login.LoginByPassword("new.rider@example.com", "secret2", false)));
                Assert.Equal(Sydenor.I18n.Other.Get("loginInvalidEmailOrPasswordError"), wrongPassword.Message);
                var usedEmail = Assert.Throws<BackendException>(() => TestEngine.Run(login.SignUpAsync("new.rider@example.com", "secret1", false)));
                Assert.Equal(Sydenor.I18n.Other.Get("signupAlreadySydenorUserByEmailAndPass", AppConfig.MyWeb), usedEmail.Message);
                Assert.False(login.IsLogged);
            }
            finally
            {
                // The server stops once the program's open requests end, which needs frames.
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        /// <summary>
        /// Once the debug bar clears the cached user, the next refresh downloads the signed-in
        /// user again.
        /// </summary>
        [Fact]
        public void AClearedUserIsDownloadedAgainByTheNextRefresh()
        {
            var server = new TestServer();
            server.StartProgram("program-user-refresh-test");
            try
            {
                var user = TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("new.rider@example.com", "secret1", false)).Data;
                var users = (UserManager)IoC.Get<IUserManager>();
                users.ClearCachedData();

                Assert.Equal(user.Id, TestEngine.Run(users.RefreshUser()).Id);
                Assert.Equal(user.Id, users.GetUser().Id);
            }
            finally
            {
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        /// <summary>
        /// On a phone the program's UserManager keeps the rider's settings in Firestore: those it
        /// saved are the settings of the UserManager of the next start, whose Firestore is a new one.
        /// </summary>
        [Fact]
        public void APhonesSettingsAreKeptOverARestart()
        {
            var server = new TestServer();
            server.StartProgram("program-firestore-test");
            var previousGetInstance = IoC.GetInstance;
            try
            {
                var user = TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("new.rider@example.com", "secret1", false)).Data;
                TestEngine.Configure(Application.persistentDataPath, RuntimePlatform.Android);
                new UserManager(user, true).Save(s =>
                {
                    s.PowerUnit = PowerUnit.Ftp;
                    s.RouteAutoPause = false;
                    s.RiderCameraDistance = RiderCameraDistance.Far;
                    s.GhostRiderCount = 7;
                });

                IoC.GetInstance = (type, key) => type == typeof(IFirebaseFirestoreDatabaseFactory) ? new FirebaseFirestoreDatabaseFactory(new FirebaseAppProvider()) : previousGetInstance(type, key);
                var restarted = new UserManager(user, true);
                Assert.True(TestEngine.RunUntil(() => restarted.GetRemoteSettings().GhostRiderCount == 7));
                var settings = restarted.GetRemoteSettings();
                Assert.Equal((PowerUnit.Ftp, false, RiderCameraDistance.Far), (settings.PowerUnit, settings.RouteAutoPause, settings.RiderCameraDistance));
            }
            finally
            {
                IoC.GetInstance = previousGetInstance;
                TestEngine.Configure(Application.persistentDataPath);
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }
    }
}
