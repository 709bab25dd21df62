/*
 * Empty event type that UserManager.ClearCachedData publishes on the UI thread after it drops the
 * cached user, so subscribers learn that cached user data was cleared.
 */
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Backend.Storage;
using Firebase.Firestore;
using Newtonsoft.Json;
using Sydenor.Backend.Firebase;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Settings;
using PeldaRia.Configurations;

namespace Sydenor.Backend.User
{
    public class UserManagerDataClearedMessage
    {

    }

}
