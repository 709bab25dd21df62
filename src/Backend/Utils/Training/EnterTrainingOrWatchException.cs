namespace Sydenor.Backend.Utils.Training
{
    /// <summary>
    /// A ride or a watch could not start; Reason says which check failed and LocalizedDescription,
    /// when set, is the text to show the member.
    /// </summary>
    public class EnterTrainingOrWatchException : BackendException
    {
        public EnterTrainingOrWatchException(FailReason reason, string message, string localizedDescription = null)
            : base(message)
        {
            Reason = reason;
            LocalizedDescription = localizedDescription;
        }

        public FailReason Reason { get; }

        public string LocalizedDescription { get; }
    }

    /// <summary>
    /// A workout could not start.
    /// </summary>
    public class EnterWorkoutException : EnterTrainingOrWatchException
    {
        public EnterWorkoutException(FailReason reason, string message, string localizedDescription = null)
            : base(reason, message, localizedDescription)
        {
        }
    }
}
