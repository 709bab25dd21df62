/*
 * Carries whether the application has just gained (true) or lost (false) focus.
 */
namespace Sydenor.Backend.Common.Messages
{
    public class ApplicationFocusChangedMessage
    {
        public bool HasFocus { get; }
        
        public ApplicationFocusChangedMessage(bool focus)
        {
            HasFocus = focus;
        }
    }
}
