using System;
using System.Net;
using System.Net.Sockets;


namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Provides a builder that simplifies creating <see cref="Filter"/> objects.
    /// </summary>
    internal sealed class FilterBuilder
    {
        private Layer layer;
        private Condition condition;
        private FilterAction action;

        /// <summary>
        /// Display strings default to empty rather than null, so a built filter keeps an empty name
        /// and Session.AddFilter does not replace it with its default name.
        /// </summary>
        private string name = string.Empty;
        private string description = string.Empty;

        /// <summary>
        /// A builder reused for several Build calls passes the same key to each filter unless
        /// WithKey is called again between them.
        /// </summary>
        private Guid key = Guid.NewGuid();
        private WfpValue weight = FilterWeight.Automatic();

        internal FilterBuilder() { }

        internal FilterBuilder(string name)
        {
            this.name = name;
        }

        internal FilterBuilder(string name, string description)
        {
            this.name = name;
            this.description = description;
        }



        /// <summary>
        /// Creates new builder and allows to set filter parameters using fluent syntax.
        /// </summary>
        internal static FilterBuilder Create()
        {
            return new FilterBuilder();
        }

        /// <summary>
        /// Creates new builder and initializes its display name.
        /// </summary>
        internal static FilterBuilder Create(string name)
        {
            return new FilterBuilder(name);
        }

        /// <summary>
        /// Creates new builder and initializes its display name and description.
        /// </summary>
        internal static FilterBuilder Create(string name, string description)
        {
            return new FilterBuilder(name, description);
        }

        /// <summary>
        /// Specifies a globally unique identifier a globally unique identifier for the filter.
        /// </summary>
        internal FilterBuilder WithKey(Guid key)
        {
            this.key = key;
            return this;
        }

        /// <summary>
        /// Specifies a weight value of filter.
        /// </summary>
        internal FilterBuilder WithWeight(WfpValue weight)
        {
            this.weight = weight;
            return this;
        }

        /// <summary>
        /// Specifies a weight value in a range from 0 to 15 of filter.
        /// </summary>
        internal FilterBuilder WithWeight(byte weight)
        {
            // Throws ArgumentOutOfRangeException for values above 15 at this call, not later at
            // Build.
            this.weight = FilterWeight.Range(weight);
            return this;
        }

        /// <summary>
        /// Specifies a filter layer.
        /// </summary>
        internal FilterBuilder WithLayer(Layer layer)
        {
            this.layer = layer;
            return this;
        }

        /// <summary>
        /// Specifies an action to filtering traffic that meets a particular condition.
        /// </summary>
        internal FilterBuilder WithPolicy(FilterAction action)
        {
            this.action = action;
            return this;
        }

        /// <summary>
        /// Specifies a condition for filtering packets.
        /// </summary>
        internal FilterBuilder WithCondition(Condition condition)
        {
            // Repeated conditions are combined with &=, so every added condition must match; for
            // example an app condition followed by a port condition matches only that app on that
            // port.
            if (this.condition == null)
            {
                this.condition = condition;
            }
            else
            {
                this.condition &= condition;
            }

            return this;
        }

        /// <summary>
        /// Specifies an application NT path condition for filtering packets.
        /// </summary>
        internal FilterBuilder WithAppCondition(string path)
        {
            return this.WithCondition(Field.AleAppId == path);
        }

        /// <summary>
        /// Specifies local IP address condition for filtering packets.
        /// </summary>
        internal FilterBuilder WithLocalAddressCondition(IPAddress address)
        {
            return this.WithCondition(Field.LocalIpAddress == address);
        }

        /// <summary>
        /// Specifies local IP address range condition for filtering packets.
        /// </summary>
        internal FilterBuilder WithLocalAddressRangeCondition(IPAddress address, byte mask)
        {
            return this.WithCondition(Field.LocalIpAddress.In(address, mask));
        }

        /// <summary>
        /// Specifies remote IP address condition for filtering packets.
        /// </summary>
        internal FilterBuilder WithRemoteAddressCondition(IPAddress address)
        {
            return this.WithCondition(Field.RemoteIpAddress == address);
        }

        /// <summary>
        /// Specifies remote IP address range condition for filtering packets.
        /// </summary>
        internal FilterBuilder WithRemoteAddressRangeCondition(IPAddress address, byte mask)
        {
            return this.WithCondition(Field.RemoteIpAddress.In(address, mask));
        }

        /// <summary>
        /// Specifies index of network interface.
        /// </summary>
        internal FilterBuilder WithNetworkInterfaceCondition(int index)
        {
            // The int index is cast to uint unchecked, so a negative index becomes a large value
            // instead of failing.
            return this.WithCondition(Field.InterfaceIndex == (uint)index);
        }

        /// <summary>
        /// Specifies IP protocol type condition for filtering packets.
        /// </summary>
        internal FilterBuilder WithProtocolCondition(ProtocolType protocolType)
        {
            return this.WithCondition(Field.IpProtocol == protocolType);
        }

        /// <summary>
        /// Specifies local IP port condition for filtering packets.
        /// </summary>
        internal FilterBuilder WithLocalPortCondition(int port)
        {
            // Ports are truncated to 16 bits without a check; for example 65536 becomes 0.
            return this.WithCondition(Field.LocalPort == (ushort)port);
        }

        /// <summary>
        /// Specifies remote IP port condition for filtering packets.
        /// </summary>
        internal FilterBuilder WithRemotePortCondition(int port)
        {
            return this.WithCondition(Field.RemotePort == (ushort)port);
        }

        /// <summary>
        /// Builds a new instance of <see cref="Filter"/> object.
        /// </summary>
        internal Filter Build()
        {
            // The Filter setters still validate here, so an invalid weight given as a WfpValue
            // throws at Build rather than in WithWeight.
            return new Filter
            {
                Key = this.key,
                Name = this.name,
                Description = this.description,
                Action = this.action,
                Condition = this.condition,
                Layer = this.layer,
                Weight = this.weight,
            };
        }
    }
}
