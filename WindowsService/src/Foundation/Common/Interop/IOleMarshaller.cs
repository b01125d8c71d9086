/*
 * Register takes an interface type; Unregister takes no arguments and so names no type.
 */
using System;

namespace WindowsService.Foundation.Common.Interop
{
    internal interface IOleMarshaller
    {
        void Register(Type interfaceType);
        void Unregister();
    }
}
