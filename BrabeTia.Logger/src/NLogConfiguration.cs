/*
 * Builds an NLog configuration in code that sends every level from all loggers to a daily file in
 * local application data, under a folder named after the entry assembly, then installs it
 * globally.
 */
using System;
using System.IO;
using System.Reflection;

using NLog.Config;
using NLog.Targets;

namespace BrabeTia.Logger
{
    public static class NLogConfiguration
    {
        public static void InitLoggerConfig()
        {
            LoggingConfiguration config = new LoggingConfiguration();
            string appName = Assembly.GetEntryAssembly().GetName().Name;

            // The target stays open: the configuration writes through it from now on.
            FileTarget fileTarget = new FileTarget();
            fileTarget.Name = "file";
            fileTarget.FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "ExampleVendor_Co", appName, "logs", "${shortdate}.log");
            fileTarget.Layout = "${time}|${uppercase:${level}}|${logger}|${message}";
            // 0x100000 bytes is 1 MiB; files past that size are archived.
            fileTarget.ArchiveAboveSize = 0x100000;
            config.AddTarget("file", fileTarget);
            config.AddRuleForAllLevels("file", "*");

            NLog.LogManager.Configuration = config;
            // Logged after the assignment, so it goes through the new file target.
            NLog.LogManager.GetCurrentClassLogger().Debug("Using programmatic config");
        }
    }
}
