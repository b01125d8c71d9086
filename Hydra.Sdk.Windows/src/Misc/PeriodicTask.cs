/*
 * Calls an action repeatedly, waiting one period before each call, so the first call comes after a
 * full period. The loop stops when the token is cancelled. Cancelling during the wait makes
 * Task.Delay throw, so the returned task ends cancelled. An exception from the action also ends
 * the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Hydra.Sdk.Windows.Misc
{
    public static class PeriodicTask
    {
        public static async Task Run(Action action, TimeSpan period, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(period, cancellationToken).ConfigureAwait(false);

                if (!cancellationToken.IsCancellationRequested)
                {
                    action();
                }
            }
        }

        /// <summary>
        /// With CancellationToken.None the loop only ends if the action throws.
        /// </summary>
        public static Task Run(Action action, TimeSpan period)
        {
            return Run(action, period, CancellationToken.None);
        }
    }
}
