/*
 * Writes an FwpEmpty value with a zero pointer; WfpValue.Empty holds the shared instance.
 */
#region Using Directives

using System;

#endregion

namespace WindowsService.Foundation.WfpInterop
{
    internal sealed class WfpEmptyValue : WfpValue
    {
        internal override void GetValue(ref UnsafeNativeMethods.FwpValue0 value)
        {
            value.type = UnsafeNativeMethods.FwpDataType.FwpEmpty;
            value.any  = IntPtr.Zero;
        }
    }
}
