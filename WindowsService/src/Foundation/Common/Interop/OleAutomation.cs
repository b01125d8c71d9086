using System;
using System.Runtime.InteropServices;

namespace WindowsService.Foundation.Common.Interop
{
    internal static class OleAutomation
    {
        /// <summary>
        /// False when no type library with this id and version is registered; path is then null.
        /// </summary>
        internal static bool TryQueryPathOfTypeLib(Guid libraryId, ushort majorVersion, ushort minorVersion, out string path)
        {
            var result = new HRESULT(UnsafeNativeMethods.QueryPathOfRegTypeLib(ref libraryId, majorVersion, minorVersion, 0, out path));
            if (result.Failed)
            {
                path = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the type library file without registering it; the marshaller builds proxies and
        /// stubs for its interfaces from it.
        /// </summary>
        internal static IOleMarshaller CreateTypeLibMarshaller(string typeLibraryFile)
        {
            return new TypeLibMarshaller(typeLibraryFile);
        }

        /// <summary>
        /// Fetches the object registered in the running object table under the file moniker of
        /// this name. Every COM failure, MK_E_UNAVAILABLE when nothing is registered under the name
        /// included, is thrown as InvalidOperationException around the exception of that HRESULT.
        /// </summary>
        internal static object GetRunningObject(string name)
        {
            ThrowIfFailed(UnsafeNativeMethods.GetRunningObjectTable(0, out var table), name);
            ThrowIfFailed(UnsafeNativeMethods.CreateFileMoniker(name, out var moniker), name);
            ThrowIfFailed(table.GetObject(moniker, out var runningObject), name);

            return runningObject;
        }

        private static void ThrowIfFailed(int hresult, string name)
        {
            var result = new HRESULT(hresult);
            if (result.Failed)
            {
                throw new InvalidOperationException($"Failed to get the running object '{name}'.", result.GetException());
            }
        }
    }
}
