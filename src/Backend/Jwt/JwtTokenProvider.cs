/*
 * Builds and signs compact JWTs: it merges caller headers with "alg" and "typ", merges caller
 * claims with the setup's audience, issuer and time claims, serializes both with fastJSON,
 * base64url-encodes them and appends the signature over "header.payload". The two shorter
 * overloads lead into the four-argument Encode, the object one via JwtHelper.ToDictionary.
 */
using System.Collections.Generic;
using System.Text;
using fastJSON;
using Sydenor.Backend.Jwt.Model;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Jwt
{
    public class JwtTokenProvider : IJwtTokenProvider
    {
        public string Encode(IDictionary<string, object> extraHeaders, IDictionary<string, object> customPayload, JwtTokenSetup setup, object key)
        {
            var encoder = JwtTokenEncoderFactory.GetEncoder(setup.HashAlgorithm);
            
            var bytes = new List<string>();

            // The caller's headers are copied, not changed; if they already hold "alg" or "typ",
            // Add throws ArgumentException.
            var headerDictionary = extraHeaders == null ? new Dictionary<string, object>() : new Dictionary<string, object>(extraHeaders);
            headerDictionary.Add("alg", encoder.EncoderAlgorithmId);
            headerDictionary.Add("typ", "JWT");
            var header = headerDictionary;
            var payload = CreatePayload(setup, customPayload);

            var headerBytes = Encoding.UTF8.GetBytes(JSON.ToJSON(header));
            var payloadBytes = Encoding.UTF8.GetBytes(JSON.ToJSON(payload));

            bytes.Add(JwtHelper.Base64UrlEncode(headerBytes));
            bytes.Add(JwtHelper.Base64UrlEncode(payloadBytes));

            // Signing covers exactly the two encoded segments joined by a dot, the same text
            // Decode rebuilds for verification.
            string toSign = string.Join(".", bytes.ToArray());

            // The key type must match the algorithm: byte[] for HS256, RSAParameters with private
            // parts for RS256.
            var signature = encoder.Encode(key, toSign);

            bytes.Add(JwtHelper.Base64UrlEncode(signature));

            return string.Join(".", bytes.ToArray());
        }

        public string Encode(IDictionary<string, object> customPayload, JwtTokenSetup setup, object key)
        {
            return Encode(null, customPayload, setup, key);
        }
        
        public string Encode(object customPayloadObject, JwtTokenSetup setup, object key)
        {
            var customPayload = JwtHelper.ToDictionary(customPayloadObject);
            return Encode(customPayload, setup, key);
        }
        
        /// <summary>
        /// must not be differenced from our server side
        /// </summary>
        private static Dictionary<string, object> CreatePayload(JwtTokenSetup setup, IDictionary<string, object> data)
        {
            // Setup claims are added after the caller's data, so a caller key "aud", "iss", "exp"
            // or "nbf" together with the matching setup value makes Add throw; empty audience or
            // issuer strings are skipped.
            var payload = data == null ? new Dictionary<string, object>() : new Dictionary<string, object>(data);
            if (setup != null)
            {
                if (string.IsNullOrEmpty(setup.Audience) == false)
                {
                    payload.Add("aud", setup.Audience);
                }

                if (string.IsNullOrEmpty(setup.Issuer) == false)
                {
                    payload.Add("iss", setup.Issuer);
                }
            
                if (setup.Expired.HasValue)
                {
                    payload.Add("exp", setup.Expired.Value.ToUnixTimestamp());
                }

                if (setup.NotBefore.HasValue)
                {
                    payload.Add("nbf", setup.NotBefore.Value.ToUnixTimestamp());
                }
            }
            
            return payload;
        }
    }
}
