/*
 * Holds the process-wide container, which can be set only once: the setter takes a lock, and any
 * second assignment throws. The getter takes no lock and returns null until a bootstrapper sets
 * the container.
 */
using System;

namespace Hydra.Sdk.Windows.IoC
{
	/// <summary>
	/// Dependency injection container helper.
	/// </summary>
    public static class HydraIoc
    {
		/// <summary>
		/// Dependency injection container.
		/// </summary>
        public static IHydraIocContainer Container
        {
            get => container;
            set
            {
                lock (SyncObject)
                {
                    if (container == null)
                        container = value;
                    else
                        throw new InvalidOperationException("Container already set");
                }
            }
        }

	    private static IHydraIocContainer container;
	    private static readonly object SyncObject = new object();
    }
}
