/*
 * Pairs one field key, match type and value into a single native filter condition. CreateCondition
 * fills a structure supplied by the caller. CreateConditionPtr allocates a one-slot
 * FwpmConditionPtr, fills a local structure and copies it into that slot, so the caller owns the
 * returned pointer and must dispose it.
 */
using System;
using WindowsService.Foundation.Common;


namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Provides a base class for all match conditions that can be applied to container fields.
    /// </summary>
    internal sealed class MatchCondition : Condition, IDisposable
    {
        internal MatchCondition(Field field, MatchType matchType, WfpValue value)
        {
            this.Field = field;
            this.MatchType = matchType;
            this.Value = value;
        }


        internal Field Field { get; }

        internal MatchType MatchType { get; }

        internal WfpValue Value { get; }


        public void Dispose()
        {
            Disposable.TryDispose(this.Value);
        }


        internal static UnsafeNativeMethods.FwpMatchType GetMatchType(MatchType matchType)
        {
            // This is a direct cast, so each MatchType member must keep the same numeric value as
            // its FwpMatchType counterpart.
            return (UnsafeNativeMethods.FwpMatchType)matchType;
        }

        internal override void CreateCondition(ref UnsafeNativeMethods.FwpmFilterCondition0 condition0)
        {
            condition0.fieldKey = this.Field.FieldKey;
            condition0.matchType = GetMatchType(this.MatchType);

            (this.Value ?? WfpValue.Empty).GetValue(ref condition0.conditionValue);
        }

        internal override FwpmConditionPtr CreateConditionPtr()
        {
            FwpmConditionPtr ptr = new FwpmConditionPtr(1);

            UnsafeNativeMethods.FwpmFilterCondition0 condition0 = new UnsafeNativeMethods.FwpmFilterCondition0();
            this.CreateCondition(ref condition0);

            // fDeleteOld is false because the newly allocated block holds no earlier structure to
            // free.
            System.Runtime.InteropServices.Marshal.StructureToPtr(condition0, ptr.Address, false);

            return ptr;
        }
    }
}
