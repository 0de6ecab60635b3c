/*
 * A contract for objects that write themselves into a JsonHash through Encode.
 */
namespace Vellatix.Json
{
    public interface ICoding
    {
        void Encode(JsonHash jsonHash);
    }
}
