namespace Calbenex.Interfaces.Database
{
    /// <summary>
    /// Marks a data access provider.
    /// </summary>
    public interface IProvider
    {
    }

    /// <summary>
    /// Marks the data access provider of the entity T.
    /// </summary>
    public interface IProvider<T> : IProvider
    {
    }
}
