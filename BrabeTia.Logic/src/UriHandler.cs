/*
 * Carries link commands between processes of the app over a named IPC remoting channel. The first
 * process calls Register to serve UriHandler on the port. A later process calls Forward to reach
 * that service and invoke HandleArgs, which then runs in the first process. HandleUri acts on the
 * URI host, raising the main window or the language event; any other host is ignored.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Windows;
using BrabeTia.Logic.Common;
using NLog;

namespace BrabeTia.Logic
{
    public sealed class UriHandler : MarshalByRefObject
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger(typeof(UriHandler));

        private UriHandler()
        {
        }

        /// <summary>
        /// Raised for the JP action, with the action text as data and typeof(UriHandler) as sender.
        /// </summary>
        public static event EventHandler<EventArgs<string>> OnChangeLanguage;

        public static bool Register(string name)
        {
            try
            {
                string currentUser;
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    currentUser = identity.Name;
                }

                // authorizedGroup names the current Windows user, which limits channel access to
                // that account. exclusiveAddressUse makes a second registration of the same port
                // throw, and that exception becomes false.
                var properties = new Hashtable
                {
                    { "portName", name },
                    { "authorizedGroup", currentUser },
                    { "exclusiveAddressUse", true }
                };
                var serverProvider = new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider
                {
                    TypeFilterLevel = TypeFilterLevel.Low
                };
                var ipcServerChannel = new System.Runtime.Remoting.Channels.Ipc.IpcServerChannel(properties, serverProvider);
                System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(ipcServerChannel, true);
                // SingleCall creates a fresh UriHandler for each remote call, so no state is kept
                // between calls.
                System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(
                    typeof(UriHandler),
                    "UriHandler",
                    System.Runtime.Remoting.WellKnownObjectMode.SingleCall);

                return true;
            }
            catch (System.Exception ex)
            {
                Logger.Warn(ex);
                return false;
            }
        }

        /// <summary>
        /// Passes a second instance's link command over the channel to the instance that
        /// registered it.
        /// </summary>
        public static void Forward(string name, string[] args)
        {
            if (args.Length == 0)
            {
                return;
            }

            try
            {
                System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(new System.Runtime.Remoting.Channels.Ipc.IpcClientChannel(), true);
                // This URL matches the port name and the object URI used in Register. If no
                // process serves it, the call fails and the failure is only logged.
                var handler = (UriHandler)Activator.GetObject(typeof(UriHandler), $"ipc://{name}/UriHandler");
                handler.HandleArgs(args);
            }
            catch (System.Exception ex)
            {
                Logger.Warn(ex);
            }
        }

        /// <summary>
        /// Called over the channel: handles the link command in the instance that runs.
        /// </summary>
        public void HandleArgs(string[] args)
        {
            ApplicationRunner.HandleUrlProtocol(args);
        }

        public static void HandleUri(Uri uri)
        {
            if (uri == null)
            {
                return;
            }

            var action = uri.Host.ToUpper(CultureInfo.InvariantCulture);
            switch (action)
            {
                case "SHOWONTOP":
                    // Invoke runs the window code synchronously on the UI thread, since HandleArgs
                    // can be called on a channel thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (Application.Current.MainWindow == null)
                        {
                            return;
                        }

                        Application.Current.MainWindow.Show();
                        Application.Current.MainWindow.WindowState = WindowState.Normal;
                        Application.Current.MainWindow.Activate();
                    });
                    break;
                case "JP":
                    OnChangeLanguage?.Invoke(typeof(UriHandler), new EventArgs<string>(action));
                    break;
                default:
                    return;
            }
        }
    }
}
