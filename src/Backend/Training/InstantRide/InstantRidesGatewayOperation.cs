/*
 * Builds an authenticated GET request to "/instant-rides" that returns an array of
 * InstantRideInfoData, optionally filtered by difficulty through a query parameter. A separate
 * message type carries a refreshed list of those instant rides.
 */
using System.Net.Http;
using Sydenor.Backend.Http.RequestManager;
using System;
using System.Collections.Generic;
using System.Threading;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.Training.InstantRide
{
    public class InstantRidesGatewayOperation : BaseAuthApiGatewayOperation<InstantRideInfoData[]>
    {
        private const string FeatureUriPath = "/instant-rides";

        public InstantRidesGatewayOperation(CancellationToken cancellationToken = default(CancellationToken))
            : this(null, cancellationToken)
        {
        }

        public InstantRidesGatewayOperation(
            InstantRideDifficulty? difficulty,
            CancellationToken cancellationToken = default(CancellationToken))
            : base(HttpMethod.Get, FeatureUriPath, cancellationToken: cancellationToken)
        {
            // The request timeout is fixed at ten seconds for both constructors.
            Timeout = TimeSpan.FromSeconds(10);

            var difficultyParam = DifficultyToApiParameter(difficulty);
            // No difficulty query parameter is added when the difficulty is null or not one of the
            // three mapped values.
            if (!string.IsNullOrEmpty(difficultyParam))
            {
                AppendQueryParam("difficulty", difficultyParam);
            }
        }

        /// <summary>
        /// Returns the lowercase API name for Easy, Medium and Hard, and null for anything else,
        /// including a null argument.
        /// </summary>
        private static string DifficultyToApiParameter(InstantRideDifficulty? difficulty)
        {
            switch (difficulty)
            {
                case InstantRideDifficulty.Easy:
                    return "easy";
                case InstantRideDifficulty.Hard:
                    return "hard";
                case InstantRideDifficulty.Medium:
                    return "medium";
                default: return null;
            }
        }
    }

    public class InstantRidesRefreshedMessage
    {
        public IReadOnlyList<InstantRideInfoData> InstantGroupRides { get; }

        /// <summary>
        /// Stores the given list reference as it is, so a null list stays null.
        /// </summary>
        public InstantRidesRefreshedMessage(IReadOnlyList<InstantRideInfoData> data)
        {
            InstantGroupRides = data;
        }
    }
}
