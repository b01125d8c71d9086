using System;
using System.Runtime.InteropServices;
using Hydra.Sdk.Windows.Config;

namespace WindowsService.Foundation.Firewall.Rules {
    /// <summary>
    /// Equality and hashing use ClientId alone, so two limits with different speeds for the same
    /// client count as equal in sets and dictionaries.
    /// </summary>
    class SpeedLimit : IEquatable<SpeedLimit> {
        private static SpeedLimit unlimited;

        /// <summary>
        /// Delegate speed limit constructor
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="inSpeed">IN speed</param>
        /// <param name="outSpeed">OUT speed</param>
        /// <param name="handlerId">Callback handler identifier</param>
        public SpeedLimit(Guid clientId, ulong inSpeed = 0, ulong outSpeed = 0, uint handlerId = 0) {
            In = inSpeed;
            Out = outSpeed;
            ControlHandlerId = handlerId;
            ClientId = clientId;
        }

        /// <summary>
        /// Converts managed speed limit to delegate speed limit
        /// </summary>
        /// <param name="other"></param>
        public SpeedLimit(Hydra.Sdk.Windows.Config.SpeedLimit other) {
            // Negative or out-of-range values become ulong.MaxValue, so a limit of -1 means
            // unlimited.
            In = other.In < 0 || other.In > ulong.MaxValue ? ulong.MaxValue : (ulong)other.In;
            Out = other.Out < 0 || other.Out > ulong.MaxValue ? ulong.MaxValue : (ulong)other.Out;
            ControlHandlerId = 0;
            ClientId = other.ClientId;
        }

        public static SpeedLimit Unlimited {
            get {
                // The instance is created lazily without locking, so concurrent first calls may
                // each create one; it is also mutable and shared by every caller.
                if (unlimited == null) {
                    // All-max speeds with a nonzero handler id, so Unlimited reports IsRegistered
                    // as true.
                    unlimited = new SpeedLimit(Guid.Empty, ulong.MaxValue, ulong.MaxValue, uint.MaxValue);
                }
                return unlimited;
            }
        }

        public ulong In { get; set; }

        public ulong Out { get; set; }

        public uint ControlHandlerId { get; set; }

        public Guid ClientId { get; private set; }

        /// <summary>
        /// A handler id of zero means not registered, which is also the constructor default.
        /// </summary>
        public bool IsRegistered => ControlHandlerId != 0;

        /// <summary>
        /// Update speed limit to match params of the other limit (ClientIDs must match)
        /// </summary>
        /// <param name="other"></param>
        public void Update(Hydra.Sdk.Windows.Config.SpeedLimit other) {
            // InvalidCastException is thrown on a ClientId mismatch; ControlHandlerId is left
            // unchanged by both Update overloads.
            if (other.ClientId != ClientId) {
                throw new InvalidCastException("Other speed limit has different ClientID");
            }
            // Uses the same clamping as the converting constructor, so negative values again
            // become unlimited.
            In = other.In < 0 || other.In > ulong.MaxValue ? ulong.MaxValue : (ulong)other.In;
            Out = other.Out < 0 || other.Out > ulong.MaxValue ? ulong.MaxValue : (ulong)other.Out;
        }

        /// <summary>
        /// Update speed limit to match params of the other limit (ClientIDs must match)
        /// </summary>
        /// <param name="other"></param>
        public void Update(SpeedLimit other) {
            if (other.ClientId != ClientId) {
                throw new InvalidCastException("Other speed limit has different ClientID");
            }
            In = other.In;
            Out = other.Out;
        }

        public override int GetHashCode() {
            return ClientId.GetHashCode();
        }

        public override bool Equals(object obj) {
            var retv = false;

            var other = obj as SpeedLimit;
            if (other != null) {
                retv = (ClientId == other.ClientId);
            }

            return retv;
        }

        /// <summary>
        /// Throws on a null argument, unlike Equals(object), which returns false for null.
        /// </summary>
        public bool Equals(SpeedLimit other) {
            return (ClientId == other.ClientId);
        }
    }
}
