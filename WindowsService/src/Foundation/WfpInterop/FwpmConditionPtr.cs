/*
 * Allocates unmanaged memory sized for a fixed number of filter condition structures and frees it
 * when the safe handle is released. Callers write the conditions at Address and pass Count with
 * it.
 */
using System;
using System.Runtime.InteropServices;


namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Represents an array of <see cref="UnsafeNativeMethods.FwpmFilterCondition0"/> structures
    /// that conditions for filtering packets are stored.
    /// </summary>
    internal sealed class FwpmConditionPtr : MemoryReference
    {
        internal FwpmConditionPtr(int count)
            : base(IntPtr.Zero, ownsHandle: true)
        {
            if (count <= 0)
            {
                throw new ArgumentOutOfRangeException("count", ErrorMessages.NumberOfConditionsMustBeGreaterThanZero);
            }

            this.Count = count;

            // The size is the marshaled size of one structure times Count, so three conditions
            // take three structure sizes; the block is not initialized.
            IntPtr memory = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UnsafeNativeMethods.FwpmFilterCondition0)) * this.Count);
            this.SetHandle(memory);
        }


        internal int Count { get; }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(this.Address);
            return true;
        }
    }
}
