/*
 * Builds the training snapshots sent to the app from riders and running trainings. Each public
 * CreateRideData overload picks a result type, then either goes through CreateBaseRouteRideData
 * (for route-based data) or directly to the generic CreateRideData. The generic method fills
 * elapsed time, travelled distance and sensors first. Route fields are added next, and the
 * overload's own modifier runs last. Sensor keys come from the attribute-to-name map given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Training;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.FreeRide;

namespace Sydenor.Backend.Network.SignalR.AppState
{
    public class AppTrainingDataFactory
    {
        /// <summary>
        /// Each attribute maps to the string key it gets in the Sensors dictionary; attributes
        /// missing from this map are never sent.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, string> sensorDataMapper;

        public AppTrainingDataFactory(Dictionary<SydenorAttribute, string> dataMapper)
        {
            sensorDataMapper = dataMapper;
        }

        /// <summary>
        /// The other-riders list is null when mainRider is null. Elevation gain is set only for a
        /// concrete RouteRider, and remaining climb is always null here.
        /// </summary>
        public AppTrainingRouteData CreateRideData(IRouteRider mainRider, IEnumerable<IRouteRider> allRiders)
        {
            return CreateBaseRouteRideData<AppTrainingRouteData>(mainRider, data =>
            {
                data.Riders = mainRider == null ? null : GetAllRiderData(mainRider, allRiders);
                
                if (mainRider is RouteRider r)
                {
                    data.ElevationGain = r.Climb;
                }
                
                data.ElevationToClimb = null;
            });
        }
        
        public AppTrainingRouteData CreateRideData(RouteTraining training)
        {
            return CreateBaseRouteRideData<AppTrainingRouteData>(training.MainRider, data =>
            {
                data.Riders = GetAllRiderData(training.MainRider, training.AllRiders);
                
                data.ElevationGain = training.MainRider.Climb;
                // Remaining climb is route total minus climbed so far, e.g. 800 - 350 = 450, but
                // once the distance changed the route total no longer applies, so it is null.
                if (training.DistanceChanged)
                {
                    data.ElevationToClimb = null;
                }
                else
                {
                    data.ElevationToClimb = training.Route.Climb - training.MainRider.Climb;
                }
            });
        }
        
        public AppTrainingWorkoutData CreateRideData(WorkoutTraining training)
        {
            return CreateBaseRouteRideData<AppTrainingWorkoutData>(training.MainRider, data =>
            {
                data.IntervalId = training.CurrentInterval.Id;
                // Remaining time is workout duration minus time already spent, e.g. 3600 - 1200 =
                // 2400, in whatever units both values use.
                data.RemainingTime = training.Workout.Duration - training.WorkoutTime;
            });
        }
        
        public AppTrainingData CreateRideData(FreeRideTraining training)
        {
            // Free ride has no route, so only time, distance and sensors are filled, with no map
            // distance or GPS.
            return CreateRideData<AppTrainingData>(training.MainRider, null);
        }

        /// <summary>
        /// Base fields are set first, then route fields, then the caller's modifier, so later steps
        /// may overwrite earlier ones. A null rider yields MapDistance 0 and a null GpsPosition.
        /// </summary>
        private T CreateBaseRouteRideData<T>(IRouteRider rider, Action<T> modifier) where T : AppTrainingData, new()
        {
            var rideData = CreateRideData<T>(rider, data =>
            {
                data.MapDistance = rider?.RouteDistance ?? 0;
                data.GpsPosition = GetRiderGpsPosition(rider);
            });
            
            modifier?.Invoke(rideData);
            return rideData;
        }
        
        private T CreateRideData<T>(IRider rider, Action<T> modifier) where T : AppTrainingData, new()
        {
            // A null rider gives zero time and distance; sensors are filled only for
            // SydenorRider.
            var data = new T
            {
                ElapsedTime = rider?.TrainingTime ?? 0,
                TravelledDistance = rider?.GetCurrentValue(SydenorAttribute.Distance) ?? 0,
                Sensors = rider is SydenorRider r ? SensorRiderData(r) : null
            };
            
            modifier?.Invoke(data);
            return data;
        }

        private static GpsPositionData GetRiderGpsPosition(IRider rider)
        {
            return rider == null ? null : new GpsPositionData
            {
                Latitude = rider.GetCurrentValue(SydenorAttribute.Latitude),
                Longitude = rider.GetCurrentValue(SydenorAttribute.Longitude)
            };
        }

        private static List<AppTrainingRiderData> GetAllRiderData(IRouteRider mainRider, IEnumerable<IRouteRider> allRouteRiders)
        {
            if (allRouteRiders == null)
            {
                return null;
            }
            
            var list = new List<AppTrainingRiderData>();
            // The main rider is skipped by Id, so the list holds only the others; if none remain,
            // the result is an empty list, not null.
            foreach (var rider in allRouteRiders)
            {
                if (mainRider != null && rider.Id == mainRider.Id)
                {
                    continue;
                }
                
                var riderData = new AppTrainingRiderData
                {
                    GpsPosition = GetRiderGpsPosition(rider),
                    Name = rider.NameShort,
                    MapDistance = rider.RouteDistance
                };

                list.Add(riderData);
            }

            return list;
        }
        
        private Dictionary<string, double> SensorRiderData(SydenorRider rider)
        {
            var dictionary = new Dictionary<string, double>();
            // Only attributes the rider reports as supported are copied. Add throws if two
            // attributes in the map share one key.
            foreach (var item in sensorDataMapper)
            {
                if (!rider.SupportAttribute(item.Key))
                {
                    continue;
                }
                
                dictionary.Add(item.Value, rider.GetCurrentValue(item.Key));
            }

            return dictionary;
        }
    }
}
