using System.Threading;
using System.Threading.Tasks;

namespace WindowsService.Foundation.Common.Threading
{
    internal static class TaskExceptionExtensions
    {
        /// <summary>
        /// Observes a later fault of the task so it is neither rethrown nor reported as an
        /// unobserved task exception; the task itself is left running.
        /// </summary>
        internal static void SwallowException(this Task task)
        {
            task.ContinueWith(
                t => t.Exception,
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }
    }
}
