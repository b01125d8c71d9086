using WindowsService.Foundation.Common.Interop;
using Microsoft.Win32.SafeHandles;


namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Represents an object that contains a handle to a user-mode session to the Base Filtering Engine.
    /// </summary>
    [System.Security.SecurityCritical]
    internal sealed class FwpmEngineHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        internal FwpmEngineHandle()
            : base(ownsHandle: true)
        { }


        [System.Security.SecurityCritical]
        protected override bool ReleaseHandle()
        {
            // Closing the engine session also removes the objects that a dynamic session added.
            return UnsafeNativeMethods.FwpmEngineClose0(this.handle) == Win32Error.ERROR_SUCCESS;
        }
    }
}
