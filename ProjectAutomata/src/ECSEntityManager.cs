using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Draws resource node visuals as entities: each entity is a bare object that renders one mesh
    /// with its source's materials at a position and rotation, without the components and
    /// hierarchy of a full visual instance.
    /// </summary>
    public static class ECSEntityManager
    {
        private static readonly Dictionary<Entity, GameObject> _entities = new Dictionary<Entity, GameObject>();
        private static int _lastIndex;

        public static Entity CreateResourceNode(MeshFilter meshFilter, Vector3 position, Quaternion rotation)
        {
            var entityObject = new GameObject(meshFilter.name);
            entityObject.AddComponent<MeshFilter>().sharedMesh = meshFilter.sharedMesh;
            var sourceRenderer = meshFilter.GetComponent<MeshRenderer>();
            var renderer = entityObject.AddComponent<MeshRenderer>();
            if (sourceRenderer)
            {
                renderer.sharedMaterials = sourceRenderer.sharedMaterials;
            }
            entityObject.transform.position = position;
            entityObject.transform.rotation = rotation;

            var entity = new Entity { Index = ++_lastIndex };
            _entities[entity] = entityObject;
            return entity;
        }

        public static void SetEntityPosition(Entity entity, Vector3 position)
        {
            if (_entities.TryGetValue(entity, out var entityObject) && entityObject)
            {
                entityObject.transform.position = position;
            }
        }

        public static void SetEntityRotation(Entity entity, Quaternion rotation)
        {
            if (_entities.TryGetValue(entity, out var entityObject) && entityObject)
            {
                entityObject.transform.rotation = rotation;
            }
        }

        public static void SetEntityActive(Entity entity, bool active)
        {
            if (_entities.TryGetValue(entity, out var entityObject) && entityObject)
            {
                entityObject.SetActive(active);
            }
        }

        /// <summary>
        /// Destroying an unknown or already destroyed entity does nothing.
        /// </summary>
        public static void DestroyEntity(Entity entity)
        {
            if (_entities.TryGetValue(entity, out var entityObject))
            {
                _entities.Remove(entity);
                Object.Destroy(entityObject);
            }
        }
    }
}
