using System;
using System.Runtime.InteropServices;


namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Represents a memory pointer that is returned by the Base Filtering Engine (BFE).
    /// </summary>
    internal abstract class MemoryReference : SafeHandle
    {
        /// <summary>
        /// See <see cref="IsInvalid"/>.
        /// </summary>
        /// <param name="invalidHandleValue">It is a handle value that is considered to be an invalid.</param>
        protected MemoryReference(nint invalidHandleValue, bool ownsHandle)
            : base(invalidHandleValue, ownsHandle)
        { }


        /// <summary>
        /// Gets a value indicating whether the current handle is valid.
        /// </summary>
        /// <remarks>The reference could have been closed by the release handle operation.</remarks>
        public override bool IsInvalid => IsClosed || this.Address == IntPtr.Zero;

        /// <summary>
        /// Gets an address of reference object in a physical memory.
        /// </summary>
        internal nint Address
        {
            get { return this.handle; }
        }



        /// <summary>
        /// Creates a new primitive pinned array that can be passed as a parameter to the Base Filtering Engine (BFE).
        /// </summary>
        /// <param name="array">
        /// A primitive type array.
        /// Allowed values are: <see cref="System.Boolean"/>, <see cref="byte" />, <see cref="sbyte"/>, 
        /// <see cref="short"/>, <see cref="ushort"/>, <see cref="int"/>, <see cref="uint"/>, 
        /// <see cref="long"/>, <see cref="ulong"/>, <see cref="float"/>, <see cref="double"/> and <see cref="char"/>.
        /// </param>
        /// <exception cref="NotSupportedException">Thrown when array element type is not one of allowed types.</exception>
        internal static PinnedPrimitiveArray<T> Create<T>(T[] array)
            where T : struct
        {
            // Only primitive element types are accepted, because pinning needs a blittable array.
            if (!typeof(T).IsPrimitive)
            {
                throw new NotSupportedException(ErrorMessages.OnlyPrimitiveTypesAreSupportedByThisMethod);
            }

            return new PinnedPrimitiveArray<T>(array);
        }
    }


    /// <summary>
    /// Represents an array of primitive objects that is returned by the Base Filtering Engine (BFE).
    /// </summary>
    internal sealed class PinnedPrimitiveArray<T> : MemoryReference
        where T : struct
    {
        private GCHandle garbedgeCollectorHandle;

        internal PinnedPrimitiveArray(T[] data)
            : base(IntPtr.Zero, ownsHandle: true)
        {
            // Pinning stops the garbage collector from moving the array while native code reads
            // its address; the pin lasts until release.
            this.garbedgeCollectorHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            this.SetHandle(this.garbedgeCollectorHandle.AddrOfPinnedObject());
        }

        protected override bool ReleaseHandle()
        {
            // Frees the pin so the array can move again; the address must not be used after this.
            this.garbedgeCollectorHandle.Free();
            this.handle = IntPtr.Zero;

            return true;
        }
    }
}
