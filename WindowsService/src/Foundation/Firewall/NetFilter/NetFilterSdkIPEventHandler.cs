/*
 * Forwards raw IP packets seen by the SDK in either direction to the IP events mediator, then
 * posts each packet back through the SDK service unless a handler chose a non-Post action.
 * Exceptions from building the parameters or from handlers are swallowed.
 */
using System;
using WindowsService.Foundation.Firewall.Events;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkIPEventHandler : NF_IPEventHandler
    {
        private readonly INetFilterSdkService netFilterSdkService;
        private readonly IIPEventsInternal eventsMediator;

        public NetFilterSdkIPEventHandler(INetFilterSdkService netFilterSdkService,
                                          IIPEventsInternal eventsMediator)
        {
            this.netFilterSdkService = netFilterSdkService;
            this.eventsMediator = eventsMediator;
        }

        public void ipReceive(System.IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions)
        {
            NetFilterSdkIPEventParameters e = null;
            try
            {
                e = new NetFilterSdkIPEventParameters(buf, len, ref ipOptions);
                eventsMediator.OnIPReceive(e);
            }
            catch
            {
            }
            finally
            {
                // A packet whose parameters failed to build is still posted; if Action ends as
                // anything other than Post, this handler does not post the packet.
                if (e == null || e.Action == PacketAction.Post)
                {
                    netFilterSdkService.IPPostReceive(buf, len, ipOptions);
                }
            }
        }

        public void ipSend(System.IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions)
        {
            NetFilterSdkIPEventParameters e = null;
            try
            {
                e = new NetFilterSdkIPEventParameters(buf, len, ref ipOptions);
                eventsMediator.OnIPSend(e);
            }
            catch
            {
            }
            finally
            {
                if (e == null || e.Action == PacketAction.Post)
                {
                    // Same rule for outgoing packets, through IPPostSend.
                    netFilterSdkService.IPPostSend(buf, len, ipOptions);
                }
            }
        }
    }
}
