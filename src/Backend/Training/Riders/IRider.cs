/*
 * A rider taking part in a training: identity and display names, team, country, gender, colours,
 * FTP, weight, avatar and physics model. Update advances it to a training time, GetCurrentValue
 * reads one attribute, and LoadingStopper is a cancellation source for loading.
 */
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    public interface IRider
    {
        int Id { get; }
        int UserId { get; }
        string Username { get; }

        string NameShort { get; }
        string NameLong { get; }

        string Team { get; }
        string CountryCode { get; }
        UserGender Gender { get; }

        double Speed { get; }
        double TrainingTime { get; }
        /// <summary>
        /// StartTimeOffset and NetRank are the only members settable from outside.
        /// </summary>
        double StartTimeOffset { get; set; }
        Color SkinColor { get; }
        Color UserColor { get; }

        double Ftp { get; }
        double Weight { get; }

        string AvatarUrl { get; }

        RiderPhysics PhysicalModel { get; }

        int CareerLevelIndex { get; }

        int NetRank { get; set; }

        CancellationTokenSource LoadingStopper { get; }
        
        double GetCurrentValue(SydenorAttribute attribute);
        void Update(double trainingTime);
    }
}
