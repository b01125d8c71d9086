/*
 * Captures the index, metric and default-route flag of one IP interface row at construction. Any
 * nonzero DisableDefaultRoutes value reads as IgnoreDefaultRoutes being true.
 */
using System;


namespace WindowsService.Foundation.Common.Networking
{
    internal sealed class NetworkInterfaceManagementInfo
    {
        internal NetworkInterfaceManagementInfo(Interop.UnsafeNativeMethods.MIB_IPINTERFACE_ROW row)
        {
            Index = new NetworkInterfaceIndex((int)row.InterfaceIndex);
            Metric = (int)row.Metric;
            IgnoreDefaultRoutes = row.DisableDefaultRoutes != 0;
        }


        internal NetworkInterfaceIndex Index { get; }


        internal int Metric { get; }


        internal bool IgnoreDefaultRoutes { get; }
    }
}
