/*
 * Outcome of the claim checks for a token whose signature already passed; VerifyPayload sets the
 * four flags, and IsValid is true only when all four are true.
 */
namespace Sydenor.Backend.Jwt.Model
{
    public class JwtTokenVerified
    {
        public JwtTokenVerified(JwtToken jwtToken)
        {
            this.JwtToken = jwtToken;
        }

        public JwtToken JwtToken { get; }
        public bool IsValidExpirationDate { get; set; }
        public bool IsValidNotBeforeDate { get; set; }
        public bool IsValidIssuer { get; set; }
        public bool IsValidAudience { get; set; }
        
        public bool IsValid => IsValidIssuer && IsValidAudience && IsValidExpirationDate && IsValidNotBeforeDate;
    }
}
