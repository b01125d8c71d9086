#region Using Directives

using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

#endregion

namespace WindowsService.Foundation.FileSystemSecurity
{
    internal static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Sets an allow rule of full control for the current user on the directory, inherited by
        /// its files and subdirectories; a rule the user already has is replaced.
        /// </summary>
        internal static void EnsureCurrentUserFullAccessRights(this DirectoryInfo directory)
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                var security = directory.GetAccessControl();
                security.SetAccessRule(new FileSystemAccessRule(
                    identity.User,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
                directory.SetAccessControl(security);
            }
        }
    }
}
