using WindowsService.Foundation.Common.Tasks;

namespace WindowsService.Foundation.Common.Threading
{
    internal static class Context
    {
        /// <summary>
        /// Await the result to continue on the thread pool. With forceYield false a caller that is
        /// already on a thread-pool thread goes on without a switch.
        /// </summary>
        internal static SwitchToThreadPool SwitchToThreadPool(bool forceYield)
        {
            return new SwitchToThreadPool(forceYield);
        }
    }
}
