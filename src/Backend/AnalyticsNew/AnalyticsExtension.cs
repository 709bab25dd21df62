/*
 * Extension methods that turn domain values into the strings and enums sent as analytics
 * parameters, and that copy or trim analytic events and contexts. Subscription state is first
 * reduced to one AnalyticsSubscriptionType by a fixed order of checks and then lowercased. The
 * other enums map to fixed literals and fall back to the enum name. Clone builds a new Parameters
 * dictionary for each item, while Clear changes the item it is given.
 */
namespace Sydenor.Backend.AnalyticsNew
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Activity.Model;
    using AnalyticsNew.Model;
    using Settings;
    using Training.Analytics;
    using User;
    using User.Settings;
    using User.Subscription.Model;
    using TrialChallenge.Model;

    public static class AnalyticsExtension
    {
        /// <summary>
        /// The checks run in order and the first match wins, so a state that meets several
        /// conditions takes the earliest one. Premium needs a valid subscription outside trial
        /// mode. Cancelled needs expiry outside trial mode plus subscription data. An expired trial
        /// reports Expired, and anything not caught above is Free.
        /// </summary>
        private static AnalyticsSubscriptionType ToAnalyticsSubscriptionType(this UserSubscription subscription)
        {
            if (subscription.IsValid && !subscription.IsTrialMode)
            {
                return AnalyticsSubscriptionType.Premium;
            }

            if (subscription.IsTrialActive)
            {
                return AnalyticsSubscriptionType.Trial;
            }

            if (subscription.IsExpired && !subscription.IsTrialMode && subscription.HasSubscriptionData)
            {
                return AnalyticsSubscriptionType.Cancelled;
            }

            if (subscription.IsTrialExpired)
            {
                return AnalyticsSubscriptionType.Expired;
            }

            return AnalyticsSubscriptionType.Free;
        }

        public static string ToAnalyticsSubscriptionValue(this UserSubscription subscription)
        {
            // A null subscription gives an empty string instead of any of the types.
            if (subscription == null)
            {
                return string.Empty;
            }

            return ToAnalyticsSubscriptionType(subscription).ToAnalyticValue();
        }

        /// <summary>
        /// Route and any value without a case both map to Training, so Training in the output does
        /// not identify which source value it came from.
        /// </summary>
        public static AnalyticTrainingType ToAnalyticTrainingType(this ActivityTrainingType activityTrainingType)
        {
            switch (activityTrainingType)
            {
                case ActivityTrainingType.Workout:
                    return AnalyticTrainingType.Workout;
                case ActivityTrainingType.Race:
                    return AnalyticTrainingType.Race;
                case ActivityTrainingType.Route:
                    return AnalyticTrainingType.Training;
                case ActivityTrainingType.RouteTimeTrial:
                    return AnalyticTrainingType.TimeTrial;
                case ActivityTrainingType.WorkoutFtpTest:
                    return AnalyticTrainingType.FtpTest;
                case ActivityTrainingType.InstantRide:
                    return AnalyticTrainingType.InstantRide;
                case ActivityTrainingType.GroupRide:
                    return AnalyticTrainingType.GroupRide;
            }

            return AnalyticTrainingType.Training;
        }

        /// <summary>
        /// Sends the enum member name in lowercase, e.g. Premium gives "premium", so renaming a
        /// member changes the value that is sent.
        /// </summary>
        public static string ToAnalyticValue(this AnalyticsSubscriptionType thiz) => thiz.ToString().ToLower();

        /// <summary>
        /// Only MaxGrade differs from its lowercased name ("max_grade"). Values without a case fall
        /// back to the lowercased enum name.
        /// </summary>
        public static string ToAnalyticValue(this RouteOrderType value)
        {
            switch (value)
            {
                case RouteOrderType.Name: return "name";
                case RouteOrderType.Duration: return "duration";
                case RouteOrderType.Distance: return "distance";
                case RouteOrderType.Rating: return "rating";
                case RouteOrderType.Riders: return "riders";
                case RouteOrderType.MaxGrade: return "max_grade";
            }

            return value.ToString().ToLower();
        }

        /// <summary>
        /// Ascending and Descending are shortened to "asc" and "desc". Any other value sends its
        /// lowercased name.
        /// </summary>
        public static string ToAnalyticValue(this RouteOrder value)
        {
            switch (value)
            {
                case RouteOrder.Ascending:
                    return "asc";
                case RouteOrder.Descending:
                    return "desc";
            }

            return value.ToString().ToLower();
        }

        public static string ToAnalyticValue(this AnalyticPanoramaModeType modeType)
        {
            switch(modeType){
                case AnalyticPanoramaModeType.Training: return "training";
                case AnalyticPanoramaModeType.Spectator: return "spectator";
                default: return modeType.ToString().ToLower();
            }
        }

        /// <summary>
        /// Unlike the other mappings, these names keep their casing, so Compatibility is sent as
        /// "Compatibility".
        /// </summary>
        public static string ToAnalyticValue(this VideoPlayerPreference pref)
        {
            switch(pref)
            {
                case VideoPlayerPreference.Compatibility: return "Compatibility";
                case VideoPlayerPreference.None: return "None";
                case VideoPlayerPreference.HighQuality: return "HighQuality";
                default: return pref.ToString();
            }
        }

        /// <summary>
        /// Task types are sent in camelCase here, while ToContextAnalyticValue below sends the same
        /// types in snake_case, e.g. RideTimeTrial gives "rideTimeTrial" here and "ride_time_trial"
        /// there. Unlisted types fall back to the unchanged enum name in both methods.
        /// </summary>
        public static string ToAnalyticValue(this TrialChallengeTaskType type)
        {
            switch(type)
            {
                case TrialChallengeTaskType.RideRoute: return "rideRoute";
                case TrialChallengeTaskType.RideTimeTrial: return "rideTimeTrial";
                case TrialChallengeTaskType.DoWorkout: return "doWorkout";
                default: return type.ToString();
            }
        }

        public static string ToContextAnalyticValue(this TrialChallengeTaskType type)
        {
            switch (type)
            {
                case TrialChallengeTaskType.RideRoute: return "ride_route";
                case TrialChallengeTaskType.RideTimeTrial: return "ride_time_trial";
                case TrialChallengeTaskType.DoWorkout: return "do_workout";
                default: return type.ToString();
            }
        }

        /// <summary>
        /// Copies name, version and parameters into a new event. The dictionary is new, but the
        /// parameter values are the same objects, so mutable values stay shared. Parameters must
        /// not be null, because the Dictionary copy constructor throws on null.
        /// </summary>
        public static AnalyticEvent Clone(this AnalyticEvent ae)
        {
            if(ae == null)
            {
                return null;
            }

            var dict = new Dictionary<string, object>(ae.Parameters);

            return new AnalyticEvent{ Name = ae.Name, Version = ae.Version, Parameters = dict };
        }

        public static AnalyticContext Clone(this AnalyticContext ac)
        {
            if (ac == null)
            {
                return null;
            }

            var dict = new Dictionary<string, object>(ac.Parameters);
            // ApplyForEvents is copied as well, so editing the clone's event filter leaves the
            // source context unchanged.
            var list = new List<string>(ac.ApplyForEvents);

            return new AnalyticContext { Name = ac.Name, Version = ac.Version, Parameters = dict, ApplyForEvents = list };
        }

        /// <summary>
        /// Unlike Clone, this changes the given item in place and returns it. With no keepParams,
        /// every parameter is removed. Otherwise Parameters is replaced by a new dictionary that
        /// holds only keys found in keepParams, e.g. keeping ["a"] from {a:1, b:2} leaves {a:1}.
        /// keepParams is searched once for each parameter.
        /// </summary>
        public static IAnalyticItem Clear(this IAnalyticItem ae, IEnumerable<string> keepParams = null)
        {
            if(ae == null)
            {
                return null;
            }
           
            if(keepParams == null)
            {
                ae.Parameters.Clear();
            }
            else
            {
                ae.Parameters = ae.Parameters.Where(g => keepParams.Contains(g.Key))
                    .ToDictionary(g => g.Key, g => g.Value);
            }

            return ae;
        }

        public static IEnumerable<AnalyticEvent> Clone(this IEnumerable<AnalyticEvent> aes)
        {
            if(aes == null)
            {
                return null;
            }

            // Select is lazy: nothing is cloned until the result is enumerated, and each
            // enumeration makes a fresh set of copies.
            return aes.Select(Clone);
        }

        public static string ToAnalyticReasonMessage(this Exception ex)
        {
            if (ex == null)
            {
                return null;
            }

            // GetBaseException follows InnerException down to the innermost exception, so a
            // wrapper around an IOException reports the IOException's message.
            return ex.GetBaseException().Message;
        }
    }
}
