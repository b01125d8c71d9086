using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace WindowsService.Foundation.Common.Interop
{
    /// <summary>
    /// Registration-free proxy/stub factory for the interfaces of one type library file, so they
    /// can be marshalled from an MTA thread without a registered type library. Register makes this
    /// object, as a class object of its own CLSID, the proxy/stub factory of the interface in this
    /// process; Unregister revokes the class object.
    /// </summary>
    internal sealed class TypeLibMarshaller : IOleMarshaller, UnsafeNativeMethods.IPSFactoryBuffer
    {
        private const int ClsctxInprocServer = 1;

        private const int RegclsMultipleUse = 1;

        private const int RegkindNone = 2;

        private readonly object syncRoot = new object();

        private readonly ITypeLib typeLibrary;

        private Guid classId = Guid.NewGuid();

        private int? classObjectCookie;

        internal TypeLibMarshaller(string typeLibraryFile)
        {
            Marshal.ThrowExceptionForHR(UnsafeNativeMethods.LoadTypeLibEx(typeLibraryFile, RegkindNone, out typeLibrary));
        }

        public void Register(Type interfaceType)
        {
            lock (syncRoot)
            {
                if (classObjectCookie == null)
                {
                    Marshal.ThrowExceptionForHR(UnsafeNativeMethods.CoRegisterClassObject(ref classId, this, ClsctxInprocServer, RegclsMultipleUse, out var cookie));
                    classObjectCookie = cookie;
                }

                var interfaceId = interfaceType.GUID;
                Marshal.ThrowExceptionForHR(UnsafeNativeMethods.CoRegisterPSClsid(ref interfaceId, ref classId));
            }
        }

        public void Unregister()
        {
            lock (syncRoot)
            {
                if (classObjectCookie == null)
                {
                    return;
                }

                var cookie = classObjectCookie.Value;
                classObjectCookie = null;
                Marshal.ThrowExceptionForHR(UnsafeNativeMethods.CoRevokeClassObject(cookie));
            }
        }

        int UnsafeNativeMethods.IPSFactoryBuffer.CreateProxy(IntPtr outer, ref Guid interfaceId, out IntPtr proxy, out IntPtr instance)
        {
            proxy = IntPtr.Zero;
            instance = IntPtr.Zero;
            try
            {
                typeLibrary.GetTypeInfoOfGuid(ref interfaceId, out var typeInfo);
                return UnsafeNativeMethods.CreateProxyFromTypeInfo(typeInfo, outer, ref interfaceId, out proxy, out instance);
            }
            catch (Exception ex)
            {
                return ex.HResult;
            }
        }

        int UnsafeNativeMethods.IPSFactoryBuffer.CreateStub(ref Guid interfaceId, IntPtr server, out IntPtr stub)
        {
            stub = IntPtr.Zero;
            try
            {
                typeLibrary.GetTypeInfoOfGuid(ref interfaceId, out var typeInfo);
                return UnsafeNativeMethods.CreateStubFromTypeInfo(typeInfo, ref interfaceId, server, out stub);
            }
            catch (Exception ex)
            {
                return ex.HResult;
            }
        }
    }
}
