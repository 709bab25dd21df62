/*
 * Holds one multiplayer event as parsed from the API, plus extension helpers that answer
 * registration and sport questions about it. EventDataFactory fills the shared fields for list
 * results and also sets Racers when parsing detail responses.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Event
{
    public class EventData
    {
        /// <summary>
        /// Used as the late-start window, 1800 seconds or 30 minutes, when the response has no
        /// "latestartseconds" value.
        /// </summary>
        public const int DefaultAllowedLateStartSecond = 1800;

        public int Id { get; set; }

        public string Name { get; set; }

        public EventStatus Status { get; set; }

        public int RouteId { get; set; }

        public string RouteProfileUrl { get; set; }

        public double Distance { get; set; }

        public DateTime StartTimeUtc { get; set; }

        public string OwnerName { get; set; }

        public string OwnerAvatarUrl { get; set; }

        public int Capacity { get; set; }

        public bool SmartTrainersOnly { get; set; }

        public bool PasswordRequired { get; set; }

        public bool IsExclusive { get; set; }

        public bool Drafting { get; set; }

        public int Laps { get; set; }

        public List<int> RacerIds { get; set; }

        public int AllowedLateStartSeconds { get; set; }

        public bool FreeAccess { get; set; }

        public string ExternalRegistrationUrl { get; set; }

        public bool SuitableForRunning { get; set; }

        public bool SuitableForCycling { get; set; }

        public List<EventRiderData> Racers { get; set; }
        
        public bool IsMultiLap { get; set; }
        
        public EventType Type { get; set; }
        
        public int? ForceJerseyId { get; set; }

        public int? ForcePresetMaleId { get; set; }

        public int? ForcePresetFemaleId { get; set; }
    }

    public static class EventDataExtension
    {
        /// <summary>
        /// Checks the plain id list read from "registeredusers", not Racers, so it also works on
        /// list results. RacerIds must be set.
        /// </summary>
        public static bool IsUserRegistered(this EventData thiz, int userId)
        {
            return thiz.RacerIds.Contains(userId);
        }

        public static bool IsInAppRegistrationPossible(this EventData thiz)
        {
            return !thiz.IsExternal();
        }

        /// <summary>
        /// Null-safe: a null event, or a missing or empty URL, counts as not external.
        /// </summary>
        public static bool IsExternal(this EventData thiz)
        {
            return !string.IsNullOrEmpty(thiz?.ExternalRegistrationUrl);
        }

        /// <summary>
        /// False only for a run-only event. Cycling false with running true gives false, while
        /// neither flag set gives true.
        /// </summary>
        public static bool FilterOnlyCyclingSport(this EventData thiz)
        {
            return  thiz.SuitableForCycling ||
                   !thiz.SuitableForRunning;
        }
    }
}
