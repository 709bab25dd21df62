/*
 * Base for riders that turns each Update call into one time step: it reads the clock, works out
 * the wall-clock and training-time deltas, stores the new training time and hands both deltas to
 * the derived UpdateCurrentValues. The weight stays positive and finite and is copied into the
 * physics model, so speed calculations use the same value. Derived classes supply names, attribute
 * support and current values.
 */
using System.Threading;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders {
    public abstract class SydenorRider : IRider {
        public const double DefaultWeight   = 75.0;
        public const int    NetRankInvalid = -1;
        public const int    CareerLevelIndexInvalid = -1;

        public abstract string NameShort { get; }
        public abstract string NameLong { get; }
        public abstract bool SupportAttribute(SydenorAttribute attribute);
        public abstract double GetCurrentValue(SydenorAttribute attribute);
        protected abstract void UpdateCurrentValues(double deltaTime, double deltaTrainingTime);

        public virtual int CareerLevelIndex { get; } = CareerLevelIndexInvalid;
        public int NetRank { get; set; } = NetRankInvalid;

        private double lastUpdateTime;
        private double riderWeight;
        private double deltaUpdateTrainingTime;
        protected int riderId;

        protected SydenorRider(RiderSettings settings) {
            LoadingStopper = new CancellationTokenSource();
            riderWeight    = settings.Weight;
            // The physics model is built with ToSafeWeight, so a setting weight of 0 or NaN gives
            // the model DefaultWeight (75.0).
            PhysicalModel  = new Physics.RiderPhysics(ToSafeWeight(settings.Weight), settings.BikePhysicalModelProperties);
        }

        public int Id { get { return riderId; } }
        public int UserId { get; protected set; }
        public string Username { get; protected set; }
        public UserGender Gender { get; protected set; }
        public double Speed { get; protected set; }
        public double TrainingTime { get; private set; }

        public double StartTimeOffset { get; set; }

        public Color SkinColor { get; protected set; }
        public Color UserColor { get; protected set; }

        public double Ftp { get; protected set; }

        public double Weight {
            get => riderWeight;
            protected set {
                // Invalid values are ignored rather than replaced, so the previous weight is kept.
                if (double.IsInfinity(value) || double.IsNaN(value) || value <= 0.0) return;
                riderWeight = ToSafeWeight(value);
                if (PhysicalModel != null) {
                    PhysicalModel.RiderWeight = riderWeight;
                }
            }
        }

        public string AvatarUrl { get; protected set; }

        public string CountryCode { get; protected set; }

        public string Team { get; protected set; }

        public Physics.RiderPhysics    PhysicalModel { get; }
        public CancellationTokenSource LoadingStopper { get; }

        /// <summary>
        /// Update the rider with our new training time
        /// </summary>
        /// <param name="trainingTime">The new training time</param>
        public virtual void Update(double trainingTime) {
            var now                = Clock.Now.TotalSeconds;
            // On the first call lastUpdateTime is still 0, so deltaTime is 0 rather than the whole
            // clock value.
            var deltaTime          = lastUpdateTime > 0.0 ? now - lastUpdateTime : 0.0;
            lastUpdateTime           = now;
            // The delta is taken before TrainingTime is overwritten: going from 41.0 to 42.0 gives
            // 1.0, while a repeated time gives 0, which the derived ShouldUpdateCurrentValues
            // checks reject.
            deltaUpdateTrainingTime = trainingTime - TrainingTime;
            TrainingTime              = trainingTime;

            UpdateCurrentValues(deltaTime, deltaUpdateTrainingTime);
        }

        /// <summary>
        /// Maps NaN, infinity, zero and negative weights to DefaultWeight and passes any other
        /// value through unchanged.
        /// </summary>
        private static double ToSafeWeight(double weight) {
            return double.IsNaN(weight) || double.IsInfinity(weight) || weight <= 0.0 ? DefaultWeight : weight;
        }
    }
}
