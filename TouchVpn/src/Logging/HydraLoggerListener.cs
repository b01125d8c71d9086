/*
 * Forwards log calls from the Hydra SDK's listener base class to an NLog logger named "HYDRA". Any
 * format arguments are applied with the invariant culture, so numbers and dates in the output do
 * not depend on the machine's locale.
 */
using System;
using System.Globalization;
using Hydra.Sdk.Common.Logger;
using NLog;

namespace TouchVpn.Logging
{
    internal class HydraLoggerListener : BaseLoggerListener
    {
        private static readonly ILogger Logger = LogManager.GetLogger("HYDRA");

        public override void Trace(string message)
        {
            Logger.Trace(message);
        }

        public override void Trace(string message, params object[] args)
        {
            Logger.Trace(CultureInfo.InvariantCulture, message, args);
        }

        public override void Error(string message, params object[] args)
        {
            Logger.Error(CultureInfo.InvariantCulture, message, args);
        }

        public override void Error(string message, Exception exception)
        {
            // Joins the message and the exception into one entry of the form "message: exception",
            // so the exception text stays next to its context.
            Logger.Error(CultureInfo.InvariantCulture, "{0}: {1}", message, exception);
        }
    }
}
