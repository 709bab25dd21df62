/*
 * Three enums for event lists: sort direction, sort key and list filter.
 */
namespace Sydenor.UI.Dashboard.Event
{
    public enum EventOrder
    {
        Ascending,
        Descending
    }

    public enum EventOrderType
    {
        StartTime,
        RaceLength
    }

    public enum EventsListFilter
    {
        Current,
        My,
        Upcoming
    }
}
