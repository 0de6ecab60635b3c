/*
 * Same Encode shape as ICoding, declared as a separate contract type.
 */
namespace Vellatix.Json
{
    public interface IMetaCoding
    {
        void Encode(JsonHash jsonHash);
    }
}
