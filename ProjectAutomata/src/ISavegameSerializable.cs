/*
 * Binary savegame hooks, where Deserialize must read values back in the order Serialize wrote
 * them.
 */
using System.IO;

namespace ProjectAutomata
{
	public interface ISavegameSerializable
	{
		void Serialize(BinaryWriter writer);
		void Deserialize(BinaryReader reader);
	}
}
