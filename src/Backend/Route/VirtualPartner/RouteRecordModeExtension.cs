/*
 * Maps the server's mode strings to RouteRecordMode regardless of case. Null or any other string
 * gives Unspecified, so "TimeTrial" gives TimeTrial and "race" gives Unspecified.
 */
namespace Sydenor.Backend.Route.VirtualPartner
{
    public static class RouteRecordModeExtension
    {
        public const string TimeTrialStringValue = "timetrial";
        public const string NormalTrialStringValue = "normal";

        public static RouteRecordMode ParseFromString(string value)
        {
            switch (value?.ToLower())
            {
                case TimeTrialStringValue: 
                    return RouteRecordMode.TimeTrial;
                case NormalTrialStringValue: 
                    return RouteRecordMode.Normal;
                default: 
                    return RouteRecordMode.Unspecified;
            }
        }
    }
}
