using Hydra.Sdk.Backend.Proxy;

namespace Hydra.Sdk.Backend.Extension
{
    internal static class ProxyRequestExtension
    {
        internal static ProxyRequest AddQueryParameterIfNotNull(this ProxyRequest proxyRequest, string name, string value)
        {
            // Null and empty values both skip the parameter; the request is returned unchanged for
            // chaining.
            return string.IsNullOrEmpty(value)
                ? proxyRequest
                : proxyRequest.AddQueryParameter(name, value);
        }
    }
}
