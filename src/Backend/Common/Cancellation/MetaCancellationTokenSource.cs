/*
 * Combines several cancellation tokens into one Token, which is cancelled once every token it
 * still tracks has been cancelled, or when Cancel is called directly. Each added token is
 * registered under a lock. When a token fires, TokenCancelled checks whether all tracked tokens
 * are now cancelled and then drops that token's registration. Removing a token detaches it without
 * cancelling anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Sydenor.Backend.Common.Cancellation
{
    public class MetaCancellationTokenSource : IDisposable
    {
        private readonly object lockObject = new object();
        private readonly Dictionary<CancellationToken, CancellationTokenRegistration> registrations = new Dictionary<CancellationToken, CancellationTokenRegistration>();
        private readonly CancellationTokenSource metaTokenSource = new CancellationTokenSource();

        public MetaCancellationTokenSource(CancellationToken initialToken)
        {
            AddToken(initialToken);
        }

        public CancellationToken Token => metaTokenSource.Token;

        /// <summary>
        /// Adding a token that is already tracked does nothing; an already-cancelled token counts
        /// at once, and if all tracked tokens are then cancelled, the meta token cancels here.
        /// </summary>
        public void AddToken(CancellationToken token)
        {
            lock (lockObject)
            {
                if (!registrations.ContainsKey(token))
                {
                    // If the token is already cancelled, Register runs the callback immediately.
                    // That happens before the entry is added, so that call finds no entry and
                    // returns; the check below does the work with the entry present.
                    var registration = token.Register(() => TokenCancelled(token));
                    registrations.Add(token, registration);

                    if (token.IsCancellationRequested)
                    {
                        TokenCancelled(token);
                    }
                }
            }
        }

        public void RemoveToken(CancellationToken token)
        {
            // The registration is disposed outside the lock, since disposing can wait for a
            // running callback that itself takes the lock.
            CancellationTokenRegistration registration;
            lock (lockObject)
            {
                if (!registrations.TryGetValue(token, out registration))
                {
                    return;
                }
                registrations.Remove(token);
            }
            registration.Dispose();
        }

        /// <summary>
        /// Example: tokens A and B are tracked; when A cancels, B is still live, so only A's entry
        /// is dropped; when B cancels, the only entry left is cancelled, so the meta token cancels.
        /// </summary>
        private void TokenCancelled(CancellationToken token)
        {
            lock (lockObject)
            {
                if (!registrations.ContainsKey(token))
                {
                    return;
                }
                var allCancelled = registrations.All(r => r.Key.IsCancellationRequested);

                if (allCancelled)
                {
                    metaTokenSource.Cancel();
                }

                // This runs inside the callback while holding the lock; disposing the registration
                // of a callback running on the same thread does not wait for it.
                RemoveTokenInternal(token);
            }
        }
        
        public void Cancel()
        {
            metaTokenSource.Cancel();
        }

        /// <summary>
        /// Registrations are copied and cleared under the lock and disposed outside it, as in
        /// RemoveToken; any callback that fires afterwards finds no entry and returns.
        /// </summary>
        public void Dispose()
        {
            List<CancellationTokenRegistration> toDispose;
            lock (lockObject)
            {
                toDispose = registrations.Values.ToList();
                registrations.Clear();
            }
            foreach (var registration in toDispose)
            {
                registration.Dispose();
            }
            metaTokenSource.Dispose();
        }

        private void RemoveTokenInternal(CancellationToken token)
        {
            if (registrations.TryGetValue(token, out var registration))
            {
                registration.Dispose();
                registrations.Remove(token);
            }
        }
    }
}
