using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace WindowsService.Foundation.Common.Interop
{
    /// <summary>
    /// Handle of a Windows activation context created from a manifest file; releasing the handle
    /// releases the context. Activation is per thread: a cookie must be deactivated on the thread
    /// that activated it.
    /// </summary>
    internal sealed class SafeActCtx : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeActCtx()
            : base(true)
        {
        }

        internal static SafeActCtx Create(string manifest)
        {
            var actCtx = new UnsafeNativeMethods.ACTCTX
            {
                cbSize = Marshal.SizeOf(typeof(UnsafeNativeMethods.ACTCTX)),
                lpSource = manifest,
            };

            var result = UnsafeNativeMethods.CreateActCtx(ref actCtx);
            if (result.IsInvalid)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return result;
        }

        internal nuint Activate()
        {
            if (!UnsafeNativeMethods.ActivateActCtx(this, out var cookie))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return cookie;
        }

        internal static void Deactivate(nuint cookie)
        {
            if (!UnsafeNativeMethods.DeactivateActCtx(0, cookie))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        protected override bool ReleaseHandle()
        {
            UnsafeNativeMethods.ReleaseActCtx(handle);
            return true;
        }
    }
}
