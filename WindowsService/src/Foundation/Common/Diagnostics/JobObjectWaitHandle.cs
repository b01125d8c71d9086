using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using WindowsService.Foundation.Common.Interop;

namespace WindowsService.Foundation.Common.Diagnostics
{
    /// <summary>
    /// A Windows job object. Processes assigned to it are grouped, and with KillProcessesOnClose
    /// they are ended when the last handle of the job closes, at the latest when this process
    /// exits.
    /// </summary>
    internal sealed class JobObjectWaitHandle : WaitHandle
    {
        private const int JobObjectExtendedLimitInformation = 9;

        private const uint JobObjectLimitKillOnJobClose = 0x2000;

        private const int ErrorAccessDenied = 5;

        private JobObjectWaitHandle(SafeWaitHandle handle)
        {
            SafeWaitHandle = handle;
        }

        /// <summary>
        /// A null name creates an unnamed job object.
        /// </summary>
        internal static JobObjectWaitHandle Create(string name)
        {
            var handle = UnsafeNativeMethods.CreateJobObject(IntPtr.Zero, name);
            if (handle.IsInvalid)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return new JobObjectWaitHandle(handle);
        }

        internal JobObjectWaitHandle KillProcessesOnClose()
        {
            var info = new UnsafeNativeMethods.JOBOBJECT_EXTENDED_LIMIT_INFORMATION();
            info.BasicLimitInformation.LimitFlags = JobObjectLimitKillOnJobClose;

            if (!UnsafeNativeMethods.SetInformationJobObject(SafeWaitHandle, JobObjectExtendedLimitInformation, ref info, Marshal.SizeOf(info)))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return this;
        }

        /// <summary>
        /// Access denied (e.g. a process already in a job that allows no nesting) is thrown as
        /// UnauthorizedAccessException.
        /// </summary>
        internal void AssignProcess(ProcessHandle process)
        {
            if (!UnsafeNativeMethods.AssignProcessToJobObject(SafeWaitHandle, process.SafeWaitHandle))
            {
                var error = Marshal.GetLastWin32Error();
                if (error == ErrorAccessDenied)
                {
                    throw new UnauthorizedAccessException(new Win32Exception(error).Message);
                }

                throw new Win32Exception(error);
            }
        }
    }
}
