namespace Sydenor.Backend.Firebase
{
    /// <summary>
    /// Keeps the hashed nonce and its raw value together, because the sign-in flow needs both
    /// halves of the same pair.
    /// </summary>
    public class AppleLoginSessionNonce
    {
        /// <summary>
        /// cryptographic nonce hashed version that was sent to Apple
        /// </summary>
        public string Nonce { get; }
        
        /// <summary>
        /// generated cryptographic nonce
        /// </summary>
        public string RawNonce { get; }

        public AppleLoginSessionNonce(string nonce, string rawNonce)
        {
            Nonce = nonce;
            RawNonce = rawNonce;
        }
    }
}
