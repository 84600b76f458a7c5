/*
 * Exposes the machine's system information through one read-only property.
 */
namespace Calbenex.Interfaces.BusinessLayer.Systems
{
    public interface IMachineInfo
    {
        ISystemInfo SystemInfo { get; }
    }
}
