/*
 * Wraps the member profile and FTP estimate endpoints as ApiOperation subclasses. Each one sets a
 * Uri, fills request parameters in SetUpParameters, and turns the answer into its result type
 * through ParseResultObject or ParseResult. The put and post operations override HttpMethod on the
 * same path that the get operation reads. ApiOperationPostUser keeps the token it parses in a
 * field, so SendRawAsync can hand it back with the profile once SendAsync has finished.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.User
{
    /// <summary>
    /// Reads a profile: the signed-in member's, or another member's by id.
    /// </summary>
    public class ApiOperationGetUser : ApiOperation<UserData>
    {
        /// <summary>
        /// Null unless the second constructor set it.
        /// </summary>
        private readonly int? userId;

        public ApiOperationGetUser(ApiManager apiManager = null, IRetryHttpRequestAsyncPolicy retryPolicy = null)
            : base(apiManager, retryPolicy)
        {
        }

        public ApiOperationGetUser(int userId, ApiManager apiManager = null, IRetryHttpRequestAsyncPolicy retryPolicy = null)
            : base(apiManager, retryPolicy)
        {
            this.userId = userId;
        }

        protected override string Uri => "/user/profile";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // Without an id, no userid parameter is added at all, rather than one sent empty.
            if (userId.HasValue)
            {
                p["userid"] = userId.Value.ToString();
            }
        }

        protected override UserData ParseResultObject(IDictionary<string, object> json)
        {
            return UserDataFactory.ParseUser(json);
        }
    }

    /// <summary>
    /// Sends the member's edited profile; the answer is the profile's new server timestamp.
    /// </summary>
    public class ApiOperationPutUser : ApiOperation<long>
    {
        private readonly UserData user;

        /// <summary>
        /// Passes null to the base constructor and keeps the reference. The profile's fields are
        /// read in SetUpParameters.
        /// </summary>
        public ApiOperationPutUser(UserData user) : base(null)
        {
            this.user = user;
        }

        protected override string Uri => "/user/profile";

        protected override HttpMethod HttpMethod => HttpMethod.Put;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // Every profile field is sent on each call, changed or not.
            p["username"] = user.Username;
            p["firstname"] = user.FirstName;
            p["lastname"] = user.LastName;
            p["birthdate"] = user.BirthDate;
            // Any gender other than Female goes out as "male".
            p["sex"] = user.Gender == UserGender.Female ? "female" : "male";
            p["countryid"] = user.CountryCode;
            p["lang"] = user.LanguageCode;
            // Any unit system other than Metric goes out as "imperial".
            p["units"] = user.UnitSystem == UnitSystem.Metric ? "metric" : "imperial";
            // Weight uses the invariant culture, so 72.5 is sent as "72.5" whatever the device's
            // decimal separator. The other numbers here use plain ToString.
            p["weight"] = user.Weight.ToString(CultureInfo.InvariantCulture);
            p["height"] = user.Height.ToString();
            p["ftp"] = user.Ftp.ToString();
            p["skincolor"] = user.SkinColor;
            p["jersey_id"] = user.JerseyId.ToString();
            p["jersey_color"] = user.JerseyColor;
            // The tutorial flags are formatted by JsonConvertor and lowercased, under property
            // names taken from UserDataFactory.
            p[UserDataFactory.TutorialCompletedPropName] = JsonConvertor.Format(user.DashboardTutorialCompleted).ToLowerInvariant();
            p[UserDataFactory.TutorialRideCompletedPropName] = JsonConvertor.Format(user.RideTutorialCompleted).ToLowerInvariant();
            // Sends the timestamp the profile currently carries. The answer parsed below gives the
            // new one.
            p["lastupdate"] = user.LastUpdate.ToString();
        }

        /// <summary>
        /// The timestamp comes alone or as the "lastupdate" field of an object.
        /// </summary>
        protected override long ParseResult(object obj)
        {
            // An object answer gives its lastupdate field, a bare value is parsed as a long, and a
            // null answer gives 0.
            if (obj is IDictionary<string, object> json)
            {
                return JsonConvertor.GetLong(json, "lastupdate");
            }
            return obj == null ? 0 : JsonConvertor.ParseLong(obj);
        }
    }

    /// <summary>
    /// Creates an account; the answer holds the new profile and the account's token.
    /// </summary>
    public class ApiOperationPostUser : ApiOperation<UserData>
    {
        private readonly string userName;
        private readonly string email;
        private readonly string password;
        /// <summary>
        /// Filled as a side effect of ParseResultObject and replaced by each parse. It stays null
        /// until a response has been parsed.
        /// </summary>
        private OAuth2Token token;

        public ApiOperationPostUser(string userName, string email, string password) : base(null)
        {
            this.userName = userName;
            this.email = email;
            this.password = password;
        }

        protected override string Uri => "/user/profile";

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["username"] = userName;
            p["email"] = email;
            p["password"] = password;
        }

        protected override UserData ParseResultObject(IDictionary<string, object> json)
        {
            // The token may come at the top level or in a "token" object.
            var tokenJson = JsonConvertor.GetJsonObject(json, "token") ?? json;
            // A missing or empty access token leaves token null. The refresh token is read from
            // the same object as the access token.
            var accessToken = JsonConvertor.GetString(tokenJson, "access_token");
            token = string.IsNullOrEmpty(accessToken)
                ? null
                : new OAuth2Token { AccessToken = accessToken, RefreshToken = JsonConvertor.GetString(tokenJson, "refresh_token") };
            // A missing user object gives a null profile, even when a token was found.
            var userJson = JsonConvertor.GetJsonObject(json, "user");
            return userJson == null ? null : UserDataFactory.ParseUser(userJson);
        }

        /// <summary>
        /// Sends the call and returns the created profile with the account's token.
        /// </summary>
        public async Task<PostUserResult> SendRawAsync(bool throwException)
        {
            // token is read only after the await, because it is filled while SendAsync parses the
            // answer.
            var user = await SendAsync(throwException);
            return new PostUserResult(user, token);
        }

        /// <summary>
        /// What creating an account returns.
        /// </summary>
        public class PostUserResult
        {
            public PostUserResult(UserData user, OAuth2Token token)
            {
                User = user;
                Token = token;
            }

            public UserData User { get; }

            public OAuth2Token Token { get; }
        }
    }

    /// <summary>
    /// Asks the API for an FTP estimate from the member's rides, in watts.
    /// </summary>
    public class ApiOperationGetEstimatedUserFtp : ApiOperation<int>
    {
        /// <summary>
        /// Passes null to the base constructor; the call takes no parameters.
        /// </summary>
        public ApiOperationGetEstimatedUserFtp() : base(null)
        {
        }

        protected override string Uri => "/user/estimatedftp";

        /// <summary>
        /// An object answer gives its ftp field, a bare value is parsed as an int, and null gives
        /// 0.
        /// </summary>
        protected override int ParseResult(object obj)
        {
            if (obj is IDictionary<string, object> json)
            {
                return JsonConvertor.GetInt(json, "ftp");
            }
            return obj == null ? 0 : JsonConvertor.ParseInt(obj);
        }
    }
}
