/*
 * Pairs an email and base path with one SystemInfo instance, which the explicit interface property
 * exposes unchanged as ISystemInfo.
 */
using Calbenex.Interfaces.BusinessLayer.Systems;

namespace CalbeNex.BusinessLayer.Entities.Systems
{
    public class MachineInfo : IMachineInfo
    {
        public string Email { get; set; }
        public string BasePath { get; set; }
        public SystemInfo SystemInfo { get; set; } = new SystemInfo();
        ISystemInfo IMachineInfo.SystemInfo => this.SystemInfo;
    }
}
