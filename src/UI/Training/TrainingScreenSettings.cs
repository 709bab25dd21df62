/*
 * Holds the parameters a training screen is started with: route, AR data, server info and
 * whichever race, group ride, instant ride, time trial, workout, tutorial or spectator data
 * applies. The constructor is private, so instances come only from the static Create methods, each
 * filling the properties that its kind of session needs. Most properties have private setters and
 * are fixed once created. InstantGroupRide, SessionId and GetArRouteFunc stay publicly settable.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.AR;
using Sydenor.Backend.Event;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.Statistics;
using PeldaRia.AR;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Training
{
    public class TrainingScreenSettings
    {
        private TrainingScreenSettings() { }

        public RouteDetailData Route { get; private set; }
        public ARData ArData { get; private set; }
        public MultiplayerServerInfo MultiplayerServerInfo { get; private set; }
        public EventData EventData { get; private set; }
        public GroupRideData GroupRide { get; private set; }
        public InstantRideDetail InstantGroupRide { get; set; }
        public ActivityTrainingType ActivityTrainingType { get; private set; }
        public List<RouteSplitResultData> SplitResults { get; private set; }
        public RouteLiveSegments LiveSegments { get; private set; }
        public Dictionary<VirtualPartnerData, VirtualPartnerActivityData> VirtualPartners { get; private set; }
        public WorkoutData Workout { get; private set; }
        public bool TutorialMode { get; private set; }
        public TrialChallengeTaskItem TrialChallengeTask { get; private set; }
        /// <summary>
        /// Starts as a fresh Guid. Factories that take a sessionId overwrite it, while
        /// CreateTutorial and CreateSpectator keep the generated one.
        /// </summary>
        public Guid SessionId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// No factory sets this; callers assign it after creation.
        /// </summary>
        public Func<ARRoute> GetArRouteFunc { get; set; }

        /// <summary>
        /// The only factory that sets EventData together with the Race type and live segments.
        /// </summary>
        public static TrainingScreenSettings CreateRace(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, EventData race, RouteLiveSegments liveSegments, Guid sessionId)
        {
            return new TrainingScreenSettings {
                Route = route,
                ArData = ar,
                MultiplayerServerInfo = serverInfo,
                EventData = race,
                ActivityTrainingType = ActivityTrainingType.Race,
                LiveSegments = liveSegments,
                SessionId = sessionId
            };
        }
        
        public static TrainingScreenSettings CreateGroupRide(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, GroupRideData ride, Guid sessionId)
        {
            return new TrainingScreenSettings {
                Route = route,
                ArData = ar,
                MultiplayerServerInfo = serverInfo,
                GroupRide = ride,
                ActivityTrainingType = ActivityTrainingType.GroupRide,
                SessionId = sessionId
            };
        }

        public static TrainingScreenSettings CreateInstantGroupRide(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, InstantRideDetail instantGroupRide, Guid sessionId)
        {
            return new TrainingScreenSettings
            {
                Route = route,
                ArData = ar,
                MultiplayerServerInfo = serverInfo,
                InstantGroupRide = instantGroupRide,
                ActivityTrainingType = ActivityTrainingType.InstantRide,
                SessionId = sessionId
            };
        }

        /// <summary>
        /// Differs from CreateTraining in setting the RouteTimeTrial type and the split results to
        /// compare against.
        /// </summary>
        public static TrainingScreenSettings CreateTimeTrial(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, List<RouteSplitResultData> results, RouteLiveSegments liveSegments, Dictionary<VirtualPartnerData, VirtualPartnerActivityData> partners, TrialChallengeTaskItem trialChallengeTask, Guid sessionId)
        {
            return new TrainingScreenSettings
            {
                Route = route, ArData = ar, MultiplayerServerInfo = serverInfo,
                ActivityTrainingType = ActivityTrainingType.RouteTimeTrial, SplitResults = results,
                LiveSegments = liveSegments, VirtualPartners = partners, TrialChallengeTask = trialChallengeTask,
                SessionId = sessionId
            };
        }
        
        public static TrainingScreenSettings CreateTraining(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, RouteLiveSegments liveSegments, Dictionary<VirtualPartnerData, VirtualPartnerActivityData> partners, TrialChallengeTaskItem trialChallengeTask, Guid sessionId)
        {
            return new TrainingScreenSettings
            {
                Route = route, ArData = ar, MultiplayerServerInfo = serverInfo, ActivityTrainingType = ActivityTrainingType.Route, LiveSegments = liveSegments, VirtualPartners = partners, TrialChallengeTask = trialChallengeTask,
                SessionId = sessionId
            };
        }
        
        /// <summary>
        /// Has no server info, partners or session argument, and is the only factory that sets
        /// TutorialMode.
        /// </summary>
        public static TrainingScreenSettings CreateTutorial(RouteDetailData route, ARData ar)
        {
            return new TrainingScreenSettings
            {
                ActivityTrainingType = ActivityTrainingType.Route,
                Route = route, 
                ArData = ar, 
                TutorialMode = true,
            };
        }

        /// <summary>
        /// Leaves ActivityTrainingType at its default value and the session id at the generated
        /// Guid.
        /// </summary>
        public static TrainingScreenSettings CreateSpectator(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, EventData eventData)
        {
            return new TrainingScreenSettings()
            {
                Route = route,
                ArData = ar,
                MultiplayerServerInfo = serverInfo,
                EventData = eventData,
            };
        }

        /// <summary>
        /// Unlike the other factories, this one takes no server info, so MultiplayerServerInfo
        /// stays null.
        /// </summary>
        public static TrainingScreenSettings CreateWorkout(WorkoutData workout, RouteDetailData route, ARData ar, TrialChallengeTaskItem trialChallengeTask, Guid sessionId
            )
        {
            return new TrainingScreenSettings()
            {
                Workout = workout,
                Route = route,
                ActivityTrainingType = ActivityTrainingType.Workout,
                ArData = ar,
                TrialChallengeTask = trialChallengeTask,
                SessionId = sessionId
            };
        }
    }
}
