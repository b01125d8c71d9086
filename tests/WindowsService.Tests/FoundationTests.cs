/*
 * Tests two foundation pieces in this process, with no service host. Domain bypass routing runs
 * against a recording route fake, and the test checks which routes reach it and in what order. A
 * polling helper is checked against a condition that never holds.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using WindowsService.Foundation.Common.Threading;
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
            // The fake keeps every address it is asked to route, in call order.
            var routes = new BypassRoutes();
            var service = new BypassDomainRoutingService(routes);
            service.InvalidateDomains(new[] { "example.com" });

            Assert.True(service.TryAddBypassRoutes("example.com", new[] { IPAddress.Parse("192.0.2.1") }));
            Assert.True(service.TryAddBypassRoutes("cdn.example.com", new[] { IPAddress.Parse("192.0.2.2") }));
            // The name ends with "example.com" but not at a dot, so it must be rejected and add no
            // route.
            Assert.False(service.TryAddBypassRoutes("badexample.com", new[] { IPAddress.Parse("192.0.2.3") }));

            // The sequence comparison also checks order, and the rejected domain must add nothing.
            Assert.Equal(new[] { IPAddress.Parse("192.0.2.1"), IPAddress.Parse("192.0.2.2") }, routes.Added);
        }

        [Fact]
        public async Task WaitUntilStopsPollingOnceTimedOut()
        {
            var polls = 0;
            var polledAgain = new ManualResetEventSlim();
            Func<bool> never = () =>
            {
                // The increment is atomic, so the count holds if polls run on other threads. Any
                // second call, during the wait or after it, sets the event.
                if (Interlocked.Increment(ref polls) > 1)
                {
                    polledAgain.Set();
                }

                return false;
            };

            Assert.False(await never.WaitUntil(TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(500)));
            // The test passes only if the condition ran once in all, up to a second after the wait
            // returned false.
            Assert.False(polledAgain.Wait(1000));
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
                // List.Remove drops the first equal address and reports whether one was found.
                return Added.Remove(destination);
            }
        }
    }
}
