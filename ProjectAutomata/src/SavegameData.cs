/*
 * Holds the data written to and read from a savegame, and the binary code that moves it. World and
 * game-mode data write each field through Serializer in a fixed order and must read it back in
 * that same order; the world's resource nodes use a hand-written layout instead. The header goes
 * through BinaryFormatter, and its reader limits which types the stream may name.
 * SavegameMetadata.Apply stores the creation build on World, and SavegameHeader.Create copies it
 * back into new headers. SavegameHelper rebuilds object lists from guids or reflected fields, and
 * compares a header's mod list with the loaded mods.
 */
using LZ4;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Unity.Mathematics;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    public class SavegameWorldData
    {
        public int sizeX;
        public int sizeY;
        public int[] randomState;
        public string worldName;
        public byte[] height;
        public byte[] biomes;
        public UInt32[] water;
        public Dictionary<string, List<SavegameResourceNodeData>> resourceNodes;
        public UInt32[] blocked;

        public void Deserialize(BinaryReader reader)
        {
            // The read order must match Serialize exactly, starting with randomState and not with
            // the sizes; swapping two lines would cast the wrong value and throw.
            randomState = (int[])Serializer.Deserialize(reader);
            sizeX = (int)Serializer.Deserialize(reader);
            sizeY = (int)Serializer.Deserialize(reader);
            worldName = (string)Serializer.Deserialize(reader);
            height = (byte[])Serializer.Deserialize(reader);
            biomes = (byte[])Serializer.Deserialize(reader);
            water = (UInt32[])Serializer.Deserialize(reader);
            blocked = (UInt32[])Serializer.Deserialize(reader);
            // Resource nodes are stored as the key count, then every key, then each key's node
            // list in the same order, so keys[i] pairs with the i-th list.
            int count = reader.ReadInt32();

            resourceNodes = new Dictionary<string, List<SavegameResourceNodeData>>();
            var keys = ListPool<string>.Get();
            for (int i = 0; i < count; ++i)
            {
                keys.Add(reader.ReadString());
            }
            for (int i = 0; i < count; ++i)
            {
                int valueCount = reader.ReadInt32();
                var data = new List<SavegameResourceNodeData>(valueCount);
                for (int j = 0; j < valueCount; ++j)
                {
                    // Object initializers run in written order, so the reads follow the stream
                    // order index, initial, remaining, spawnTime, which differs from the field
                    // order in the class.
                    data.Add(new SavegameResourceNodeData()
                    {
                        index = reader.ReadInt32(),
                        initialResource = reader.ReadInt32(),
                        remainingResource = reader.ReadInt32(),
                        spawnTime = reader.ReadInt32(),
                    });
                }
                // A key that appears twice in the stream makes Add throw.
                resourceNodes.Add(keys[i], data);
            }
        }

        public void Serialize(BinaryWriter writer)
        {
            Serializer.Serialize(writer, randomState);
            Serializer.Serialize(writer, sizeX);
            Serializer.Serialize(writer, sizeY);
            Serializer.Serialize(writer, worldName);
            Serializer.Serialize(writer, height);
            Serializer.Serialize(writer, biomes);
            Serializer.Serialize(writer, water);
            Serializer.Serialize(writer, blocked);

            writer.Write(resourceNodes.Count);
            // Both loops go over the same unchanged dictionary, so keys and value lists come out
            // in matching order.
            foreach(var kvp in resourceNodes)
            {
                writer.Write(kvp.Key);
            }
            foreach(var kvp in resourceNodes)
            {
                writer.Write(kvp.Value.Count);
                foreach(var resData in kvp.Value)
                {
                    writer.Write(resData.index);
                    writer.Write(resData.initialResource);
                    writer.Write(resData.remainingResource);
                    writer.Write(resData.spawnTime);
                }
            }
        }
    }

    [Serializable]
    public class SavegameRegionBorder
    {
        public int[] vertices;
    }

    /// <summary>
    /// Each node takes 16 bytes in the world block: four Int32 values.
    /// </summary>
    [Serializable]
    public class SavegameResourceNodeData
    {
        public int index;
        public int remainingResource;
        public int initialResource;
        public int spawnTime;
    }

    /// <summary>
    /// Carries no read or write code here; it is a plain field container.
    /// </summary>
    [Serializable]
    public class ConnectivityLayerSaveData
    {
        public uint[] connectivities;
        public uint[] holoConnectivities;
        public uint[] blockMask;
        public byte[] tiers;
        public byte[] hologramTiers;
        public int[] tierTileAmounts;
        public int[] tunnelEntrances;
        public int[] bridgeSegments;
        public int[] bridgeRamps;
        public Dictionary<int, int> tunnels;
        public Dictionary<int, List<int>> bridges;
        public ushort[] ownerships;
    }

    [Serializable]
    public class SavegameGameModeData
    {
        public bool achievementsEnabled;

        public void Serialize(BinaryWriter writer)
        {
            Serializer.Serialize(writer, achievementsEnabled);
        }

        public void Deserialize(BinaryReader reader)
        {
            achievementsEnabled = (bool)Serializer.Deserialize(reader);
        }

        public void Apply()
        {
            // The Unity object-to-bool check skips the assignment when no AchievementManager
            // exists, so the loaded flag is then dropped.
            if(AchievementManager.instance)
                AchievementManager.instance.achievementsEnabled = achievementsEnabled;
        }
    }

    [Serializable]
    public class SavegameMetadata
    {
        public string createdSavegameBuild;

        public void Serialize(BinaryWriter writer)
        {
            Serializer.Serialize(writer, createdSavegameBuild);
        }

        public void Deserialize(BinaryReader reader)
        {
            createdSavegameBuild = (string)Serializer.Deserialize(reader);
        }

        public void Apply()
        {
            // Header Create later reads this value into savegameBuild, so a world keeps the build
            // it was first created with across later saves.
            World.instance.creationSavegameBuild = createdSavegameBuild;
        }
    }

    [Serializable]
    public class SavegameHeader
    {
        public string name;
        public long timestamp;
        public int saveFormatVersion;
        public string savegameBuild;
        public ModEntryInfo[] mods;

        /// <summary>
        /// With OptionalField, headers written without module still deserialize and leave it null;
        /// displayVersion then falls back to the default module.
        /// </summary>
        [OptionalField]
        public string module;

        [Serializable]
        public struct ModEntryInfo
        {
            public string name;
            public int version;
            public string versionString;

            public ModEntryInfo(ModDesc desc)
            {
                // Zeroes the whole struct first, so every field is assigned before the copies
                // below.
                this = default(ModEntryInfo);
                name = desc.name;
                version = desc.version;
                versionString = desc.versionString;
            }
        }

        public string displayName {get {return name; } }
        public string displayVersion
        {
            get
            {
                // Stays empty when there is no GameModuleRepository or no module matches. For
                // example, version 5, short name "X" and build "b" give "v5 - X  (b)", with two
                // spaces because build starts with one.
                string module = String.Empty;
                if(CachedManagerBehaviour<GameModuleRepository>.instance)
                {
                    var m = String.IsNullOrEmpty(this.module) ? CachedManagerBehaviour<GameModuleRepository>.instance.defaultModule : CachedManagerBehaviour<GameModuleRepository>.instance.GetModule(this.module);
                    if(m) module = m.shortName;
                }
                string build = String.Empty;
                if(!String.IsNullOrEmpty(savegameBuild))
                    build = $" ({savegameBuild})";
                return $"v{saveFormatVersion} - {module} {build}";
            }
        }

        public static SavegameHeader Create(string name)
        {
            return new SavegameHeader()
            {
                name = name,
                timestamp = Utils.GetTimestamp(),
                saveFormatVersion = Savegame.SAVEGAME_VERSION,
                savegameBuild = World.instance.creationSavegameBuild,
                mods = CachedManagerBehaviour<ModLoader>.instance?.loadedMods.Select(m => new ModEntryInfo(m.description)).ToArray() ?? new ModEntryInfo[0],
                module = CachedManagerBehaviour<GameModuleRepository>.instance.currentModule.id
            };
        }

        /// <summary>
        /// Returns the raw BinaryFormatter bytes of the header, with no compression and no leading
        /// bytes added.
        /// </summary>
        public static byte[] Serialize(SavegameHeader header)
        {
            using(var memoryStream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(memoryStream, header);
                return memoryStream.ToArray();
            }
        }

        public static SavegameHeader Deserialize(byte[] bytes)
        {
            // Decompresses with LZ4 in 1 MiB (1048576-byte) blocks and passes the decompressed
            // stream to the Stream overload.
            using(var inStream = new MemoryStream(bytes))
            using(var lz4Stream = new LZ4Stream(inStream, LZ4StreamMode.Decompress, LZ4StreamFlags.HighCompression, 1048576))
            {
                return SavegameHeader.Deserialize(lz4Stream);
            }
        }

        public static SavegameHeader Deserialize(Stream stream)
        {
            // Reads the first four bytes and does not use them, so the formatter starts right
            // after them.
            byte[] sizeBytes = new byte[4];
            stream.Read(sizeBytes, 0, 4);
            BinaryFormatter formatter = new BinaryFormatter();
            // The binder makes deserialization fail on any type other than the header, its mod
            // entry and that entry's array.
            formatter.Binder = new HeaderBinder();

            return (SavegameHeader)formatter.Deserialize(stream);
        }

        private sealed class HeaderBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Matches on the full type name only and ignores assemblyName, so a header written
                // by another assembly build still binds.
                if(typeName == typeof(SavegameHeader).FullName) return typeof(SavegameHeader);
                if(typeName == typeof(ModEntryInfo).FullName) return typeof(ModEntryInfo);
                if(typeName == typeof(ModEntryInfo[]).FullName) return typeof(ModEntryInfo[]);
                throw new SerializationException("Unexpected type in savegame header: " + typeName);
            }
        }
    }

    public static class SavegameHelper
    {
        /// <summary>
        /// Gives exactly one result per guid, in the same order. An entry is whatever
        /// TryGetObjectByGUID leaves in val when it finds nothing.
        /// </summary>
        public static List<T> GuidsToEntity<T>(List<Guid> guids) where T : MonoBehaviour
        {
            return guids.Select(g =>
            {
                T val = default(T);
                GuidMapper.instance.TryGetObjectByGUID(g, out val);
                return val;
            }).ToList();
        }

        public static List<ObjectSaveData> SerializeSpecialSerializedList(System.Collections.IList specialSerializeds)
        {
            var result = new List<ObjectSaveData>();
            foreach(var item in specialSerializeds)
            {
                var serialized = new ObjectSaveData();
                // The runtime type is stored so deserialization can create the same concrete
                // class; the reflection info for that type picks the fields to copy.
                serialized.objectType = item.GetType();
                var info = SaveSystemReflection.GetSpecialSerializedReflectionInfo(serialized.objectType);
                serialized.ReadFields(item, info.serializedFields);
                result.Add(serialized);
            }
            return result;
        }

        public static void DeserializeSpecialSerializedList(List<ObjectSaveData> specialSerializeds, System.Collections.IList outList)
        {
            foreach(var item in specialSerializeds)
            {
                // Activator.CreateInstance needs a public parameterless constructor on every
                // stored type and throws otherwise.
                var instance = System.Activator.CreateInstance(item.objectType);
                item.WriteFields(instance);
                // Plain field values are written first, then guid references on the same instance
                // are remapped, before the object goes into outList.
                item.WriteFieldsGuidRemap(instance);
                outList.Add(instance);
            }
        }

        public static void CheckMods(SavegameHeader header, List<ModInstance> loadedMods, List<SavegameHeader.ModEntryInfo> missingModsOut, List<SavegameHeader.ModEntryInfo> outdatedModsOut)
        {
            var modEntries = header.mods;
            // A header with no mod entries has nothing to check, so both output lists stay
            // unchanged.
            if(header.mods == null || header.mods.Length == 0)
                return;
            if(loadedMods == null || loadedMods.Count <= 0)
                missingModsOut.AddRange(modEntries);
            else
            {
                foreach(var modEntry in modEntries)
                {
                    bool found = false;
                    // This loop goes over ModLoader's own list, not the loadedMods parameter
                    // checked above.
                    foreach(var loadedMod in CachedManagerBehaviour<ModLoader>.instance.loadedMods)
                    {
                        // A matching name marks the entry as found, so an entry reported as
                        // outdated is never also reported as missing. A loaded version equal to or
                        // above the saved one reports nothing, and the loop keeps checking later
                        // mods with the same name.
                        if(loadedMod.description.name == modEntry.name)
                        {
                            found = true;
                            if(loadedMod.description.version < modEntry.version)
                            {
                                outdatedModsOut.Add(modEntry);
                                break;
                            }
                        }
                    }
                    if(!found) missingModsOut.Add(modEntry);
                }
            }
        }
    }
}
