/*
 * Base type for typed condition fields, each bound to the GUID key of one WFP condition field. It
 * also holds a static catalog of shared field instances. Callers combine these instances with
 * operators, such as the == and != on AppIdField and DirectionField and the & on Condition, to
 * build filter conditions.
 */
using System;
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.WfpInterop
{
    abstract class Field
    {
        protected Field(Guid fieldKey)
        {
            this.FieldKey = fieldKey;
        }
        /// <summary>
        /// Identifies which condition field a condition built from this object tests.
        /// </summary>
        internal Guid FieldKey { get; }

        #region IP address fields.
        /// <summary>
        /// Each property has an initializer and no setter, so one instance is created when the type
        /// is initialized and every read returns that same instance.
        /// </summary>
        internal static IpAddr LocalIpAddress { get; } = new IpAddr(UnsafeNativeMethods.FwpmConditionIpLocalAddress);

        /// <summary>
        /// Local/remote and source/destination are separate condition keys, so a filter matches
        /// only the pair that its layer supplies.
        /// </summary>
        internal static IpAddr RemoteIpAddress { get; } = new IpAddr(UnsafeNativeMethods.FwpmConditionIpRemoteAddress);

        internal static IpAddr SourceIpAddress { get; } = new IpAddr(UnsafeNativeMethods.FwpmConditionIpSourceAddress);

        internal static IpAddr DestinationIpAddress { get; } = new IpAddr(UnsafeNativeMethods.FwpmConditionIpDestinationAddress);
        #endregion

        #region Port fields.
        internal static PortField LocalPort { get; } = new PortField(UnsafeNativeMethods.FwpmConditionIpLocalPort);

        internal static PortField RemotePort { get; } = new PortField(UnsafeNativeMethods.FwpmConditionIpRemotePort);

        internal static PortField SourcePort { get; } = new PortField(UnsafeNativeMethods.FwpmConditionIpSourcePort);

        internal static PortField DestinationPort { get; } = new PortField(UnsafeNativeMethods.FwpmConditionIpDestinationPort);
        #endregion

        #region Interface fields.
        /// <summary>
        /// The three interface indexes are separate keys, so a filter on InterfaceIndex does not
        /// test the source or destination index.
        /// </summary>
        internal static ItfIxField InterfaceIndex { get; } = new ItfIxField(UnsafeNativeMethods.FwpmConditionInterfaceIndex);

        internal static ItfIxField SourceInterfaceIndex { get; } = new ItfIxField(UnsafeNativeMethods.FwpmConditionSourceInterfaceIndex);

        internal static ItfIxField DestinationInterfaceIndex { get; } = new ItfIxField(UnsafeNativeMethods.FwpmConditionDestinationInterfaceIndex);
        #endregion

        internal static FlagsField Flags { get; } = new FlagsField(UnsafeNativeMethods.FwpmConditionFlags);

        internal static DirectionField Direction { get; } = new DirectionField(UnsafeNativeMethods.FwpmConditionDirection);

        internal static IpProtocolField IpProtocol { get; } = new IpProtocolField(UnsafeNativeMethods.FwpmConditionIpProtocol);

        /// <summary>
        /// This is the field that AppIdField's operators compare against the blob derived from a
        /// path.
        /// </summary>
        internal static AppIdField AleAppId { get; } = new AppIdField(UnsafeNativeMethods.FwpmConditionAleAppId);
    }
}
