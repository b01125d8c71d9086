/*
 * Collects conditions joined with & into one flat array and writes them out as the native
 * condition list that a filter takes. A chain of & calls does not nest: each new conjunction
 * copies the members of any conjunction operand, so a & b & c yields three entries.
 * CreateConditionPtr has each member fill its own native struct and copies it into the next slot
 * of one unmanaged buffer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.WfpInterop
{
    sealed class ConjunctionCondition : Condition, IDisposable
    {
        internal ConjunctionCondition(Condition left, Condition right)
        {
            var conditions = new List<Condition>();
            // Flattening keeps every member a non-conjunction, which CreateConditionPtr depends
            // on, because CreateCondition on a conjunction throws.
            if (left is ConjunctionCondition lconjunction)
                conditions.AddRange(lconjunction.Conditions);
            else
                conditions.Add(left);

            if (right is ConjunctionCondition rconjunction)
                conditions.AddRange(rconjunction.Conditions);
            else
                conditions.Add(right);

            this.Conditions = conditions.ToArray();
        }

        internal Condition[] Conditions { get; }

        public void Dispose()
        {
            foreach (var condition in this.Conditions)
                Disposable.TryDispose(condition);
        }

        internal override void CreateCondition(ref UnsafeNativeMethods.FwpmFilterCondition0 condition0)
        {
            // A conjunction has no single-struct form; it only exists as a whole array built by
            // CreateConditionPtr.
            throw new InvalidOperationException();
        }

        internal override FwpmConditionPtr CreateConditionPtr()
        {
            // Slot i starts at i times the struct size, so the third condition is written at
            // Address plus 2 * conditionSize.
            int conditionSize = Marshal.SizeOf(typeof(UnsafeNativeMethods.FwpmFilterCondition0));
            var fwpmConditionPtr = new FwpmConditionPtr(this.Conditions.Length);
            for (int i = 0; i < this.Conditions.Length; i++)
            {
                var filterCondition0 = new UnsafeNativeMethods.FwpmFilterCondition0();
                this.Conditions[i].CreateCondition(ref filterCondition0);
                // false means nothing is freed from the slot before the struct is copied in, since
                // the buffer was just created.
                Marshal.StructureToPtr(filterCondition0, IntPtr.Add(fwpmConditionPtr.Address, conditionSize * i), false);
            }
            return fwpmConditionPtr;
        }
    }
}
