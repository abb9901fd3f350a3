using System;
using System.Collections.Generic;
using System.Linq;
using ZaltaTor.LogService;

namespace ZaltaTor.Services
{
    /// <summary>
    /// Global service container that holds all registered services.
    /// This eliminates the need to pass service providers from plugins through the entire flow.
    /// Services can be registered once and resolved anywhere.
    /// </summary>
    public class ServiceContainer
    {
        private static ServiceContainer? _instance;
        private static readonly object _lock = new object();

        private readonly Dictionary<Type, Func<object>> _transientServices;
        private readonly Dictionary<Type, object> _singletonServices;
        private readonly Dictionary<Type, Func<object>> _singletonFactories;

        public static ServiceContainer Instance
        {
            get
            {
                // Every Instance access takes the lock. The registration and resolve methods below
                // take no lock, so the dictionaries must not be changed while another thread
                // resolves.
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new ServiceContainer();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Reset the container. The next Instance access constructs a fresh one.
        /// </summary>
        public static void Reset()
        {
            lock (_lock)
            {
                // References kept by callers from before Reset still point at the old container
                // and its registrations.
                _instance = null;
            }
        }

        private ServiceContainer()
        {
            _transientServices = new Dictionary<Type, Func<object>>();
            _singletonServices = new Dictionary<Type, object>();
            _singletonFactories = new Dictionary<Type, Func<object>>();
        }

        /// <summary>
        /// Register a singleton service - the same instance will be returned for all requests.
        /// </summary>
        /// <typeparam name="TService">The service type</typeparam>
        /// <param name="factory">Factory function to create the service</param>
        public void RegisterSingleton<TService>(Func<TService> factory) where TService : class
        {
            var serviceType = typeof(TService);
            // A factory registered after an existing or already resolved instance replaces it:
            // the instance is dropped, so the next Resolve runs the new factory.
            if (_singletonServices.ContainsKey(serviceType) || _singletonFactories.ContainsKey(serviceType))
            {
                Logger.Instance.Warning($"Service {serviceType.Name} is already registered as singleton. Overwriting.");
            }
            _singletonServices.Remove(serviceType);

            // The stored factory is never removed after first use, so IsRegistered and
            // GetRegisteredServices also list the type under instances once it is resolved.
            _singletonFactories[serviceType] = () => factory();
            Logger.Instance.Debug($"Registered singleton: {serviceType.Name}");
        }

        /// <summary>
        /// Register a singleton service with an instance.
        /// </summary>
        /// <typeparam name="TService">The service type</typeparam>
        /// <param name="instance">The service instance</param>
        public void RegisterSingleton<TService>(TService instance) where TService : class
        {
            var serviceType = typeof(TService);
            if (_singletonServices.ContainsKey(serviceType))
            {
                Logger.Instance.Warning($"Service {serviceType.Name} is already registered as singleton. Overwriting.");
            }

            // An instance registered after a factory takes priority, because Resolve checks
            // _singletonServices first.
            _singletonServices[serviceType] = instance;
            Logger.Instance.Debug($"Registered singleton instance: {serviceType.Name}");
        }

        /// <summary>
        /// Register a transient service - a new instance is created for each request.
        /// </summary>
        /// <typeparam name="TService">The service type</typeparam>
        /// <param name="factory">Factory function to create the service</param>
        public void RegisterTransient<TService>(Func<TService> factory) where TService : class
        {
            var serviceType = typeof(TService);
            if (_transientServices.ContainsKey(serviceType))
            {
                Logger.Instance.Warning($"Service {serviceType.Name} is already registered as transient. Overwriting.");
            }

            _transientServices[serviceType] = () => factory();
            Logger.Instance.Debug($"Registered transient: {serviceType.Name}");
        }

        /// <summary>
        /// Resolve a service from the container.
        /// </summary>
        /// <typeparam name="TService">The service type</typeparam>
        /// <returns>The resolved service instance</returns>
        /// <exception cref="InvalidOperationException">Thrown when service is not registered</exception>
        public TService Resolve<TService>() where TService : class
        {
            var serviceType = typeof(TService);

            // Check singletons first
            if (_singletonServices.TryGetValue(serviceType, out var singletonInstance))
            {
                Logger.Instance.Debug($"Resolved singleton instance: {serviceType.Name}");
                return (TService)singletonInstance;
            }

            // Check singleton factories
            if (_singletonFactories.TryGetValue(serviceType, out var singletonFactory))
            {
                Logger.Instance.Debug($"Creating singleton from factory: {serviceType.Name}");
                // This is not locked; two first resolves at once can each run the factory, and the
                // last result is kept.
                var instance = (TService)singletonFactory();
                _singletonServices[serviceType] = instance; // Store for future calls
                return instance;
            }

            // Check transients
            if (_transientServices.TryGetValue(serviceType, out var transientFactory))
            {
                Logger.Instance.Debug($"Creating transient instance: {serviceType.Name}");
                return (TService)transientFactory();
            }

            throw new InvalidOperationException($"Service of type {serviceType.Name} is not registered. Please register it using RegisterSingleton or RegisterTransient.");
        }

        /// <summary>
        /// Try to resolve a service from the container.
        /// </summary>
        /// <typeparam name="TService">The service type</typeparam>
        /// <returns>The resolved service instance or null if not registered</returns>
        public TService? TryResolve<TService>() where TService : class
        {
            try
            {
                // Only "not registered" is turned into null. An InvalidOperationException thrown
                // by a registered factory reaches the caller.
                return Resolve<TService>();
            }
            catch (InvalidOperationException) when (!IsRegistered<TService>())
            {
                Logger.Instance.Debug($"Service {typeof(TService).Name} not found in container");
                return null;
            }
        }

        /// <summary>
        /// Check if a service is registered.
        /// </summary>
        /// <typeparam name="TService">The service type</typeparam>
        /// <returns>True if registered, false otherwise</returns>
        public bool IsRegistered<TService>() where TService : class
        {
            var serviceType = typeof(TService);
            return _singletonServices.ContainsKey(serviceType) ||
                   _singletonFactories.ContainsKey(serviceType) ||
                   _transientServices.ContainsKey(serviceType);
        }

        /// <summary>
        /// Get all registered service types (for debugging).
        /// </summary>
        public IEnumerable<Type> GetRegisteredServices()
        {
            var services = new List<Type>();
            services.AddRange(_singletonServices.Keys);
            services.AddRange(_singletonFactories.Keys);
            services.AddRange(_transientServices.Keys);
            // Distinct, because a factory singleton appears in both the instance and the factory
            // dictionaries once resolved.
            return services.Distinct();
        }
    }
}
