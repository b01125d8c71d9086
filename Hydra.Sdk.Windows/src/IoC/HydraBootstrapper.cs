/*
 * Creates the shared container once, on first use of any bootstrapper, and registers a default
 * exit-event name provider.
 */
using Hydra.Sdk.Windows.Provider;

namespace Hydra.Sdk.Windows.IoC
{
	/// <summary>
	/// Base bootstrapper.
	/// </summary>
	public class HydraBootstrapper
	{
		static HydraBootstrapper()
		{
			HydraIoc.Container = new HydraIocContainer();
			HydraIoc.Container.RegisterSingleton<IExitEventNameProvider>(() => new DefaultExitEventNameProvider(null));
		}
	}
}
