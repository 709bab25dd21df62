/*
 * Camera distances from first-person out to far.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum RiderCameraDistance
    {
        FirstPerson, 
        Near, 
        Middle, 
        Far
    }
}
