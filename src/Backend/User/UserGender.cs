/*
 * User gender, Male being the zero default.
 */
namespace Sydenor.Backend.User
{
    public enum UserGender
    {
        Male,
        Female
    }
}
