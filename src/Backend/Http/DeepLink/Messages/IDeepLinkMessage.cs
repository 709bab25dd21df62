using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    /// <summary>
    /// A deep link after it has been parsed, keeping the parts of the original URI that it came
    /// from.
    /// </summary>
    public interface IDeepLinkMessage
    {
        /// <summary>
        /// Value of URI.Host of the original URI of the deep link message
        /// </summary>
        string UriHost { get; }
        
        /// <summary>
        /// Value of URI.Scheme of the original URI of the deep link message
        /// </summary>
        string UriScheme { get; }

        /// <summary>
        /// Original URI of the deep link message
        /// </summary>
        Uri OriginalUri { get; }
        
        /// <summary>
        /// Identifier carried by the link.
        /// </summary>
        string UuId { get; }
    }
}
