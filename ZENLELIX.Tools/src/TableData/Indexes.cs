/*
 * Pairs a name with an Indexes value: start indexes and a size.
 */
namespace ZENLELIX.Tools.TableData
{
    public struct Alias
    {
        public Indexes MyIndexes;
        public string Name;
    }

    public struct Indexes
    {
        public uint[] StartIndexes;
        public uint Size;
    }
}
