/*
 * Stores a savegame hash set of ints, writing each element as a 4-byte Int32 through BinaryWriter
 * and reading it back with ReadInt32. Reading always reports success.
 */
using System.Collections.Generic;
using System.IO;

namespace ProjectAutomata
{
    public class IntSavegameHashset : SavegameHashSet<int>
    {
        public IntSavegameHashset() { }
        public IntSavegameHashset(IEnumerable<int> collection) : base(collection) { }
        
        public override bool DeserializeElement(BinaryReader reader, out int value)
        {
            value = reader.ReadInt32();
            return true;
        }

        public override void SerializeElement(BinaryWriter writer, int element)
        {
            writer.Write(element);
        }
    }
}
