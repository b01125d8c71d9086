/*
 * Startup and shutdown helpers for a WPF app. RunSingleInstance lets only the first process keep
 * running: it sends any link argument to that process and raises its window. InitSettings and
 * InitExceptionsHandling prepare the device id and error logging. ReleaseMutex undoes the startup
 * state at exit. The static mutex is created by RunSingleInstance and released by ReleaseMutex, so
 * the two belong at the start and end of the same run.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using NLog;
using BrabeTia.Logic.Configuration;
using BrabeTia.Logic.Diagnostics;
using BrabeTia.Logic.Helper;
using BrabeTia.Logic.Common;

namespace BrabeTia.Logic
{
    public static class ApplicationRunner
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Because it is named, every process started with the same name opens the same system
        /// mutex; it is null until RunSingleInstance runs.
        /// </summary>
        private static Mutex mutex;

        public static void RunSingleInstance(string name, string customProtocol, string mainWindowTitle, StartupEventArgs args)
        {
            Logger.Trace("Application startup");
            mutex = new Mutex(false, name);
            // Only the process that takes the exclusive IPC port first gets true; a later process
            // gets false and acts as a client.
            var result = UriHandler.Register(customProtocol);
            Logger.Trace(CultureInfo.InvariantCulture, result);
            // The link command is handled before the instance check: the first instance handles it
            // itself, and a second instance launched by a link passes it on before it exits.
            if (result)
            {
                HandleUrlProtocol(args.Args);
            }
            else
            {
                UriHandler.Forward(customProtocol, args.Args);
            }

            // A zero timeout tries to take ownership without blocking; true means no other process
            // holds it, so this one is first and startup continues.
            if (mutex.WaitOne(TimeSpan.Zero, false))
            {
                return;
            }

            ActivateSingleInstance(mainWindowTitle);
            Logger.Trace("Another instance is already running, terminate.");
            // The second process ends here with exit code 1, after its link was forwarded and the
            // first window raised.
            Environment.Exit(1);
        }

        public static void InitSettings(string appName)
        {
            DeviceInfo.SetAppName(appName);

            // An id that is already stored is kept, so the device id stays the same across runs;
            // only an empty one is filled in.
            if (!String.IsNullOrEmpty(Settings.AppSettings.DeviceId))
            {
                return;
            }

            Settings.AppSettings.DeviceId = DeviceInfo.DeviceId;
        }

        public static void InitExceptionsHandling(System.Windows.Threading.DispatcherObject dispatcherObject)
        {
            // The order is kept: the policy is set up, then bound to the UI dispatcher, then
            // ApplicationExceptionHandler is added.
            ExceptionPolicy.Setup();
            ExceptionPolicy.Attach(dispatcherObject.Dispatcher);
            ExceptionManager.AddExceptionHandler(ApplicationExceptionHandler);
        }

        public static void ReleaseMutex()
        {
            Logger.Trace("Application exit");
            // The null check allows this call when RunSingleInstance never ran; Mutex.ReleaseMutex
            // must run on the thread that took ownership in WaitOne.
            mutex?.ReleaseMutex();
            ExceptionPolicy.Teardown();
        }

        private static void ApplicationExceptionHandler(ExceptionInfo args)
        {
            // Only the type, stack and origin are logged, not the exception message.
            var exceptionString = string.Format(CultureInfo.InvariantCulture, "Type {0} \nStack: {1}\nSite: {2}",
                args.ExceptionObject.GetType(), args.StackTrace, args.Origin);
            var errorMessage = "Unhandled exception occured of type: " + exceptionString;
            Logger.Error(errorMessage);
        }

        private static void ActivateSingleInstance(string windowTitle)
        {
            var currentProcess = Process.GetCurrentProcess();

            foreach (var process in Process.GetProcessesByName(currentProcess.ProcessName))
            {
                if (process.Id == currentProcess.Id)
                {
                    continue;
                }

                var handle = process.MainWindowHandle;
                if (handle != IntPtr.Zero)
                {
                    WindowNativeMethods.ShowWindowInternal(handle);
                    WindowNativeMethods.SetForegroundWindowInternal(handle);
                }
                else
                {
                    // A process with no main window handle has its window found by process id and
                    // title, and it is only shown, not brought to the foreground.
                    handle = WindowNativeMethods.GetWindowHandle(process.Id, windowTitle);
                    WindowNativeMethods.ShowWindowInternal(handle);
                }
            }
        }

        /// <summary>
        /// Runs at startup and also, through UriHandler.HandleArgs, for links forwarded from a
        /// second process.
        /// </summary>
        internal static void HandleUrlProtocol(string[] args)
        {
            if (args.Length == 0)
            {
                return;
            }

            Uri uri = null;
            try
            {
                // Only the first argument is used, trimmed; a malformed value leaves uri null,
                // which HandleUri ignores.
                uri = new Uri(args[0].Trim());
            }
            catch (UriFormatException ex)
            {
                Logger.Warn(ex);
            }

            UriHandler.HandleUri(uri);
        }
    }
}
