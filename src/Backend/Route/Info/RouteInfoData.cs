/*
 * Describes a route as listed in a category, together with its lap values, video sources and
 * counters. A lap value of zero means "unset", and the whole-route value is returned instead.
 * GetProgress turns a stored last position into a fraction from 0 to 1. RouteVideoData fixes four
 * quality tiers, and the streaming set leaves out the highest one.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Category;
using Sydenor.Backend.Challenge;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.Backend.Route.Info
{
    [Serializable]
    public class RouteInfoData : CategoryItemDataBase, IChallengeSegmentData
    {
        /// <summary>
        /// Zero means unset, which makes LapLength and LapUpclimb fall back to Length and Upclimb.
        /// </summary>
        private double lapLength;
        private double lapUpclimb;

        public string Name;
        public string CountryCode;
        public string VideoScreen;
        public string Profile;
        public int Version;
        public int Rating;
        public int RatingCount;
        public double Length;
        public int Upclimb;
        public double MaxSlope;
        public double AvgSlope;
        public bool IsFavourite;
        public string ARFileUrl;
        public List<RouteVideoData> Videos;
        [ObsoleteRunningMode] public bool SuitableForRunning;
        [ObsoleteRunningMode] public bool SuitableForCycling;
        public bool IsMultiLap;
        public int LiveSegmentsCount;
        public int EstimatedTime;
        public int OnlineUsers;
        public int CoinsForCompletion;

        public bool HasVideo => Videos != null && Videos.Count > 0;
        public bool IsAr => !string.IsNullOrEmpty(ARFileUrl);
        /// <summary>
        /// For example, with lapLength 0 and Length 5000 this returns 5000, and after
        /// SetLapLength(2500) it returns 2500. Setting 0 again restores the fallback.
        /// </summary>
        public double LapLength => (lapLength == 0) ? Length : lapLength;
        public double LapUpclimb => (lapUpclimb == 0) ? Upclimb : lapUpclimb;

        public void SetLapLength(double lapLength)
        {
            this.lapLength = lapLength;
        }

        public void SetLapUpclimb(double lapUpclimb)
        {
            this.lapUpclimb = lapUpclimb;
        }
    }

    public static class RouteInfoExtensions
    {
        /// <summary>
        /// routeLastPositions is read without a null check, so it must be non-null.
        /// </summary>
        public static float GetProgress(this RouteInfoData me, Dictionary<int, double> routeLastPositions)
        {
            if (routeLastPositions.ContainsKey(me.Id))
            {
                // For example, position 3000 on a Length of 12000 gives 0.25. Positions beyond the
                // length clamp to 1, and a zero Length with a positive position yields infinity,
                // which also clamps to 1.
                return Mathf.Clamp01((float)(routeLastPositions[me.Id] / me.Length));
            }

            // Routes with no stored position report zero progress.
            return 0;
        }
    }

    public class RoutesInfoRefreshedMessage
    {
        public int CategoryId { get; }
        public IReadOnlyList<RouteInfoData> RoutesInfo { get; }

        public RoutesInfoRefreshedMessage(int categoryId, IReadOnlyList<RouteInfoData> routesInfo)
        {
            CategoryId = categoryId;
            RoutesInfo = routesInfo;
        }
    }

    public class RouteVideoData
    {
        public const int MobileQuality = 540;
        public const int DesktopQuality = 720;
        public const int HdQuality = 1080;
        public const int QhdQuality = 1440;

        public bool IsOFlow;
        public int Quality;
        public string Url;
        public long Size;

        /// <summary>
        /// Returns a new array on every call, so a caller can change it without affecting others.
        /// </summary>
        public static int[] AllQualitites()
        {
            return new[] { MobileQuality, DesktopQuality, HdQuality, QhdQuality };
        }

        /// <summary>
        /// Same as AllQualitites but without QhdQuality.
        /// </summary>
        public static int[] StreamingQualities()
        {
            return new[] { MobileQuality, DesktopQuality, HdQuality };
        }
    }
}
