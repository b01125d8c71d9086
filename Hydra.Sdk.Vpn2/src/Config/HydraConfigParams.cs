/*
 * Holds the settings for one connection as plain read-write properties. The parameterless
 * constructor sets the defaults: port 443, reconnect on wake-up turned on, and an exit event name
 * taken from the IoC container. The copy constructor starts a new instance from an existing one.
 */
using System.Collections.Generic;
using Hydra.Sdk.Common.IoC;
using Hydra.Sdk.Common.Provider;

namespace Hydra.Sdk.Vpn2.Config
{
   public class HydraConfigParams
   {
      public HydraConfigParams()
      {
         DestinationPort = 443;
         ReconnectOnWakeUp = true;

         // An IExitEventNameProvider must be registered in HydraIoc.Container before this
         // constructor runs, because its ExitEventName is read straight away.
         var exitEventNameProvider = HydraIoc.Container.Resolve<IExitEventNameProvider>();

         ExitEventName = exitEventNameProvider.ExitEventName;
      }


      public HydraConfigParams(HydraConfigParams configuration)
      {
         Channel = configuration.Channel;
         ConnectionString = configuration.ConnectionString;
         DestinationIp = configuration.DestinationIp;
         DestinationPort = configuration.DestinationPort;
         ExitEventName = configuration.ExitEventName;
         ManagementPort = configuration.ManagementPort;
         Patch = configuration.Patch;
         UserHash = configuration.UserHash;
         Version = configuration.Version;
         // The bypass list is copied element by element, so later changes to the source list do
         // not reach this copy, and a null source stays null.
         BypassDomains = configuration.BypassDomains == null ? null : new List<string>(configuration.BypassDomains);
         ReconnectOnWakeUp = configuration.ReconnectOnWakeUp;
         ExecutablesFolder = configuration.ExecutablesFolder;
         // Servers and IpAddresses copy only the reference, so both instances share the same
         // sequence.
         Servers = configuration.Servers;
         IsWithCertificate = configuration.IsWithCertificate;
         IsPkiOn = configuration.IsPkiOn;
         IpAddresses = configuration.IpAddresses;
      }

      public string Channel
      {
         get;
         set;
      }

      public string ConnectionString
      {
         get;
         set;
      }

      public string DestinationIp
      {
         get;
         set;
      }

      public int DestinationPort
      {
         get;
         set;
      }

      /// <summary>
      /// This is internal, so outside callers cannot set it. The parameterless constructor fills it
      /// from the provider, and the copy constructor carries it over.
      /// </summary>
      internal string ExitEventName
      {
         get;
         set;
      }

      internal int ManagementPort
      {
         get;
         set;
      }

      public string Patch
      {
         get;
         set;
      }

      public string UserHash
      {
         get;
         set;
      }

      public string Version
      {
         get;
         set;
      }

      public IEnumerable<string> BypassDomains
      {
         get;
         set;
      }

      public bool ReconnectOnWakeUp
      {
         get;
         set;
      }

      public string ExecutablesFolder
      {
         get;
         set;
      }

      public IEnumerable<string> Servers
      {
         get;
         set;
      }

      public string CountryCode
      {
         get;
         set;
      }

      public string Certificate
      {
         get;
         set;
      }

      public bool IsWithCertificate
      {
         get;
         set;
      }

      public IEnumerable<string> IpAddresses
      {
         get;
         set;
      }

      public bool IsPkiOn
      {
         get;
         set;
      }
   }
}
