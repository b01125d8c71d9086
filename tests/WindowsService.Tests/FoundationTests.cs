using System.Collections.Generic;
using System.Net;
using WindowsService.Foundation.Vpn.Firewall;
using Xunit;

namespace WindowsService.Tests
{
    /// <summary>
    /// Parts of the service's foundation, in this process.
    /// </summary>
    public class FoundationTests
    {
        [Fact]
        public void BypassRoutesOnlyTheListedDomainAndItsSubdomains()
        {
            var routes = new BypassRoutes();
            var service = new BypassDomainRoutingService(routes);
            service.InvalidateDomains(new[] { "example.com" });

            Assert.True(service.TryAddBypassRoutes("example.com", new[] { IPAddress.Parse("192.0.2.1") }));
            Assert.True(service.TryAddBypassRoutes("cdn.example.com", new[] { IPAddress.Parse("192.0.2.2") }));
            Assert.False(service.TryAddBypassRoutes("badexample.com", new[] { IPAddress.Parse("192.0.2.3") }));

            Assert.Equal(new[] { IPAddress.Parse("192.0.2.1"), IPAddress.Parse("192.0.2.2") }, routes.Added);
        }

        private sealed class BypassRoutes : IBypassRouteService
        {
            public List<IPAddress> Added { get; } = new List<IPAddress>();

            public bool AddBypassRoute(IPAddress destination)
            {
                Added.Add(destination);
                return true;
            }

            public bool DeleteBypassRoute(IPAddress destination)
            {
                return Added.Remove(destination);
            }
        }
    }
}
