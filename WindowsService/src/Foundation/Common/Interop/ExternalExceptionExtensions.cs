using System.Runtime.InteropServices;

namespace WindowsService.Foundation.Common.Interop
{
    internal static class ExternalExceptionExtensions
    {
        /// <summary>
        /// ErrorCode holds the HRESULT of a failed COM call. False when it is not a failure code,
        /// and then hresult is only the raw ErrorCode.
        /// </summary>
        internal static bool TryGetHResult(this ExternalException exception, out int hresult)
        {
            hresult = exception.ErrorCode;
            return new HRESULT(hresult).Failed;
        }
    }
}
