/*
 * A small container that keeps one lazily created instance per registered type. Get returns that
 * instance or throws InvalidOperationException for a type never registered. Registering a type
 * again replaces the earlier entry.
 */
using System;
using System.Collections.Generic;

namespace Calbenex.Interfaces.DependencyInjections
{
    /// <summary>
    /// The container: registrations and resolution in one object.
    /// </summary>
    public class ServiceCollection : IServiceCollection, IServiceProvider
    {
        private readonly Dictionary<Type, Lazy<object>> _registrations = new Dictionary<Type, Lazy<object>>();

        /// <summary>
        /// Wrapped in Lazy so that a factory runs on the first Get only, and every later Get
        /// returns the same object.
        /// </summary>
        public void Register<T>(T instance) => _registrations[typeof(T)] = new Lazy<object>(() => instance);

        public void Register<T>(Func<IServiceProvider, T> factory) => _registrations[typeof(T)] = new Lazy<object>(() => factory(this));

        /// <summary>
        /// Stores one Lazy under both the service type and the implementation type, so a Get of
        /// either returns the same single instance.
        /// </summary>
        public void Register<TService, TImpl>(Func<IServiceProvider, TImpl> factory) where TImpl : TService
            => _registrations[typeof(TService)] = _registrations[typeof(TImpl)] = new Lazy<object>(() => factory(this));

        public void Register<TService, TImpl>(Func<TImpl> factory) where TImpl : TService
            => Register<TService, TImpl>(_ => factory());

        public T Get<T>()
        {
            if (!_registrations.TryGetValue(typeof(T), out var registration))
                throw new InvalidOperationException($"No service is registered for {typeof(T).FullName}.");

            return (T)registration.Value;
        }
    }
}
