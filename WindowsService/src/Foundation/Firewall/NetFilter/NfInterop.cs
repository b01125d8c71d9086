/*
 * Runs native filtering API calls so that every failure surfaces as a NetFilterSdkException. An
 * exception thrown by the call is wrapped, with the original kept as the inner exception, and
 * calls that return a status are checked as well.
 */
using System;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal static class NfInterop
    {
        internal static void NFCall(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception exception)
            {
                throw new NetFilterSdkException(
                    "Error occurred while calling NFAPI method.", exception);
            }
        }

        internal static void NFCall(Func<NF_STATUS> func)
        {
            NF_STATUS status;

            try
            {
                status = func.Invoke();
            }
            catch (Exception exception)
            {
                throw new NetFilterSdkException(
                    "Error occurred while calling NFAPI method.", exception);
            }

            // When the call returns normally, any status other than success still throws, with the
            // status both appended to the message and passed to the exception.
            if (status != NF_STATUS.NF_STATUS_SUCCESS)
            {
                throw new NetFilterSdkException(
                    "Error occurred while calling NFAPI method. " + status,
                    status);
            }
        }
    }
}
