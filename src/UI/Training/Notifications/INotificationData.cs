/*
 * Notification data with a settable float ShowTime.
 */
namespace Sydenor.UI.Training.Notifications
{
    public interface INotificationData
    {
        float ShowTime { get; set; }
    }
}
