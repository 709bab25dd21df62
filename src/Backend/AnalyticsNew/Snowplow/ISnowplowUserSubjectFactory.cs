/*
 * Provides the Snowplow Subject, raises SubjectChanged, and takes user registration and removal.
 */
using System;
using Sydenor.Backend.User;
using SnowplowTracker;

namespace Sydenor.Backend.AnalyticsNew.Snowplow
{
    public interface ISnowplowUserSubjectFactory
    {
        event EventHandler SubjectChanged;
        Subject GetSubject();
        void RegisterUser(UserData user);
        void UnregisterUser();
    }
}
