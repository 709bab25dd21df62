/*
 * Remote Config names used for A/B testing: the environment id passed to fetches, group labels,
 * and the key names read from the fetched config.
 */
namespace Sydenor.RemoteConfig
{
    public static class ABTestingConstants
    {
        private static class Environments
        {
            public const string Production = "YOUR_PRODUCTION_ENVIRONMENT_ID";
            public const string Development = "YOUR_DEVELOPMENT_ENVIRONMENT_ID";
        }

        /// <summary>
        /// Passed to SetEnvironmentID before each fetch, so it selects which environment's values
        /// are loaded.
        /// </summary>
        public static string Environment => Environments.Production;
        
        public static class Groups
        {
            public const string GroupA = "A";
            public const string GroupB = "B";
            public const string GroupC = "C";
        }

        public static class Keys
        {
            /// <summary>
            /// Read after each fetch to log the group assigned to the user.
            /// </summary>
            public const string AssignedGroup = "AB_GROUP_ID";
            public const string ExtendedSummaryDialog = "AB_TEST_BOOL";
            public const string RecommendedRoute = "AB_RECOMMENDED_ROUTE";
            public const string AlteredButton = "AB_ALTERED_BUTTON";
            public const string DaysInactiveForReactivationBonus = "DAYS_INACTIVE_FOR_REACTIVATION_BONUS";
        }
    }
}
