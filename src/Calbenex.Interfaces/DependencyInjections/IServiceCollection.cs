using System;

namespace Calbenex.Interfaces.DependencyInjections
{
    /// <summary>
    /// Registrations of the container. Each registration is created once, on its first Get, and
    /// shared after that; the two-type forms make that one instance reachable under both types.
    /// </summary>
    public interface IServiceCollection
    {
        void Register<T>(T instance);

        void Register<T>(Func<IServiceProvider, T> factory);

        void Register<TService, TImpl>(Func<IServiceProvider, TImpl> factory) where TImpl : TService;

        void Register<TService, TImpl>(Func<TImpl> factory) where TImpl : TService;
    }
}
