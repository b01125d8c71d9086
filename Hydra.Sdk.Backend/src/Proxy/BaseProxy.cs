using RestSharp;

namespace Hydra.Sdk.Backend.Proxy
{
    /// <summary>
    /// Base for backend proxies: each call starts a new request bound to the base URL given at
    /// construction.
    /// </summary>
    internal abstract class BaseProxy
    {
        private readonly string baseUrl;

        protected BaseProxy(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        /// <summary>
        /// Whether requests go through the system proxy, as the framework does by default.
        /// </summary>
        internal bool UseProxy { get; set; } = true;

        /// <summary>
        /// Each call returns a new request, so parameters added to one call never leak into the
        /// next.
        /// </summary>
        protected virtual ProxyRequest Get()
        {
            return new ProxyRequest(baseUrl, new RestRequest(Method.GET), UseProxy);
        }

        protected virtual ProxyRequest Post()
        {
            return new ProxyRequest(baseUrl, new RestRequest(Method.POST), UseProxy);
        }
    }
}
