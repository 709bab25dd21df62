/*
 * Maps one received live segment record into the app's LiveSegmentItem model: Convert copies the
 * plain fields and hands GPS endpoints, efforts and profile points to private helpers. Points
 * arrive as a columnar table, a Fields name array plus one numeric row per point, and are decoded
 * column by column and sorted by distance. Efforts are converted and sorted fastest first. The
 * helpers share no state, so their calls can run in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Common.Model;
using Sydenor.Backend.LiveSegment.Model;

namespace Sydenor.Backend.LiveSegment.Api.Model
{
    public static class LiveSegmentConvertor
    {
        /// <summary>
        /// Effort type strings are compared after trimming and lowercasing, so these constants must
        /// stay lowercase to match.
        /// </summary>
        public const string KomEffortTypeValue = "kom";
        public const string QomEffortTypeValue = "qom";
        public const string PrEffortTypeValue = "pr";

        /// <summary>
        /// Column names looked up in the Fields array of point data; a column whose name is not one
        /// of these four is skipped.
        /// </summary>
        public const string DistanceMetersFieldName = "distanceMeters";
        public const string PrTimeSecondsFieldName = "prTimeSeconds";
        public const string KomTimeSecondsFieldName = "komTimeSeconds";
        public const string QomTimeSecondsFieldName = "qomTimeSeconds";

        public static LiveSegmentItem Convert(LiveSegmentItemData dataItem)
        {
            return new LiveSegmentItem
            {
                SegmentId = dataItem.SegmentId,
                Name = dataItem.Name,
                Length = dataItem.Distance,
                Ascent = dataItem.Ascent,
                AverageGrade = dataItem.AverageGrade,
                Start = ConvertGpsLocation(dataItem.StartGpsLocation),
                End = ConvertGpsLocation(dataItem.EndGpsLocation),
                Efforts = ConvertEfforts(dataItem.Efforts),
                Points = ConvertPoints(dataItem.Points)
            };
        }

        private static List<LiveSegmentPoint> ConvertPoints(LiveSegmentPointItemData points)
        {
            if (points == null)
            {
                // A missing point table gives an empty list rather than null.
                return new List<LiveSegmentPoint>();
            }

            // Order it!!!
            return points.Values.Select(pointsValue => ConvertPoint(pointsValue, points.Fields)).OrderBy(i => i.DistanceMeter).ToList();
        }

        /// <summary>
        /// Position i of itemPointsFields names the meaning of pointsValue[i], so a row must hold
        /// at least as many values as there are field names. For fields
        /// ["distanceMeters","prTimeSeconds"] and row [120.5, 34], the point gets DistanceMeter
        /// 120.5 and PrTime 34 s, while KomTime and QomTime stay TimeSpan.Zero.
        /// </summary>
        private static LiveSegmentPoint ConvertPoint(double[] pointsValue, string[] itemPointsFields)
        {
            var result = new LiveSegmentPoint();
            for (int i = 0; i < itemPointsFields.Length; i++)
            {
                switch (itemPointsFields[i])
                {
                    case DistanceMetersFieldName:
                        result.DistanceMeter = pointsValue[i];
                        break;
                    case PrTimeSecondsFieldName:
                        result.PrTime = TimeSpan.FromSeconds(pointsValue[i]);
                        break;
                    case KomTimeSecondsFieldName:
                        result.KomTime = TimeSpan.FromSeconds(pointsValue[i]);
                        break;
                    case QomTimeSecondsFieldName:
                        result.QomTime = TimeSpan.FromSeconds(pointsValue[i]);
                        break;
                }
            }

            return result;
        }

        private static List<LiveSegmentEffort> ConvertEfforts(List<LiveSegmentEffortItemData> itemEfforts)
        {
            if (itemEfforts == null)
            {
                // Unlike the point list, a null effort list stays null and replaces the empty list
                // the LiveSegmentItem constructor created.
                return null;
            }

            var result = itemEfforts.Select(i => new LiveSegmentEffort
            {
                Time = TimeSpan.FromSeconds(i.TimeSeconds),
                Date = i.Date,
                Name = i.UserName,
                Type = ConvertEffortType(i.Type)
            });
            // Ascending Time puts the shortest effort first.
            return result.OrderBy(e => e.Time).ToList();
        }

        private static EffortType ConvertEffortType(string typeValue)
        {
            // Null, empty or whitespace-only input becomes empty here and yields Unknown; " KOM "
            // becomes "kom" and maps to Kom.
            var typeConverted = typeValue?.Trim().ToLower();
            if (string.IsNullOrEmpty(typeConverted))
            {
                return EffortType.Unknown;
            }

            switch (typeConverted)
            {
                case KomEffortTypeValue:
                    return EffortType.Kom;
                case QomEffortTypeValue:
                    return EffortType.Qom;
                case PrEffortTypeValue:
                    return EffortType.Pr;
                default:
                    return EffortType.Unknown;
            }
        }
        
        /// <summary>
        /// Index 0 is read as latitude and index 1 as longitude, and any further entries are
        /// ignored. Null or fewer than two values give null, which
        /// LiveSegmentManager.ValidateSegment then uses to drop the whole segment.
        /// </summary>
        public static GpsLocation ConvertGpsLocation(double[] gpsLocation)
        {
            if (gpsLocation == null || gpsLocation.Length < 2)
            {
                return null;
            }
            return new GpsLocation { Latitude = gpsLocation[0], Longitude = gpsLocation[1] };
        }
    }
}
