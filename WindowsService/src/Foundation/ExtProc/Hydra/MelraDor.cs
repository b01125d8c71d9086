/*
 * Starts or adopts a helper process, adds it to a shared job object, and waits for it to signal a
 * named ready event. It then fetches the helper's ITunnelManager COM object from the running
 * object table under the id "<lowercase exe name>:<pid>" and gives it a new MelraDor as the
 * callback controller. After Initialize stores the COM proxy, the process handle and the exit
 * task, the instance methods forward configuration, control and query calls to that proxy. Each
 * call runs inside an activation context from the shared MelraDorContext, and COM failures become
 * ExtProcException or related exceptions. The helper calls back through the ITunnelController
 * methods, which convert COM structures into managed types and raise events; Stop asks the helper
 * to quit once and then waits on ProcessExit.
 */
namespace WindowsService.Foundation.ExtProc.Hydra
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Threading;
    using System.Threading.Tasks;
    using global::Foundation.ExtProc.Hydra.ComTypes;
    using global::Hydra.Sdk.Windows.Exceptions;
    using WindowsService.Foundation.Common;
    using WindowsService.Foundation.Common.Diagnostics;
    using WindowsService.Foundation.Common.Interop;
    using WindowsService.Foundation.Common.Networking;
    using WindowsService.Foundation.Common.Tasks;
    using WindowsService.Foundation.Common.Threading;
    using WindowsService.Foundation.Vpn.Common;

    /// <summary>
    /// Deriving from StandardOleMarshalObject gives instances standard COM marshaling instead of
    /// the free-threaded marshaler, so the helper's callbacks arrive through that marshaling. An
    /// instance is only usable after a Connect overload has called Initialize; until then RpcObj
    /// and ProcessHandle are null.
    /// </summary>
    internal sealed class MelraDor : StandardOleMarshalObject, ITunnelController, IDisposable
    {
        /// <summary>
        /// Backing field for Context. It is created on the first read under ContextLock and then
        /// shared by every instance and every RPC call.
        /// </summary>
        private static volatile MelraDorContext context;

        private const string FailedToRegisterRpcInterface = "The process has failed to register it's RPC interface within specified timeout.";

        internal const string TypeLibFile = "melrador.tlb";

        internal const string TypeLibManifestFile = "melrador.manifest";

        /// <summary>
        /// Read from the GuidAttribute on the assembly that defines ITunnelManager. If that
        /// attribute is absent, GetCustomAttribute returns null and type initialization fails.
        /// </summary>
        internal static readonly Guid TypeLibGuid = Guid.Parse(typeof(ITunnelManager).Assembly.GetCustomAttribute<GuidAttribute>().Value);

        /// <summary>
        /// One job object, shared by all helper processes for the life of the class and created
        /// with KillProcessesOnClose; both Connect paths assign each helper to it.
        /// </summary>
        private static readonly JobObjectWaitHandle JobObject = JobObjectWaitHandle.Create(null).KillProcessesOnClose();

        private static readonly object ContextLock = new object();

        /// <summary>
        /// Maps the handle of each local Socket built by CreateProtectedSocket to the helper's id
        /// for the same socket, so that ReleaseProtectedSocket can tell the helper which one to
        /// release.
        /// </summary>
        private readonly ConcurrentDictionary<IntPtr, uint> protectedSocketsMap = new ConcurrentDictionary<IntPtr, uint>();

        /// <summary>
        /// Holds 0 while no Quit has been sent and 1 once a Stop call has claimed the right to send
        /// it. Only Stop changes it, and always through Interlocked.
        /// </summary>
        private int quitPending;

        internal static MelraDorContext Context
        {
            get
            {
                // The lock makes concurrent first reads create a single MelraDorContext instead of
                // racing to build several.
                lock (ContextLock)
                {
                    if (context != null)
                    {
                        return context;
                    }

                    return context = new MelraDorContext();
                }
            }
        }

        /// <summary>
        /// When true, Connect(string, ...) and Stop stay on the caller's thread instead of moving
        /// to a thread-pool (MTA) thread before making COM calls.
        /// </summary>
        internal static bool DisableSwitchToMTA
        {
            get;
            set;
        }

        internal static async Task<MelraDor> Connect(IHydraLauncher launcher)
        {
            // Uses the 60-second default timeout and leaves helper logging off.
            return await Connect(launcher, GetRpcReadyTimeout(), false).ConfigureAwait(false);
        }

        /// <summary>
        /// Lets the launcher start the process and supply the ready event, then follows the same
        /// wait, lookup and controller-assignment steps as the executable-path overload. Any
        /// failure, including one from the launcher itself, reaches the caller wrapped in
        /// HydraException.
        /// </summary>
        internal static async Task<MelraDor> Connect(IHydraLauncher launcher, TimeSpan rpcReadyTimeout, bool enableHydraLogs)
        {
            try
            {
                var connectParameters = await launcher.Launch(enableHydraLogs).ConfigureAwait(false);
                
                // Both the ready event and the Process object are disposed when this block ends,
                // on success too. The returned instance keeps only the separate ProcessHandle.
                using (connectParameters.ReadyEventWaitHandle)
                using (connectParameters.Process)
                {
                    // The COM object is registered under "<name>:<pid>". For an executable path
                    // ending in Helper.exe and process id 1234, the id is "helper:1234".
                    string managerName = Path.GetFileNameWithoutExtension(connectParameters.Executable).ToLowerInvariant();
                    var defaultObjectId = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", managerName, connectParameters.Process.Id);
                    // Output is read asynchronously only for streams the launcher redirected,
                    // because BeginOutputReadLine on a stream that is not redirected throws.
                    if (connectParameters.Process.StartInfo.RedirectStandardOutput)
                    {
                        connectParameters.Process.OutputDataReceived += DataReceivedHandler;
                        connectParameters.Process.BeginOutputReadLine();
                    }
                    if (connectParameters.Process.StartInfo.RedirectStandardError)
                    {
                        connectParameters.Process.ErrorDataReceived += DataReceivedHandler;
                        connectParameters.Process.BeginErrorReadLine();
                    }

                    // A raw handle from the launcher is preferred. IntPtr.Zero means none was
                    // given, so a handle is derived from the Process object instead.
                    var objectHandle = connectParameters.ProcessHandle == IntPtr.Zero
                        ? ProcessHandle.FromProcess(connectParameters.Process)
                        : ProcessHandle.FromHandle(connectParameters.ProcessHandle);
                    try
                    {
                        // If assignment is denied but the process is still running, the error is
                        // swallowed and connection continues outside the job. Only a process that
                        // has already exited aborts here.
                        JobObject.AssignProcess(objectHandle);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        // WaitOne(0) polls without blocking; true means the process has already
                        // exited.
                        if (objectHandle.WaitOne(0))
                        {
                            objectHandle.Dispose();
                            throw new ExtProcException("Failed to communicate with the process because it has terminated.", ex);
                        }
                    }

                    try
                    {
                        // The effective timeout never drops below the 60-second default, while a
                        // larger requested value is kept.
                        var timeout = GetRpcReadyTimeout(rpcReadyTimeout);
                        var rpcReadyTask = connectParameters.ReadyEventWaitHandle.WaitOneAsync(timeout);
                        var processFinished = objectHandle.WaitOneAsync();
                        // Racing the ready event against process exit reports a crashed helper at
                        // once instead of after the whole timeout.
                        if (await Task.WhenAny(rpcReadyTask, processFinished) == processFinished)
                        {
                            throw new ExtProcException("Failed to communicate with the process because it has terminated prematurely.");
                        }

                        // The ready wait yields false when the timeout elapses without a signal.
                        if (!await rpcReadyTask)
                        {
                            throw new ExtProcException(FailedToRegisterRpcInterface);
                        }

                        // The lookup and the AssignController call both run inside the non-full
                        // activation context, which is released when the block ends.
                        using (ActivateContextForRpcCall(false))
                        {
                            ITunnelManager rpcObj;

                            try
                            {
                                // MK_E_UNAVAILABLE from the running object table means the helper
                                // signalled readiness without registering an object under
                                // defaultObjectId. Any other InvalidOperationException passes
                                // through unchanged.
                                rpcObj = (ITunnelManager)OleAutomation.GetRunningObject(defaultObjectId);
                            }
                            catch (InvalidOperationException ex) when (new HRESULT(ex.GetBaseException().HResult) == HRESULT.MK_E_UNAVAILABLE)
                            {
                                throw new ExtProcException("The process has failed to register communication object.", ex);
                            }

                            MelraDor vpn = new MelraDor();
                            // Each catch below disposes the unused instance first.
                            // InvalidCastException and ExternalException both derive from
                            // SystemException, so they must precede the general clause, which
                            // rethrows other system errors unchanged.
                            try
                            {
                                // Hands the new instance to the helper as its callback target.
                                // From here on the helper may call the ITunnelController methods,
                                // even before Initialize below has run.
                                rpcObj.AssignController(vpn);
                            }
                            catch (InvalidCastException ex)
                            {
                                vpn.Dispose();
                                // Throws the translated error, or the cast error itself when the
                                // query succeeds.
                                TranslateInvalidCastException(rpcObj, ex);
                                throw;
                            }
                            catch (ExternalException ex)
                            {
                                vpn.Dispose();
                                throw new ExtProcException("The process has failed to register it's control object.", ex);
                            }
                            catch (SystemException)
                            {
                                vpn.Dispose();
                                throw;
                            }

                            // Initialize takes rpcObj and objectHandle, and from then on Dispose
                            // releases them. The caller owns the returned instance.
                            vpn.Initialize(rpcObj, objectHandle, processFinished);
                            return vpn;
                        }
                    }
                    catch
                    {
                        // On any failure after the job step, the helper is killed with exit code
                        // -1. If termination is denied, the code blocks until the process exits on
                        // its own; any other termination error is ignored so the original
                        // exception is rethrown.
                        try
                        {
                            objectHandle.Terminate(-1);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            objectHandle.WaitOne();
                        }
                        catch (Exception)
                        {
                        }

                        objectHandle.Dispose();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception from this method, including those thrown above, reaches the
                // caller as the inner exception of a HydraException.
                throw new HydraException("Failed to launch hydra.", ex);
            }
        }

        /// <summary>
        /// Applies the same defaults as the launcher overload: the 60-second minimum timeout and
        /// logging off.
        /// </summary>
        internal static async Task<MelraDor> Connect(string executable)
        {
            return await Connect(executable, GetRpcReadyTimeout(), false);
        }

        /// <summary>
        /// Starts the executable itself with a freshly named ready event on its command line, then
        /// waits, looks up the COM object and assigns the controller as the launcher overload does.
        /// The argument checks run inside the outer try, so they also reach the caller wrapped in
        /// HydraException.
        /// </summary>
        internal static async Task<MelraDor> Connect(string executable, TimeSpan rpcReadyTimeout, bool enableHydraLogs)
        {
            try
            {
                if (!File.Exists(executable))
                {
                    throw new ArgumentException("The executable file doesn't exist.", "executable");
                }

                if (File.GetAttributes(executable).HasFlags(FileAttributes.Directory))
                {
                    throw new ArgumentException("The executable is not a file.", "executable");
                }


                // Moving to the thread pool puts the COM calls that follow on an MTA thread,
                // unless DisableSwitchToMTA is set.
                if (!DisableSwitchToMTA)
                {
                    await new SwitchToThreadPool();
                }

                // The random name keeps concurrent launches from sharing one ready event.
                string eventName = CreateRandomEventName();

                bool eventCreated;
                // A manual-reset event stays signalled once set, so the wait below sees the signal
                // even if the helper sets it before that wait begins.
                using (var rpcReadyEventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName, out eventCreated))
                {
                    // The event name reaches the helper as the --rdy argument. Parts are joined
                    // with single spaces, so any value containing spaces has to arrive already
                    // quoted, as GetLogFile does.
                    var parameters = new List<string>
                    {
                        "--rdy " + eventName,
                    };

                    string logFile = GetLogFile();
                    string logSeverity = GetLogSeverity();
                    // Log arguments are added only when logging is requested and both the log file
                    // and the severity are non-blank.
                    if (enableHydraLogs && !string.IsNullOrWhiteSpace(logFile) && !string.IsNullOrWhiteSpace(logSeverity))
                    {
                        parameters.Add("--log");
                        parameters.Add(logFile);
                        parameters.Add("--sev");
                        parameters.Add(logSeverity);
                    }

                    // Both output streams are redirected so they can be drained asynchronously
                    // below. Redirection requires UseShellExecute to be false.
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = executable,
                        Arguments = string.Join(" ", parameters),
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                    };

                    // The Process object is disposed when this block ends; the returned instance
                    // keeps only objectHandle.
                    using (Process process = Process.Start(startInfo))
                    {
                        // Process.Start can return null instead of a process, and that case
                        // becomes an ExtProcException.
                        if (process == null)
                        {
                            throw new ExtProcException("Failed to start the process.");
                        }

                        string managerName = Path.GetFileNameWithoutExtension(executable).ToLowerInvariant();
                        var defaultObjectId = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", managerName, process.Id);
                        // Reading both redirected streams keeps the child from blocking once a
                        // pipe buffer fills.
                        process.OutputDataReceived += DataReceivedHandler;
                        process.ErrorDataReceived += DataReceivedHandler;
                        process.BeginOutputReadLine();
                        process.BeginErrorReadLine();

                        // Unlike the launcher overload, the handle here always comes from the
                        // Process object.
                        var objectHandle = ProcessHandle.FromProcess(process);
                        try
                        {
                            // Same rule as the launcher overload: a denied assignment is fatal
                            // only if the process has already exited.
                            JobObject.AssignProcess(objectHandle);
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            if (objectHandle.WaitOne(0))
                            {
                                objectHandle.Dispose();
                                throw new ExtProcException("Failed to communicate with the process because it has terminated.", ex);
                            }
                        }

                        try
                        {
                            var timeout = GetRpcReadyTimeout(rpcReadyTimeout);
                            var rpcReadyTask = rpcReadyEventWaitHandle.WaitOneAsync(timeout);
                            var processFinished = objectHandle.WaitOneAsync();
                            // Process exit winning the race means the helper died before it
                            // signalled readiness.
                            if (await Task.WhenAny(rpcReadyTask, processFinished) == processFinished)
                            {
                                throw new ExtProcException("Failed to communicate with the process because it has terminated prematurely.");
                            }

                            if (!await rpcReadyTask)
                            {
                                throw new ExtProcException(FailedToRegisterRpcInterface);
                            }

                            // The lookup, the controller assignment and the disposal rules on
                            // failure are the same as in the launcher overload.
                            using (ActivateContextForRpcCall(false))
                            {
                                ITunnelManager rpcObj = null;

                                try
                                {
                                    rpcObj = (ITunnelManager)OleAutomation.GetRunningObject(defaultObjectId);
                                }
                                catch (InvalidOperationException ex) when (new HRESULT(ex.GetBaseException().HResult) == HRESULT.MK_E_UNAVAILABLE)
                                {
                                    throw new ExtProcException("The process has failed to register communication object.", ex);
                                }

                                MelraDor vpn = new MelraDor();
                                try
                                {
                                    rpcObj.AssignController(vpn);
                                }
                                catch (InvalidCastException ex)
                                {
                                    vpn.Dispose();
                                    // Throws the translated error, or the cast error itself when
                                    // the query succeeds.
                                    TranslateInvalidCastException(rpcObj, ex);
                                    throw;
                                }
                                catch (ExternalException ex)
                                {
                                    vpn.Dispose();
                                    throw new ExtProcException("The process has failed to register it's control object.", ex);
                                }
                                catch (SystemException)
                                {
                                    vpn.Dispose();
                                    throw;
                                }

                                vpn.Initialize(rpcObj, objectHandle, processFinished);
                                return vpn;
                            }
                        }
                        catch
                        {
                            // Cleanup mirrors the launcher overload: terminate with -1, wait if
                            // termination is denied, ignore other errors, dispose the handle, then
                            // rethrow.
                            try
                            {
                                objectHandle.Terminate(-1);
                            }
                            catch (UnauthorizedAccessException)
                            {
                                objectHandle.WaitOne();
                            }
                            catch (Exception)
                            {
                            }

                            objectHandle.Dispose();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new HydraException("Failed to launch hydra.", ex);
            }
        }

        // ReSharper disable once SuggestBaseTypeForParameter
        internal static void Register(IOleMarshaller marshaller)
        {
            // Registers both COM interfaces this class exchanges with the helper: the one it calls
            // and the one it implements for callbacks.
            marshaller.Register(typeof(ITunnelManager));
            marshaller.Register(typeof(ITunnelController));
        }

        /// <summary>
        /// Every RPC call in this class goes through here. Query methods pass true and command
        /// methods pass false, and each caller disposes the returned object with a using block when
        /// its call ends.
        /// </summary>
        internal static IDisposable ActivateContextForRpcCall(bool fullTypeLibAutomation)
        {
            return Context.ActivateForRpcCall(fullTypeLibAutomation);
        }

        /// <summary>
        /// Called from a catch block for InvalidCastException to find the underlying cause by
        /// querying the COM object for ITunnelManager again. It throws a more specific exception
        /// for a missing interface, a disconnected or unavailable server, or any other failed
        /// HRESULT. When the query succeeds it releases the extra reference and returns normally,
        /// and the caller then rethrows the original exception.
        /// </summary>
        internal static void TranslateInvalidCastException(ITunnelManager rpcObj, InvalidCastException handlingException)
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(rpcObj);
            Guid typeGuid = typeof(ITunnelManager).GUID;
            IntPtr control;
            HRESULT hr = new HRESULT(Marshal.QueryInterface(unknown, ref typeGuid, out control));
            // E_NOINTERFACE means the object no longer answers for ITunnelManager, which is
            // reported as a configuration problem.
            if (hr == HRESULT.E_NOINTERFACE)
            {
                throw new InvalidOperationException("Invalid application configuration.", handlingException);
            }

            // The Win32 server-unavailable code is converted to HRESULT form before the
            // comparison.
            if (hr == HRESULT.RPC_E_DISCONNECTED || hr == (HRESULT)Win32Error.RPC_S_SERVER_UNAVAILABLE)
            {
                throw new ExtProcException("The process has withdrawn the communication object.", handlingException);
            }

            if (hr.Failed)
            {
                throw hr.GetException();
            }

            // A successful QueryInterface added a reference to control, and that reference is
            // released here.
            Marshal.Release(control);
        }

        /// <summary>
        /// Returns 16 uppercase hex digits built from 8 bytes. The bytes start as the current tick
        /// count and are then overwritten with cryptographic random bytes; if the random generator
        /// throws, the error is ignored and the tick-count bytes are used.
        /// </summary>
        internal static string CreateRandomEventName()
        {
            var seed = BitConverter.GetBytes(DateTime.Now.Ticks);
            try
            {
                using (var rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(seed);
                }
            }
            catch
            {
            }

            // BitConverter.ToString gives pairs such as "0A-FF"; removing the dashes yields
            // "0AFF", two characters per byte.
            return BitConverter.ToString(seed).Replace("-", string.Empty).ToUpperInvariant();
        }

        

        /// <summary>
        /// Converts the helper's domain lists into read-only DomainInfo collections. A null array
        /// gives null and an empty array gives an empty collection. Every address goes through
        /// GetAddress, so an unparsable address becomes IPAddress.None instead of failing the
        /// conversion.
        /// </summary>
        internal static ICollection<DomainInfo> ToDomainInfoCollection(IP_ADDR_LIST[] info)
        {
            if (info == null)
            {
                return null;
            }

            return Array.AsReadOnly(info.Select(x => new DomainInfo
            {
                HostName = x.HostName,
                Error = (DomainError)x.DomainError,
                Addresses = Array.AsReadOnly(x.Addresses.Select(y => new IPConnInfo
                {
                    Address = GetAddress(y.Address),
                    State = (ConnectionState)y.State,
                    ErrorDetail = y.ErrorDetail,
                }).ToArray()),
            }).ToArray());
        }

        /// <summary>
        /// Attached to the helper's output streams. Blank lines, including the null data sent at
        /// end of stream, return at once.
        /// </summary>
        private static void DataReceivedHandler(object sender, DataReceivedEventArgs args)
        {
            if (string.IsNullOrWhiteSpace(args.Data))
            {
                return;
            }
        }

        [SuppressMessage("ReSharper", "LocalizableElement", Justification = "This is not a user facing string.")]
        private static string GetLogFile()
        {
            string logFile = string.Empty;
            if (string.IsNullOrWhiteSpace(logFile))
            {
                return string.Empty;
            }

            // Process.Start doesn't formulate required command line arguments resiliently.
            return '"' + logFile + '"';
        }

        /// <summary>
        /// Severity passed with --sev when helper logging is on.
        /// </summary>
        private static string GetLogSeverity()
        {
            return "trace";
        }

        /// <summary>
        /// 60000 ms, that is 60 seconds, which also serves as the lower bound in the overload
        /// below.
        /// </summary>
        private static TimeSpan GetRpcReadyTimeout()
        {
            return TimeSpan.FromMilliseconds(60000);
        }

        /// <summary>
        /// Returns the larger of the default and the requested timeout. A request of 30 s gives 60
        /// s, while a request of 90 s stays 90 s.
        /// </summary>
        private static TimeSpan GetRpcReadyTimeout(TimeSpan rpcReadyTimeout)
        {
            TimeSpan calculated_timeout = GetRpcReadyTimeout();
            if (calculated_timeout < rpcReadyTimeout)
            {
                calculated_timeout = rpcReadyTimeout;
            }

            return calculated_timeout;
        }

        /// <summary>
        /// Accepts an address either as text or as a 32-bit number. Anything else, including null
        /// or text that fails to parse, gives IPAddress.None.
        /// </summary>
        private static IPAddress GetAddress(object value)
        {
            IPAddress address;
            var text = value as string;
            if (text != null)
            {
                return IPAddress.TryParse(text, out address) ? address : IPAddress.None;
            }

            if (value is int)
            {
                // On a little-endian machine GetBytes puts the low byte first, so reversing yields
                // network order. For example, 0x0A000001 gives bytes 01 00 00 0A, which reverse to
                // 0A 00 00 01, that is 10.0.0.1.
                return new IPAddress(BitConverter.GetBytes((int)value).Reverse().ToArray());
            }

            if (value is uint)
            {
                return new IPAddress(BitConverter.GetBytes((uint)value).Reverse().ToArray());
            }

            return IPAddress.None;
        }

        /// <summary>
        /// Joins two 32-bit halves into one 64-bit count. With hi = 1 and lo = 5 the result is
        /// 4294967296 + 5 = 4294967301. A hi of 2^31 or more reaches the sign bit and gives a
        /// negative result.
        /// </summary>
        private static long ToInt64(uint hi, uint lo)
        {
            return ((long)hi << 32) | lo;
        }

        /// <summary>
        /// Runs for the life of the helper and becomes ProcessExit. It works on a clone of the
        /// handle and disposes only that clone when done.
        /// </summary>
        private async Task<int> AsyncWaitForProcessExit(Task processFinished, ProcessHandle process)
        {
            int exitCode;
            process = process.Clone();
            try
            {
                // processFinished is the exit wait started in Connect, so this await completes
                // when the helper process ends.
                await processFinished;
                exitCode = int.MaxValue;
                try
                {
                    // If reading the exit code fails with a Win32Exception, that error's native
                    // code is returned as the exit code instead.
                    exitCode = process.QueryExitCode();
                }
                catch (Win32Exception e)
                {
                    exitCode = e.NativeErrorCode;
                }

                // Exited is raised on the thread pool without being awaited, so slow handlers do
                // not hold up ProcessExit.
                Task.Run(() => Exited.SafeEmit(this, exitCode));
                return exitCode;
            }
            finally
            {
                process.Dispose();
            }
        }

        /// <summary>
        /// Called by the helper over COM. Tunnel states become OperationalState by a numeric cast,
        /// so the two enums must keep matching values.
        /// </summary>
        void ITunnelController.NotifyState(TunnelState state)
        {
            StateChanged.SafeInvoke(this, new ValueEventArgs<OperationalState>((OperationalState)state));
        }

        /// <summary>
        /// Uses the same numeric-cast mapping as NotifyState, here from TunnelError to
        /// OperationalError.
        /// </summary>
        void ITunnelController.NotifyError(TunnelError error)
        {
            ErrorOccurred.SafeInvoke(this, new ValueEventArgs<OperationalError>((OperationalError)error));
        }

        void ITunnelController.NotifyFin()
        {
            Fin.SafeInvoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Exiting is raised when the helper announces its exit code, while the process may still
        /// be running. Exited comes later, from AsyncWaitForProcessExit, after the process has
        /// ended.
        /// </summary>
        void ITunnelController.NotifyExit(int exitCode)
        {
            Exiting.Emit(this, exitCode);
        }

        /// <summary>
        /// sockAddr holds the helper's local socket address as bytes. The remote end is always
        /// reported as SocketInfo.AnyEndPoint, and the protocol byte is cast to ProtocolType.
        /// </summary>
        void ITunnelController.AuditSocketCreate(byte[] sockAddr, byte protocol)
        {
            var localEndpoint = sockAddr.CreateFromBytes();
            var type = (ProtocolType)protocol;
            var info = new SocketInfo(localEndpoint, SocketInfo.AnyEndPoint, type);
            SocketCreated.Emit(this, info);
        }

        /// <summary>
        /// Uses the same conversion as AuditSocketCreate but raises SocketClosed.
        /// </summary>
        void ITunnelController.AuditSocketClose(byte[] sockAddr, byte protocol)
        {
            var localEndpoint = sockAddr.CreateFromBytes();
            var type = (ProtocolType)protocol;
            var info = new SocketInfo(localEndpoint, SocketInfo.AnyEndPoint, type);
            SocketClosed.Emit(this, info);
        }

        /// <summary>
        /// The helper sends each counter as two 32-bit halves, which ToInt64 joins into the
        /// received and sent totals.
        /// </summary>
        void ITunnelController.AuditTraffic(TRAFFIC_COUNTERS counters)
        {
            var info = new TrafficCounters
            {
                Rx = ToInt64(counters.RxHi, counters.RxLo),
                Tx = ToInt64(counters.TxHi, counters.TxLo),
            };

            TrafficChanged.Emit(this, info);
        }

        /// <summary>
        /// The uint count widens to long for the event.
        /// </summary>
        void ITunnelController.FireshieldDomainBlocked(uint domainsBlockedCount)
        {
            FireshieldDomainBlocked.Emit(this, domainsBlockedCount);
        }

        /// <summary>
        /// Copies the COM structure field by field into the managed UnsafeBlockedResource before
        /// raising the event.
        /// </summary>
        void ITunnelController.FireshieldUnsafeResource(UNSAFE_BLOCKED_RESOURCE unsafeResource)
        {
            var value = new UnsafeBlockedResource
            {
                Resource = unsafeResource.resource,
                CategoryLabel = unsafeResource.category_label,
                Sources = unsafeResource.sources,
                CustomLabels = unsafeResource.custom_labels,
                Proto = unsafeResource.proto,
                Action = unsafeResource.action,
                CategoryId = unsafeResource.category_id,
                CustomLabelsLength = unsafeResource.n_custom_labels,
                SourcesLength = unsafeResource.n_sources,
                Port = unsafeResource.port,
                Type = unsafeResource.type,
            };
            FireshieldUnsafeResourceBlocked.Emit(this, value);
        }

        internal event EventHandler<ValueEventArgs<OperationalState>> StateChanged;

        internal event EventHandler<ValueEventArgs<OperationalError>> ErrorOccurred;

        internal event EventHandler Fin;

        /// <summary>
        /// Carries the exit code the helper announced in NotifyExit.
        /// </summary>
        internal event ValueEventHandler<int> Exiting;

        /// <summary>
        /// Raised from a thread-pool task after the process has ended, carrying the exit code read
        /// from the process.
        /// </summary>
        internal event EventHandler<ValueEventArgs<int>> Exited;

        internal event ValueEventHandler<SocketInfo> SocketCreated;

        internal event ValueEventHandler<SocketInfo> SocketClosed;

        internal event ValueEventHandler<TrafficCounters> TrafficChanged;

        internal event ValueEventHandler<long> FireshieldDomainBlocked;

        internal event ValueEventHandler<UnsafeBlockedResource> FireshieldUnsafeResourceBlocked;

        /// <summary>
        /// Set by Initialize; completes with the helper's exit code once the process ends. Stop
        /// awaits it after sending Quit.
        /// </summary>
        internal Task<int> ProcessExit
        {
            get;
            private set;
        }

        /// <summary>
        /// Queried from the process handle on every read rather than cached.
        /// </summary>
        internal string FullImageName
        {
            get
            {
                return ProcessHandle.QueryFullImageName();
            }
        }

        internal ITunnelManager RpcObj
        {
            get;
            private set;
        }

        internal ProcessHandle ProcessHandle
        {
            get;
            private set;
        }

        internal MelraDor()
        {
        }

        /// <summary>
        /// Formats as MelraDor(&lt;image file name&gt;:&lt;pid&gt;), for example
        /// MelraDor(helper.exe:1234). Any exception, including one from a null ProcessHandle before
        /// Initialize, is caught and its message returned instead.
        /// </summary>
        public override string ToString()
        {
            try
            {
                string imageName;
                // If imageName is left null, Path.GetFileName(null) returns null, which formats as
                // empty text.
                ProcessHandle.TryQueryFullImageName(out imageName);
                var id = ProcessHandle.QueryId();
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "MelraDor({0}:{1})",
                    Path.GetFileName(imageName),
                    id);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Releases the COM proxy and the process handle that Initialize stored; an instance
        /// disposed before Initialize holds neither and does nothing. It does not ask the helper to
        /// quit.
        /// </summary>
        public void Dispose()
        {
            if (RpcObj != null)
            {
                Marshal.ReleaseComObject(RpcObj);
            }

            if (ProcessHandle != null)
            {
                ProcessHandle.Dispose();
            }
        }

        /// <summary>
        /// Each command wrapper follows one pattern. It activates the non-full context and calls
        /// the helper, wraps an ExternalException in an ExtProcException with a call-specific
        /// message, and lets TranslateInvalidCastException replace an InvalidCastException with a
        /// clearer error or rethrow it.
        /// </summary>
        internal void AssignConfiguration(string configuration)
        {
            try
            {
                using (ActivateContextForRpcCall(false))
                {
                    RpcObj.AssignConfiguration(configuration);
                }
            }
            catch (ExternalException ex)
            {
                throw new ExtProcException("Failed to assign configuration.", ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// The three addresses pass to the helper unchanged, as strings.
        /// </summary>
        internal void AssignInterfaceConfiguration(string localAddress, string remoteAddress, string mask)
        {
            try
            {
                using (ActivateContextForRpcCall(false))
                {
                    RpcObj.AssignInterfaceConfiguration(localAddress, remoteAddress, mask);
                }
            }
            catch (ExternalException ex)
            {
                throw new ExtProcException("Failed to assign interface configuration.", ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        internal void AssignDnsAddress(string address)
        {
            try
            {
                using (ActivateContextForRpcCall(false))
                {
                    RpcObj.AssignDnsAddress(address);
                }
            }
            catch (ExternalException ex)
            {
                throw new ExtProcException("Assigning DNS address.", ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the configuration as the helper reports it through its debug query.
        /// </summary>
        internal string GetConfiguration()
        {
            try
            {
                using (ActivateContextForRpcCall(false))
                {
                    return RpcObj.DebugGetConfiguration();
                }
            }
            catch (ExternalException ex)
            {
                throw new ExtProcException("Failed to get assigned configuration.", ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        internal void AssignPemCertificate(string certificate)
        {
            try
            {
                using (ActivateContextForRpcCall(false))
                {
                    RpcObj.AssignPemCertificate(certificate);
                }
            }
            catch (ExternalException ex)
            {
                throw new ExtProcException("Failed to assign Certificate.", ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        internal void AssignIsolatedStoragePath(string path)
        {
            try
            {
                using (ActivateContextForRpcCall(false))
                {
                    RpcObj.AssignIsolatedStoragePath(path);
                }
            }
            catch (ExternalException ex)
            {
                throw new ExtProcException("Failed to assign isolated storage path.", ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// Asks the helper to set up the chosen kind of network device from the listed adapters and
        /// returns the device type and adapter indexes it reports. Failures in the packet manager
        /// facility become a VpnAdapterException carrying a status from GetAdapterStatus.
        /// </summary>
        internal NetworkDeviceInfo InitNetworkDevice(NetworkDevice networkDevice, string[] supportedAdapters)
        {
            // Local helper that keeps the HRESULT's status when its facility is Pktmgr. Other
            // errors, and exceptions with no HRESULT, get a generic adapter message.
            VpnAdapterException CreateVpnAdapterException(ExternalException exception)
            {
                int hresult;
                if (exception.TryGetHResult(out hresult))
                {
                    HRESULT result = new HRESULT(hresult);
                    if (result.Facility == Facility.Pktmgr)
                    {
                        return new VpnAdapterException(GetAdapterStatus(result), exception.Message, exception);
                    }
                }

                return new VpnAdapterException("Failed to initialize network device", exception);
            }

            try
            {
                using (ActivateContextForRpcCall(false))
                {
                    // The managed NetworkDevice is cast by value to the COM enum of the same name,
                    // and cast back on return.
                    NETWORK_DEVICE_INFO info = RpcObj.InitNetworkDevice((global::Foundation.ExtProc.Hydra.ComTypes.NetworkDevice)networkDevice, supportedAdapters);
                    // A VirtualAdapterIndex of uint.MaxValue means no virtual adapter and becomes
                    // null. Convert.ToInt32 throws OverflowException for indexes above
                    // int.MaxValue, and that exception reaches the caller unwrapped.
                    return new NetworkDeviceInfo
                    {
                        NetDeviceType = (NetworkDevice)info.NetDeviceType,
                        PrimaryAdapterIndex = Convert.ToInt32(info.PrimaryAdapterIndex),
                        VirtualAdapterIndex = info.VirtualAdapterIndex == uint.MaxValue
                            ? (int?)null
                            : Convert.ToInt32(info.VirtualAdapterIndex),
                    };
                }
            }
            catch (ExternalException ex)
            {
                throw CreateVpnAdapterException(ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// Maps packet manager errors to adapter states. Two different errors both mean Disabled,
        /// and any unlisted code gives Invalid.
        /// </summary>
        private static NetworkAdapterStatus GetAdapterStatus(HRESULT result)
        {
            if (result == AdapterError.PKTMGR_E_ALREADY_ASSIGNED)
            {
                return NetworkAdapterStatus.IPCollision;
            }

            if (result == AdapterError.PKTMGR_E_ADAPTER_NOT_FOUND)
            {
                return NetworkAdapterStatus.Removed;
            }

            if (result == AdapterError.PKTMGR_E_FAILED_TO_OPEN_ADAPTER_HANDLE)
            {
                return NetworkAdapterStatus.Disabled;
            }

            if (result == AdapterError.PKTMGR_E_ADAPTER_GEN_FAILURE)
            {
                return NetworkAdapterStatus.Busy;
            }

            if (result == AdapterError.PKTMGR_E_ADAPTER_INCORRECT_PATH)
            {
                return NetworkAdapterStatus.Disabled;
            }

            return NetworkAdapterStatus.Invalid;
        }

        /// <summary>
        /// The error text follows the flag: a failed call with enable = false reads "Failed to
        /// disable IP leak prevention policy".
        /// </summary>
        internal void EnableIPLeakPreventionPolicy(bool enable)
        {
            try
            {
                using (ActivateContextForRpcCall(false))
                {
                    RpcObj.EnableIPLeakPrevention(enable);
                }
            }
            catch (ExternalException ex)
            {
                string text = string.Format(
                    CultureInfo.InvariantCulture,
                    "Failed to {0} IP leak prevention policy",
                    enable ? "enable" : "disable");
                throw new ExtProcException(text, ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// Follows the same pattern as EnableIPLeakPreventionPolicy, with the verb in the error
        /// text chosen from enable.
        /// </summary>
        internal void EnableAuditOutstandingSockets(bool enable)
        {
            try
            {
                using (ActivateContextForRpcCall(false))
                {
                    RpcObj.EnableAuditOutstandingSockets(enable);
                }
            }
            catch (ExternalException ex)
            {
                string text = string.Format(
                    CultureInfo.InvariantCulture,
                    "Failed to {0} outstanding sockets audit",
                    enable ? "enable" : "disable");
                throw new ExtProcException(text, ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        internal void EnableAuditTraffic(bool enable)
        {
            try
            {
                using (ActivateContextForRpcCall(false))
                {
                    RpcObj.EnableAuditTraffic(enable);
                }
            }
            catch (ExternalException ex)
            {
                string text = string.Format(
                    CultureInfo.InvariantCulture,
                    "Failed to {0} traffic audit.",
                    enable ? "enable" : "disable");
                throw new ExtProcException(text, ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        internal void EnableFireshieldDomainBlocked(bool enable)
        {
            try
            {
                using (ActivateContextForRpcCall(false))
                {
                    RpcObj.EnableFireshieldDomainBlocked(enable);
                }
            }
            catch (ExternalException ex)
            {
                string text = string.Format(
                    CultureInfo.InvariantCulture,
                    "Failed to {0} enable fireshield domain blocked audit.",
                    enable ? "enable" : "disable");
                throw new ExtProcException(text, ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// Error text example: a failed EnableDhcp(true) gives "Failed to enable DHCP".
        /// </summary>
        internal void EnableDhcp(bool enable)
        {
            try
            {
                using (ActivateContextForRpcCall(false))
                {
                    RpcObj.EnableDhcp(enable);
                }
            }
            catch (ExternalException ex)
            {
                string text = string.Format(CultureInfo.InvariantCulture, "Failed to {0} DHCP", enable ? "enable" : "disable");
                throw new ExtProcException(text, ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// Sends the start command in the non-full activation context; an ExternalException becomes
        /// an ExtProcException.
        /// </summary>
        internal void Start()
        {
            try
            {
                using (ActivateContextForRpcCall(false))
                {
                    RpcObj.Start();
                }
            }
            catch (ExternalException ex)
            {
                throw new ExtProcException("Failed to start tunnel.", ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// Query methods use the full type-library activation context (true), unlike the command
        /// methods. The Connected and Failed lists are converted separately, so either one is null
        /// when the helper returns no array for it.
        /// </summary>
        internal ConnectionInfo QueryConnectionInfo()
        {
            try
            {
                using (ActivateContextForRpcCall(true))
                {
                    CONNECTION_INFO Info = RpcObj.QueryConnectionInfo();
                    return new ConnectionInfo
                    {
                        Connected = ToDomainInfoCollection(Info.Connected),
                        Failed = ToDomainInfoCollection(Info.Failed)
                    };
                }
            }
            catch (ExternalException ex)
            {
                throw new ExtProcException("Failed to query Connection Info", ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// Returns on demand the same 64-bit totals that AuditTraffic pushes.
        /// </summary>
        internal TrafficCounters QueryTrafficCounters()
        {
            try
            {
                using (ActivateContextForRpcCall(true))
                {
                    TRAFFIC_COUNTERS Info = RpcObj.QueryTrafficCounters();
                    return new TrafficCounters
                    {
                        Rx = ToInt64(Info.RxHi, Info.RxLo),
                        Tx = ToInt64(Info.TxHi, Info.TxLo)
                    };
                }
            }
            catch (ExternalException ex)
            {
                throw new ExtProcException("Failed to query Connection Info", ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// Each socket the helper still has open becomes a SocketInfo with AnyEndPoint as its
        /// remote end, as in the audit callbacks.
        /// </summary>
        internal SocketInfo[] QueryOutstandingSockets()
        {
            try
            {
                using (ActivateContextForRpcCall(true))
                {
                    return RpcObj.QueryOutstandingSockets().Select(x => new SocketInfo(x.SockAddr.CreateFromBytes(), SocketInfo.AnyEndPoint, (ProtocolType)x.Protocol)).ToArray();
                }
            }
            catch (ExternalException ex)
            {
                throw new ExtProcException("Failed to query Outstanding Sockets", ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the helper's session identifier unchanged.
        /// </summary>
        internal Guid QuerySessionId()
        {
            try
            {
                using (ActivateContextForRpcCall(true))
                {
                    return RpcObj.QuerySessionId();
                }
            }
            catch (ExternalException ex)
            {
                throw new ExtProcException("Failed to query Session Id", ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// The current process id is sent so the helper can duplicate a socket into this process,
        /// and the returned protocol information builds a local Socket over it. The local handle is
        /// then mapped to the helper's socket id for ReleaseProtectedSocket.
        /// </summary>
        internal Socket CreateProtectedSocket()
        {
            try
            {
                using (ActivateContextForRpcCall(true))
                {
                    int pid = Process.GetCurrentProcess().Id;
                    PROTECTED_SOCKET_INFO info = RpcObj.CreateProtectedSocket(pid);
                    var sock = new Socket(new SocketInformation { ProtocolInformation = info.ProtocolInfo });
                    // TryAdd ignores a handle that is already present and keeps the earlier id.
                    protectedSocketsMap.TryAdd(sock.Handle, info.Handle);
                    return sock;
                }
            }
            catch (ExternalException ex)
            {
                throw new ExtProcException("Failed to create protected socket", ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// Removes the socket's entry and tells the helper to release its copy. It does not close
        /// the local Socket, which stays with the caller.
        /// </summary>
        internal void ReleaseProtectedSocket(Socket socket)
        {
            try
            {
                using (ActivateContextForRpcCall(true))
                {
                    uint helperSocketId;
                    // An unknown socket leaves helperSocketId at 0, and 0 is still sent to the helper.
                    protectedSocketsMap.TryRemove(socket.Handle, out helperSocketId);
                    RpcObj.ReleaseProtectedSocket(helperSocketId);
                }
            }
            catch (ExternalException ex)
            {
                throw new ExtProcException("Failed to release protected socket", ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// Asks the helper to quit with exitCode and returns the code the process actually ends
        /// with. Concurrent or repeated calls send Quit at most once, and all of them wait on the
        /// same ProcessExit.
        /// </summary>
        internal async Task<int> Stop(int exitCode)
        {
            if (!DisableSwitchToMTA)
            {
                await new SwitchToThreadPool();
            }

            // A process that has already exited returns its exit code without any COM call.
            if (ProcessHandle.WaitOne(0))
            {
                return ProcessHandle.QueryExitCode();
            }

            // Only the first caller sends Quit; later callers just wait on ProcessExit.
            if (Interlocked.CompareExchange(ref quitPending, 1, 0) == 0)
            {
                try
                {
                    using (ActivateContextForRpcCall(false))
                    {
                        RpcObj.Quit(exitCode);
                    }
                }
                catch (ExternalException ex)
                {
                    // If Quit fails over COM, the process is terminated with that HRESULT as its
                    // exit code. Denied termination is ignored, and ProcessExit is still awaited.
                    try
                    {
                        ProcessHandle.Terminate(ex.HResult);
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
                catch (InvalidCastException ex)
                {
                    // Clearing the flag lets a later Stop try Quit again after this configuration
                    // error.
                    Interlocked.Exchange(ref quitPending, 0);
                    throw new InvalidOperationException("Invalid application configuration.", ex);
                }
            }

            // Waits for the process itself to end, whether it quit on request or was terminated
            // above.
            await ProcessExit;
            return ProcessHandle.QueryExitCode();
        }

        /// <summary>
        /// Builds a Version from up to four ushort parts. [2, 5, 1] gives 2.5.1 and [1] gives 1.0;
        /// five or more parts keep the first four, and a null or empty array gives 0.0.
        /// </summary>
        internal Version QueryVersionInfo()
        {
            try
            {
                using (ActivateContextForRpcCall(true))
                {
                    ushort[] info = RpcObj.GetVersionInfo().ProductVersion;
                    if (info == null)
                    {
                        return new Version(0, 0);
                    }
                    else if (info.Length == 1)
                    {
                        return new Version(info[0], 0);
                    }
                    else if (info.Length == 2)
                    {
                        return new Version(info[0], info[1]);
                    }
                    else if (info.Length == 3)
                    {
                        return new Version(info[0], info[1], info[2]);
                    }
                    else if (info.Length >= 4)
                    {
                        return new Version(info[0], info[1], info[2], info[3]);
                    }

                    return new Version(0, 0);
                }
            }
            catch (ExternalException ex)
            {
                throw new ExtProcException("Failed to query Version Info", ex);
            }
            catch (InvalidCastException ex)
            {
                TranslateInvalidCastException(RpcObj, ex);
                throw;
            }
        }

        /// <summary>
        /// Called once by Connect after AssignController succeeds. It stores the proxy and the
        /// handle, then starts the exit watcher that becomes ProcessExit.
        /// </summary>
        private void Initialize(ITunnelManager rpcObj, ProcessHandle process, Task processFinished)
        {
            RpcObj = rpcObj;
            ProcessHandle = process;
            ProcessExit = AsyncWaitForProcessExit(processFinished, process);
        }
    }
}
