/*
 * Holds a WFP value of 32 bits or fewer directly in the pointer-sized field of FwpValue0, together
 * with its FwpDataType tag, so no unmanaged memory is needed.
 */
#region Using Directives

using System;

#endregion

namespace WindowsService.Foundation.WfpInterop
{
    internal sealed class WfpEmbeddedValue : WfpValue
    {
        private readonly UnsafeNativeMethods.FwpDataType type;
        private readonly IntPtr any;

        internal WfpEmbeddedValue(byte value)
        {
            this.type = UnsafeNativeMethods.FwpDataType.FwpUint8;
            this.any = (IntPtr)value;
        }

        internal WfpEmbeddedValue(sbyte value)
        {
            this.type = UnsafeNativeMethods.FwpDataType.FwpInt8;
            this.any = (IntPtr)value;
        }

        internal WfpEmbeddedValue(ushort value)
        {
            this.type = UnsafeNativeMethods.FwpDataType.FwpUint16;
            this.any = (IntPtr)value;
        }

        internal WfpEmbeddedValue(short value)
        {
            this.type = UnsafeNativeMethods.FwpDataType.FwpInt16;
            this.any = (IntPtr)value;
        }

        /// <summary>
        /// The cast through int keeps the bit pattern of values above int.MaxValue instead of
        /// overflowing the IntPtr conversion in a 32-bit process; for example, 0xFFFFFFFF becomes
        /// -1.
        /// </summary>
        internal WfpEmbeddedValue(uint value)
        {
            this.type = UnsafeNativeMethods.FwpDataType.FwpUint32;
            this.any = (IntPtr)(int)value;
        }

        internal WfpEmbeddedValue(int value)
        {
            this.type = UnsafeNativeMethods.FwpDataType.FwpInt32;
            this.any = (IntPtr)value;
        }

        /// <summary>
        /// Copies the tag and the embedded bits into the native struct.
        /// </summary>
        internal override void GetValue(ref UnsafeNativeMethods.FwpValue0 value)
        {
            value.type = this.type;
            value.any = this.any;
        }
    }
}
