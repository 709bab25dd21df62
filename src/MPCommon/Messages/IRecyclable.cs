namespace MPCommon.Messages
{
    /// <summary>
    /// A message that is reused: Recycle clears it before it is filled again.
    /// </summary>
    public interface IRecyclable
    {
        void Recycle();
    }
}
