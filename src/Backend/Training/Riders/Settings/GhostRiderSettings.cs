/*
 * Adds to the route-following settings the profile and appearance data needed to present a ghost
 * rider, including FTP and a default cadence.
 */
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders.Settings
{
    public class GhostRiderSettings : ArtificialRiderSettings
    {
        public string UserName;
        public UserGender Gender;

        public Color SkinColor;
        public Color UserColor;

        public int JerseyId;
        
        public double Ftp;
        
        public string AvatarUrl;

        public int DefaultCadence;
    }
}
