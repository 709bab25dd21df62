/*
 * Selects the JWT signing algorithm: HMAC with SHA-256 or RSA with SHA-256.
 */
namespace Sydenor.Backend.Jwt.Model
{
    public enum JwtHashAlgorithm
    {
        HS256 = 0,
        RS256 = 1
    }
}
