/*
 * Prepares what calls into the MelraDor COM type library need. If version 1.0 of the library is
 * registered, the constructor only checks that its file exists and leaves both factories null.
 * Otherwise it requires the type library and manifest beside the assembly and builds factories for
 * marshaller registration and activation-context activation. ActivateForRpcCall uses those
 * factories on each call, choosing by the calling thread's apartment.
 */
using System;
using System.IO;
using System.Threading;
using WindowsService.Foundation.Common;
using WindowsService.Foundation.Common.Interop;

namespace WindowsService.Foundation.ExtProc.Hydra
{
    internal sealed class MelraDorContext
    {
        public MelraDorContext()
        {
            if (OleAutomation.TryQueryPathOfTypeLib(MelraDor.TypeLibGuid, 1, 0, out var tlbPath))
            {
                // The queried path may carry trailing NUL characters, which would make File.Exists
                // fail.
                tlbPath = tlbPath?.TrimEnd('\0');
                if (string.IsNullOrEmpty(tlbPath))
                    throw new InvalidOperationException("QueryPathOfRegTypeLib returned empty string.");
                if (!File.Exists(tlbPath))
                    throw new InvalidOperationException($"Required file '{tlbPath}' can't be found.");
            }
            else
            {
                // The fallback files are expected next to the assembly that defines MelraDor, not in
                // the current directory.
                var assemblyPath = Path.GetDirectoryName(typeof(MelraDor).Assembly.Location);

                var typeLibraryFilePath = Path.Combine(assemblyPath, MelraDor.TypeLibFile);

                if (!File.Exists(typeLibraryFilePath))
                    throw new InvalidOperationException($"Required file '{typeLibraryFilePath}' can't be found.");

                var manifestFilePath = Path.Combine(assemblyPath, MelraDor.TypeLibManifestFile);

                if (!File.Exists(manifestFilePath))
                    throw new InvalidOperationException($"Required file '{manifestFilePath}' can't be found.");

                var marshaller = OleAutomation.CreateTypeLibMarshaller(typeLibraryFilePath);
                var actCtx = new ActCtx(manifestFilePath);

                // Each call of this factory first runs the action that MelraDor.Register returns.
                // It then calls marshaller.Unregister() and keeps the action it returns as what
                // Dispose runs.
                ProxyStubApartmentActivatorFactory = Disposable.CreateFactory(
                    () => MelraDor.Register(marshaller),
                    () => marshaller.Unregister());

                ActCtxThreadActivatorFactory = actCtx.Activate;
            }
        }

        internal Func<IDisposable> ProxyStubApartmentActivatorFactory { get; }
        internal Func<IDisposable> ActCtxThreadActivatorFactory { get; }

        public IDisposable ActivateForRpcCall(bool fullTypeLibAutomation)
        {
            // Only the registered-library path leaves both factories null, so callers get null; a
            // using statement accepts null.
            if (ProxyStubApartmentActivatorFactory == null && ActCtxThreadActivatorFactory == null)
                return null;

            // On an MTA thread the proxy/stub registration is always made, and the activation
            // context only when fullTypeLibAutomation is set. The two are joined into one
            // disposable, which skips a null activation. Threads in other apartments get only the
            // activation context.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
            {
                var proxyStubActivation = ProxyStubApartmentActivatorFactory?.Invoke();
                var actCtxActivation = fullTypeLibAutomation ? ActCtxThreadActivatorFactory?.Invoke() : null;
                return Disposable.Create(proxyStubActivation, actCtxActivation);
            }
            
            return ActCtxThreadActivatorFactory?.Invoke();
        }
    }
}
