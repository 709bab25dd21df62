/*
 * Turns decoded JSON dictionaries from the event endpoints into EventData, GroupRideData and
 * EventRiderData. ParseEvent reads the fields shared by all events. The list parser and both
 * detail parsers reuse it, and the detail parsers then add racers and, for group rides, mode,
 * leader and magnet-spline data. Small switch helpers map string codes to enums. The status
 * helpers fall back to Unknown, but an unexpected event type or group-ride mode throws
 * ArgumentOutOfRangeException, which aborts parsing of the whole object.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Event
{
    public static class EventDataFactory
    {
        /// <summary>
        /// Each array element is parsed with ParseEvent through JsonConvertor.ParseList.
        /// </summary>
        public static List<EventData> ParseEvents(IList<object> jsonArray)
        {
            return JsonConvertor.ParseList(jsonArray, ParseEvent);
        }

        /// <summary>
        /// Reads the event fields shared by list and detail responses and leaves Racers unset. Keys
        /// do not always match property names: "devicefilter" fills SmartTrainersOnly, and
        /// "registeredusers" fills RacerIds as plain ints.
        /// </summary>
        private static EventData ParseEvent(IDictionary<string, object> json)
        {
            // The "type" value has no fallback, so a missing or unknown type makes ParseEventType
            // throw. A missing late-start value falls back to
            // EventData.DefaultAllowedLateStartSecond, and the force ids stay null when absent.
            return new EventData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                Name = JsonConvertor.GetString(json, "name"),
                Status = ParseEventStatus(JsonConvertor.GetString(json, "status")),
                RouteId = JsonConvertor.GetInt(json, "routeid"),
                RouteProfileUrl = JsonConvertor.GetString(json, "routeprofile"),
                Distance = JsonConvertor.GetDouble(json, "distance"),
                StartTimeUtc = JsonConvertor.GetDateTimeUtc(json, "starttime"),
                OwnerName = JsonConvertor.GetString(json, "owner"),
                OwnerAvatarUrl = JsonConvertor.GetString(json, "owneravatar"),
                Capacity = JsonConvertor.GetInt(json, "capacity"),
                SmartTrainersOnly = JsonConvertor.GetBool(json, "devicefilter"),
                PasswordRequired = JsonConvertor.GetBool(json, "passwordrequired"),
                IsExclusive = JsonConvertor.GetBool(json, "isexclusive"),
                IsMultiLap = JsonConvertor.GetBool(json, "multilap"),
                Laps = JsonConvertor.GetInt(json, "lapscount"),
                Drafting = JsonConvertor.GetBool(json, "isdrafting"),
                RacerIds = JsonConvertor.ParseList<object, int>(JsonConvertor.GetJsonArray(json, "registeredusers"), JsonConvertor.ParseInt),
                AllowedLateStartSeconds = JsonConvertor.GetInt(json, "latestartseconds", EventData.DefaultAllowedLateStartSecond),
                FreeAccess = JsonConvertor.GetBool(json, "isfree"),
                ExternalRegistrationUrl = JsonConvertor.GetString(json, "externalregistrationurl"),

                SuitableForCycling = JsonConvertor.GetBool(json, "suitableforcycling"),
                SuitableForRunning = JsonConvertor.GetBool(json, "suitableforrunning"),
                
                Type = ParseEventType(JsonConvertor.GetString(json, "type")),
                
                ForceJerseyId = JsonConvertor.GetIntNullable(json, "forcejerseyid"),
                ForcePresetMaleId = JsonConvertor.GetIntNullable(json, "forcepresetmaleid"),
                ForcePresetFemaleId = JsonConvertor.GetIntNullable(json, "forcepresetfemaleid"),
                
            };
        }

        /// <summary>
        /// The event sits under "onlinerace", while "racers" is a sibling array at the top level,
        /// so both are read from the outer object.
        /// </summary>
        public static EventData ParseOnlineRaceDetail(IDictionary<string, object> json)
        {
            EventData result = ParseEvent(JsonConvertor.GetJsonObject(json, "onlinerace"));
            result.Racers = JsonConvertor.ParseList(JsonConvertor.GetJsonArray(json, "racers"), ParseOnlineRaceRiderData);
            return result;
        }

        /// <summary>
        /// The shared event fields and the group-ride extras both come from the "event" object, but
        /// the "participants" array comes from the top level and is stored in Racers.
        /// </summary>
        public static GroupRideData ParseGroupRideDetail(IDictionary<string, object> json)
        {
            IDictionary<string, object> eventParentObj = JsonConvertor.GetJsonObject(json, "event");
            // A missing "teleportgap" falls back to 60, and an unrecognised "mode" throws from
            // ParseGroupRideMode.
            return new GroupRideData(ParseEvent(eventParentObj))
            {
                DistanceMeters = JsonConvertor.GetInt(eventParentObj, "distancemeters"),
                DurationSeconds = JsonConvertor.GetInt(eventParentObj, "durationseconds"),
                Mode = ParseGroupRideMode(JsonConvertor.GetString(eventParentObj, "mode")),
                Racers = JsonConvertor.ParseList(JsonConvertor.GetJsonArray(json, "participants"),ParseOnlineRaceRiderData),
                LeaderId = JsonConvertor.GetInt(eventParentObj, "leader_id"),
                MagnetModeSpline = JsonConvertor.ParseList(JsonConvertor.GetJsonArray(eventParentObj, "magnetspline"), ParseSplineData),
                MagnetModeTeleportGap = JsonConvertor.GetDouble(eventParentObj, "teleportgap", 60),
                VirtualGroupRideLeaderUrl = JsonConvertor.GetString(eventParentObj, "virtualleadertimeseriesurl")
            };
        }

        /// <summary>
        /// Each spline point is an object with "x" and "y" numbers, kept in order as key/value
        /// pairs; for example {x: 10, y: 2.5} becomes (10, 2.5).
        /// </summary>
        private static KeyValuePair<double, double> ParseSplineData(IDictionary<string, object> splineData)
        {
            return new KeyValuePair<double, double>(JsonConvertor.GetDouble(splineData, "x"),
                                                    JsonConvertor.GetDouble(splineData, "y"));
        }

        /// <summary>
        /// Used for both online-race racers and group-ride participants. Missing skin and jersey
        /// colours fall back to the same hex colour string, and gender parsing is delegated to
        /// UserDataFactory.
        /// </summary>
        private static EventRiderData ParseOnlineRaceRiderData(IDictionary<string, object> json)
        {
            return new EventRiderData
            {
                UserId = JsonConvertor.GetInt(json, "userid"),
                FirebaseUid = JsonConvertor.GetString(json, "firebase_uid"),
                Name = JsonConvertor.GetString(json, "username"),
                FirstName = JsonConvertor.GetString(json, "firstname"),
                LastName = JsonConvertor.GetString(json, "lastname"),
                TeamName = JsonConvertor.GetString(json, "team"),
                AvatarUrl = JsonConvertor.GetString(json, "avatar"),
                Status = ParseEventRiderStatus(JsonConvertor.GetString(json, "status")),
                CountryCode = JsonConvertor.GetString(json, "countrycode"),
                Distance = JsonConvertor.GetDouble(json, "distance"),
                Ftp = JsonConvertor.GetInt(json, "ftp"),
                Age = JsonConvertor.GetInt(json, "age"),
                Gender = UserDataFactory.ParseGender(JsonConvertor.GetString(json, "gender")),
                SkinColor = JsonConvertor.GetString(json, "skincolor") ?? "E0AB69",
                JerseyColor = JsonConvertor.GetString(json, "jersey_color") ?? "E0AB69",
                JerseyId = JsonConvertor.GetInt(json, "jersey_id"),   
            };
        }

        /// <summary>
        /// Both "unknown" and any unrecognised or null string give Unknown.
        /// </summary>
        private static InstantRideDifficulty ParseInstantGroupRideType(string instantGroupRideType)
        {
            switch (instantGroupRideType)
            {
                case "easy":
                    return InstantRideDifficulty.Easy;
                case "medium":
                    return InstantRideDifficulty.Medium;
                case "hard":
                    return InstantRideDifficulty.Hard;
                case "unknown":
                    return InstantRideDifficulty.Unknown;
                default:
                    return InstantRideDifficulty.Unknown;
            }
        }

        /// <summary>
        /// Only "reality" and "magnet" are accepted. Anything else, including null, throws with the
        /// received value in the message.
        /// </summary>
        private static GroupRideMode ParseGroupRideMode(string strMode)
        {
            switch (strMode)
            {
                case "reality":
                    return GroupRideMode.Reality;
                case "magnet":
                    return GroupRideMode.Magnet;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected event mode: " + strMode);
            }
        }

        /// <summary>
        /// Equally strict: only "race" and "groupride" are valid, and anything else throws.
        /// </summary>
        private static EventType ParseEventType(string strType)
        {
            switch (strType)
            {
                case "race":
                    return EventType.Race;
                case "groupride":
                    return EventType.GroupRide;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected event type: " + strType);
            }
        }

        /// <summary>
        /// Unlike the type parser, this never throws; any other string, such as "active" or null,
        /// yields Unknown.
        /// </summary>
        private static EventStatus ParseEventStatus(string strStatus)
        {
            switch (strStatus)
            {
                case "planned":
                    return EventStatus.Planned;
                case "entering":
                    return EventStatus.Entering;
                case "running":
                    return EventStatus.Running;
                case "finished":
                    return EventStatus.Finished;
                default:
                    return EventStatus.Unknown;
            }
        }

        /// <summary>
        /// An unrecognised or missing rider status maps to Unknown rather than throwing, so one odd
        /// rider does not fail the whole detail parse.
        /// </summary>
        private static EventRiderStatus ParseEventRiderStatus(string strStatus)
        {
            switch (strStatus)
            {
                case "registered":
                    return EventRiderStatus.Registered;
                case "waiting":
                    return EventRiderStatus.Waiting;
                case "running":
                    return EventRiderStatus.Running;
                case "finished":
                    return EventRiderStatus.Finished;
                case "dnf":
                    return EventRiderStatus.Dnf;
                case "dns":
                    return EventRiderStatus.Dns;
                default:
                    return EventRiderStatus.Unknown;
            }
        }
    }
}
