/*
 * Pairs one database connection with a service provider: transactions begin on that connection,
 * and data providers are resolved from the service provider by type.
 */
using Calbenex.Interfaces.Database;
using Calbenex.Interfaces.DependencyInjections;
using System.Data;

namespace Calbenex.DAL.Database
{
    class UnitOfWork : IUnitOfWork
    {
        private readonly IDbConnection _connection;
        private readonly IServiceProvider _serviceProvider;

        public UnitOfWork(IDbConnection connection, IServiceProvider provider)
        {
            _connection = connection;
            _serviceProvider = provider;
        }

        internal IDbConnection GetDbConnection() => _connection;

        /// <summary>
        /// The transaction starts on the held connection, which must already be open.
        /// </summary>
        public IDbTransaction BeginTransaction() => _connection.BeginTransaction();

        public TProvider GetProvider<TProvider>() where TProvider : IProvider => _serviceProvider.Get<TProvider>();

        public TProvider GetProvider<TProvider, T>()
            where TProvider : IProvider<T>
            where T : class
            => _serviceProvider.Get<TProvider>();

        /// <summary>
        /// Resolves through the generic IProvider&lt;T&gt; interface, so it returns whichever
        /// implementation is registered for that entity type.
        /// </summary>
        public IProvider<T> GetProviderFor<T>() where T : class => _serviceProvider.Get<IProvider<T>>();
    }
}
