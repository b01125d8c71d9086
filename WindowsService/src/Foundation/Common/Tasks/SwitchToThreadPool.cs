using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace WindowsService.Foundation.Common.Tasks
{
    /// <summary>
    /// Awaiting it resumes the method on a thread-pool thread, which is an MTA thread. The default
    /// value does not yield when the caller already runs on the thread pool; forceYield always
    /// queues the continuation.
    /// </summary>
    internal readonly struct SwitchToThreadPool : ICriticalNotifyCompletion
    {
        private readonly bool forceYield;

        internal SwitchToThreadPool(bool forceYield)
        {
            this.forceYield = forceYield;
        }

        public bool IsCompleted => !forceYield && Thread.CurrentThread.IsThreadPoolThread;

        public SwitchToThreadPool GetAwaiter() => this;

        public void GetResult()
        {
        }

        public void OnCompleted(Action continuation)
        {
            ThreadPool.QueueUserWorkItem(state => ((Action)state)(), continuation);
        }

        public void UnsafeOnCompleted(Action continuation)
        {
            ThreadPool.UnsafeQueueUserWorkItem(state => ((Action)state)(), continuation);
        }
    }
}
