/*
 * Named operational error codes with explicit hex values and 0 for none.
 */
namespace WindowsService.Foundation.Common.Interop
{
    internal enum OperationalError
    {
        None = 0,
        Config = 0xB4,
        Broken = 0xB5,
        Connect = 0xB6,
        Internal = 0xB7,
        ServerAuth = 0xB8,
        CannotSend = 0xB9,
        TimeSkew = 0xBA,
        DcnSrvSwitch = 0xBE,
        DcnBlockedBw = 0xBF,
        DcnBlockedAbuse = 0xC0,
        DcnBlockedMalware = 0xC1,
        DcnBlockedMisc = 0xC2,
        DcnReqByCliapp = 0xC3,
        DcnBlockedAuth = 0xC4,
        DcnSrvFull = 0xC5,
        /// <summary>
        /// Starts a separate range from 0x1001 upward; the 0xB4 to 0xC5 block above skips 0xBB to
        /// 0xBD.
        /// </summary>
        InvalidState = 0x1001,
        AccessDenied = 0x1002,
        ComException = 0x1003,
        ComInvalidCastException = 0x1004,
    }
}
