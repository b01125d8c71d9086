using Hydra.Sdk.Backend.Proxy;

namespace Hydra.Sdk.Backend.Extension
{
    internal static class ProxyRequestExtension
    {
        internal static ProxyRequest AddUrlSegmentIfNotNull(this ProxyRequest proxyRequest, string name, string value)
        {
            // Null and empty values both skip the segment; the request is returned unchanged for
            // chaining.
            return string.IsNullOrEmpty(value)
                ? proxyRequest
                : proxyRequest.AddUrlSegment(name, value);
        }
    }
}
