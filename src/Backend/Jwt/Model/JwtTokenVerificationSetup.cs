/*
 * Chooses which claim checks VerifyPayload runs: expiry and not-before are on by default, while
 * audience and issuer checks turn on only when a non-empty expected value is set.
 */
namespace Sydenor.Backend.Jwt.Model
{
    public class JwtTokenVerificationSetup
    {
        public JwtTokenVerificationSetup()
        {
            VerifyByExpirationDate = true;
            VerifyByNotBeforeDate = true;
        }

        public bool VerifyByExpirationDate { get; set; }
        public bool VerifyByNotBeforeDate { get; set; }
        
        public string ExpectedAudience { get; set; }
        public bool VerifyByAudience => string.IsNullOrEmpty(ExpectedAudience) == false;
        
        public string ExpectedIssuer { get; set; }
        public bool VerifyByIssuer => string.IsNullOrEmpty(ExpectedIssuer) == false;
    }
}
