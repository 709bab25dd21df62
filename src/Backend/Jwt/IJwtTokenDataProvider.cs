/*
 * Reads JWT strings. Decode turns a string into a JwtToken, Verify checks a decoded token against
 * a key and a JwtTokenVerificationSetup, and DecodeAndVerify does both in one call.
 */
using Sydenor.Backend.Jwt.Model;

namespace Sydenor.Backend.Jwt
{
    public interface IJwtTokenDataProvider
    {
        JwtToken Decode(string token);

        JwtTokenVerified Verify(
            JwtToken token,
            object key,
            JwtTokenVerificationSetup verificationSetup);

        JwtTokenVerified DecodeAndVerify(
            string token,
            object key,
            JwtTokenVerificationSetup verificationSetup);
    }
}
