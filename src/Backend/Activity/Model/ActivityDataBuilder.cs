/*
 * Builds an ActivityData record through a fluent builder. It can start empty, from a given object,
 * or from the session basics. Every setter changes the one held instance and returns the builder,
 * so calls chain. Build hands back that same instance, so setter calls made after Build still
 * change the returned object. Setters that get empty, null or out-of-range input usually leave the
 * field as it was. ActivityDataBuilderUtils turns user, pause, lap, device and live segment
 * objects into their serializable records, rounding times to three decimals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Career;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Security;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Activity.Model
{
    public class ActivityDataBuilder
    {
        /// <summary>
        /// The single object that all setters mutate and Build returns.
        /// </summary>
        private readonly ActivityData activity;

        public ActivityDataBuilder()
        {
            activity = new ActivityData();
        }

        /// <summary>
        /// Wraps the caller's object itself, so setters change it in place.
        /// </summary>
        public ActivityDataBuilder(ActivityData prebuilt)
        {
            activity = prebuilt;
        }

        public ActivityDataBuilder(
            Guid sessionId,
            DateTime startUtc,
            UserData user,
            double careerFtp,
            string deviceId,
            double elapsedTime,
            double movingTime,
            double distance)
        {
            // Each call makes a new LocalId. HourOffset keeps only the hours part of the local UTC
            // offset at the start time, e.g. +5:30 gives 5 and -3:30 gives -3.
            activity = new ActivityData
            {
                ApplicationVersion = Settings.AppConfig.Version,
                LocalId = Guid.NewGuid(),
                SessionId = sessionId,
                StartTimeUtc = startUtc,
                HourOffset = TimeZoneInfo.Local.GetUtcOffset(startUtc).Hours,
                User = ActivityDataBuilderUtils.FillActivityUserData(user, careerFtp, deviceId),
                ElapsedTimeInSeconds = elapsedTime,
                MovingTimeInSeconds = movingTime,
                TraveledDistanceInMetres = distance
            };
        }

        public ActivityData Build()
        {
            return activity;
        }

        public ActivityDataBuilder SetApplicationVersion(string applicationVersion)
        {
            activity.ApplicationVersion = applicationVersion;
            return this;
        }

        public ActivityDataBuilder SetDistance(double distance)
        {
            activity.TraveledDistanceInMetres = distance;
            return this;
        }

        public ActivityDataBuilder SetTitle(string title)
        {
            // A null or empty title keeps the current Title.
            if (!string.IsNullOrEmpty(title)) {
                activity.Title = title;
            }

            return this;
        }

        public ActivityDataBuilder SetRouteId(int id)
        {
            activity.RouteId = id;
            return this;
        }

        public ActivityDataBuilder SetWorkoutId(int id)
        {
            activity.WorkoutId = id;
            return this;
        }

        public ActivityDataBuilder SetEventId(int id)
        {
            activity.EventId = id;
            return this;
        }

        public ActivityDataBuilder SetInstantRideId(int id)
        {
            activity.InstantRideId = id;
            return this;
        }

        public ActivityDataBuilder SetRaceTime(double time)
        {
            activity.RaceTime = time;
            return this;
        }

        public ActivityDataBuilder SetActivityPhase(ActivityPhase phase)
        {
            activity.ActivityPhase = phase;
            return this;
        }

        public ActivityDataBuilder SetActivityType(ActivityTrainingType type)
        {
            activity.ActivityType = type;
            return this;
        }

        public ActivityDataBuilder SetDrafting(bool drafting)
        {
            activity.Drafting = drafting;
            return this;
        }

        public ActivityDataBuilder SetElevationGain(double metres)
        {
            // Negative values are ignored and the previous elevation stays.
            if (metres >= 0)
            {
                activity.ElevationGainInMetres = metres;
            }
            return this;
        }

        public ActivityDataBuilder SetRealityLevelModified(bool value)
        {
            activity.RealityLevelModified = value;
            return this;
        }

        public ActivityDataBuilder SetRouteDistanceModified(bool value)
        {
            activity.RouteDistanceModified = value;
            return this;
        }

        public ActivityDataBuilder SetTimeSeries(Dictionary<SydenorAttribute, ActivityValuesBuffer> dict)
        {
            // An empty dictionary leaves Timeseries as it was.
            if (dict.Count == 0) 
            {
                return this;
            }

            // Keys become the attribute's integer value as text, e.g. attribute 3 gives "3". Each
            // buffer's samples are copied into a list. GetTimeSeriesDictionary reverses this
            // mapping.
            activity.Timeseries = dict.ToDictionary(
                pair => ((int) pair.Key).ToString(), 
                pair => pair.Value.Samples.ToList());
            return this;
        }

        public ActivityDataBuilder SetPauses(List<Pause> pauses)
        {
            // With no pauses, Pauses keeps its current value.
            if (pauses.Count == 0) 
            {
                return this;
            }

            activity.Pauses = pauses.Select(
                pause => ActivityDataBuilderUtils.FillActivityPauseData(pause))
                .ToList();
            return this;
        }

        public ActivityDataBuilder SetLaps(List<Lap> laps)
        {
            // With no laps, Laps keeps its current value.
            if (laps.Count == 0) 
            {
                return this;
            }

            activity.Laps = laps.Select(
                lap => ActivityDataBuilderUtils.FillActivityLapData(lap))
                .ToList();
            return this;
        }

        public ActivityDataBuilder SetSensors(BaseDeviceSet deviceSet)
        {
            // A missing set or one with no source devices leaves SensorsData unchanged.
            if (deviceSet == null || !deviceSet.SourceDevices.Any()) 
            {
                return this;
            }

            List<SensorData> sensors = deviceSet.SourceDevices
                .Select(ActivityDataBuilderUtils.FillSensorData)
                .ToList();

            var sources = new SourcesData();
            // Role sources are filled only for a bike device set. Any other set gets a SourcesData
            // whose lists all stay null. Within a bike set, a missing source gives a null list
            // through ?..
            if (deviceSet is BikeDeviceSet bikeDevices) {
                sources.Cadence = bikeDevices.CadenceSource?.SourceDevices.Select(x => x.Address).ToList();
                sources.Resistance = bikeDevices.ResistanceController?.SourceDevices.Select(x => x.Address).ToList();
                sources.HeartRate = bikeDevices.HeartRateSource?.SourceDevices.Select(x => x.Address).ToList();
                sources.Power = bikeDevices.PowerSource?.SourceDevices.Select(x => x.Address).ToList();
            }

            activity.SensorsData = new ActivitySensorsData
            {
                Sensors = sensors,
                Sources = sources
            };

            return this;
        }

        public ActivityDataBuilder SetCareerInfo(
            double careerPoints,
            double ftp,
            DateTime startTimeUtc,
            double distanceInMetres)
        {
            // The start time as a Unix timestamp feeds the checksum.
            long ts = DateTimeUtils.ToUnixTimestamp(startTimeUtc);
            // Points are rounded with the same helper for both the stored value and the checksum
            // input, so the checksum matches the stored points.
            activity.CareerInfo = new ActivityCareerInfoData
            {
                CareerPoints = CareerHelper.RoundCareerPoints(careerPoints),
                CareerFtp = ftp,
                CareerPointsChecksum = CareerPointsSecurity.CalculateChecksum(
                    ts,
                    CareerHelper.RoundCareerPoints(careerPoints),
                    distanceInMetres)
            };
            return this;
        }

        public ActivityDataBuilder SetEstimatedTime(int estimatedTime)
        {
            activity.EstimatedTimeInSeconds = estimatedTime;
            return this;
        }

        public ActivityDataBuilder SetRouteCompletionPercentage(double rcp)
        {
            // Caps the ratio at 1.0, e.g. 1.2 is stored as 1.0. Values below zero pass through
            // unchanged.
            if (rcp > 1.0)
                rcp = 1.0;
            activity.RouteCompletionPercentage = rcp;
            return this;
        }

        public ActivityDataBuilder SetPowerSavingPercentage(double psp)
        {
            activity.PowerSavingPercentage = psp;
            return this;
        }

        public ActivityDataBuilder SetInvalidLiveSegmentPasses(IList<UI.Training.LiveSegment.LiveSegmentPass> passes)
        {
            if (passes == null)
            {
                return this;
            }

            // Keeps only passes that are both invalid and completed. An incomplete invalid pass is
            // left out.
            var invalidPasses = passes.Where(x => x.IsInvalid && x.IsCompleted);
            activity.InvalidLiveSegmentPasses =
                invalidPasses.Select(x => ActivityDataBuilderUtils.FillActivityInvalidLiveSegmentPassData(x))
                    .ToList();

            return this;
        }
    }

    /// <summary>
    /// Stateless mappers from domain objects to the serializable activity records.
    /// </summary>
    public static class ActivityDataBuilderUtils
    {
        public static ActivityUserData FillActivityUserData(UserData user, double careerFtp, string deviceId)
        {
            // Zones store only each zone's Value, in the user's zone order.
            return new ActivityUserData
            {
                UserId = user.Id,
                Ftp = user.Ftp,
                CareerFtp = careerFtp,
                Weight = user.Weight,
                Zones = new ZonesData
                {
                    HrZones = user.HrZones.Select(zone => zone.Value).ToList(),
                    PwrZones = user.PowerZones.Select(zone => zone.Value).ToList()
                },
                DeviceId = deviceId
            };
        }

        public static ActivityPauseData FillActivityPauseData(Pause pause)
        {
            return new ActivityPauseData
            {
                StartOffsetMovingTimeInSeconds = pause.StartOffsetMovingTime,
                StartOffsetElapsedTimeInSeconds = pause.StartOffsetElapsedTime,
                DurationInSeconds = pause.Duration
            };
        }

        public static ActivityLapData FillActivityLapData(Lap lap)
        {
            // Offsets and durations are rounded to three decimals, and durations are end minus
            // start. E.g. a moving start of 12.3456 and end of 72.3456 give a start of 12.346 and
            // a duration of 60.0. Distances are not rounded.
            return new ActivityLapData
            {
                StartOffsetMovingTimeInSeconds = Math.Round(lap.StartOffsetMovingTime, 3),
                StartOffsetElapsedTimeInSeconds = Math.Round(lap.StartOffsetElapsedTime, 3),
                StartDistanceInMetres = lap.StartDistance,
                MovingTimeInSeconds = Math.Round(lap.EndOffsetMovingTime - lap.StartOffsetMovingTime, 3),
                ElapsedTimeInSeconds = Math.Round(lap.EndOffsetElapsedTime - lap.StartOffsetElapsedTime, 3),
                TraveledDistanceInMetres = lap.EndDistance - lap.StartDistance
            };
        }

        public static SensorData FillSensorData(Backend.Device.BaseDevice device)
        {
            var entry = new SensorData
            {
                Id = device.DeviceInfo.Address,
                DeviceName = device.Name
            };
            entry.Attributes = device.SupportedAttributes.Select(x => (int) x).ToArray();
            entry.Protocol = device.DeviceInfo.Interface.ToString();
            // True when the device's supported source types include the CyclingControllable flag.
            entry.IsTrainer = device.DeviceInfo.SupportedSourceTypes.HasFlag(
                UI.Device.DeviceSourceType.CyclingControllable);
            // An unknown battery level is stored as -1.
            entry.Battery = device.DeviceHwData.Battery ?? -1;
            entry.Manufacturer = device.DeviceInfo.Manufacturer;
            entry.Model = device.DeviceHwData.Model;
            entry.Serial = device.DeviceHwData.Serial;
            entry.HwRevision = device.DeviceHwData.HwRevision;
            entry.SwRevision = device.DeviceHwData.SwRevision;
            entry.Location = device.DeviceHwData.Location;
            return entry;
        }

        public static ActivityInvalidLiveSegmentPassData FillActivityInvalidLiveSegmentPassData(
            UI.Training.LiveSegment.LiveSegmentPass pass)
        {
            // Training times are rounded to three decimals, matching the lap records.
            return new ActivityInvalidLiveSegmentPassData
            {
                SegmentId = pass.SegmentId,
                StartTime = Math.Round(pass.StartTrainingTime, 3),
                FinishTime = Math.Round(pass.FinishTrainingTime, 3)
            };
        }
    }
}
