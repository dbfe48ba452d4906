using System.Threading;
using UnityEngine;

namespace ApiTest
{
    /// <summary>
    /// Cancellation tied to the life of the app: everything handed out here is cancelled when the
    /// app quits.
    /// </summary>
    public static class UniTaskHelper
    {
        private static readonly CancellationTokenSource Lifetime = new CancellationTokenSource();

        static UniTaskHelper()
        {
            Application.quitting += Lifetime.Cancel;
        }

        public static CancellationToken GetCancellationTokenLifetime()
        {
            return Lifetime.Token;
        }

        /// <summary>
        /// A source of the caller's own, which it may cancel without touching the others.
        /// </summary>
        public static CancellationTokenSource GetLifetimeCancellationTokenSource()
        {
            return CancellationTokenSource.CreateLinkedTokenSource(Lifetime.Token);
        }

        public static CancellationToken GetCancellationAfterDelay(int milliseconds)
        {
            var source = GetLifetimeCancellationTokenSource();
            source.CancelAfter(milliseconds);
            return source.Token;
        }
    }
}
