/*
 * Chooses which tip the training loading screen shows for a given TrainingPrepareSettingsData.
 * GetContentTypeForTraining tests the settings in a fixed order and hands off to one chooser per
 * kind of session. Most choosers draw uniformly from a pool that starts with a type matching the
 * session and adds general tips, while a tutorial always gets AvatarCustomization.
 */
#nullable enable

using Sydenor.Backend.Event;
using Sydenor.Backend.Utils.Training;

using UnityEngine;

using EventType = Sydenor.Backend.Event.EventType;

namespace Sydenor.UI.Dashboard.Loading
{
    public static class TrainingLoadingScreenHelper
    {
        /// <summary>
        /// The first match wins, in this order: watch mode, tutorial, a positive WorkoutId, event
        /// data, instant ride info, race mode, and otherwise a plain ride. So a tutorial that also
        /// has a WorkoutId gets AvatarCustomization, and settings with both EventData and
        /// InstantRideInfo are treated as an event.
        /// </summary>
        public static TrainingLoadingScreenContentType GetContentTypeForTraining(TrainingPrepareSettingsData settings)
        {
            if (settings.WatchMode)
            {
                return GetContentTypeForWatchMode();
            }

            if (settings.Tutorial)
            {
                return GetContentTypeForTutorial();
            }

            if (settings.WorkoutId > 0)
            {
                return GetContentTypeForWorkout();
            }

            if (settings.EventData != null)
            {
                return GetContentTypeForEvent(settings.EventData);
            }

            if (settings.InstantRideInfo != null)
            {
                return GetContentTypeForPaceRide();
            }

            if (settings.RaceMode)
            {
                return GetContentTypeForTimeTrial();
            }

            return GetContentTypeForJustRide();
        }

        private static TrainingLoadingScreenContentType GetContentTypeForEvent(EventData eventData, bool random = true)
        {
            // Races split on drafting, and group rides get their own pool. Any other event type
            // draws only from the five general tips, with no session-specific one.
            if (eventData.Type == EventType.Race)
            {
                if (eventData.Drafting)
                {
                    return GetContentTypeForRaceWithDrafting();
                }

                return GetContentTypeForRaceWithoutDrafting();
            }

            if (eventData.Type == EventType.GroupRide)
            {
                return GetContentTypeForGroupRide();
            }

            return GetRandomElement(
                TrainingLoadingScreenContentType.OmniMode,
                TrainingLoadingScreenContentType.AvatarCustomization,
                TrainingLoadingScreenContentType.ExperienceAndCoins,
                TrainingLoadingScreenContentType.GarageShop,
                TrainingLoadingScreenContentType.IntegrateSydenor);
        }

        private static TrainingLoadingScreenContentType GetContentTypeForJustRide(bool random = true)
        {
            var contentType = TrainingLoadingScreenContentType.Drafting;

            // Every call in this class leaves random true, and the false branch would return just
            // the session's main type. Each pool entry is equally likely; here it is 1 in 7, so
            // Drafting shows about 14% of the time.
            if (random)
            {
                return GetRandomElement(
                    contentType,
                    TrainingLoadingScreenContentType.StravaSegments,
                    TrainingLoadingScreenContentType.OmniMode,
                    TrainingLoadingScreenContentType.AvatarCustomization,
                    TrainingLoadingScreenContentType.ExperienceAndCoins,
                    TrainingLoadingScreenContentType.GarageShop,
                    TrainingLoadingScreenContentType.IntegrateSydenor);
            }

            return contentType;
        }

        private static TrainingLoadingScreenContentType GetContentTypeForTimeTrial(bool random = true)
        {
            // Time trials and races without drafting draw from the same six-entry pool, led by
            // StravaSegments.
            var contentType = TrainingLoadingScreenContentType.StravaSegments;

            if (random)
            {
                return GetRandomElement(
                    contentType,
                    TrainingLoadingScreenContentType.OmniMode,
                    TrainingLoadingScreenContentType.AvatarCustomization,
                    TrainingLoadingScreenContentType.ExperienceAndCoins,
                    TrainingLoadingScreenContentType.GarageShop,
                    TrainingLoadingScreenContentType.IntegrateSydenor);
            }

            return contentType;
        }

        private static TrainingLoadingScreenContentType GetContentTypeForGroupRide(bool random = true)
        {
            // Same pool as for pace rides: Magnet first, with Drafting added to the general tips.
            var contentType = TrainingLoadingScreenContentType.Magnet;

            if (random)
            {
                return GetRandomElement(
                    contentType,
                    TrainingLoadingScreenContentType.Drafting,
                    TrainingLoadingScreenContentType.OmniMode,
                    TrainingLoadingScreenContentType.AvatarCustomization,
                    TrainingLoadingScreenContentType.ExperienceAndCoins,
                    TrainingLoadingScreenContentType.GarageShop,
                    TrainingLoadingScreenContentType.IntegrateSydenor);
            }

            return contentType;
        }

        private static TrainingLoadingScreenContentType GetContentTypeForRaceWithDrafting(bool random = true)
        {
            var contentType = TrainingLoadingScreenContentType.Drafting;

            if (random)
            {
                return GetRandomElement(
                    contentType,
                    TrainingLoadingScreenContentType.StravaSegments,
                    TrainingLoadingScreenContentType.OmniMode,
                    TrainingLoadingScreenContentType.AvatarCustomization,
                    TrainingLoadingScreenContentType.ExperienceAndCoins,
                    TrainingLoadingScreenContentType.GarageShop,
                    TrainingLoadingScreenContentType.IntegrateSydenor);
            }

            return contentType;
        }

        private static TrainingLoadingScreenContentType GetContentTypeForRaceWithoutDrafting(bool random = true)
        {
            var contentType = TrainingLoadingScreenContentType.StravaSegments;

            if (random)
            {
                return GetRandomElement(
                    contentType,
                    TrainingLoadingScreenContentType.OmniMode,
                    TrainingLoadingScreenContentType.AvatarCustomization,
                    TrainingLoadingScreenContentType.ExperienceAndCoins,
                    TrainingLoadingScreenContentType.GarageShop,
                    TrainingLoadingScreenContentType.IntegrateSydenor);
            }

            return contentType;
        }

        /// <summary>
        /// The tutorial is the only case with no random choice.
        /// </summary>
        private static TrainingLoadingScreenContentType GetContentTypeForTutorial()
        {
            return TrainingLoadingScreenContentType.AvatarCustomization;
        }

        private static TrainingLoadingScreenContentType GetContentTypeForWorkout(bool random = true)
        {
            var contentType = TrainingLoadingScreenContentType.WorkoutFtp;

            if (random)
            {
                return GetRandomElement(
                    contentType,
                    TrainingLoadingScreenContentType.OmniMode,
                    TrainingLoadingScreenContentType.AvatarCustomization,
                    TrainingLoadingScreenContentType.ExperienceAndCoins,
                    TrainingLoadingScreenContentType.GarageShop,
                    TrainingLoadingScreenContentType.IntegrateSydenor);
            }

            return contentType;
        }

        private static TrainingLoadingScreenContentType GetContentTypeForPaceRide(bool random = true)
        {
            var contentType = TrainingLoadingScreenContentType.Magnet;

            if (random)
            {
                return GetRandomElement(
                    contentType,
                    TrainingLoadingScreenContentType.Drafting,
                    TrainingLoadingScreenContentType.OmniMode,
                    TrainingLoadingScreenContentType.AvatarCustomization,
                    TrainingLoadingScreenContentType.ExperienceAndCoins,
                    TrainingLoadingScreenContentType.GarageShop,
                    TrainingLoadingScreenContentType.IntegrateSydenor);
            }

            return contentType;
        }

        /// <summary>
        /// Watch mode draws from all nine content types, each with a 1 in 9 chance.
        /// </summary>
        private static TrainingLoadingScreenContentType GetContentTypeForWatchMode()
        {
            return GetRandomElement(
                TrainingLoadingScreenContentType.Drafting,
                TrainingLoadingScreenContentType.Magnet,
                TrainingLoadingScreenContentType.OmniMode,
                TrainingLoadingScreenContentType.StravaSegments,
                TrainingLoadingScreenContentType.AvatarCustomization,
                TrainingLoadingScreenContentType.WorkoutFtp,
                TrainingLoadingScreenContentType.ExperienceAndCoins,
                TrainingLoadingScreenContentType.GarageShop,
                TrainingLoadingScreenContentType.IntegrateSydenor);
        }

        /// <summary>
        /// Random here is UnityEngine.Random, whose integer Range excludes the upper bound, so the
        /// index runs from 0 to Length - 1. With no arguments, Range(0, 0) returns 0 and the
        /// indexing throws.
        /// </summary>
        private static T GetRandomElement<T>(params T[] types)
        {
            return types[Random.Range(0, types.Length)];
        }
    }
}
