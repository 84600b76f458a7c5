namespace Calbenex.Interfaces.DependencyInjections
{
    public interface IServiceProvider
    {
        /// <summary>
        /// Gives the shared instance registered under T; throws when T is not registered.
        /// </summary>
        T Get<T>();
    }
}
