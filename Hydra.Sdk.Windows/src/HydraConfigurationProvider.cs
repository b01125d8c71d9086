/*
 * Holds one HydraWindowsConfiguration, set by the constructor and readable but never replaced
 * afterward.
 */
using Hydra.Sdk.Windows.IoC;

namespace Hydra.Sdk.Windows
{
	internal class HydraConfigurationProvider
	{
		public HydraConfigurationProvider(HydraWindowsConfiguration configuration)
		{
			Configuration = configuration;
		}

		public HydraWindowsConfiguration Configuration { get; }
	}
}
