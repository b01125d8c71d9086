/*
 * Declares singleton registration, by type alone or with a factory function, and resolution of a
 * registered type by Resolve.
 */
using System;

namespace Hydra.Sdk.Windows.IoC
{
	/// <summary>
	/// Dependency injection container.
	/// </summary>
    public interface IHydraIocContainer
    {
        void RegisterSingleton<TInterface, TImplementation>(Func<object> factoryFunc) where TImplementation : TInterface;

        void RegisterSingleton<T>();

        void RegisterSingleton<T>(Func<object> factoryFunc);

        void RegisterSingleton<TInterface, TImplementation>() where TImplementation : TInterface;

        T Resolve<T>();
    }
}
