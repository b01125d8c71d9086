using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Hydra.Sdk.Windows.IoC
{
	/// <summary>
	/// Dependency injection container.
	/// </summary>
    public class HydraIocContainer : IHydraIocContainer
    {
        /// <summary>
        /// One registration per type. Every Register call uses Dictionary.Add, so registering a
        /// type twice throws ArgumentException.
        /// </summary>
        private readonly Dictionary<Type, Registration> registrations = new Dictionary<Type, Registration>();
        /// <summary>
        /// Built singletons, keyed by the registered type and filled on first resolve.
        /// </summary>
        private readonly Dictionary<Type, object> singletons = new Dictionary<Type, object>();

        #region IHydraIocContainer members

        /// <summary>
        /// Register singleton instance with interface.
        /// </summary>
        /// <typeparam name="TInterface">Interface for register.</typeparam>
        /// <typeparam name="TImplementation">Implementation.</typeparam>
        /// <param name="factoryFunc">Factory function for create instance.</param>
        public void RegisterSingleton<TInterface, TImplementation>(Func<object> factoryFunc) where TImplementation : TInterface
        {
            // Lazy runs the factory at most once and replays a thrown exception on every later
            // resolve.
            Lazy<object> lazyResult = new Lazy<object>(factoryFunc);
            RegisterSingletonInternal<TInterface>(() => lazyResult.Value);
        }

        /// <summary>
        /// Register singleton instance.
        /// </summary>
        /// <typeparam name="T">Type for register.</typeparam>
        public void RegisterSingleton<T>()
        {
            var info = new Registration
            {
                Fabric = () => CreateInstance(typeof(T)),
                IsSingleton = true
            };

            registrations.Add(typeof(T), info);
        }

	    /// <summary>
	    /// Register singleton instance.
	    /// </summary>
	    /// <typeparam name="T">Type for register.</typeparam>
	    /// <param name="factoryFunc">Factory function for create instance.</param>
	    public void RegisterSingleton<T>(Func<object> factoryFunc)
        {
            Lazy<object> lazyResult = new Lazy<object>(factoryFunc);
            RegisterSingletonInternal<T>(() => lazyResult.Value);
        }

	    /// <summary>
	    /// Register singleton instance with interface.
	    /// </summary>
	    /// <typeparam name="TInterface">Interface for register.</typeparam>
	    /// <typeparam name="TImplementation">Implementation.</typeparam>
	    public void RegisterSingleton<TInterface, TImplementation>() where TImplementation : TInterface
        {
            RegisterSingletonInternal<TInterface, TImplementation>();
        }

        /// <summary>
        /// Register instance with interface.
        /// </summary>
        /// <typeparam name="TInterface">Interface for register.</typeparam>
        /// <typeparam name="TImplementation">Implementation.</typeparam>
        /// <param name="factoryFunc">Factory function for create instance.</param>
        public void Register<TInterface, TImplementation>(Func<object> factoryFunc) where TImplementation : TInterface
        {
            // The factory runs on every resolve, so each returns a new object.
            RegisterInternal<TInterface>(factoryFunc);
        }

        /// <summary>
        /// Register instance.
        /// </summary>
        /// <typeparam name="T">Type for register.</typeparam>
        public void Register<T>()
        {
            var info = new Registration
            {
                Fabric = () => CreateInstance(typeof(T)),
                IsSingleton = false
            };

            registrations.Add(typeof(T), info);
        }

        /// <summary>
        /// Register instance.
        /// </summary>
        /// <typeparam name="T">Type for register.</typeparam>
        /// <param name="factoryFunc">Factory function for create instance.</param>
        public void Register<T>(Func<object> factoryFunc)
        {
            // As in the two-type overload, every resolve runs the factory.
            RegisterInternal<T>(factoryFunc);
        }

        /// <summary>
        /// Register instance with interface.
        /// </summary>
        /// <typeparam name="TInterface">Interface for register.</typeparam>
        /// <typeparam name="TImplementation">Implementation.</typeparam>
        public void Register<TInterface, TImplementation>() where TImplementation : TInterface
        {
            RegisterInternal<TInterface, TImplementation>();
        }

        /// <summary>
        /// Resolve instance of T.
        /// </summary>
        /// <typeparam name="T">Type for resolve.</typeparam>
        /// <returns>Resolved instance.</returns>
        public T Resolve<T>()
        {
            return (T)GetInstance(typeof(T));
        }

        #endregion


        private void RegisterSingletonInternal<TInterface, TImplementation>() where TImplementation : TInterface
        {
            var info = new Registration
            {
                Fabric = () => CreateInstance(typeof(TImplementation)),
                IsSingleton = true
            };

            registrations.Add(typeof(TInterface), info);
        }

        private void RegisterSingletonInternal<T>(Func<object> factoryFunc)
        {
            var info = new Registration
            {
                Fabric = factoryFunc,
                IsSingleton = true
            };

            registrations.Add(typeof(T), info);
        }

        private void RegisterInternal<TInterface, TImplementation>() where TImplementation : TInterface
        {
            var info = new Registration
            {
                Fabric = () => CreateInstance(typeof(TImplementation)),
                IsSingleton = false
            };

            registrations.Add(typeof(TInterface), info);
        }

        private void RegisterInternal<T>(Func<object> factoryFunc)
        {
            var info = new Registration
            {
                Fabric = factoryFunc,
                IsSingleton = false
            };

            registrations.Add(typeof(T), info);
        }

        /// <summary>
        /// Any type without a registration throws, including concrete constructor parameter types,
        /// so those must be registered too.
        /// </summary>
        private object GetInstance(Type serviceType)
        {
            if (!registrations.TryGetValue(serviceType, out Registration info))
                throw new InvalidOperationException("No registration for " + serviceType);

            if (info.IsSingleton)
            {
                // If Fabric throws, nothing is cached, and the next resolve calls it again.
                if (singletons.TryGetValue(serviceType, out object service))
                    return service;

                var newInstance = info.Fabric();
                singletons.Add(serviceType, newInstance);
                return newInstance;
            }

            // Registrations with IsSingleton false create a new object on every call.
            return info.Fabric();
        }

        private object CreateInstance(Type implementationType)
        {
            // Single throws unless the type has exactly one public constructor.
            var constructor = implementationType.GetConstructors().Single();
            // Each parameter is resolved by its declared type, so every dependency must be
            // registered under that exact type.
            var parameters = constructor.GetParameters()
                .Select(p => p.ParameterType)
                .Select(GetInstance)
                .ToArray();

            // Arguments are passed positionally, in GetParameters order.
            return Activator.CreateInstance(implementationType, parameters);
        }

        /// <summary>
        /// Fabric builds the object, and IsSingleton decides whether GetInstance caches it.
        /// </summary>
        private class Registration
        {
            internal Func<object> Fabric { get; set; }
            internal bool IsSingleton { get; set; }
        }
    }
}
