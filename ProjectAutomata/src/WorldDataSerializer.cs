/*
 * Saves a WorldData to a JSON file and reads one back into an existing WorldData. Serialize
 * converts the runtime data into a WorldDataModel tree of plain structs, in which asset references
 * become their names and large arrays become packed strings, then writes that tree with
 * Newtonsoft.Json. Populate reads the tree back and calls WorldDataModel.Populate, which resolves
 * the names to assets through ContentCreationUtil and unpacks the arrays. Each nested model pairs
 * a FromRuntimeType for saving with a Get for loading. Packing runs BinaryFormatter, optional LZ4,
 * then Base64; unpacking reverses those steps with a binder that admits only byte, int and uint
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using LZ4;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace ProjectAutomata
{
    public class WorldDataSerializer
    {
        /// <summary>
        /// Chooses whether the JSON text goes through LZ4 or straight to the file. Serialize and
        /// Populate both read this flag, so a file must be read under the same setting it was
        /// written with.
        /// </summary>
        public const bool CompressWorldDataFile = false;
        /// <summary>
        /// Chooses whether each packed array is LZ4-compressed inside its Base64 string. Pack and
        /// UnPack share this flag, so packed strings must be unpacked under the setting they were
        /// packed with.
        /// </summary>
        public const bool CompressPacked = true;

        /// <summary>
        /// The model is built before the file is opened, so an exception during conversion leaves
        /// any existing file at path as it was.
        /// </summary>
        public static void Serialize(string path, WorldData worldData)
        {
            var model = WorldDataModel.FromRuntimeType(worldData);
            var serializer = CreateSerializer();

            // FileMode.Create truncates an existing file. The LZ4 stream is always created, but
            // the writer uses it only when CompressWorldDataFile is set; otherwise the text goes
            // to the file stream directly.
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var compressed = new LZ4Stream(stream, System.IO.Compression.CompressionMode.Compress))
            using (var writer = new StreamWriter(CompressWorldDataFile ? compressed : (Stream)stream))
            {
                serializer.Serialize(writer, model);
            }
        }

        /// <summary>
        /// FileMode.Open requires the file to exist, and FileShare.None blocks other handles to it
        /// while it is being read.
        /// </summary>
        public static void Populate(string path, WorldData data)
        {
            var serializer = CreateSerializer();

            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
            using (var compressed = new LZ4Stream(stream, System.IO.Compression.CompressionMode.Decompress))
            using (var reader = new StreamReader(CompressWorldDataFile ? compressed : (Stream)stream))
            using (var jsonReader = new JsonTextReader(reader))
            {
                // The deserialized model writes into the fields of the WorldData passed in; no new
                // WorldData is created.
                serializer.Deserialize<WorldDataModel>(jsonReader).Populate(data);
            }
        }

        static JsonSerializer CreateSerializer()
        {
            // Indented output keeps the JSON human-readable. When reading, Formatting has no
            // effect, so one factory serves both directions.
            return new JsonSerializer { Formatting = Formatting.Indented };
        }

        /// <summary>
        /// Top-level JSON shape of a world. stateConnections is stored as comma-separated text, and
        /// height, water and biomes as packed strings.
        /// </summary>
        [Serializable]
        public struct WorldDataModel
        {
            public ExportedBuildingModel[] buildings;
            public string[] productsAlwaysSoldByShops;
            public string stateConnections;
            public ExportedResourceModel[] resourcesTable;
            public ExportedRegionModel[] regions;
            public ExportedRoadListModel[] roads;
            public ExportedAdditionalConnectionsModel[] additionalConnections;
            public string heightPacked;
            public string waterPacked;
            public string biomesPacked;

            /// <summary>
            /// Pack returns "" for a null array, so a missing height, water or biome array is saved
            /// as an empty string and comes back null. regions, buildings, roads and
            /// additionalConnections must be non-null, because Select throws on a null source.
            /// </summary>
            public static WorldDataModel FromRuntimeType(WorldData data)
            {
                return new WorldDataModel
                {
                    regions = data.regions.Select(ExportedRegionModel.FromRuntimeType).ToArray(),
                    biomesPacked = Pack(data.biomes),
                    buildings = data.buildings.Select(ExportedBuildingModel.FromRuntimeType).ToArray(),
                    productsAlwaysSoldByShops = data.productsAlwaysSoldByShops?.Select(p => p.name).ToArray(),
                    stateConnections = data.stateConnections != null ? String.Join(",", data.stateConnections) : null,
                    heightPacked = Pack(data.height),
                    waterPacked = Pack(data.water),

                    resourcesTable = BuildResourcesTable(data),

                    roads = data.roads.Select(ExportedRoadListModel.FromRuntimeType).ToArray(),
                    additionalConnections =
                        data.additionalConnections.Select(ExportedAdditionalConnectionsModel.FromRuntimeType).ToArray()
                };
            }

            /// <summary>
            /// Groups resource tiles by prefab. For example, resources (A,5), (B,7), (A,9) give A →
            /// [5,9] and B → [7], so each prefab name is written only once.
            /// </summary>
            static ExportedResourceModel[] BuildResourcesTable(WorldData data)
            {
                var map = new Dictionary<ResourceNode, List<int>>();

                foreach (var resource in data.resources)
                {
                    if (!map.TryGetValue(resource.prefab, out var tiles))
                    {
                        tiles = new List<int> { resource.tile };
                        map.Add(resource.prefab, tiles);
                    }
                    else
                    {
                        tiles.Add(resource.tile);
                    }
                }

                // Each group becomes one entry holding the prefab name and its tiles packed as an
                // int[]. Entries follow the dictionary's enumeration order.
                return map.Select(p => new ExportedResourceModel
                {
                    prefab = p.Key.name,
                    tiles = Pack(p.Value.ToArray())
                }).ToArray();
            }

            /// <summary>
            /// Inverse of BuildResourcesTable. Each entry resolves its prefab name once and yields
            /// one ExportedResource per unpacked tile, so the loaded resources come back grouped by
            /// prefab.
            /// </summary>
            static WorldData.ExportedResource[] ExtractResourcesTable(ExportedResourceModel[] table)
            {
                var result = new List<WorldData.ExportedResource>(table.Sum(e => e.tiles.Length));

                foreach (var entry in table)
                {
                    var prefab = ContentCreationUtil.ResolveGameDataAsset<ResourceNode>(entry.prefab);
                    var tiles = UnPack<int[]>(entry.tiles);
                    foreach (var tile in tiles)
                    {
                        result.Add(new WorldData.ExportedResource
                        {
                            prefab = prefab,
                            tile = tile
                        });
                    }
                }

                return result.ToArray();
            }

            /// <summary>
            /// Null product and additional-connection arrays become empty arrays, while a missing
            /// stateConnections stays null. regions, buildings, roads and resourcesTable are used
            /// without a null check, so they must be present in the file.
            /// </summary>
            public void Populate(WorldData data)
            {
                data.regions = regions.Select(r => r.Get()).ToArray();
                data.buildings = buildings.Select(b => b.Get()).ToArray();
                data.productsAlwaysSoldByShops = NewOrEmpty(productsAlwaysSoldByShops?.Select(ContentCreationUtil.ResolveGameDataAsset<ProductDefinition>).ToArray());
                // For example, "3,7,12" becomes [3,7,12]. RemoveEmptyEntries turns "" into an
                // empty array, and int.Parse throws on any element that is not an integer.
                data.stateConnections = stateConnections?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
                data.height = UnPack<byte[]>(heightPacked);
                data.water = UnPack<uint[]>(waterPacked);
                data.biomes = UnPack<byte[]>(biomesPacked);
                data.resources = ExtractResourcesTable(resourcesTable);
                data.roads = roads.Select(r => r.Get()).ToArray();

                // JSON that omits additionalConnections leaves this field null; it is replaced
                // with an empty array.
                data.additionalConnections = additionalConnections?.Select(c => c.Get()).ToArray() ?? new WorldData.ExportedAdditionalConnections[0];
            }
        }

        /// <summary>
        /// One settlement's roads, tiers and connectivity, each packed separately. settlement is
        /// kept as its string key.
        /// </summary>
        [Serializable]
        public struct ExportedRoadListModel
        {
            public string settlement;
            public string roadsPacked;
            public string tiersPacked;
            public string connectivityPacked;

            public static ExportedRoadListModel FromRuntimeType(WorldData.ExportedRoadList data)
            {
                return new ExportedRoadListModel
                {
                    settlement = data.settlement,
                    roadsPacked = Pack(data.roads),
                    tiersPacked = Pack(data.tiers),
                    connectivityPacked = Pack(data.connectivity),
                };
            }
            /// <summary>
            /// Arrays that were null when saved were packed as "" and come back null here.
            /// </summary>
            public WorldData.ExportedRoadList Get()
            {
                return new WorldData.ExportedRoadList
                {
                    settlement = settlement,
                    roads = UnPack<int[]>(roadsPacked),
                    tiers = UnPack<int[]>(tiersPacked),
                    connectivity = UnPack<byte[]>(connectivityPacked),
                };
            }
        }

        /// <summary>
        /// A named network with its own list of road lists. Each road list is saved through
        /// ExportedRoadListModel.
        /// </summary>
        [Serializable]
        public struct ExportedAdditionalConnectionsModel
        {
            public string network;
            public ExportedRoadListModel[] connections;
            
            public static ExportedAdditionalConnectionsModel FromRuntimeType(WorldData.ExportedAdditionalConnections data)
            {
                return new ExportedAdditionalConnectionsModel
                {
                    network = data.network,
                    connections = data.connections.Select(ExportedRoadListModel.FromRuntimeType).ToArray()
                };
            }
            /// <summary>
            /// A null connections list, as in JSON that omits it, becomes an empty array; network
            /// is copied unchanged.
            /// </summary>
            public WorldData.ExportedAdditionalConnections Get()
            {
                return new WorldData.ExportedAdditionalConnections
                {
                    network = network,
                    connections = connections?.Select(c => c.Get()).ToArray() ?? new WorldData.ExportedRoadList[0],
                };
            }
        }

        /// <summary>
        /// Region data with its tiles packed, and with its settlement type and config stored by
        /// asset name.
        /// </summary>
        [Serializable]
        public struct ExportedRegionModel
        {
            public int center;
            public ColorModel color;
            public bool hasSettlement;
            public string settlementName;
            public int settlementPopulation;
            public string settlementType;
            public bool grantPermitToPlayer;
            public string config;
            public ExportedResourceSiteModel[] sites;
            public string tilesPacked;

            /// <summary>
            /// settlementType and config are dereferenced to read their names, so both must be
            /// non-null when saving.
            /// </summary>
            public static ExportedRegionModel FromRuntimeType(WorldData.ExportedRegion data)
            {
                return new ExportedRegionModel
                {
                    center = data.center,
                    tilesPacked = Pack(data.tiles),
                    hasSettlement = data.hasSettlement,
                    settlementName = data.settlementName,
                    settlementPopulation = data.settlementPopulation,
                    settlementType = data.settlementType.name,
                    grantPermitToPlayer = data.grantPermitToPlayer,
                    config = data.config.name,
                    sites = data.sites.Select(ExportedResourceSiteModel.FromRuntimeType).ToArray()
                };
            }

            /// <summary>
            /// Resolves settlementType and config from their stored names, and rebuilds each
            /// resource site through its own Get.
            /// </summary>
            public WorldData.ExportedRegion Get()
            {
                return new WorldData.ExportedRegion
                {
                    center = center,
                    tiles = UnPack<int[]>(tilesPacked),
                    hasSettlement = hasSettlement,
                    settlementName = settlementName,
                    settlementPopulation = settlementPopulation,
                    settlementType = ContentCreationUtil.ResolveGameDataAsset<SettlementType>(settlementType),
                    grantPermitToPlayer = grantPermitToPlayer,
                    config = ContentCreationUtil.ResolveGameDataAsset<SettlementConfig>(config),
                    sites = sites.Select(x => x.Get()).ToArray()
                };
            }
        }

        /// <summary>
        /// Resource site whose node tiles are stored as plain comma-separated text rather than
        /// packed.
        /// </summary>
        [Serializable]
        public struct ExportedResourceSiteModel
        {
            public string resource;
            public int center;
            public int amount;
            public string nodeTiles;

            /// <summary>
            /// The resource is stored by name. Node tiles [4,9,15] are written as "4,9,15".
            /// </summary>
            public static ExportedResourceSiteModel FromRuntimeType(WorldData.ExportedResourceSite obj)
            {
                return new ExportedResourceSiteModel
                {
                    resource = obj.resource.name,
                    center = obj.center,
                    amount = obj.amount,
                    nodeTiles = String.Join(",", obj.nodeTiles)
                };
            }

            public WorldData.ExportedResourceSite Get()
            {
                var result = new WorldData.ExportedResourceSite();
                result.resource = ContentCreationUtil.ResolveGameDataAsset<ResourceNode>(resource);
                result.center = center;
                result.amount = amount;
                // RemoveEmptyEntries makes an empty string load as an empty array; int.Parse
                // throws on malformed entries.
                result.nodeTiles = nodeTiles.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();

                return result;
            }
        }

        /// <summary>
        /// A placed building, with its prefab, recipe, job products and storage products stored by
        /// asset name.
        /// </summary>
        [Serializable]
        public struct ExportedBuildingModel
        {
            public string guid;
            public string prefab;
            public int tile;
            public byte rotation;
            public string nameOverride;
            public bool playerOwned;
            public string settlement;
            public string context;
            public string recipe;
            public ExportedJobModel[] manualDestinations;
            public string[] storage;

            /// <summary>
            /// recipe, manualDestinations and storage may be null and are saved as null. prefab is
            /// required, because its name is read unconditionally.
            /// </summary>
            public static ExportedBuildingModel FromRuntimeType(WorldData.ExportedBuilding data)
            {
                return new ExportedBuildingModel
                {
                    guid = data.guid,
                    prefab = data.prefab.name,
                    tile = data.tile,
                    rotation = data.rotation,
                    nameOverride = data.nameOverride,
                    playerOwned = data.playerOwned,
                    settlement = data.settlement,
                    context = data.context,
                    recipe = data.recipe?.name,
                    manualDestinations = data.manualDestinations?.Select(ExportedJobModel.FromRuntimeType).ToArray(),
                    storage = data.storage?.Select(p => p.name).ToArray()
                };
            }

            /// <summary>
            /// A null recipe stays null, but null manualDestinations or storage load as empty
            /// arrays, so a save-and-load cycle turns those nulls into empties.
            /// </summary>
            public WorldData.ExportedBuilding Get()
            {
                return new WorldData.ExportedBuilding
                {
                    guid = guid,
                    prefab = ContentCreationUtil.ResolveGameDataAsset<Building>(prefab),
                    tile = tile,
                    rotation = rotation,
                    nameOverride = nameOverride,
                    playerOwned = playerOwned,
                    settlement = settlement,
                    context = context,
                    recipe = recipe == null ? null : ContentCreationUtil.ResolveGameDataAsset<Recipe>(recipe),
                    manualDestinations = NewOrEmpty(manualDestinations?.Select(j => j.Get()).ToArray()),
                    storage = NewOrEmpty(storage?.Select(ContentCreationUtil.ResolveGameDataAsset<ProductDefinition>).ToArray())
                };
            }
        }

        /// <summary>
        /// Job with origin and destination kept as strings and its product stored by asset name.
        /// </summary>
        [Serializable]
        public struct ExportedJobModel
        {
            public string origin;
            public string destination;
            public string product;
            public int amount;

            /// <summary>
            /// product is dereferenced for its name, so it must be non-null when saving.
            /// </summary>
            public static ExportedJobModel FromRuntimeType(WorldData.ExportedJob data)
            {
                return new ExportedJobModel
                {
                    origin = data.origin,
                    destination = data.destination,
                    product = data.product.name,
                    amount = data.amount
                };
            }

            public WorldData.ExportedJob Get()
            {
                return new WorldData.ExportedJob
                {
                    origin = origin,
                    destination = destination,
                    product = ContentCreationUtil.ResolveGameDataAsset<ProductDefinition>(product),
                    amount = amount
                };
            }
        }

        /// <summary>
        /// RGB-only color. Alpha is not stored, and ToColor uses Unity's three-argument Color
        /// constructor, which sets alpha to 1.
        /// </summary>
        [Serializable]
        public struct ColorModel
        {
            public float r;
            public float g;
            public float b;

            public ColorModel(Color color)
            {
                this = default;
                r = color.r;
                g = color.g;
                b = color.b;
            }

            public Color ToColor() { return new Color(r, g, b); }
        }

        /// <summary>
        /// One prefab's resource tiles; tiles is an int[] packed by Pack.
        /// </summary>
        [Serializable]
        public struct ExportedResourceModel
        {
            public string prefab;
            public string tiles;
        }

        /// <summary>
        /// UnPack uses this binder so BinaryFormatter only creates byte[], int[] or uint[]. Any
        /// other type name in the stream raises SerializationException and aborts the unpack.
        /// </summary>
        sealed class PackedArrayBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(byte[]).FullName) return typeof(byte[]);
                if (typeName == typeof(int[]).FullName) return typeof(int[]);
                if (typeName == typeof(uint[]).FullName) return typeof(uint[]);
                throw new SerializationException("Unexpected type in packed data: " + typeName);
            }
        }

        /// <summary>
        /// Replaces null with a zero-length array of the same element type; non-null arrays pass
        /// through unchanged.
        /// </summary>
        static T[] NewOrEmpty<T>(T[] val) {
            return val ?? new T[0];
        }

        /// <summary>
        /// Turns an array into text: BinaryFormatter output, LZ4 high compression when
        /// CompressPacked is set, then Base64. A null input gives "" rather than a packed null, and
        /// UnPack maps "" back to its default.
        /// </summary>
        static string Pack<T>(T data)
        {
            if (data == null) return "";
            var binaryFormatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            using (var compressed = CompressPacked ? new LZ4Stream(stream, System.IO.Compression.CompressionMode.Compress, LZ4StreamFlags.HighCompression) : null)
            {
                binaryFormatter.Serialize(compressed ?? (Stream)stream, data);
                // Flushes the compressor so its buffered output reaches the memory stream before
                // ToArray copies it.
                compressed?.Flush();
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Reverses Pack: Base64 decoding, optional LZ4 decompression, then BinaryFormatter
        /// restricted by PackedArrayBinder, with the result cast to T. Null or "" returns def,
        /// which is null for the array types used here. Malformed Base64 makes FromBase64String
        /// throw, and the cast throws if the stored array type differs from T, for example a byte[]
        /// read as int[].
        /// </summary>
        static T UnPack<T>(string raw, T def = default)
        {
            if (String.IsNullOrEmpty(raw)) return def;

            var binaryFormatter = new BinaryFormatter();
            binaryFormatter.Binder = new PackedArrayBinder();
            using (var stream = new MemoryStream(Convert.FromBase64String(raw)))
            using (var compressed = CompressPacked ? new LZ4Stream(stream, System.IO.Compression.CompressionMode.Decompress, LZ4StreamFlags.HighCompression) : null)
            {
                return (T) binaryFormatter.Deserialize(compressed ?? (Stream)stream);
            }
        }
    }
}
