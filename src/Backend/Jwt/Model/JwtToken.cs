/*
 * Result of decoding: the original token string, read-only views over the header and payload
 * dictionaries, and two byte arrays, with SignData holding the signature and RawData the signed
 * header.payload bytes as Decode passes them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Sydenor.Backend.Jwt.Model
{
    public class JwtToken
    {
        public JwtToken(string token, IDictionary<string, object> header, IDictionary<string, object> payload, byte[] signData, byte[] rawData)
        {
            Token = token;
            Header = new ReadOnlyDictionary<string, object>(header);
            Payload = new ReadOnlyDictionary<string, object>(payload);
            SignData = signData;
            RawData = rawData;
        }

        public string Token { get; }
        public IReadOnlyDictionary<string, object> Header { get; }
        public IReadOnlyDictionary<string, object> Payload { get; }
        public byte[] SignData { get; }
        public byte[] RawData { get; }
    }
}
