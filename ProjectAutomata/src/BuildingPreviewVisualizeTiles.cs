/*
 * When a building preview is set up, places one cube under this object for each affected tile of
 * the prefab's topology whose tag list contains targetTag (case ignored), so those tiles show as
 * scaled, offset, material-colored cubes. Nothing is spawned when targetTag is null or empty.
 */
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// A script that renders a certain tile tag.
    /// </summary>
    public class BuildingPreviewVisualizeTiles : BuildingBehaviour
    {
        public string targetTag;
        public Material material;
        public Vector3 cubeScale;
        public Vector3 cubeOffset;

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
            if (string.IsNullOrEmpty(targetTag))
            {
                return;
            }

            BuildingTopologyEntry[] entries = prefab.GetComponent<BuildingTopology>().affectedTiles;

            foreach (BuildingTopologyEntry info in entries)
            {
                foreach (var tag in info.tags)
                {
                    // A tile whose tag list repeats the target tag gets one cube per match, so
                    // cubes can stack.
                    if (string.Compare(tag, targetTag, System.StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);

                        cube.transform.parent = transform;
                        cube.transform.rotation = Quaternion.identity;
                        // Offset x,y map to world x,z at height 0, and world position (not local)
                        // is set: offset (2,3) with cubeOffset (0,0.5,0) gives (2,0.5,3).
                        cube.transform.position = new Vector3(info.offset.x, 0, info.offset.y) + cubeOffset;
                        cube.transform.localScale = cubeScale;

                        cube.GetComponent<Renderer>().sharedMaterial = material;
                    }
                }
            }
        }
    }
}
