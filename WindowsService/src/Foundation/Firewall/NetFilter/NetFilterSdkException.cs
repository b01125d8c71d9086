/*
 * Wraps NetFilter SDK failures in an exception. When it is built from a native NF_STATUS code, it
 * also carries that code translated into NetFilterSdkStatus.
 */
using System;
using System.Runtime.Serialization;

namespace WindowsService.Foundation.Firewall.NetFilter {
    [Serializable]
    public class NetFilterSdkException : Exception {
        public NetFilterSdkException() {}
        public NetFilterSdkException(string message) : base(message) {}
        public NetFilterSdkException(string message, Exception inner) : base(message, inner) {}

        /// <summary>
        /// The status is translated while the exception is constructed. An unrecognized code makes
        /// this constructor itself throw ArgumentOutOfRangeException instead of producing a
        /// NetFilterSdkException.
        /// </summary>
        internal NetFilterSdkException(string message, NF_STATUS status) : base(message) {
            Status = MapStatus(status);
        }

        protected NetFilterSdkException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// Set only by the NF_STATUS constructor; every other constructor leaves it at
        /// default(NetFilterSdkStatus).
        /// </summary>
        internal NetFilterSdkStatus Status { get; }

        /// <summary>
        /// Maps the five known codes one-to-one, e.g. NF_STATUS_IO_ERROR becomes IOError.
        /// </summary>
        static NetFilterSdkStatus MapStatus(NF_STATUS status) {
            switch (status) {
                case NF_STATUS.NF_STATUS_SUCCESS:
                    return NetFilterSdkStatus.Success;
                case NF_STATUS.NF_STATUS_FAIL:
                    return NetFilterSdkStatus.Fail;
                case NF_STATUS.NF_STATUS_INVALID_ENDPOINT_ID:
                    return NetFilterSdkStatus.InvalidEndpointID;
                case NF_STATUS.NF_STATUS_NOT_INITIALIZED:
                    return NetFilterSdkStatus.NotInitialized;
                case NF_STATUS.NF_STATUS_IO_ERROR:
                    return NetFilterSdkStatus.IOError;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown NetFilter SDK status!");
            }
        }
    }
}
