/*
 * Keeps direct bypass routes for the addresses that listed domains resolve to. TryAddBypassRoutes
 * is fed a resolved name with its addresses and, on a match, asks IBypassRouteService to add a
 * route per address, recording each successful one in a ResolvedDomainsCollection under the
 * resolved name. InvalidateDomains replaces the list and deletes recorded routes for names dropped
 * from it, while CleanAllRoutes and Dispose delete every recorded route. resolvedDomainsLock
 * guards the collection; the domain list is an immutable set whose reference is swapped.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using WindowsService.Foundation.Vpn.Firewall.Collections;

namespace WindowsService.Foundation.Vpn.Firewall
{
    internal sealed class BypassDomainRoutingService : IBypassDomainRoutingService
    {
        private readonly IBypassRouteService bypassRouteService;

        private readonly ResolvedDomainsCollection resolvedDomains;
        private readonly object resolvedDomainsLock;

        private ImmutableHashSet<string> currentDomainsToBypass;

        public BypassDomainRoutingService(IBypassRouteService bypassRouteService)
        {
            this.bypassRouteService = bypassRouteService;
            resolvedDomains = new ResolvedDomainsCollection();
            resolvedDomainsLock = new object();
            currentDomainsToBypass = ImmutableHashSet<string>.Empty;
        }

        /// <summary>
        /// Adds bypass routes for the domain if such bypass is enabled.
        /// </summary>
        /// <param name="domain">The domain, that resolved to IPAddresses.</param>
        /// <param name="addresses">The list of IPAddresses, which are responses to the query of the domain.</param>
        /// <returns><code>true</code>, if the bypass is enabled for the domain, otherwise <code>false</code>.</returns>
        public bool TryAddBypassRoutes(string domain, IEnumerable<IPAddress> addresses)
        {
            // The listed domain itself or a subdomain: with "example.com" listed, "cdn.example.com"
            // also bypasses, "badexample.com" does not.
            if (currentDomainsToBypass.Any(domainToBypass => domain.Equals(domainToBypass, StringComparison.OrdinalIgnoreCase)
                || domain.EndsWith("." + domainToBypass, StringComparison.OrdinalIgnoreCase)))
            {
                foreach (IPAddress address in addresses)
                {
                    // Only addresses whose route was actually added are recorded, so later deletes
                    // target just those.
                    if (bypassRouteService.AddBypassRoute(address))
                    {
                        lock (resolvedDomainsLock)
                        {
                            resolvedDomains.Add(domain, address);
                        }
                    }
                }

                return true;
            }

            return false;
        }

        public void InvalidateDomains(IEnumerable<string> newDomainsToBypass)
        {
            ImmutableHashSet<string> oldDomains = currentDomainsToBypass;
            // Built ignoring case, matching the comparison TryAddBypassRoutes uses for names.
            currentDomainsToBypass = newDomainsToBypass.ToImmutableHashSet(StringComparer.OrdinalIgnoreCase);

            // With old {a.com, b.com} and new {B.com}, only a.com is cleaned; on the first call
            // the old set is empty, so nothing is.
            ImmutableHashSet<string> domainsToClean = oldDomains.Except(currentDomainsToBypass);

            lock (resolvedDomainsLock)
            {
                foreach (string domain in domainsToClean)
                {
                    // GetAddresses covers the node and its descendants, so dropping "example.com"
                    // also deletes routes recorded for "cdn.example.com", even if that name is
                    // still listed on its own.
                    foreach (IPAddress address in resolvedDomains.GetAddresses(domain))
                    {
                        bypassRouteService.DeleteBypassRoute(address);
                    }
                    resolvedDomains.Remove(domain);
                }
            }
        }

        public void CleanAllRoutes()
        {
            lock (resolvedDomainsLock)
            {
                foreach (IPAddress address in resolvedDomains)
                {
                    bypassRouteService.DeleteBypassRoute(address);
                }
                resolvedDomains.Clear();
            }
        }

        public void Dispose()
        {
            CleanAllRoutes();
        }
    }
}
