/*
 * Data-less marker attribute that can be applied only to classes.
 */
using System;

namespace WindowsService.Foundation.Firewall.Modules
{
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class NetfilterSdkCriticalAttribute : Attribute
    {
    }
}
