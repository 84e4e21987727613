/*
 * Binary save records for an entity and its components. Each writes its ObjectSaveData base fields
 * first and then a GUID, and an entity follows that with a count-prefixed list of component
 * records and a count-prefixed list of constructor parameters written through Serializer.
 * Deserialize must read in exactly the order Serialize writes, since the stream carries no field
 * markers.
 */
using System.IO;

namespace ProjectAutomata
{
	[System.Serializable]
	public class EntityComponentSaveData : ObjectSaveData
	{
		public System.Guid guid;

		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
			// Guid.ToByteArray always yields 16 bytes, which is what ReadBytes(16) consumes on
			// load.
			writer.Write(guid.ToByteArray());
		}

		public override void Deserialize(BinaryReader reader)
		{
			base.Deserialize(reader);
			guid = new System.Guid(reader.ReadBytes(16));
		}
	}

	[System.Serializable]
	public class EntitySaveData : ObjectSaveData
	{
		public System.Guid guid;
		public EntityComponentSaveData[] components;
		public object[] constructorParams;

		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
			writer.Write(guid.ToByteArray());

			// Both arrays must be non-null here; an empty array writes a count of 0 and loads back
			// as an empty array.
			writer.Write(components.Length);

			foreach (var component in components)
			{
				component.Serialize(writer);
			}

			writer.Write(constructorParams.Length);

			foreach (var param in constructorParams)
			{
				Serializer.Serialize(writer, param);
			}
		}

		public override void Deserialize(BinaryReader reader)
		{
			base.Deserialize(reader);
			guid = new System.Guid(reader.ReadBytes(16));

			var componentCount = reader.ReadInt32();
			components = new EntityComponentSaveData[componentCount];

			for (int i = 0; i < componentCount; i++)
			{
				// Each record is created fresh and filled straight from the stream in written
				// order.
				components[i] = new EntityComponentSaveData();
				components[i].Deserialize(reader);
			}

			var constructorParamCound = reader.ReadInt32();
			constructorParams = new object[constructorParamCound];

			for (int i = 0; i < constructorParamCound; i++)
			{
				var param = Serializer.Deserialize(reader);
				constructorParams[i] = param;
			}
		}
	}
}
