/*
 * Exposes WaitHandle waits as tasks without blocking a thread. After quick synchronous checks, the
 * wait is registered with the thread pool, and its callback completes a TaskCompletionSource. The
 * result is true when the handle is signaled and false on timeout. A token that can be cancelled
 * gets its own registration, which cancels the same source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WindowsService.Foundation.Common.Threading
{
    internal static class WaitHandleExtensions
    {
        internal static Task WaitOneAsync(this WaitHandle handle)
        {
            // With an infinite timeout the thread-pool callback never reports a timeout, so this
            // task only finishes once the handle is signaled.
            return WaitOneAsync(handle, Timeout.InfiniteTimeSpan);
        }

        internal static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout)
        {
            return WaitOneAsync(handle, timeout, CancellationToken.None);
        }

        internal static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout, CancellationToken cancellationToken)
        {
            // WaitOne(0) tests the handle without blocking. A signaled handle returns a completed
            // true task even when the token is already cancelled.
            if (handle.WaitOne(0))
            {
                return Task.FromResult(true);
            }

            if (timeout == TimeSpan.Zero)
            {
                return Task.FromResult(false);
            }

            // An already cancelled token yields false here, not a cancelled task as happens when
            // cancellation arrives during the wait.
            if (cancellationToken.IsCancellationRequested)
            {
                return Task.FromResult(false);
            }
            
            if (cancellationToken.CanBeCanceled)
            {
                return WaitInternalAsync(handle, timeout, cancellationToken);
            }

            return WaitInternalAsync(handle, timeout);
        }

        private static async Task<bool> WaitInternalAsync(WaitHandle handle, TimeSpan timeout, CancellationToken token)
        {
            var tcs = new TaskCompletionSource<bool>();

            // Cancellation calls TrySetCanceled, so the awaited task throws TaskCanceledException.
            // Both registrations are disposed when the await ends, the token registration first.
            using (new ThreadPoolRegistration(handle, timeout, tcs))
            using (token.Register(state => ((TaskCompletionSource<bool>)state).TrySetCanceled(), tcs, useSynchronizationContext: false))
            {
                return await tcs.Task.ConfigureAwait(false);
            }
        }

        private static async Task<bool> WaitInternalAsync(WaitHandle handle, TimeSpan timeout)
        {
            var tcs = new TaskCompletionSource<bool>();

            using (new ThreadPoolRegistration(handle, timeout, tcs))
            {
                return await tcs.Task.ConfigureAwait(false);
            }
        }

        private sealed class ThreadPoolRegistration : IDisposable
        {
            private readonly RegisteredWaitHandle registeredWaitHandle;

            internal ThreadPoolRegistration(WaitHandle handle, TimeSpan timeout, TaskCompletionSource<bool> tcs)
            {
                // executeOnlyOnce makes the callback run a single time: a signal (timedOut false)
                // completes the task with true, and a timeout completes it with false.
                registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(
                    handle,
                    callBack: (state, timedOut) => ((TaskCompletionSource<bool>)state).TrySetResult(!timedOut),
                    state: tcs,
                    timeout: timeout,
                    executeOnlyOnce: true
                );
            }

            /// <summary>
            /// Disposal unregisters the wait whether the task finished by signal, timeout or
            /// cancellation, so no callback stays pending on the thread pool.
            /// </summary>
            public void Dispose() => registeredWaitHandle.Unregister(waitObject: null);
        }
    }
}
