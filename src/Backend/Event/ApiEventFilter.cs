/*
 * Collects optional event-list query options and turns them into the string parameters of a list
 * request. Only the limit is required; every other property is sent only when it holds a value,
 * with booleans as "1" or "0" and enums as lowercase API words.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Utils;

namespace Sydenor.Backend.Event
{
    public class ApiEventFilter
    {
        public ApiEventFilter(int limit)
        {
            Limit = limit;
        }

        public int Limit { get; }

        public ApiEventStatus? Status { get; set; }

        [Obsolete]
        public bool? SuitableForRunning { get; set; }

        [Obsolete]
        public bool? SuitableForCycling { get; set; }

        public bool? UserInvolved { get; set; }

        public bool? Finished { get; set; }

        public bool? ExclusiveFirst { get; set; }

        public EventType? Type { get; set; }

        public bool? IsExclusive { get; set; }

        public DateTime? DateFrom { get; set; }

        /// <summary>
        /// Builds a new dictionary on each call. The limit always goes in, and each nullable option
        /// adds its key only when it is set, so unset options are left to the server's defaults.
        /// </summary>
        public Dictionary<string, string> ToParamDict()
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();

            paramDict.Add("limit", Limit.ToString());

            // The IsDefined check stops an integer cast outside the enum from reaching
            // ToApiRaceStatus, whose default branch would return null.
            if (Status.HasValue && EnumUtils<ApiEventStatus>.IsDefined(Status.Value))
                paramDict["status"] = ToApiRaceStatus(Status.Value);

            if (SuitableForCycling.HasValue)
                paramDict["suitableforcycling"] = BoolToApiStr(SuitableForCycling.Value);

            if (SuitableForRunning.HasValue)
                 paramDict["suitableforrunning"] = BoolToApiStr(SuitableForRunning.Value);

            if (UserInvolved.HasValue)
                paramDict["userinvolved"] = BoolToApiStr(UserInvolved.Value);

            if (Finished.HasValue)
                paramDict["finished"] = BoolToApiStr(Finished.Value);

            if (IsExclusive.HasValue)
                paramDict["isexclusive"] = BoolToApiStr(IsExclusive.Value);

            if (DateFrom.HasValue)
                paramDict["datefrom"] = DateFrom.Value.ToString("yyyy-MM-dd HH:mm:ss");

            if (Type.HasValue)
            {
                // Race and GroupRide map to their API words; any other member falls back to its
                // enum name in lowercase.
                paramDict["type"] = Type switch
                {
                    EventType.Race => "race",
                    EventType.GroupRide => "groupride",
                    _ => Type.ToString().ToLower()
                };
            }

            if( ExclusiveFirst.HasValue)
                paramDict["exclusivefirst"] = BoolToApiStr(ExclusiveFirst.Value);

            return paramDict;
        }

        public static string ToApiRaceStatus(ApiEventStatus status)
        {
            switch (status)
            {
                case ApiEventStatus.Active:
                    return "active";
                case ApiEventStatus.Entering:
                    return "entering";
                case ApiEventStatus.Finished:
                    return "finished";
                case ApiEventStatus.Running:
                    return "running";
                case ApiEventStatus.Planned:
                    return "planned";
                default:
                    return null;
            }
        }

        public static string BoolToApiStr(bool value)
        {
            return value ? "1" : "0";
        }
    }
}
