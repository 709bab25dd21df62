/*
 * Holds one shared encoder instance per supported algorithm, HS256 and RS256, and looks them up by
 * enum value when signing or by the header identifier string when verifying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Jwt.Encoders;
using Sydenor.Backend.Jwt.Model;

namespace Sydenor.Backend.Jwt
{
    public static class JwtTokenEncoderFactory
    {
        /// <summary>
        /// These instances are reused for every call; the encoders keep no state beyond the name
        /// and identifier set in their constructors.
        /// </summary>
        private static readonly Dictionary<JwtHashAlgorithm, IJwtTokenEncoder> Algorithms = new Dictionary<JwtHashAlgorithm, IJwtTokenEncoder>
        {
            {JwtHashAlgorithm.HS256, new Hs256JwtTokenEncoder()},
            {JwtHashAlgorithm.RS256, new Rs256JwtTokenEncoder()},
        };

        public static IJwtTokenEncoder GetEncoder(JwtHashAlgorithm algorithm) {
            if ( Algorithms.ContainsKey(algorithm) == false ) {
                throw new ArgumentException(string.Format("Algorithm: {0} is not supported", algorithm), "algorithm");
            }

            return Algorithms[algorithm];
        }

        public static IJwtTokenEncoder GetEncoder(string algorithmId)
        {
            // SingleOrDefault needs identifiers to be unique across entries; two with the same ID
            // would throw InvalidOperationException.
            var encoder = Algorithms.Values.SingleOrDefault(a => a.EncoderAlgorithmId == algorithmId);
            if (encoder == null)
            {
                throw new ArgumentException($"Algorithm with ID: {algorithmId} is not supported", nameof(algorithmId));
            }

            return encoder;
        }
    }
}
