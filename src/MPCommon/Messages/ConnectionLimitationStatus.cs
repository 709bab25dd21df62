/*
 * Multiplayer connection limitations; explicit numbering keeps the email and account states
 * (5120–5123) apart from 0–2.
 */
namespace MPCommon.Messages
{
    public enum ConnectionLimitationStatus
    {
        EmailNotVerified = 5120,
        EmailNotVerifiedTwoHours,
        Suspended,
        Banned,
        NoLimitation = 0,
        IncomingLimitation = 1,
        OutgoingLimitation = 2,
    }
}
