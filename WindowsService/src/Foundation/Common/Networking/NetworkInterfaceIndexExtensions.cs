/*
 * Index-based lookups over the native interface tables. Each call enumerates a table: the stack
 * table walks layers downward, and the interface table maps an index to its type or GUID and a
 * GUID back to an index. Lookups that find no row return a default value (Unknown, Guid.Empty, or
 * false) instead of throwing.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using WindowsService.Foundation.Common.Interop;


namespace WindowsService.Foundation.Common.Networking
{
    internal static class NetworkInterfaceIndexExtensions
    {
        /// <summary>
        /// Follows higher-to-lower links in the interface stack table until no row names the
        /// current index as its higher layer over a lower one (index zero marks the bottom of a
        /// stack); an index with no lower layer comes back unchanged.
        /// </summary>
        internal static NetworkInterfaceIndex GetTheLowestInterfaceInStack(this NetworkInterfaceIndex index)
        {
            // The table is copied once, so every pass of the walk below scans the same snapshot.
            // Example: rows 12 over 7, 7 over 3, and 3 over 0 take index 12 to 7 and then to 3; no
            // row lifts 3 onto a nonzero lower layer, so 3 is returned.
            var stackTable = UnsafeNativeMethods.EnumIfStackTable().ToArray();
            var lowest = index;
            var found = false;

            do
            {
                found = false;
                foreach (var row in stackTable)
                {
                    if (row.HigherLayerInterfaceIndex == (int)lowest && row.LowerLayerInterfaceIndex != 0)
                    {
                        lowest = new NetworkInterfaceIndex((int)row.LowerLayerInterfaceIndex);
                        found = true;
                        // Only the first matching row is followed on each pass, and the scan
                        // restarts from the new index.
                        break;
                    }
                }
            }
            while (found);

            return lowest;
        }



        /// <summary>
        /// Falls back to Unknown when the index has no row in the interface table.
        /// </summary>
        internal static NetworkInterfaceType GetNetworkInterfaceType(this NetworkInterfaceIndex index)
        {
            if (!TryGetInterfaceRowByIndex(index, out var interfaceRow))
            {
                return NetworkInterfaceType.Unknown;
            }

            return interfaceRow.Type;
        }


        /// <summary>
        /// Falls back to Guid.Empty when the index has no row.
        /// </summary>
        internal static Guid GetNetworkInterfaceGuid(this NetworkInterfaceIndex index)
        {
            if (!TryGetInterfaceRowByIndex(index, out var interfaceRow))
            {
                return Guid.Empty;
            }

            return interfaceRow.InterfaceGuid;
        }


        /// <summary>
        /// Scans the whole interface table and returns the first row whose GUID matches; on a miss
        /// the index is left at its default.
        /// </summary>
        internal static bool TryCreateFromGuid(Guid interfaceGuid, out NetworkInterfaceIndex index)
        {
            foreach (var row in UnsafeNativeMethods.EnumIfTable())
            {
                if (row.InterfaceGuid == interfaceGuid)
                {
                    index = new NetworkInterfaceIndex((int)row.InterfaceIndex);
                    return true;
                }
            }

            index = default(NetworkInterfaceIndex);
            return false;
        }


        /// <summary>
        /// Shared by the type and GUID lookups. Each call re-enumerates the table, so two lookups
        /// may see different states of it.
        /// </summary>
        static bool TryGetInterfaceRowByIndex(NetworkInterfaceIndex index, out UnsafeNativeMethods.MIB_IF_ROW2 interfaceRow)
        {
            foreach (var row in UnsafeNativeMethods.EnumIfTable())
            {
                if (row.InterfaceIndex == (int)index)
                {
                    interfaceRow = row;
                    return true;
                }
            }

            interfaceRow = default(UnsafeNativeMethods.MIB_IF_ROW2);
            return false;
        }
    }
}
