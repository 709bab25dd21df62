/*
 * Message carrying the new state of a training, fixed at construction.
 */
namespace Sydenor.Backend.Training.Message
{
    public class TrainingStateChangedMessage
    {
        #region Properties

        public TrainingState State { get; }

        #endregion
        #region Constructors

        public TrainingStateChangedMessage(TrainingState state)
        {
            State = state;
        }

        #endregion
    }
}
