/*
 * NetFilterLoader passes HandlerThreads to nf_setOptions and DriverName to nf_init.
 */
using System;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal interface INetFilterSdkParameters
    {
        string DriverName { get; set; }
        UInt32 HandlerThreads { get; }
    }
}
