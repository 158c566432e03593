/*
 * Contract for types that write themselves to a PackWriter and read back from a PackReader.
 */
namespace telvelio.shared
{
    interface IPackable
    {
        void Pack(PackWriter writer);
        void UnPack(PackReader reader);
    }
}
