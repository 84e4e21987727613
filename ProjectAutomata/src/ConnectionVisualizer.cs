/*
 * Builds a preview model at each network connection of a building prefab, with one model per
 * distinct network manager. For each JITVehicleFleet on the prefab, the fleet's vehicle prefab
 * names a network. The first matching connection from the BuildingConnectionManager gives the spot
 * and facing. The vehicle's mesh renderers are copied into a new object parented to this one. A
 * pooled set records managers already shown, so two fleets on the same network produce a single
 * model.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
    /// <summary>
    /// A script that spawns visualizers for connections on buildings.
    /// </summary>
    public class ConnectionVisualizer : BuildingBehaviour
    {
        public override bool removeOnPreview
        {
            get
            {
                return false;
            }
        }

        /// <seealso cref="BuildingBehaviour.InitializeAsPreview(GameObject, Material)"/>
        /// <inheritdoc/>
        public override void InitializeAsPreview(GameObject prefab, Material replaceMaterial = null)
        {
            // GetComponents gives an empty array when there are none; the check below treats that
            // like a missing manager and logs an error.
            JITVehicleFleet[] fleets = prefab.GetComponents<JITVehicleFleet>();
            BuildingConnectionManager manager = prefab.GetComponent<BuildingConnectionManager>();

            if (manager == null ||
                fleets == null ||
                fleets.Length == 0)
            {
                Debug.LogError($"Connection visualizer script on building without connection " +
                                                      $"manager or fleets " +
                                                      $"{gameObject.name}, prefab: {prefab}");
                return;
            }

            HashSet<NetworkManager> set = HashSetPool<NetworkManager>.Get();
            for (int i = 0; i < fleets.Length; i++)
            {
                Vehicle vehicle = fleets[i].vehiclePrefab;
                // Only the first connection for the network is used; a fleet whose network has no
                // connection here is skipped.
                Connection connection = manager.FindConnectionsForNetwork(vehicle.networkName)
                    .FirstOrDefault();
                if(connection == null)
                {
                    continue;
                }

                NetworkManager man = connection.networkManager;
                if (man == null ||
                    set.Contains(man))
                {
                    continue;
                }

                // Create a visualization.
                GameObject root = new GameObject($"{man.networkName} visualization");

                // Copy the visualization from the reservation target
                root.transform.localScale = vehicle.transform.localScale;

                // Clone the mesh renderers.
                var cloned = ListPool<MeshRenderer>.Get();
                // Fills the pooled list with the renderers of the vehicle and its children; the
                // list goes back to the pool once copying is done.
                vehicle.GetComponentsInChildren<MeshRenderer>(cloned);
                for (int j = 0; j < cloned.Count; j++)
                {
                    MeshRenderer meshRenderer = cloned[j];

                    // Each copy holds only a mesh filter and renderer, so the preview carries none
                    // of the vehicle's other components.
                    GameObject child = new GameObject(meshRenderer.name);
                    MeshFilter filter = meshRenderer.GetComponent<MeshFilter>();

                    MeshFilter childFilter = child.AddComponent<MeshFilter>();
                    MeshRenderer oldRenderer = meshRenderer.GetComponent<MeshRenderer>();
                    MeshRenderer childRenderer = child.AddComponent<MeshRenderer>();

                    childFilter.sharedMesh = filter.sharedMesh;
                    // A given replacement material overrides every copied renderer's material;
                    // otherwise each keeps its own.
                    childRenderer.sharedMaterial = replaceMaterial ?? oldRenderer.sharedMaterial;

                    // Must be parented before assigning local rotation / position / scale.
                    child.transform.parent = root.transform;
                    child.transform.localPosition = meshRenderer.transform.localPosition;
                    child.transform.localRotation = meshRenderer.transform.localRotation;
                    child.transform.localScale = meshRenderer.transform.localScale;
                }
                ListPool<MeshRenderer>.Return(cloned);

                // Move to location.
                root.transform.parent = transform;
                // Connection x,y become local x,z at height 0, so (1,-2) gives local position
                // (1,0,-2).
                root.transform.localPosition = new Vector3(connection.x, 0, connection.y);
                // The model faces opposite the connection's direction, set as a world rotation.
                root.transform.rotation = Tile.GetRotation(Tile.InvertDirection(connection.direction));

                // The manager is recorded only after a model was built, so later fleets on the
                // same manager are skipped.
                set.Add(man);
            }

            HashSetPool<NetworkManager>.Return(set);
        }
    }
}
