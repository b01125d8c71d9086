using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using WindowsService.Foundation.Common.Interop;

namespace WindowsService.Foundation.Common.Diagnostics
{
    /// <summary>
    /// A process handle of its own, duplicated from the one given, that is signalled when the
    /// process exits. Disposing closes only this handle.
    /// </summary>
    internal sealed class ProcessHandle : WaitHandle
    {
        private const uint DuplicateSameAccess = 2;

        private const int ErrorAccessDenied = 5;

        private ProcessHandle(SafeWaitHandle handle)
        {
            SafeWaitHandle = handle;
        }

        internal static ProcessHandle FromProcess(Process process)
        {
            var result = FromHandle(process.Handle);
            GC.KeepAlive(process);
            return result;
        }

        /// <summary>
        /// The caller keeps ownership of the handle it passes.
        /// </summary>
        internal static ProcessHandle FromHandle(IntPtr handle)
        {
            var currentProcess = UnsafeNativeMethods.GetCurrentProcess();
            if (!UnsafeNativeMethods.DuplicateHandle(currentProcess, handle, currentProcess, out var duplicate, 0, false, DuplicateSameAccess))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return new ProcessHandle(duplicate);
        }

        internal ProcessHandle Clone()
        {
            var currentProcess = UnsafeNativeMethods.GetCurrentProcess();
            if (!UnsafeNativeMethods.DuplicateHandle(currentProcess, SafeWaitHandle, currentProcess, out var duplicate, 0, false, DuplicateSameAccess))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return new ProcessHandle(duplicate);
        }

        /// <summary>
        /// Access denied, also the answer for a process that has already ended, is thrown as
        /// UnauthorizedAccessException.
        /// </summary>
        internal void Terminate(int exitCode)
        {
            if (!UnsafeNativeMethods.TerminateProcess(SafeWaitHandle, unchecked((uint)exitCode)))
            {
                var error = Marshal.GetLastWin32Error();
                if (error == ErrorAccessDenied)
                {
                    throw new UnauthorizedAccessException(new Win32Exception(error).Message);
                }

                throw new Win32Exception(error);
            }
        }

        /// <summary>
        /// A process that still runs reports STILL_ACTIVE (259).
        /// </summary>
        internal int QueryExitCode()
        {
            if (!UnsafeNativeMethods.GetExitCodeProcess(SafeWaitHandle, out var exitCode))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return exitCode;
        }

        internal string QueryFullImageName()
        {
            if (!TryQueryFullImageName(out var imageName))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return imageName;
        }

        internal bool TryQueryFullImageName(out string imageName)
        {
            var buffer = new StringBuilder(1024);
            var size = buffer.Capacity;
            if (!UnsafeNativeMethods.QueryFullProcessImageName(SafeWaitHandle, 0, buffer, ref size))
            {
                imageName = null;
                return false;
            }

            imageName = buffer.ToString(0, size);
            return true;
        }

        internal int QueryId()
        {
            var id = UnsafeNativeMethods.GetProcessId(SafeWaitHandle);
            if (id == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return id;
        }
    }
}
