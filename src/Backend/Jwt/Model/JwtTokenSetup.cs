/*
 * Settings for JwtTokenProvider.Encode: the signing algorithm plus optional audience, issuer,
 * expiry and not-before claims, each added only when set.
 */
using System;

namespace Sydenor.Backend.Jwt.Model
{
    public class JwtTokenSetup
    {
        public DateTime? NotBefore { get; set; }
        public DateTime? Expired { get; set; }
        public string Issuer { get; set; }
        public string Audience { get; set; }
        
        public JwtHashAlgorithm HashAlgorithm { get; set; }
    }
}
