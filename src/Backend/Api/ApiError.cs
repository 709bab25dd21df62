using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// Error body the app's API sends with a failed request: a numeric code and a message meant
    /// for the user.
    /// </summary>
    [Serializable]
    public class ApiError
    {
        [DataMember(Name = "code")]
        public int Code { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        public override string ToString()
        {
            return "Code: " + Code + ", Message: " + Message;
        }
    }
}
