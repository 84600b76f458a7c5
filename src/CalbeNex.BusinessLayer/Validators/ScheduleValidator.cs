using Calbenex.DAL.Providers;
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.BusinessLayer.Validators;
using System.Threading.Tasks;

namespace CalbeNex.BusinessLayer.Validators
{
    /// <summary>
    /// A schedule is valid when Repeat or Rule is given.
    /// </summary>
    internal class ScheduleValidator : IValidator<ISchedule>
    {
        public ScheduleValidator(ScheduleProvider scheduleProvider)
        {
        }

        public Task<bool> ValidateAsync(ISchedule model)
        {
            return Task.FromResult(!string.IsNullOrWhiteSpace(model.Repeat) || !string.IsNullOrWhiteSpace(model.Rule));
        }
    }
}
