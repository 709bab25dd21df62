/*
 * Recognises URIs under one deep link scheme and turns supported ones into IDeepLinkMessage
 * objects.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Http.DeepLink.Resolver
{
    public interface IDeepLinkResolver
    {
        string DeepLinkScheme { get; }
        bool IsSupportedDeepLink(Uri uri);
        IDeepLinkMessage ResolveDeepLink(Uri uri);
    }
}
