/*
 * Shared claim names, header names and algorithm identifiers for building and checking JWTs.
 */
namespace Sydenor.Backend.Jwt
{
    public static class JwtConstants
    {
        /// <summary>
        /// Registered claim names from the JWT standard: not-before, expiration, issuer and
        /// audience.
        /// </summary>
        public const string NotBeforeClaim = "nbf";
        public const string ExpiredClaim = "exp";
        public const string IssuerClaim = "iss";
        public const string AudienceClaim = "aud";

        public const string AlgorithmHeader = "alg";
        public const string TypeHeader = "typ";

        public const string TypeHeaderValue = "JWT";
        /// <summary>
        /// The HMAC identifiers are XML Signature algorithm URIs, while Rs256AlgorithmId uses the
        /// short JWS name.
        /// </summary>
        public const string Hs256AlgorithmId = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256";
        public const string Hs384AlgorithmId = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha384";
        public const string Hs512AlgorithmId = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha512";
        public const string Rs256AlgorithmId = "RS256";
    }
}
