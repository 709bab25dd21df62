/*
 * Read-only analytics settings: the service Uri, a client id, app name type, app version, and a
 * ForceNiceJson flag.
 */
using System;

namespace Sydenor.Backend.AnalyticsNew
{
    public interface IAnalyticConfig
    {
        Uri AnalyticServiceUrl { get; }
        string ClientId { get; }
        string AppNameType { get; }
        string AppVersion { get; }
        bool ForceNiceJson { get; }
    }
}
