/*
 * Runs three network checks (interface type, captive portal and TLS certificate) and returns one
 * result for each, in that order. The interface check reads CurrentNetworkInterface, which callers
 * must set beforehand. The two web checks each walk a list of pages and stop at the first success.
 * The certificate check depends on a validation callback that writes the shared static flag
 * isValidCertificate during the request, and the check reads that flag once the response arrives.
 * PassedTestCount is only ever incremented here, so it keeps growing across runs.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using Hydra.Sdk.Windows.Enum;
using Hydra.Sdk.Windows.Reporting.Events.NetworkAvailability;

namespace Hydra.Sdk.Windows.Misc
{
    internal static class NetworkAvailabilityTester
    {
        /// <summary>
        /// Tried in order. Only a No Content reply counts as a pass.
        /// </summary>
        private static readonly string[] CaptivePortalPages =
        {
            "http://google.com/generate_204",
            "http://gstatic.com/generate_204",
            "http://maps.google.com/generate_204",
            "http://www.google.com/generate_204",
            "http://clients3.google.com/generate_204",
            "http://captive.apple.com/hotspot-detect.html"
        };

        /// <summary>
        /// Tried in order until one site's certificate passes validation.
        /// </summary>
        private static readonly string[] CheckCertificatePages =
        {
            "https://google.com/",
            "https://apple.com",
            "https://microsoft.com",
            "https://yahoo.com",
            "https://baidu.com",
            "https://amazon.com",
            "https://instagram.com",
            "https://linkedin.com",
            "https://ebay.com",
            "https://bing.com",
            "https://samsung.com",
            "https://goo.gl",
            "https://wikipedia.org",
            "https://live.com",
            "https://office.com"
        };

        private const string Other = "other";
        private const string Invalid = "invalid";

        /// <summary>
        /// Holds only the outcome of the most recent validation callback, whichever request
        /// triggered it.
        /// </summary>
        private static bool isValidCertificate;

        /// <summary>
        /// One run adds 1 to 3: the interface check always adds one, and the other two checks add
        /// at most one each.
        /// </summary>
        public static int PassedTestCount
        {
            get; private set;
        }

        /// <summary>
        /// Null or not Up makes GetConnectionType report "no".
        /// </summary>
        public static NetworkInterface CurrentNetworkInterface
        {
            get;
            set;
        }

        internal static List<NetworkAvailabilityTestResult> CheckNetworkAvailability()
        {
            return new List<NetworkAvailabilityTestResult>
            {
                NetworkInterfaceTest(),
                CaptivePortalTest(),
                CertificateTest()
            };
        }

        /// <summary>
        /// For example, an Up Wi-Fi adapter gives "wifi", a Down Ethernet adapter gives "no", and
        /// an Up loopback adapter falls to the default and gives "other".
        /// </summary>
        internal static string GetConnectionType()
        {
            if (CurrentNetworkInterface == null || CurrentNetworkInterface.OperationalStatus != OperationalStatus.Up)
            {
                return "no";
            }

            switch (CurrentNetworkInterface.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Ethernet:
                    return "ethernet";
                case NetworkInterfaceType.Wireless80211:
                    return "wifi";
                case NetworkInterfaceType.Wwanpp:
                case NetworkInterfaceType.Wwanpp2:
                    return "mobile";
                default:
                    return Other;
            }
        }

        private static NetworkAvailabilityTestResult CaptivePortalTest()
        {
            var result = new NetworkAvailabilityTestResult
            {
                Type = NetworkAvailabilityTestType.CaptivePortalType.Value
            };

            foreach (var checkPage in CaptivePortalPages)
            {
                // Address and Result are overwritten on every pass, so a failed probe reports the
                // last page tried and its outcome.
                result.Address = checkPage;

                try
                {
                    var httpWebRequest = WebRequest.CreateHttp(new Uri(checkPage));
                    using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        switch (response.StatusCode)
                        {
                            // The first No Content (what the check pages answer on an open
                            // network) ends the probe and counts as a pass. Any other status,
                            // such as a portal's login page with OK, moves on to the next page.
                            case HttpStatusCode.NoContent:
                                result.Result = "ok";
                                PassedTestCount++;
                                return result;
                            case HttpStatusCode.OK:
                                result.Result = "wall";
                                break;
                            case HttpStatusCode.RequestTimeout:
                                result.Result = "timeout";
                                break;
                            default:
                                result.Result = Other;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception text becomes the recorded result, and the loop moves on to the
                    // next page.
                    result.Result = ex.Message;
                }
            }

            return result;
        }

        private static NetworkAvailabilityTestResult CertificateTest()
        {
            var result = new NetworkAvailabilityTestResult
            {
                Type = NetworkAvailabilityTestType.HttpCertificate.Value
            };

            foreach (var checkPage in CheckCertificatePages)
            {
                result.Address = checkPage;

                try
                {
                    var httpWebRequest = WebRequest.CreateHttp(new Uri(checkPage));
                    // Attached to each request so that the flag reflects this site's handshake.
                    httpWebRequest.ServerCertificateValidationCallback += ServerCertificateValidationCallback;

                    // Leaving through continue or return still disposes the response.
                    using (httpWebRequest.GetResponse())
                    {
                        if (!isValidCertificate)
                        {
                            continue;
                        }

                        result.Result = "valid";
                        PassedTestCount++;
                        return result;
                    }
                }
                catch
                {
                    // Any failure, such as a rejected certificate or a network error, marks the
                    // result invalid and moves on to the next site.
                    result.Result = Invalid;
                }
            }

            // Result is still unset if every response arrived but the flag stayed false, because
            // continue skips the catch. This step reports that case as invalid too.
            if (string.IsNullOrEmpty(result.Result))
            {
                result.Result = Invalid;
            }

            return result;
        }

        private static NetworkAvailabilityTestResult NetworkInterfaceTest()
        {
            var result = new NetworkAvailabilityTestResult();
            result.Type = NetworkAvailabilityTestType.NetworkInterface.Value;
            result.Result = GetConnectionType();
            // Counts as a pass whatever type is found, including "no".
            PassedTestCount++;
            return result;
        }

        private static bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Any policy error at all, such as a name mismatch or an untrusted chain, rejects the
            // certificate. Returning false also makes the request fail.
            isValidCertificate = sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            return isValidCertificate;
        }
    }
}
