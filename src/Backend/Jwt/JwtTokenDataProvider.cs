/*
 * Parses a compact JWT into header and payload dictionaries, the decoded signature and the exact
 * signed bytes, then checks the signature with the encoder named by the header "alg" and evaluates
 * time, audience and issuer claims. DecodeAndVerify chains Decode and Verify; a bad signature
 * throws SecurityException, while claim checks only set flags on the returned JwtTokenVerified, so
 * callers must read IsValid.
 */
using System;
using System.Security;
using System.Collections.Generic;
using System.Text;
using fastJSON;
using Sydenor.Backend.Jwt.Model;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Jwt
{
    public class JwtTokenDataProvider : IJwtTokenDataProvider
    {
        public JwtToken Decode(string token)
        {
            // Exactly three dot-separated segments are required before any decoding starts.
            var parts = token.Split('.');
            if (parts.Length != 3)
            {
                throw new ArgumentException("Token must consist from 3 delimited by dot parts");
            }

            var header = parts[0];
            var payload = parts[1];
            var crypto = JwtHelper.Base64UrlDecode(parts[2]);

            string headerJson = Encoding.UTF8.GetString(JwtHelper.Base64UrlDecode(header));
            string payloadJson = Encoding.UTF8.GetString(JwtHelper.Base64UrlDecode(payload));

            var headersData = JSON.ToObject<Dictionary<string, object>>(headerJson);
            var payloadData = JSON.ToObject<Dictionary<string, object>>(payloadJson);
            
            // The signed input is the original base64url text of header and payload, not a
            // re-serialization of the parsed JSON, so it matches byte for byte what the signer
            // covered.
            var signData = Encoding.UTF8.GetBytes(header + "." + payload);

            // This argument order places the decoded signature in JwtToken.SignData and the
            // header.payload bytes in RawData.
            return new JwtToken(token, headersData, payloadData, crypto, signData);
        }

        public JwtTokenVerified Verify(JwtToken token, object key, JwtTokenVerificationSetup verificationSetup)
        {
            // The encoder is chosen by matching the header "alg" string against each encoder's
            // EncoderAlgorithmId; a missing "alg" throws KeyNotFoundException and an unknown one
            // ArgumentException.
            var encoder = JwtTokenEncoderFactory.GetEncoder((string) token.Header["alg"]);
            if (encoder.Verify(key, token.RawData, token.SignData) == false)
            {
                throw new SecurityException("Invalid signature..");
            }

            return VerifyPayload(token, verificationSetup);
        }

        /// <summary>
        /// Each enabled check starts false and turns true only if its claim is present, non-null
        /// and passes; a disabled check is set true, so IsValid reflects only the enabled checks.
        /// </summary>
        private static JwtTokenVerified VerifyPayload(JwtToken token, JwtTokenVerificationSetup verificationSetup)
        {
            var verificationResult = new JwtTokenVerified(token);

            if (verificationSetup.VerifyByExpirationDate)
            {
                verificationResult.IsValidExpirationDate = false;
                if (token.Payload.ContainsKey("exp") && token.Payload["exp"] != null)
                {
                    long tokenExpirationUnixTime = SafelyUnpackInt(token, "exp");
                    // Strict comparison: with current Unix time 1000, exp 1001 passes but exp 1000
                    // fails.
                    if (DateTimeUtils.UnixTime < tokenExpirationUnixTime)
                    {
                        verificationResult.IsValidExpirationDate = true;
                    }
                }

            }
            else
            {
                verificationResult.IsValidExpirationDate = true;
            }

            if (verificationSetup.VerifyByNotBeforeDate)
            {
                verificationResult.IsValidNotBeforeDate = false;
                if (token.Payload.ContainsKey("nbf") && token.Payload["nbf"] != null)
                {
                    long tokenAllowApplyUnixTime = SafelyUnpackInt(token, "nbf");
                    // Also strict: with current Unix time 1000, nbf 999 passes but nbf 1000 fails.
                    if (DateTimeUtils.UnixTime > tokenAllowApplyUnixTime)
                    {
                        verificationResult.IsValidNotBeforeDate = true;
                    }
                }
            }
            else
            {
                verificationResult.IsValidNotBeforeDate = true;
            }


            if (verificationSetup.VerifyByAudience)
            {
                verificationResult.IsValidAudience = false;
                // Matching is case-insensitive over the claim's ToString() text, e.g. "App"
                // matches an expected "app".
                if (token.Payload.ContainsKey("aud") && token.Payload["aud"] != null && string.Compare(token.Payload["aud"].ToString(), verificationSetup.ExpectedAudience, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    verificationResult.IsValidAudience = true;
                }
            }
            else
            {
                verificationResult.IsValidAudience = true;
            }


            if (verificationSetup.VerifyByIssuer)
            {
                verificationResult.IsValidIssuer = false;
                if (token.Payload.ContainsKey("iss") && token.Payload["iss"] != null && string.Compare(token.Payload["iss"].ToString(), verificationSetup.ExpectedIssuer, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    verificationResult.IsValidIssuer = true;
                }
            }
            else
            {
                verificationResult.IsValidIssuer = true;
            }

            return verificationResult;
        }

        /// <summary>
        /// Accepts any value Convert.ToInt64 can convert; a failed conversion is rethrown as
        /// SecurityException naming the claim.
        /// </summary>
        private static long SafelyUnpackInt(JwtToken token, string what)
        {
            try
            {
                return Convert.ToInt64(token.Payload[what]);
            }
            catch (Exception)
            {
                throw new SecurityException($"Claim '{what}' must be an integer.");
            }
        }

        public JwtTokenVerified DecodeAndVerify(string token, object key, JwtTokenVerificationSetup verificationSetup)
        {
            // might throw from decoding
            var jwtToken = Decode(token);

            // might throw from verification
            return Verify(jwtToken, key, verificationSetup);
        }
    }
}
