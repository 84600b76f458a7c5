/*
 * Declares no members, so it serves only as a type.
 */
namespace Calbenex.Interfaces.BusinessLayer.Systems
{
    public interface ISystemInfo
    {
    }
}
