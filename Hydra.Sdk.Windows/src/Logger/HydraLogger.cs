/*
 * Sends log calls to the listeners added through AddHandler, in the order they were added. When
 * IsEnabled is false or no listeners exist, calls do nothing. An exception from one listener stops
 * the remaining listeners and reaches the caller.
 */
using System;
using System.Collections.Generic;

namespace Hydra.Sdk.Windows.Logger
{
    public static class HydraLogger
    {
        private static readonly List<BaseLoggerListener> LoggerListeners = new List<BaseLoggerListener>();
        public static bool IsEnabled { get; set; } = true;

        public static void AddHandler(BaseLoggerListener baseLoggerListener)
        {
            LoggerListeners.Add(baseLoggerListener);
        }

        public static void Trace(string message)
        {
            // Each public method wraps its call in a lambda, so that WriteLogMessage holds the
            // single enabled check and the loop.
            WriteLogMessage(listener => listener.Trace(message));
        }

        /// <summary>
        /// Each listener handles the formatting of args.
        /// </summary>
        public static void Trace(string message, params object[] args)
        {
            WriteLogMessage(listener => listener.Trace(message, args));
        }

        public static void Error(string message, params object[] args)
        {
            WriteLogMessage(listener => listener.Error(message, args));
        }

        public static void Error(string message, Exception exception)
        {
            WriteLogMessage(listener => listener.Error(message, exception));
        }

        private static void WriteLogMessage(Action<BaseLoggerListener> logAction)
        {
            if (!IsEnabled)
                return;
            
            foreach (var loggerListener in LoggerListeners)
            {
                logAction(loggerListener);
            }
        }
    }
}
