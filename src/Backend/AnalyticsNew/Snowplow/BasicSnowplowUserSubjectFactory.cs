/*
 * Keeps the Snowplow Subject that describes the current user and tells listeners when it is
 * replaced. RegisterUser builds a new subject from the user's language, the user id and the
 * session manager's user id, and UnregisterUser swaps in an empty one. The subject is replaced
 * under a lock rather than changed in place, and SubjectChanged is raised afterwards so listeners
 * call GetSubject to fetch the new one.
 */
namespace Sydenor.Backend.AnalyticsNew.Snowplow
{
    using System;
    using JetBrains.Annotations;
    using SnowplowTracker;
    using User;

    [UsedImplicitly]
    public class BasicSnowplowUserSubjectFactory : ISnowplowUserSubjectFactory
    {
        private readonly object subjectLock;

        private readonly ISnowplowUserSessionManager snowplowUserSessionManager;

        private Subject userSubject;

        public event EventHandler SubjectChanged;

        public BasicSnowplowUserSubjectFactory(ISnowplowUserSessionManager snowplowUserSessionManager)
        {
            this.snowplowUserSessionManager = snowplowUserSessionManager;
            userSubject = new Subject();
            subjectLock = new object();
        }

        public Subject GetSubject()
        {
            lock (subjectLock)
            {
                return userSubject;
            }
        }

        public void RegisterUser(UserData user)
        {
            var subject = GetSubject(user);
            OnUpdateSubject(subject);
        }

        public void UnregisterUser()
        {
            OnUpdateSubject(new Subject());
        }

        private Subject GetSubject(UserData data)
        {
            var subject = new Subject();

            if (data == null)
            {
                // A null user gives an empty subject, the same result as UnregisterUser.
                return subject;
            }

            subject.SetLanguage(data.LanguageCode);
            subject.SetUserId(data.FirebaseUId);
            subject.SetDomainUserId(snowplowUserSessionManager.GetSessionUserId());

            return subject;
        }

        private void OnUpdateSubject(Subject subject)
        {
            lock (subjectLock)
            {
                userSubject = subject;
            }

            // Raised after the lock is released, so handlers run without holding it.
            SubjectChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
