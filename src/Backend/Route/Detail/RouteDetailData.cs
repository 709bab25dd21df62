/*
 * Holds the data shapes for a route's detail: its geometry, video sync points, named splits and
 * records, plus split leaderboard rows. RouteDetailSplitData compares by distance and name only,
 * so lap-finish state does not affect equality. On UserSplitResultData, the DataMember names map
 * JSON keys. Fields without a mapping (Gender, NameShort, NameLong, TeamName) are filled later,
 * either by the gateway post-processing or by UpdateRiderInfo.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Backend.Utils;
using Sydenor.Backend.Route.Extensions;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Storage;
using Sydenor.Utils;

namespace Sydenor.Backend.Route.Detail
{
    [System.Serializable]
    public class RouteDetailData : BaseData
    {
        public RouteInfoData RouteInfo;
        public List<RouteGeometryPointData> Geometry;
        public List<RouteVideoPointData> VideoPoints;
        public List<RouteDetailSplitData> Splits;
        public TimeSpan Record;
        public TimeSpan UserRecord;
    }

    public class RouteDetailSplitData
    {
        /// <summary>
        /// These two fields can be changed only through SetLapFinish.
        /// </summary>
        private bool lapFinish;
        private int lapFinishIndex;

        public double Distance;
        public string Name;

        public bool IsLapFinish => lapFinish;
        /// <summary>
        /// The stored index is hidden when the split is not a lap finish. For example,
        /// SetLapFinish(false, 3) makes LapFinishIndex return -1.
        /// </summary>
        public int LapFinishIndex => IsLapFinish ? lapFinishIndex : -1;

        public void SetLapFinish(bool lapFinish, int lapFinishIndex)
        {
            this.lapFinish = lapFinish;
            this.lapFinishIndex = lapFinishIndex;
        }

        /// <summary>
        /// The runtime types must match exactly, so a subclass instance never equals a base
        /// instance. Distance is compared with exact double equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType().Equals(obj.GetType()) == false)
            {
                return false;
            }
            else
            {
                // This cast cannot yield null, because the type check above has already confirmed
                // the same runtime type.
                RouteDetailSplitData item = obj as RouteDetailSplitData;
                return (this.Distance == item.Distance && string.Equals(this.Name, item.Name));
            }
        }

        /// <summary>
        /// Mixes the same two fields that Equals compares, so equal splits hash alike. The seed is
        /// 23 and the multiplier is 31, and a null Name skips the second mixing step.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 23;

            hash = hash*31 + Distance.GetHashCode();
            if (Name != null)
                hash = hash*31 + Name.GetHashCode();
            return hash;
        }
    }

    public class RouteGeometryPointData
    {
        public double Latitude;
        public double Longitude;
        public double Distance;
        public double Altitude;
    }

    public class RouteSplitResultData
    {
        [System.Runtime.Serialization.DataMember (Name = "splitname")]
        public string Name;
        [System.Runtime.Serialization.DataMember(Name = "distance")]
        public double Distance;
        [System.Runtime.Serialization.DataMember(Name = "results")]
        public List<UserSplitResultData> UserResults;
    }

    public class RouteVideoPointData
    {
        public double Distance;
        public double VideoTime;
    }

    public class UserSplitResultData
    {
        [System.Runtime.Serialization.DataMember (Name = "userid")]
        public int UserId;
        [System.Runtime.Serialization.DataMember (Name = "firebaseUID")]
        public string FirebaseUid;
        [System.Runtime.Serialization.DataMember (Name = "position")]
        public int Position;
        /// <summary>
        /// Filled from "splittime" by the mapping, but the gateway split operation overwrites it
        /// with a value computed from TimeMilliseconds.
        /// </summary>
        [System.Runtime.Serialization.DataMember (Name = "splittime")]
        public TimeSpan Time;
        [System.Runtime.Serialization.DataMember (Name = "time")]
        public long TimeMilliseconds;
        [System.Runtime.Serialization.DataMember (Name = "avatar")]
        public string UserAvatarUrl;
        public User.UserGender Gender;
        public string NameShort;
        public string NameLong;
        public string TeamName;
        [System.Runtime.Serialization.DataMember (Name = "username")]
        public string UserName;
        [System.Runtime.Serialization.DataMember (Name = "usercountryid")]
        public string CountryCode;
    }

    public static class UserSplitResultDataExtension
    {
        /// <summary>
        /// Mutates and returns the same instance. Only a matching rider id changes anything; a null
        /// rider or a different id leaves the row untouched. When the ids match, the rider's values
        /// replace the avatar and country taken from the JSON.
        /// </summary>
        public static UserSplitResultData UpdateRiderInfo(this UserSplitResultData thiz, Training.Riders.IRider riderInfo)
        {
            if(riderInfo == null || thiz.UserId != riderInfo.UserId)
            {
                return thiz;
            }

            thiz.UserAvatarUrl = riderInfo.AvatarUrl;
            thiz.Gender = riderInfo.Gender;
            thiz.NameShort = riderInfo.NameShort;
            thiz.NameLong = riderInfo.NameLong;
            thiz.TeamName = riderInfo.Team;
            thiz.CountryCode = riderInfo.CountryCode;
            return thiz;
        }
    }
}
