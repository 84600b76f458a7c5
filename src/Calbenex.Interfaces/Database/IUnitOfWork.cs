using System.Data;

namespace Calbenex.Interfaces.Database
{
    /// <summary>
    /// The shared connection's transactions and the registered providers.
    /// </summary>
    public interface IUnitOfWork
    {
        IDbTransaction BeginTransaction();

        TProvider GetProvider<TProvider>() where TProvider : IProvider;

        TProvider GetProvider<TProvider, T>()
            where TProvider : IProvider<T>
            where T : class;

        IProvider<T> GetProviderFor<T>() where T : class;
    }
}
