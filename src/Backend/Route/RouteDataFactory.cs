/*
 * Turns API JSON dictionaries and arrays into route models. ParseRouteInfo is the shared core:
 * lists, details and recommendations all reuse it on the relevant object. Nested arrays such as
 * videos, geometry, video points, splits and split results are read element by element with
 * JsonConvertor.ParseList. Millisecond times become TimeSpan, and a recommendation reason that
 * cannot be parsed falls back to Unknown.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Recommendation;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// Builds route data from the API's JSON. Lengths are metres, times milliseconds; absent
    /// fields keep their defaults.
    /// </summary>
    public static class RouteDataFactory
    {
        public static IReadOnlyList<RouteInfoData> ParseRoutesInfo(IList<object> json)
        {
            // Each element of the array is parsed with ParseRouteInfo.
            return JsonConvertor.ParseList(json, ParseRouteInfo);
        }

        public static RouteInfoData ParseRouteInfo(IDictionary<string, object> json)
        {
            // Country codes are lower-cased and a missing one stays null. Cycling suitability is
            // true when the key is absent, while other flags take GetBool's own default.
            // Categories is a list of ints. LastRefreshed is the local clock at parse time, not a
            // server value.
            var route = new RouteInfoData
            {
                Id = JsonConvertor.GetInt(json, "routeid"),
                Name = JsonConvertor.GetString(json, "name"),
                CountryCode = JsonConvertor.GetString(json, "countryid")?.ToLowerInvariant(),
                VideoScreen = JsonConvertor.GetString(json, "videoscreen"),
                Profile = JsonConvertor.GetString(json, "profile"),
                Version = JsonConvertor.GetInt(json, "version"),
                Rating = JsonConvertor.GetInt(json, "rating"),
                RatingCount = JsonConvertor.GetInt(json, "ratingcount"),
                Length = JsonConvertor.GetDouble(json, "length"),
                Upclimb = JsonConvertor.GetInt(json, "upclimb"),
                MaxSlope = JsonConvertor.GetDouble(json, "maxslope"),
                AvgSlope = JsonConvertor.GetDouble(json, "avgslope"),
                IsFavourite = JsonConvertor.GetBool(json, "favourite"),
                ARFileUrl = JsonConvertor.GetString(json, "arfile"),
                Videos = JsonConvertor.ParseList(JsonConvertor.GetJsonArray(json, "videos"), ParseVideo),
                SuitableForCycling = JsonConvertor.GetBool(json, "cycling", true),
                SuitableForRunning = JsonConvertor.GetBool(json, "running"),
                IsMultiLap = JsonConvertor.GetBool(json, "multilap"),
                LiveSegmentsCount = JsonConvertor.GetInt(json, "livesegments"),
                EstimatedTime = JsonConvertor.GetInt(json, "estimatedtime"),
                OnlineUsers = JsonConvertor.GetInt(json, "onlineusers"),
                CoinsForCompletion = JsonConvertor.GetInt(json, "coins"),
                Categories = JsonConvertor.ParseList<object, int>(JsonConvertor.GetJsonArray(json, "categories"), JsonConvertor.ParseInt),
                LastRefreshed = DateTime.UtcNow
            };
            // Lap length and lap climb go through setter methods and run after every initializer
            // field, Length and Upclimb included, has been assigned.
            route.SetLapLength(JsonConvertor.GetDouble(json, "laplength"));
            route.SetLapUpclimb(JsonConvertor.GetDouble(json, "lapupclimb"));
            return route;
        }

        /// <summary>
        /// The detail carries the route's info fields at its top level next to geometry, video
        /// points and splits.
        /// </summary>
        public static RouteDetailData ParseDetail(IDictionary<string, object> json)
        {
            // The detail object is read once as a route info as well, so the detail's Id and
            // RouteInfo always describe the same route.
            var info = ParseRouteInfo(json);
            // Geometry points, video points and splits are read in array order, with distance as
            // their common axis. Record times are milliseconds: 3723000 becomes 1:02:03.
            return new RouteDetailData
            {
                Id = info.Id,
                RouteInfo = info,
                Geometry = JsonConvertor.ParseList(JsonConvertor.GetJsonArray(json, "geometry"), p => new RouteGeometryPointData
                {
                    Latitude = JsonConvertor.GetDouble(p, "lat"),
                    Longitude = JsonConvertor.GetDouble(p, "lon"),
                    Distance = JsonConvertor.GetDouble(p, "distance"),
                    Altitude = JsonConvertor.GetDouble(p, "altitude")
                }),
                VideoPoints = JsonConvertor.ParseList(JsonConvertor.GetJsonArray(json, "videopoints"), p => new RouteVideoPointData
                {
                    Distance = JsonConvertor.GetDouble(p, "distance"),
                    VideoTime = JsonConvertor.GetDouble(p, "videotime")
                }),
                Splits = JsonConvertor.ParseList(JsonConvertor.GetJsonArray(json, "splits"), p => new RouteDetailSplitData
                {
                    Distance = JsonConvertor.GetDouble(p, "distance"),
                    Name = JsonConvertor.GetString(p, "name")
                }),
                Record = TimeSpan.FromMilliseconds(JsonConvertor.GetLong(json, "record")),
                UserRecord = TimeSpan.FromMilliseconds(JsonConvertor.GetLong(json, "userrecord"))
            };
        }

        public static IReadOnlyList<RouteRecommendationData> ParseRecommended(IList<object> json)
        {
            // Each element holds the route under "route" and an optional "attributes" object. The
            // reason is matched case-insensitively to a RecommendationType member; anything
            // unmatched becomes Unknown. Enum.TryParse also accepts a numeric string.
            return JsonConvertor.ParseList(json, r => new RouteRecommendationData
            {
                Route = ParseRouteInfo(JsonConvertor.GetJsonObject(r, "route")),
                Reason = Enum.TryParse(JsonConvertor.GetString(r, "reason"), true, out RecommendationType reason)
                    ? reason
                    : RecommendationType.Unknown,
                ReasonAttributes = ParseRecommendationAttributes(JsonConvertor.GetJsonObject(r, "attributes"))
            });
        }

        /// <summary>
        /// Split times come in milliseconds; the time itself is filled in from them.
        /// </summary>
        public static IReadOnlyList<RouteSplitResultData> ParseSplitResults(IList<object> json)
        {
            // Each split carries its name, its distance and a nested array of per-user results.
            return JsonConvertor.ParseList(json, s => new RouteSplitResultData
            {
                Name = JsonConvertor.GetString(s, "splitname"),
                Distance = JsonConvertor.GetDouble(s, "distance"),
                UserResults = JsonConvertor.ParseList(JsonConvertor.GetJsonArray(s, "results"), r =>
                {
                    // Read once and stored twice, as raw milliseconds and as a TimeSpan: 90500
                    // gives 1 minute 30.5 seconds.
                    var time = JsonConvertor.GetLong(r, "time");
                    // The one user name fills the plain, short and long name fields alike.
                    var name = JsonConvertor.GetString(r, "username");
                    return new UserSplitResultData
                    {
                        UserId = JsonConvertor.GetInt(r, "userid"),
                        FirebaseUid = JsonConvertor.GetString(r, "firebaseUID"),
                        Position = JsonConvertor.GetInt(r, "position"),
                        TimeMilliseconds = time,
                        Time = TimeSpan.FromMilliseconds(time),
                        UserAvatarUrl = JsonConvertor.GetString(r, "avatar"),
                        UserName = name,
                        NameShort = name,
                        NameLong = name,
                        CountryCode = JsonConvertor.GetString(r, "usercountryid")
                    };
                })
            });
        }

        /// <summary>
        /// Size is read as a long, so files over 2 GB are not truncated.
        /// </summary>
        private static RouteVideoData ParseVideo(IDictionary<string, object> json)
        {
            return new RouteVideoData
            {
                Quality = JsonConvertor.GetInt(json, "quality"),
                Url = JsonConvertor.GetString(json, "url"),
                Size = JsonConvertor.GetLong(json, "size"),
                IsOFlow = JsonConvertor.GetBool(json, "oflow")
            };
        }

        private static RecommendationAttributesData ParseRecommendationAttributes(IDictionary<string, object> json)
        {
            // A recommendation without attributes gets null, not an empty object.
            if (json == null)
            {
                return null;
            }
            // The nullable counts keep an absent "users" or "friends" apart from zero. A challenge
            // is built only when its object is present.
            var challenge = JsonConvertor.GetJsonObject(json, "challenge");
            return new RecommendationAttributesData
            {
                UsersCount = JsonConvertor.GetIntNullable(json, "users"),
                FriendsCount = JsonConvertor.GetIntNullable(json, "friends"),
                Challenge = challenge == null ? null : new RecommendationChallengeAttributeData
                {
                    ChallengeId = JsonConvertor.GetInt(challenge, "id"),
                    ChallengeName = JsonConvertor.GetString(challenge, "name"),
                    ChallengeDetailUrl = JsonConvertor.GetString(challenge, "detailurl"),
                    ChallengeLogoUrl = JsonConvertor.GetString(challenge, "logourl")
                }
            };
        }
    }
}
