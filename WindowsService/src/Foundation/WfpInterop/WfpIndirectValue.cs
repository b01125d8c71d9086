/*
 * Represents a WFP value whose FwpValue0 carries a pointer to separately allocated memory, owned
 * through a MemoryReference that Dispose releases.
 */
#region Using Directives

using System;

#endregion

namespace WindowsService.Foundation.WfpInterop
{
    internal sealed class WfpIndirectValue : WfpValue, IDisposable
    {
        private readonly UnsafeNativeMethods.FwpDataType type;
        private readonly MemoryReference                 ptr;

        internal WfpIndirectValue(UnsafeNativeMethods.FwpDataType type, MemoryReference ptr)
        {
            this.type = type;
            this.ptr  = ptr;
        }

        public void Dispose()
        {
            this.ptr?.Dispose();
        }

        /// <summary>
        /// The address written here is valid only until Dispose; a null reference yields a zero
        /// pointer.
        /// </summary>
        internal override void GetValue(ref UnsafeNativeMethods.FwpValue0 value)
        {
            value.type = this.type;
            value.any  = this.ptr?.Address ?? IntPtr.Zero;
        }
    }
}
