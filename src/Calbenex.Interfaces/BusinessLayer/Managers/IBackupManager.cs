namespace Calbenex.Interfaces.BusinessLayer.Managers
{
    /// <summary>
    /// The backup manager's registration; nothing is called through it yet.
    /// </summary>
    public interface IBackupManager
    {
    }
}
