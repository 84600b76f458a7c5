/*
 * Reads a T from its string form; only deserialization is declared.
 */
namespace Calbenex.Interfaces.Serialization
{
    public interface ISerializer<T>
    {
        T Deserialize(string content);
    }
}
