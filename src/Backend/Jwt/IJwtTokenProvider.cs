/*
 * Builds a signed JWT string from a payload, a JwtTokenSetup and a key. The payload can be a
 * dictionary, a dictionary plus extra header entries, or an arbitrary object.
 */
using System.Collections.Generic;
using Sydenor.Backend.Jwt.Model;

namespace Sydenor.Backend.Jwt
{
    public interface IJwtTokenProvider
    {
        string Encode
        (IDictionary<string, object> extraHeaders,
            IDictionary<string, object> customPayload,
            JwtTokenSetup setup,
            object key);

        string Encode(
            IDictionary<string, object> customPayload,
            JwtTokenSetup setup,
            object key);

        string Encode(
            object customPayloadObject,
            JwtTokenSetup setup,
            object key);
    }
}
