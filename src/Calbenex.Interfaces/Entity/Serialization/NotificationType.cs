namespace Calbenex.Entity.Serialization
{
    /// <summary>
    /// Level of a notification; it is stored by name.
    /// </summary>
    public enum NotificationType
    {
        Information,
        Warning,
        Error
    }
}
