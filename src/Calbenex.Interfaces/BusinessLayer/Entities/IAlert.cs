/*
 * An alert: a recipient and the names of its trigger levels.
 */
using System.Collections.Generic;

namespace Calbenex.Interfaces.BusinessLayer.Entities
{
    public interface IAlert
    {
        string Recipient { get; }
        IEnumerable<string> TriggerLevels { get; }
    }
}
