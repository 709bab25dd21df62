/*
 * Marker attribute: the Google publisher's JSON serializer skips properties that carry it.
 */
using System;

namespace Sydenor.Backend.AnalyticsNew.Google
{
    public class GoogleAnalyticsIgnorePropertiesAttribute : Attribute
    {
    }
}
