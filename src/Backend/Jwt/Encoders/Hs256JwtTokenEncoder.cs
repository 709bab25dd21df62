/*
 * HMAC-SHA256 signer; the key must be a byte[] used as the HMAC secret, and verification uses the
 * base sign-again-and-compare check.
 */
using System.Security.Cryptography;

namespace Sydenor.Backend.Jwt.Encoders
{
    public class Hs256JwtTokenEncoder : BaseJwtTokenEncoder
    {
        public Hs256JwtTokenEncoder() : base("HMACSHA256", "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256")
        {
        }

        public override byte[] Encode(object key, byte[] value)
        {
            using (var alg = new HMACSHA256((byte[]) key))
            {
                return alg.ComputeHash(value);
            }
        }
    }
}
