/*
 * Base for JWT signing algorithms: it holds a display name and the identifier that is written to
 * and matched against the header "alg", turns string input into UTF-8 bytes for the abstract byte
 * signer, and verifies by signing again and comparing.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Sydenor.Backend.Jwt.Encoders
{
    public abstract class BaseJwtTokenEncoder : IJwtTokenEncoder
    {
        public string Name { get; }
        
        public string EncoderAlgorithmId { get; }
        
        public BaseJwtTokenEncoder(string name, string algorithmId)
        {
            this.Name = name;
            this.EncoderAlgorithmId = algorithmId;
        }
        
        public byte[] Encode(object key, string value)
        {
            return this.Encode(key, Encoding.UTF8.GetBytes(value));
        }

        public abstract byte[] Encode(object key, byte[] value);

        public virtual bool Verify(object key, byte[] rawData, byte[] signedData)
        {
            // Suits only deterministic signatures; FixedTimeEquals returns false on any length
            // mismatch and otherwise takes time independent of where the bytes differ.
            return CryptographicOperations.FixedTimeEquals(signedData, this.Encode(key, rawData));
        }
    }
}
