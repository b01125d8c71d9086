/*
 * Task helpers for polling, cancellation, event waiting and event raising. WaitUntil races a
 * polling loop against an optional timer and cancels the loser through a linked token;
 * WhenAnyCancelRest does the same for caller-supplied task factories. The WaitForEventAsync
 * overloads subscribe a handler that completes a TaskCompletionSource, and they unsubscribe in
 * finally whether the wait ends by event or by cancellation. The Safe methods invoke event
 * handlers asynchronously and discard exceptions, and the Parallel variants call each subscriber
 * separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WindowsService.Foundation.Common.Threading
{
    internal static class TaskServices
    {
        private static readonly TimeSpan DefaultPollInterval = TimeSpan.FromMilliseconds(100);

        internal const string TimeoutNonNegativeOrMinusOne = "The timeout must be non-negative or -1, and it must be less than or equal to Int32.MaxValue.";

        internal static Task<bool> WaitUntil(this Func<bool> operation, CancellationToken token)
        {
            return WaitUntil(operation, Timeout.InfiniteTimeSpan, token);
        }

        internal static Task<bool> WaitUntil(this Func<bool> operation, TimeSpan timeout, CancellationToken token = default)
        {
            return WaitUntil(operation, timeout, DefaultPollInterval, token);
        }

        /// <summary>
        /// Returns true once operation returns true, and false when timeout elapses first. With
        /// pollInterval 100 ms and timeout 1 s, operation runs about ten times before the timer
        /// wins. Cancellation of token surfaces as an exception from the delays, not as false.
        /// </summary>
        internal static async Task<bool> WaitUntil(this Func<bool> operation, TimeSpan timeout, TimeSpan pollInterval, CancellationToken token = default)
        {
            async Task<bool> Poll()
            {
                await Context.SwitchToThreadPool(true);

                token.ThrowIfCancellationRequested();

                // operation is checked before the first delay, so a condition that is already true
                // returns without waiting.
                while (!operation())
                {
                    await Task.Delay(pollInterval, token).ConfigureAwait(false);
                }

                return true;
            }

            async Task<bool> ExpireTimer()
            {
                await Task.Delay(timeout, token).ConfigureAwait(false);

                return false;
            }

            IEnumerable<Task<bool>> GetTasks()
            {
                yield return Poll();

                // An infinite timeout yields only Poll, so the wait ends solely on success,
                // cancellation or an exception thrown by operation.
                if (timeout != Timeout.InfiniteTimeSpan)
                {
                    yield return ExpireTimer();
                }
            }

            token.ThrowIfCancellationRequested();

            // Unwrap gives the first finished task's result or rethrows its exception. The local
            // functions read token, so they take the linked one, which stops the other task.
            using (var stop = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                token = stop.Token;
                try
                {
                    return await Task.WhenAny(GetTasks()).Unwrap().ConfigureAwait(false);
                }
                finally
                {
                    // Cancelling in finally stops the still-running task's delay, whether the
                    // winner returned or threw.
                    stop.Cancel();
                }
            }
        }

        /// <summary>
        /// Task.Delay with zero returns an already completed task, which is cached here alongside
        /// the two cached Boolean results.
        /// </summary>
        internal static Task CompletedTask { get; } = Task.Delay(TimeSpan.Zero);

        internal static Task<bool> FalseTask { get; } = Task.FromResult(false);

        internal static Task<bool> TrueTask { get; } = Task.FromResult(true);

        /// <summary>
        /// Requires a token that is already cancelled and throws ArgumentOutOfRangeException
        /// otherwise. The returned task wraps an empty action bound to that token.
        /// </summary>
        internal static Task FromCanceled(CancellationToken cancellationToken)
        {
            if (!cancellationToken.IsCancellationRequested)
            {
                throw new ArgumentOutOfRangeException(nameof(cancellationToken));
            }

            return new Task(() => { }, cancellationToken);
        }

        internal static Task<TResult> FromCanceled<TResult>(CancellationToken cancellationToken)
        {
            if (!cancellationToken.IsCancellationRequested)
            {
                throw new ArgumentOutOfRangeException(nameof(cancellationToken));
            }

            return new Task<TResult>(function: () => default, cancellationToken);
        }

        /// <summary>
        /// The dummy argument only lets the compiler infer T; the returned task is already in the
        /// Canceled state.
        /// </summary>
        internal static Task<T> FromCanceled<T>(T dummy)
        {
            var task = new TaskCompletionSource<T>();
            task.SetCanceled();

            return task.Task;
        }

        /// <summary>
        /// Completes when token is cancelled. A token that is already cancelled runs the
        /// registration callback at once, and a token that can never be cancelled leaves the
        /// returned task pending forever.
        /// </summary>
        internal static async Task WhenCancelled(CancellationToken token)
        {
            var tcs = new TaskCompletionSource<object>();

            using (token.Register(() => tcs.SetResult(null)))
            {
                await tcs.Task.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Handle task exceptions
        /// </summary>
        internal static async Task SafeEmitAsync<TData>(this ValueEventHandler<TData> handler, object sender, TData value)
        {
            if (handler == null)
            {
                return;
            }

            // The handler runs through BeginInvoke/EndInvoke wrapped by FromAsync. Any exception,
            // including one thrown by the handler itself, is caught here, so the returned task
            // completes successfully.
            try
            {
                await Task.Factory.FromAsync(
                    handler.BeginInvoke,
                    handler.EndInvoke,
                    sender,
                    new ValueEventArgs<TData>(value),
                    state: null)
                    .ConfigureAwait(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handle task exceptions
        /// </summary>
        internal static async Task SafeInvokeAsync<TArgs>(this EventHandler<TArgs> handler, object sender, TArgs args)
        {
            if (handler == null)
            {
                return;
            }

            try
            {
                await Task.Factory.FromAsync(
                    handler.BeginInvoke,
                    handler.EndInvoke,
                    sender,
                    args,
                    state: null)
                    .ConfigureAwait(false);
            }
            catch
            {
            }
        }

        internal static async Task SafeInvokeAsyncParallel<TArgs>(this EventHandler<TArgs> handler, object sender, TArgs args)
            where TArgs : EventArgs
        {
            if (handler == null)
            {
                return;
            }

            // Each subscriber goes through SafeInvokeAsync on its own, so a throwing subscriber
            // neither stops nor faults the others, and WhenAll waits for all of them.
            await Task.WhenAll(handler.GetInvocationList()
                .Cast<EventHandler<TArgs>>()
                .Select(h => h.SafeInvokeAsync(sender, args)))
                .ConfigureAwait(false);
        }

        internal static async Task SafeEmitAsyncParallel<TData>(this ValueEventHandler<TData> handler, object sender, TData data)
        {
            if (handler == null)
            {
                return;
            }

            // Uses the same per-subscriber fan-out as SafeInvokeAsyncParallel, for
            // ValueEventHandler subscribers.
            await Task.WhenAll(handler.GetInvocationList()
                .Cast<ValueEventHandler<TData>>()
                .Select(h => h.SafeEmitAsync(sender, data)))
                .ConfigureAwait(false);
        }

        internal static async Task WaitForEventAsync(Action<EventHandler> subscribe, Action<EventHandler> unsubscribe)
        {
            await WaitForEventAsync(subscribe, unsubscribe, CancellationToken.None).ConfigureAwait(false);
        }

        internal static async Task WaitForEventAsync(Action<EventHandler> subscribe, Action<EventHandler> unsubscribe, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<object>();

            // Registration comes before subscribing, so an already cancelled token cancels tcs at
            // once. The await then throws TaskCanceledException, and finally still unsubscribes.
            var registration = cancellationToken.Register(() => tcs.TrySetCanceled());

            void OnEvent(object sender, EventArgs e)
            {
                // TrySetResult makes any later raise of the event a harmless no-op.
                tcs.TrySetResult(null);
            }

            subscribe(OnEvent);

            try
            {
                await tcs.Task.ConfigureAwait(false);
            }
            finally
            {
                registration.Dispose();

                unsubscribe(OnEvent);
            }
        }

        internal static Task<TArgs> WaitForEventAsync<TArgs>(Action<EventHandler<TArgs>> subscribe, Action<EventHandler<TArgs>> unsubscribe,
            CancellationToken cancellationToken)
            where TArgs : EventArgs
        {
            // A filter that accepts every argument makes this complete on the first event raised.
            return WaitForEventAsync(subscribe, unsubscribe, (TArgs args) => true, cancellationToken);
        }

        internal static async Task<TArgs> WaitForEventAsync<TArgs>(Action<EventHandler<TArgs>> subscribe, Action<EventHandler<TArgs>> unsubscribe,
            Func<TArgs, bool> argFilter, CancellationToken cancellationToken)
            where TArgs : EventArgs
        {
            var tcs = new TaskCompletionSource<TArgs>();

            var registration = cancellationToken.Register(() => tcs.TrySetCanceled());

            void OnEvent(object sender, TArgs e)
            {
                // Events rejected by argFilter are ignored and the wait continues; the first
                // accepted event supplies the returned args.
                if (argFilter(e))
                {
                    tcs.TrySetResult(e);
                }
            }

            subscribe(OnEvent);

            try
            {
                return await tcs.Task.ConfigureAwait(false);
            }
            finally
            {
                registration.Dispose();

                unsubscribe(OnEvent);
            }
        }

        /// <summary>
        /// Starts every factory with a token that fires when either the caller cancels or this
        /// method finishes. It returns the result of the first task to complete, and rethrows that
        /// task's exception if it failed. An empty factory list makes WhenAny throw
        /// ArgumentException.
        /// </summary>
        internal static async Task<TResult> WhenAnyCancelRest<TResult>(IEnumerable<Func<CancellationToken, Task<TResult>>> taskFactories, CancellationToken cancellationToken)
        {
            using (var linkedTokenSource = new CancellationTokenSource())
            using (var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(linkedTokenSource.Token, cancellationToken))
            {
                try
                {
                    var tasks = taskFactories.Select(func => func(combinedTokenSource.Token)).ToHashSet();

                    var taskResult = await Task.WhenAny(tasks).ConfigureAwait(false);

                    // Every task except the winner has SwallowException called on it before the
                    // finally cancels them.
                    foreach (var task in tasks.Except(new[] { taskResult }))
                    {
                        task.SwallowException();
                    }

                    return await taskResult.ConfigureAwait(false);
                }
                finally
                {
                    // Cancelling linkedTokenSource trips combinedTokenSource, which signals every
                    // task still running to stop.
                    linkedTokenSource.Cancel();
                }
            }
        }

        /// <summary>
        /// Same as the generic overload, for tasks that produce no result.
        /// </summary>
        internal static async Task WhenAnyCancelRest(IEnumerable<Func<CancellationToken, Task>> taskFactories, CancellationToken cancellationToken)
        {
            using (var linkedTokenSource = new CancellationTokenSource())
            using (var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(linkedTokenSource.Token, cancellationToken))
            {
                try
                {
                    var tasks = taskFactories.Select(func => func(combinedTokenSource.Token)).ToHashSet();

                    var taskResult = await Task.WhenAny(tasks).ConfigureAwait(false);

                    foreach (var task in tasks.Except(new[] { taskResult }))
                    {
                        task.SwallowException();
                    }

                    await taskResult.ConfigureAwait(false);
                }
                finally
                {
                    linkedTokenSource.Cancel();
                }
            }
        }

        /// <summary>
        /// Completes when the handle is signaled, with no timeout. The callback runs once, and the
        /// registration is removed in finally.
        /// </summary>
        internal static async Task AsTask(this WaitHandle waitHandle)
        {
            var tcs = new TaskCompletionSource<object>();

            var registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(waitHandle,
                callBack: (state, timedOut) => { tcs.TrySetResult(state); }, state: null,
                timeout: Timeout.InfiniteTimeSpan, executeOnlyOnce: true);

            try
            {
                await tcs.Task.ConfigureAwait(false);
            }
            finally
            {
                registeredWaitHandle.Unregister(null);
            }
        }
    }
}
