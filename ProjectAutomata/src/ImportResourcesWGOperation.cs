/*
 * Reads a resource map texture and, for each tile, turns the pixel colour into a resource type,
 * then picks a node prefab of that type allowed on the tile's water or land. Initialize groups the
 * serialized entries by type. Execute fills an array indexed by tile and stores it on the
 * blackboard under PREDEFINDED_RESOURCE_SITES. A missing texture file ends in success with no
 * array, while a load error fails the operation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/Import Resources")]
    public class ImportResourcesWGOperation : WGOperation
    {
        [System.Serializable]
        private enum ResourceType : byte
        {
            /// <summary>
            /// Values are the 3-bit colour codes built in Execute. No member has value 5, so that
            /// colour matches no entry.
            /// </summary>
            Coal = 0,
            Fish = 1,
            Gas = 2,
            Iron = 3,
            Oil = 4,
            Copper = 6,
            None = 7
        }

        [System.Serializable]
        private struct ResourceNodeEntry
        {
            public ResourceType type;
            public ResourceNode nodePrefab;
        }

        [SerializeField] private string _textureName;
        [SerializeField] private ResourceNodeEntry[] _resourceNodeEntries;

        public string TextureName
        {
            set { _textureName = value; }
            get { return _textureName; }
        }

        private readonly Dictionary<ResourceType, List<ResourceNode>> _cachedNodes =
            new Dictionary<ResourceType, List<ResourceNode>>();

        public const string PREDEFINDED_RESOURCE_SITES = "PREDEFINDED_RESOURCE_SITES";

        public override void Initialize(World world)
        {
            base.Initialize(world);

            // Cleared so that running Initialize again does not add entries twice.
            _cachedNodes.Clear();
            for (var i = 0; i < _resourceNodeEntries.Length; i++)
            {
                var entry = _resourceNodeEntries[i];
                if (!_cachedNodes.TryGetValue(entry.type, out var list))
                {
                    list = new List<ResourceNode>();
                    _cachedNodes.Add(entry.type, list);
                }

                // Several prefabs may share a type. Their serialized order is the order Execute
                // tries them in.
                list.Add(entry.nodePrefab);
            }
        }

        public override WGResult Execute(WGBlackboard blackboard)
        {
            var water = world.water;
            
            if (!blackboard.textureMapImporter.TextureFileExists(_textureName))
            {
                return WGResult.Success();
            }
            
            Texture2D texture;
            try
            {
                texture = blackboard.textureMapImporter.LoadTexture(_textureName);
            }
            catch (Exception e)
            {
                return WGResult.Fail($"Could not load texture with name {_textureName} because '{e.Message}'");
            }


            // Slots where no prefab is chosen stay null.
            var resources = new ResourceNode[world.size * world.size];

            for (var i = 0; i < world.size; i++)
            {
                for (var j = 0; j < world.size; j++)
                {
                    var col = texture.GetPixelBilinear((float) j / world.size, (float) i / world.size);

                    byte flags = 0;
                    for (var idx = 0; idx < 3; idx++)
                    {
                        // Red sets bit 4, green bit 2 and blue bit 1. For example, a pixel with
                        // red and green at or above 0.5 gives 6, Copper; black gives 0, Coal;
                        // white gives 7, None.
                        if (col[idx] >= .5f)
                            flags |= (byte) (1 << (2 - idx));
                    }

                    if (_cachedNodes.TryGetValue((ResourceType) flags, out var prefabs))
                    {
                        var index = Tile.GetIndex(j, i);
                        
                        foreach (var prefab in prefabs)
                        {
                            // On water only prefabs allowed on water qualify, and on land only
                            // those allowed on land. The first one that qualifies is used.
                            if (water.IsWater(index))
                            {
                                if (!prefab.generation.canSpawnOnWater)
                                    continue;
                                resources[index] = prefab;
                                break;
                            }

                            if (prefab.generation.canSpawnOnLand)
                            {
                                resources[index] = prefab;
                                break;
                            }
                        }
                        
                    }
                }
            }

            blackboard[PREDEFINDED_RESOURCE_SITES] = resources;

            return WGResult.Success();
        }
    }
}
