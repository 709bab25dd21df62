/*
 * Turns a backend split result, together with display values supplied by the caller (rider colour
 * and followed flag), into ResultWrapper, the row model that the splits list data source reads.
 * The wrapper is a plain mutable holder of the copied fields.
 */
using System;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.User;
using PeldaRia.UI.ListView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Spectator.SplitsResults
{
    public static class ResultsListExtensions
    {
        /// <summary>
        /// Every field is copied from result except UserColor and IsFollowedRider, which come from
        /// the arguments because the backend record does not provide them.
        /// </summary>
        public static ResultWrapper ConvertToWrapperClass(this UserSplitResultData result, Color userColor, 
            bool isFollowedRider)
        {
            return new ResultWrapper()
            {
                Position = result.Position,
                Time = result.Time,
                NameShort = result.NameShort,
                NameLong = result.NameLong,
                UserAvatarUrl = result.UserAvatarUrl,
                UserColor = userColor,
                IsFollowedRider = isFollowedRider,
                Gender = result.Gender,
                TeamName = result.TeamName,
                CountryCode = result.CountryCode
            };
        }
    }

    /// <summary>
    /// One row of split results. The data source uses Time to compute each row's gap to the first
    /// entry.
    /// </summary>
    public class ResultWrapper
    {
        public int Position { get; set; }
        public TimeSpan Time { get; set; }
        public string UserAvatarUrl { get; set; }
        public Color UserColor { get; set; }
        public bool IsFollowedRider { get; set; }
        public UserGender Gender { get; set; }
        public string TeamName { get; set; }
        public string NameShort { get; set; }
        public string NameLong { get; set; }
        public string CountryCode { get; set; }
    }
}
