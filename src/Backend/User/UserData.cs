using System;
using System.Collections.Generic;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.User
{
    /// <summary>
    /// The signed-in member's profile as the API sends it (see <see cref="UserDataFactory"/>) and as
    /// it is stored on the device. Weight is in kilograms, height in centimetres, FTP in watts.
    /// </summary>
    public class UserData : BaseData
    {
        /// <summary>
        /// Allowed FTP in watts.
        /// </summary>
        public static readonly MinMaxDefault<int> MmdFtp = new MinMaxDefault<int>(50, 700, 200);

        /// <summary>
        /// Allowed weight, stored in kilograms and shown in kilograms or pounds to one decimal.
        /// </summary>
        public static readonly DoubleMinMaxDefault MmdWeight =
            new DoubleMinMaxDefault(30, 250, 75, UnitConverter.ConvertMass, Unit.Kilogram, Unit.Pound, 1);

        /// <summary>
        /// Allowed height in centimetres.
        /// </summary>
        public static readonly MinMaxDefault<int> MmdHeight = new MinMaxDefault<int>(100, 250, 175);

        public DateTime Created;
        public string FirebaseUId;

        /// <summary>
        /// Server timestamp of the profile's last change; a local edit moves it just past the
        /// server value it was based on, so the newer copy wins when the two are compared.
        /// </summary>
        public long LastUpdate;

        public string Username;
        public string FirstName;
        public string LastName;
        public string BirthDate;
        public UserGender Gender;
        public string AvatarUrl;
        public string CountryCode;
        public string LanguageCode;
        public UnitSystem UnitSystem;
        public float Weight;
        public int Height;
        public int Ftp;
        public string SkinColor;
        public int JerseyId;
        public string JerseyColor;
        public bool IsLimited;
        public string Email;
        public bool EmailVerified;
        public bool Active;
        public string Team;
        public List<string> Roles = new List<string>();
        public List<UserZoneData> HrZones = new List<UserZoneData>();
        public List<UserZoneData> PowerZones = new List<UserZoneData>();
        public bool AccountSet;
        public bool SegmentationDone;
        public bool DashboardTutorialCompleted;
        public bool RideTutorialCompleted;
    }
}
