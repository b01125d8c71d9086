/*
 * Holds byte counters exactly as reported, either by the executor's engine poll or by a BYTECOUNT
 * management line. BytesIn is the received count and BytesOut the sent count.
 */
using System;

namespace Hydra.Sdk.Vpn2.Server
{
    public class BytesCountChangedEventArgs : EventArgs
    {
        public BytesCountChangedEventArgs(long bytesIn, long bytesOut)
        {
            BytesIn = bytesIn;
            BytesOut = bytesOut;
        }

        public long BytesIn { get; set; }
        public long BytesOut { get; set; }
    }
}
