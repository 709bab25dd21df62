/*
 * RSA signer using SHA-256 with PKCS#1 v1.5 padding; the key must be a boxed RSAParameters, which
 * is imported into a fresh provider on each call.
 */
using System.Security.Cryptography;

namespace Sydenor.Backend.Jwt.Encoders
{
    public class Rs256JwtTokenEncoder : BaseJwtTokenEncoder
    {
        public Rs256JwtTokenEncoder() : base("RSACryptoServiceProvider", "RS256")
        {
        }

        public override byte[] Encode(object key, byte[] value)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters((RSAParameters)key);
                return rsa.SignData(value, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        /// <summary>
        /// Overrides the base check so verification works from the public parameters instead of
        /// signing again, so a public-only key is enough here while Encode needs the private parts.
        /// </summary>
        public override bool Verify(object key, byte[] rawData, byte[] signedData)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters((RSAParameters)key);
                return rsa.VerifyData(rawData, signedData, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

    }
}
