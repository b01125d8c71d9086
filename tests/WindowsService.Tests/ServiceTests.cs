/*
 * Starts a separate service process per test and drives it over the management connection with
 * JSON commands. Each test checks the replies and the driver tables the service writes to its
 * working directory. The kill switch can load the driver only after initNetFilter has named it.
 * The same helper sends each command, and Dispose cleans up the process and the directory.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WindowsService.Tests
{
    /// <summary>
    /// The service's jobs, each through the management protocol the SDK speaks.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// The filteringFlag value the tests expect on the final rule once the kill switch is on.
        /// </summary>
        private const int Block = 1;

        [Fact]
        public void ClientExitDisablesNetFilterAndStopsTheService()
        {
            // A sleeping process supplies a client process id whose exit the test controls.
            using (var client = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false }))
            using (var service = ServiceProcess.Start(client.Id))
            {
                Assert.True(Send(service, new { command = "initNetFilter", driverName = "netfilter2" }));
                Assert.True(Send(service, new { command = "enableKillSwitch" }));
                Assert.Equal("netfilter2", (string)service.NetFilterDriver["driverName"]);

                // Once its client has gone, the service must disable the driver and stop by
                // itself. The driver name is read back as null after the exit.
                client.Kill();

                Assert.True(service.WaitForExit(TimeSpan.FromSeconds(20)));
                Assert.Equal(JTokenType.Null, service.NetFilterDriver["driverName"].Type);
            }
        }

        [Fact]
        public void CheckReportsNotConnectedAndZeroCounters()
        {
            using (var service = ServiceProcess.Start())
            {
                var reply = service.Send(new { command = "check" });

                Assert.True((bool)reply["isSuccess"]);
                Assert.False((bool)reply["isConnected"]);
                Assert.Equal(0, (long)reply["bytesReceived"]);
                Assert.Equal(0, (long)reply["bytesSent"]);
            }
        }

        /// <summary>
        /// The configuration arrives whole (backslashes, quotes and "#" in it). The engine cannot
        /// run here, so connect fails; the kill switch asked for stays on until disconnect, and
        /// the service goes on serving.
        /// </summary>
        [Fact]
        public void FailedConnectKeepsKillSwitchUntilDisconnect()
        {
            using (var service = ServiceProcess.Start())
            {
                Assert.True(Send(service, new { command = "initNetFilter", driverName = "netfilter2" }));

                // JObject.ToString escapes the backslash and the quote. The "#" stays inside a
                // JSON string, so the service must not take it as the end of the command.
                var config = new JObject { ["path"] = @"C:\ProgramData\hydra", ["quote"] = "\"", ["alertPage"] = "#blocked" }.ToString();
                var reply = service.Send(new { command = "connect", config, enableLogging = false, killSwitchEnabled = true });

                // A failed connect gives no events port.
                Assert.False((bool)reply["isSuccess"]);
                Assert.Null(reply["eventsPort"]);
                // The kill switch stays on after the failure, so the last rule still blocks.
                Assert.Equal(Block, (int)service.NetFilterDriver["rules"].Last()["filteringFlag"]);
                // The service still answers after the failed connect.
                Assert.True((bool)service.Send(new { command = "check" })["isSuccess"]);

                Assert.True(Send(service, new { command = "disconnect" }));
                // Disconnect removes the kill switch rules as well.
                Assert.Empty(service.NetFilterDriver["rules"]);
            }
        }

        [Fact]
        public void KillSwitchRulesReachTheDriverAndAreCleared()
        {
            using (var service = ServiceProcess.Start())
            {
                Assert.True(Send(service, new { command = "initNetFilter", driverName = "netfilter2" }));

                Assert.True(Send(service, new { command = "enableKillSwitch" }));
                var rules = service.NetFilterDriver["rules"];
                // One rule must name a process path ending in hydra.exe.
                Assert.Contains(rules, rule => (string)rule["processName"] != null && ((string)rule["processName"]).EndsWith("hydra.exe"));
                Assert.Equal(Block, (int)rules.Last()["filteringFlag"]);

                Assert.True(Send(service, new { command = "disableKillSwitch" }));
                Assert.Empty(service.NetFilterDriver["rules"]);
            }
        }

        /// <summary>
        /// Without a driver name the driver cannot be loaded, so the kill switch fails; the name
        /// sent later is the one the driver is loaded with.
        /// </summary>
        [Fact]
        public void InitNetFilterNamesTheDriverLoadedLater()
        {
            using (var service = ServiceProcess.Start())
            {
                // No driver name has been sent yet, so the kill switch fails.
                Assert.False(Send(service, new { command = "enableKillSwitch" }));

                Assert.True(Send(service, new { command = "initNetFilter", driverName = "customdrv" }));
                Assert.True(Send(service, new { command = "enableKillSwitch" }));

                // The driver is loaded under the name sent by initNetFilter, not under a fixed
                // one.
                Assert.Equal("customdrv", (string)service.NetFilterDriver["driverName"]);
            }
        }

        [Fact]
        public void DisconnectWithoutTunnelSucceeds()
        {
            using (var service = ServiceProcess.Start())
            {
                // Disconnect succeeds even when no tunnel exists, and the service still reports
                // not connected.
                Assert.True(Send(service, new { command = "disconnect" }));
                Assert.False((bool)service.Send(new { command = "check" })["isConnected"]);
            }
        }

        /// <summary>
        /// Reduces a reply to its isSuccess field for tests that need nothing else from it.
        /// </summary>
        private static bool Send(ServiceProcess service, object command)
        {
            return (bool)service.Send(command)["isSuccess"];
        }
    }
}
