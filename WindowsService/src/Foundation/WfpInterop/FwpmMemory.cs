/*
 * Holds a pointer to memory handed out by the Base Filtering Engine and returns it through
 * FwpmFreeMemory0 when the handle is released.
 */
using System;


namespace WindowsService.Foundation.WfpInterop
{
    /// <remarks><see cref="https://msdn.microsoft.com/en-us/library/windows/desktop/aa363894.aspx"/></remarks>
    [System.Security.SecurityCritical]
    internal sealed class FwpmMemory : MemoryReference
    {
        internal FwpmMemory()
            : base(IntPtr.Zero, ownsHandle: true)
        { }


        [System.Security.SecurityCritical]
        protected override bool ReleaseHandle()
        {
            UnsafeNativeMethods.FwpmFreeMemory0(ref this.handle);
            // Clears the field so that Address no longer exposes the freed pointer.
            this.handle = IntPtr.Zero;

            return true;
        }
    }
}
