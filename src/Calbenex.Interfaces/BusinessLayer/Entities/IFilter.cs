/*
 * A filter rule: its order, whether it includes, and its expression.
 */
namespace Calbenex.Interfaces.BusinessLayer.Entities
{
    public interface IFilter
    {
        long Order { get; }
        bool Include { get; }
        string Expression { get; }
    }
}
