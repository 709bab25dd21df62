/*
 * Describes a virtual rider's identity and performance. Values come from a default profile, from a
 * user's data, or from a stored virtual partner. The factory methods all start from
 * DefaultSettings and then override fields, so any field they leave alone keeps its default. For
 * example, FromVirtualPartnerData keeps weight 80, the road bike and UserId 0.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders.Settings
{
    public class VirtualRiderSettings : ArtificialRiderSettings
    {
        /// <summary>
        /// Id 0 marks the default virtual rider and -1 the virtual leader. These ids only appear
        /// where the factories assign them.
        /// </summary>
        public const int DefaultVirtualRiderUserId = 0;
        public const int DefaultVirtualLeaderUserId = -1;

        public VirtualRiderType RiderType;

        public int JerseyId { set; get; }
        public UserGender Gender { set; get; }
        public double Ftp { set; get; }
        public string AvatarUrl { set; get; }
        public string UserName { set; get; }
        public int UserId { set; get; }
        public string FirebaseUId { set; get; }

        /// <summary>
        /// Per-attribute value series. Only DefaultVirtualLeaderSettings fills them; the other
        /// factories leave them null.
        /// </summary>
        public Dictionary<SydenorAttribute, List<double>> TimeSeries;

        /// <summary>
        /// Copies profile fields from the user. Weight is the inherited RiderSettings field.
        /// BikePhysicalModelProperties, RiderType and TimeSeries keep their values.
        /// </summary>
        public void UpdateWithUserData(UserData userData, bool firstNameToUserName = false)
        {
            Ftp = userData.Ftp;
            // The first name is used only when requested and not blank; otherwise the username is
            // used.
            UserName = firstNameToUserName && !string.IsNullOrWhiteSpace(userData.FirstName)
                ? userData.FirstName
                : userData.Username;
            Gender = userData.Gender;
            JerseyId = userData.JerseyId;
            Weight = userData.Weight;
            AvatarUrl = userData.AvatarUrl;
            UserId = userData.Id;
            FirebaseUId = userData.FirebaseUId;
        }

        /// <summary>
        /// Default profile: a male partner of another person type with FTP 250, weight 80, jersey 1
        /// and a road bike.
        /// </summary>
        public static VirtualRiderSettings DefaultSettings()
        {
            return new VirtualRiderSettings
            {
                RiderType = VirtualRiderType.AnotherPerson,
                UserName = "VirtualPartner",
                JerseyId = 1,
                Ftp = 250,
                Weight = 80,
                UserId = DefaultVirtualRiderUserId,
                Gender = UserGender.Male,
                BikePhysicalModelProperties = BikePhysicalModelProperties.DefaultRoad,
                AvatarUrl = new Uri(new Uri(AppConfig.CdnUrl), "useravatar/32266/avatar_mobile.jpg").AbsoluteUri
            };
        }

        /// <summary>
        /// Copies type, FTP, avatar, name, jersey and gender from the data. Weight, bike and UserId
        /// keep their defaults.
        /// </summary>
        public static VirtualRiderSettings FromVirtualPartnerData(VirtualPartnerData data)
        {
            var settings = DefaultSettings();
            settings.RiderType = data.Type;
            settings.Ftp = data.UserFtp;
            settings.AvatarUrl = data.UserAvatarUrl;
            settings.UserName = data.UserName;
            settings.JerseyId = data.JerseyId;
            settings.Gender = data.UserGender;
            return settings;
        }

        /// <summary>
        /// A leader with UserId -1 and the name Leader, driven by the given series.
        /// </summary>
        public static VirtualRiderSettings DefaultVirtualLeaderSettings(
            Dictionary<SydenorAttribute, List<double>> timeSeries)
        {
            var settings = DefaultSettings();
            settings.RiderType = VirtualRiderType.VirtualLeader;
            settings.TimeSeries = timeSeries;
            settings.UserId = DefaultVirtualLeaderUserId;
            settings.UserName = "Leader";
            return settings;
        }
    }
}
