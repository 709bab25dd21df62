/*
 * Holds whether an email is registered, read from the isRegistered field.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Login
{
    public class UserEmailResponseData
    {
        [DataMember(Name = "isRegistered")]
        public bool IsRegistered;
    }
}
