/*
 * Turns any Win32Error other than ERROR_SUCCESS into a NetworkInformationException built from its
 * Value; success returns without effect.
 */
using System.Net.NetworkInformation;
using WindowsService.Foundation.Common.Interop;

namespace WindowsService.Foundation.Common.Networking
{
    internal static class NetworkErrorExtensions
    {
        public static void ThrowIfError(this Win32Error resultCode)
        {
            if (resultCode != Win32Error.ERROR_SUCCESS)
            {
                throw new NetworkInformationException(resultCode.Value);
            }
        }
    }
}
