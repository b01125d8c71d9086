using System;
using System.Globalization;


namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Provides a factory that creates instance of filter <see cref="WfpValue" /> which is representing a weight of the
    /// <see cref="Filter" /> object within its current <see cref="Layer" /> sub-layer. 
    /// The weight can be automatic, or a range value from 0 to 15, or a 64 bit integer.
    /// See <a href="https://msdn.microsoft.com/en-us/library/windows/desktop/aa366199.aspx">FWP_VALUE0</a>.
    /// </summary>
    internal static class FilterWeight
    {
        /// <summary>
        /// Tells the filter engine to automatically assign a weight.
        /// </summary>
        internal static WfpValue Automatic()
        {
            // The empty value is a shared instance; Verify recognises it by reference, not by
            // content.
            return WfpValue.Empty;
        }

        /// <summary>
        /// Specifies the weight range in 4 bits.
        /// </summary>
        /// <param name="value">Can be any value from 0 to 15.</param>
        internal static WfpValue Range(byte value)
        {
            // A byte is never below zero, so only the upper bound 15 can fail here.
            if (value < 0 || value > 15)
            {
                throw new ArgumentOutOfRangeException("value", ErrorMessages.WeightMustBeInTheRange15);
            }

            return WfpValue.Create(value);
        }

        /// <summary>
        /// Specifies the 64 bit integer weight.
        /// </summary>
        /// <param name="value">Can be any value from the long type range.</param>
        internal static WfpValue Effective(long value)
        {
            // The cast keeps the bit pattern, so a negative long becomes a large unsigned weight;
            // for example -1 becomes 0xFFFFFFFFFFFFFFFF.
            return WfpValue.Create((ulong)value);
        }

        internal static void Verify(WfpValue value)
        {
            // Reference comparison, so only the shared empty instance skips the type checks below.
            if ((object)value == (object)WfpValue.Empty)
            {
                return;
            }

            UnsafeNativeMethods.FwpValue0 structure = new UnsafeNativeMethods.FwpValue0();
            value.GetValue(ref structure);

            if (structure.type == UnsafeNativeMethods.FwpDataType.FwpUint8)
            {
                // A weight built by Range is stored as an 8-bit value, so only the range 0 to 15
                // is checked here.
                byte weight = (byte)(int)structure.any;

                if (weight < 0 || weight > 15)
                {
                    throw new ArgumentOutOfRangeException("value", ErrorMessages.WeightMustBeInTheRange15);
                }

                return;
            }

            // Any 64-bit weight is accepted, as Effective allows the whole long range.
            if (structure.type == UnsafeNativeMethods.FwpDataType.FwpUint64)
            {
                return;
            }

            // Values of any other data type are rejected, so weights must come from this factory.
            throw new ArgumentOutOfRangeException(
                "value",
                string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} {1} values must only be created using {2} class.",
                    nameof(Filter),
                    nameof(Filter.Weight),
                    nameof(FilterWeight)));
        }
    }
}
