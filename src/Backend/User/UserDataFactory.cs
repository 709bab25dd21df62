/*
 * Builds a UserData from a parsed JSON object of string keys to values, reading each field by key
 * and falling back to a fixed value where the payload may lack it. ParseUser hands the gender and
 * unit strings, the role list and the heart-rate and power zone arrays to small helpers. Each zone
 * entry becomes a UserZoneData holding its color and absolute value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Api;
using Sydenor.Backend.Login;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.User
{
    public static class UserDataFactory
    {
        /// <summary>
        /// JSON keys read for the dashboard and ride tutorial flags.
        /// </summary>
        public const string TutorialCompletedPropName = "tutorial_completed";
        public const string TutorialRideCompletedPropName = "ride_tutorial_completed";

        public static UserData ParseUser(IDictionary<string, object> json)
        {
            // The zones object is read once here and supplies both the "hr" and "power" arrays
            // below.
            IDictionary<string, object> jsonZones = json.GetJsonObject("zones");

            // Most fields fall back to a fixed value when absent. Ftp is also passed through
            // MmdFtp.GetValidOrDefault, CountryCode is lowercased (e.g. "US" becomes "us"), and
            // Active is true only when "active" equals 1.
            return new UserData
            {
                Id = json.GetInt("userid"),
                Created = json.GetDateTimeUtc("created"),

                FirebaseUId = json.GetString("firebaseUID"),

                LastUpdate = json.GetLong("lastupdate"),

                Username = json.GetString("username"),
                LastName = json.GetString("lastname"),
                FirstName = json.GetString("firstname"),
                BirthDate = json.GetString("birthdate", "1987-01-01"),
                Gender = ParseGender(json.GetString("sex", "male")),
                AvatarUrl = json.GetString("avatar"),
                CountryCode = json.GetString("countryid", "us")?.ToLowerInvariant(),
                LanguageCode = json.GetString("lang", "en"),
                UnitSystem = ParseUnitSystem(json.GetString("units")),
                Weight = json.GetFloat("weight", (float) UserData.MmdWeight.Default),
                Height = json.GetInt("height", UserData.MmdHeight.Default),
                Ftp = UserData.MmdFtp.GetValidOrDefault(json.GetInt("ftp", UserData.MmdFtp.Default)),
                SkinColor = json.GetString("skincolor") ?? "E0AB69",
                JerseyId = json.GetInt("jersey_id"), // Default jersey Id
                JerseyColor = json.GetString("jersey_color") ?? "FACF05",

                IsLimited = json.GetBool("limited"),
                Email = json.GetString("email"),
                EmailVerified = json.GetBool("emailvalidated", true),
                Active = json.GetInt("active") == 1,
                Team = json.GetString("team"),
                Roles = ParseRoles(json.GetJsonArray("roles")),
                HrZones = ParseZones(jsonZones.GetJsonArray("hr")),
                PowerZones = ParseZones(jsonZones.GetJsonArray("power")),
                AccountSet = json.GetBool("accountset"),
                SegmentationDone = json.GetBool("segmentation_done"),
                DashboardTutorialCompleted = json.GetBool(TutorialCompletedPropName),
                RideTutorialCompleted = json.GetBool(TutorialRideCompletedPropName)
            };
        }

        public static UserGender ParseGender(string strSex)
        {
            // The match is exact and case-sensitive, so "Female", null or any other text yield
            // Male.
            return strSex == "female" ? UserGender.Female : UserGender.Male;
        }

        private static UnitSystem ParseUnitSystem(string strSex)
        {
            // Only the exact string "metric" gives Metric; a missing units value or any other text
            // gives English.
            return strSex == "metric" ? UnitSystem.Metric : UnitSystem.English;
        }

        private static List<string> ParseRoles(IList<object> json)
        {
            // ToList enumerates at once, so a non-string element makes Cast throw
            // InvalidCastException during this call.
            return json.Cast<string>().ToList();
        }

        private static List<UserZoneData> ParseZones(IList<object> json)
        {
            // ParseList turns each element of the array into a UserZoneData through ParseZone.
            return json.ParseList(ParseZone);
        }

        private static UserZoneData ParseZone(IDictionary<string, object> json)
        {
            // The zone value comes from the "abs" key.
            return new UserZoneData
            {
                Color = json.GetString("color"),
                Value = json.GetInt("abs"),
            };
        }
    }
}
