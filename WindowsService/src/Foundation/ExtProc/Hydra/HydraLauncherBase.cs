/*
 * Base for launchers of an external process. Subclasses implement Launch and the storage path, and
 * use the helpers here to build the command-line arguments and a random name for the ready event
 * passed with --rdy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace WindowsService.Foundation.ExtProc.Hydra
{
    internal abstract class HydraLauncherBase : IHydraLauncher
    {
        public abstract Task<MelraDorConnectParameters> Launch(bool enableHydraLogs);
        public abstract string GetIsolatedStoragePath();

        protected static bool DisableSwitchToMTA => MelraDor.DisableSwitchToMTA;

        protected static IReadOnlyCollection<string> BuildDefaultArgumentsList(string eventName, string logsDirectory)
        {
            // The ready option and its value form one list element, while the log options below
            // are added as separate elements.
            var defaultArgs = new List<string> { $"--rdy {eventName}" };

            var logFile = GetLogFile(logsDirectory);
            var logSeverity = GetLogSeverity();
            // The log options are added only as a pair, so both the quoted file and the severity
            // must be non-blank.
            if (!string.IsNullOrWhiteSpace(logFile) && !string.IsNullOrWhiteSpace(logSeverity))
            {
                defaultArgs.Add("--log");
                defaultArgs.Add(logFile);
                defaultArgs.Add("--sev");
                defaultArgs.Add(logSeverity);
            }

            return defaultArgs.AsReadOnly();
        }

        protected static string CreateRandomEventName()
        {
            // The ticks only set the buffer size to 8 bytes. The random fill overwrites them,
            // which gives 16 uppercase hex characters.
            var buffer = BitConverter.GetBytes(DateTime.Now.Ticks);

            try
            {
                using (var rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(buffer);
                }
            }
            catch
            {
                // If the random generator fails, a GUID in N format (32 hex digits, no dashes) is
                // used instead.
                var guid = Guid.NewGuid();
                return guid.ToString("N", CultureInfo.InvariantCulture).ToUpperInvariant();
            }

            return BitConverter.ToString(buffer).Replace("-", string.Empty).ToUpperInvariant();
        }

        protected static string GetLogFile(string logsDirectory)
        {
            // The path is wrapped in double quotes so a directory containing spaces stays one
            // command-line token.
            var logFile = Path.Combine(logsDirectory, "hydra.log");

            return !string.IsNullOrWhiteSpace(logFile)
                ? "\"" + logFile + "\""
                : string.Empty;
        }

        protected static string GetLogSeverity()
        {
            return "trace";
        }
    }
}
