namespace Calbenex.Interfaces.BusinessLayer.Systems
{
    public interface ISystemInfo
    {
        string OperatingSystem { get; }
        string OperatingSystemDescription { get; }
        string ComputerName { get; }
        string LoggedUserName { get; }
    }
}
