/*
 * Immutable bundle of what a launch produces for connecting to the started process: the ready
 * event's name and wait handle, the Process object, the executable path and an optional raw
 * process handle.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace WindowsService.Foundation.ExtProc.Hydra
{
    internal readonly struct MelraDorConnectParameters
    {
        /// <summary>
        /// This constructor leaves ProcessHandle as IntPtr.Zero.
        /// </summary>
        internal MelraDorConnectParameters(string readyEventName, EventWaitHandle readyEventWaitHandle, Process process, string executable) :
            this(readyEventName, readyEventWaitHandle, process, executable, IntPtr.Zero)
        {
        }

        internal MelraDorConnectParameters(string readyEventName, EventWaitHandle readyEventWaitHandle, Process process, string executable, IntPtr processHandle)
        {
            ReadyEventName = readyEventName;
            ReadyEventWaitHandle = readyEventWaitHandle;
            Process = process;
            Executable = executable;
            ProcessHandle = processHandle;
        }

        internal string ReadyEventName { get; }
        internal EventWaitHandle ReadyEventWaitHandle { get; }

        internal Process Process { get; }
        internal string Executable { get; }

        internal IntPtr ProcessHandle { get; }
    }
}
