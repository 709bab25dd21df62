using System;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Thrown when stored source data cannot be turned back into a sample source.
    /// </summary>
    public class CreateSourceException : Exception
    {
        public CreateSourceException(string message) : base(message)
        {
        }
    }
}
