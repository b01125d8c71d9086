/*
 * Adds bypass routes for a domain's addresses and reports success, takes a new domain set to
 * invalidate against, and cleans all routes.
 */
using System.Collections.Generic;
using System.Net;

namespace WindowsService.Foundation.Vpn.Firewall
{
    internal interface IBypassDomainRoutingService
    {
        bool TryAddBypassRoutes(string domain, IEnumerable<IPAddress> addresses);

        void InvalidateDomains(IEnumerable<string> newDomainsToBypass);

        void CleanAllRoutes();
    }
}
