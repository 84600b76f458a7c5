/*
 * Checks a model asynchronously, answering true when valid, false otherwise.
 */
using System.Threading.Tasks;

namespace Calbenex.Interfaces.BusinessLayer.Validators
{
    public interface IValidator<T>
    {
        Task<bool> ValidateAsync(T model);
    }
}
