/*
 * A named setting with its filter; only Value can be set.
 */
namespace Calbenex.Interfaces.BusinessLayer.Entities
{
    public interface ISetting
    {
        string Filter { get; }
        string Name { get; }
        string Value { get; set; }
    }
}
