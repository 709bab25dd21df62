/*
 * One entry in a route's partner list. The partner parser leaves Type, JerseyId and Selected at
 * their defaults, and [NonSerialized] excludes Selected from serializers that honour it.
 */
using System;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Route.VirtualPartner
{
    public class VirtualPartnerData
    {
        public int ActivityId;
        public string UserName;
        public UserGender UserGender;
        public string UserAvatarUrl;
        public int UserFtp;
        public TimeSpan Duration;
        public string DeviceName;
        public float AveragePowerPerKg;
        public float AverageSpeed;
        public RouteRecordMode RecordMode;
        public VirtualRiderType Type;
        public int JerseyId;
        public string FirebaseUid;
        [NonSerialized] public bool Selected;
    }
}
