/*
 * Builds the API event filter for a dashboard list tab. The tab type picks a status, the My tab
 * also asks for events the user is involved in that are not finished, and every filter asks for
 * cycling-suitable events with a limit of DefaultLimit.
 */
using Sydenor.Backend.Event;

namespace Sydenor.UI.Dashboard.Event
{
    public static class ApiOnlineRaceStatusHelper
    {
        public const int DefaultLimit = 100;

        public static ApiEventFilter CreateFilterFor(EventsListFilter filterType, bool exclusiveFirst = false)
        {
            var filter = new ApiEventFilter(DefaultLimit)
            {
                Status = RaceListFilterToRaceStatus(filterType),
                ExclusiveFirst = exclusiveFirst
            };
            if (filterType == EventsListFilter.My)
            {
                filter.UserInvolved = true;
                filter.Finished = false;
            }
            filter.SuitableForCycling = true;
            return filter;
        }

        /// <summary>
        /// Current maps to Active and Upcoming maps to Planned. My and any other value yield null,
        /// which leaves the filter without a status constraint.
        /// </summary>
        public static ApiEventStatus? RaceListFilterToRaceStatus(EventsListFilter filterType)
        {
            switch (filterType)
            {
                case EventsListFilter.Current:
                    return ApiEventStatus.Active;
                case EventsListFilter.My:
                    return null;
                case EventsListFilter.Upcoming:
                    return ApiEventStatus.Planned;
                default:
                    return null;
            }
        }
    }
}
