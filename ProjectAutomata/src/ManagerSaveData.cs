/*
 * Stores a manager's entities as the base fields, an Int32 count, then each EntitySaveData in
 * order; Deserialize reads the same layout back.
 */
using System.IO;

namespace ProjectAutomata
{
	[System.Serializable]
	public class ManagerSaveData : ObjectSaveData
	{
		public EntitySaveData[] entities;

		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);

			// A null array becomes empty, so it is written as count 0 and loads back as an empty
			// array rather than null.
			if (entities == null)
			{
				entities = new EntitySaveData[0];
			}

			writer.Write(entities.Length);

			foreach (var entity in entities)
			{
				entity.Serialize(writer);
			}
		}

		public override void Deserialize(BinaryReader reader)
		{
			base.Deserialize(reader);
			var entityCount = reader.ReadInt32();
			entities = new EntitySaveData[entityCount];

			for (int i = 0; i < entityCount; i++)
			{
				entities[i] = new EntitySaveData();
				entities[i].Deserialize(reader);
			}
		}
	}
}
