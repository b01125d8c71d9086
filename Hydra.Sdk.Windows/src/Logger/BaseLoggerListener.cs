/*
 * Defines the abstract logging sink whose subclasses implement the Trace and Error overloads, and
 * gives them a shared helper that builds the text they write. That text is a bracketed local
 * timestamp, a bracketed message type, then the message.
 */
using System;
using System.Globalization;

namespace Hydra.Sdk.Windows.Logger
{
    public abstract class BaseLoggerListener
    {
        public abstract void Trace(string message);

        public abstract void Trace(string message, params object[] args);

        public abstract void Error(string message, params object[] args);

        public abstract void Error(string message, Exception exception);

        /// <summary>
        /// With no args the message is used verbatim, so braces in it are not read as placeholders;
        /// otherwise it is formatted with the invariant culture. The result looks like "[MM/dd
        /// HH:mm:ss] [type] text".
        /// </summary>
        protected string CreateDecoratedMessage(string messageType, string message, params object[] args)
        {
            return $"{GetLogPrefixString(messageType)}{(args.Length == 0 ? message : string.Format(CultureInfo.InvariantCulture, message, args))}";
        }

        private static string GetLogPrefixString(string logMessageType)
        {
            return
                $"[{DateTime.Now.ToString("MM/dd HH:mm:ss", CultureInfo.InvariantCulture)}] " +
                $"[{logMessageType}] ";
        }
    }
}
