/*
 * Builds the SDK's data folder path on every access. Under the SYSTEM account it uses the
 * machine-wide application data folder, otherwise the user's local one. Below that come a fixed
 * vendor folder and the current process name, so each executable gets its own folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;

namespace Hydra.Sdk.Windows.Misc
{
    internal static class SdkFilePath
    {
        internal static string Get => Path.Combine(
            Environment.GetFolderPath(WindowsIdentity.GetCurrent().IsSystem ?
                Environment.SpecialFolder.CommonApplicationData :
                Environment.SpecialFolder.LocalApplicationData),
            "ZendaLio_Inc",
            Process.GetCurrentProcess().ProcessName);
    }
}
