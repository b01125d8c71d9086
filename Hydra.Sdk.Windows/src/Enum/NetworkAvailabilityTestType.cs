namespace Hydra.Sdk.Windows.Enum
{
    /// <summary>
    /// Kinds of network availability tests; Value is the test type written into the report.
    /// </summary>
    public class NetworkAvailabilityTestType : Enumeration
    {
        public static readonly NetworkAvailabilityTestType NetworkInterface = new NetworkAvailabilityTestType("NetworkInterface", "network_interface");

        public static readonly NetworkAvailabilityTestType CaptivePortalType = new NetworkAvailabilityTestType("CaptivePortal", "captive_portal");

        public static readonly NetworkAvailabilityTestType HttpCertificate = new NetworkAvailabilityTestType("HttpCertificate", "http_certificate");

        private NetworkAvailabilityTestType(string name, string value)
            : base(name, value)
        {
        }
    }
}
