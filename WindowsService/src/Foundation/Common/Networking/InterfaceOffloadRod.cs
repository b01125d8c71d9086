/*
 * Bit flags packed into one byte, one capability per bit; all eight bits are used, so combining
 * every member with | gives 0xFF.
 */
using System;

namespace WindowsService.Foundation.Common.Networking
{
    [Flags]
    internal enum InterfaceOffloadRod : byte
    {
        NLChecksumSupported = 0x01,
        NLOptionsSupported = 0x02,
        TLDatagramChecksumSupported = 0x04,
        TLStreamChecksumSupported = 0x08,
        TLStreamOptionsSupported = 0x10,
        FastPathCompatible = 0x20,
        TLLargeSendOffloadSupported = 0x40,
        TLGiantSendOffloadSupported = 0x80
    }
}
