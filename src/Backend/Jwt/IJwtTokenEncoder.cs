/*
 * Signs data with a key under the algorithm named by EncoderAlgorithmId, and checks a signature
 * against the raw data.
 */
namespace Sydenor.Backend.Jwt
{
    public interface IJwtTokenEncoder
    {
        string Name { get; }

        string EncoderAlgorithmId { get; }

        byte[] Encode(object key, byte[] value);

        byte[] Encode(object key, string value);

        bool Verify(object key, byte[] rawData, byte[] signedData);
    }
}
