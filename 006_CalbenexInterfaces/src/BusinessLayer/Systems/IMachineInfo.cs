namespace Calbenex.Interfaces.BusinessLayer.Systems
{
    public interface IMachineInfo
    {
        string Email { get; }
        string BasePath { get; }
        ISystemInfo SystemInfo { get; }
    }
}
