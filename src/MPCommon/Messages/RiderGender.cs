namespace MPCommon.Messages
{
    /// <summary>
    /// Gender of a rider as sent to other riders; Male is 0.
    /// </summary>
    public enum RiderGender : byte
    {
        Male,
        Female
    }
}
