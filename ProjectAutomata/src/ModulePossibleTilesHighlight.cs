/*
 * While a building is previewed for placement, marks every tile around the selected hub where it
 * could be placed. On Start, for a preview only, it tests each tile within the hub's ModuleOwner
 * radius in all four directions with the building's validator and gathers every tile covered by a
 * valid placement. Those tiles become one mesh, built once and drawn each frame with a shared
 * material loaded in Awake. Non-preview instances, and previews with no hub or no ModuleOwner on
 * it, disable themselves.
 */
using UnityEngine;
using UnityEngine.Serialization;
using ProjectAutomata;

namespace ProjectAutomata
{
    public class ModulePossibleTilesHighlight : BuildingBehaviour
    {
        private const string MATERIAL_PATH = "Materials/possibletile_highlight";

        public float verticalOffset = 0.02f;

        /// <summary>
        /// Not removed on preview, since this behaviour only does its work on the preview copy.
        /// </summary>
        public override bool removeOnPreview
        {
            get { return false; }
        }

        private bool _preview = false;
        private Mesh _mesh;

        /// <summary>
        /// Static, so all instances share one material, and each Awake reloads it.
        /// </summary>
        static Material _material;

        /// <summary>
        /// Must run before Start, which checks this flag.
        /// </summary>
        public override void InitializeAsPreview(GameObject prefab, Material replaceMaterial = null)
        {
            _preview = true;
        }

        private void Start()
        {
            if (!_preview)
            {
                // Disabling the component stops Update, so nothing is drawn.
                enabled = false;
                return;
            }

            var context = BuildBuildingMode.instance.context;

            var hub = (Building)context.hub;

            if (!hub)
            {
                enabled = false;
                return;
            }

            var hubOwner = hub.GetComponent<ModuleOwner>();

            if (!hubOwner)
            {
                enabled = false;
                return;
            }

            var possibleTiles = HashSetPool<int>.Get();

            var instance = BuildBuildingMode.instance.currentPrefab;

            var validator = instance.validator;

            var topology = instance.topology;

            int center;
            int centerY;

            // Converts the hub's position to tile coordinates, stored in center and centerY.
            Tile.GetCoordinates(Tile.GetIndex(hub.transform.position), out center, out centerY);

            var tilesInHubModuleRadius = TerrainHelper.GetTilesInRadius(center, centerY, hubOwner.radius);

            var affected = ListPool<int>.Get();

            foreach (var t0 in tilesInHubModuleRadius)
            {
                // Each of the four directions is tried, so a tile counts if any rotation placed
                // there is valid.
                for (var i = 0; i < 4; i++)
                {
                    var dir = Tile.directions[i];

                    // The list is reused for every candidate, so it must be cleared before each
                    // topology query.
                    affected.Clear();

                    topology.GetAffectedTiles(t0, dir, affected);

                    var error = validator.ValidatePlacement(instance, Player.activeActor, context, t0, dir, affected);

                    // Only fully valid placements contribute, and all of their tiles are added.
                    // The hash set drops tiles repeated by overlapping placements.
                    if (error == BuildingValidationResponse.VALID)
                    {
                        foreach (var t1 in affected)
                            possibleTiles.Add(t1);
                    }
                }
            }

            ListPool<int>.Return(affected);

            var build = new ProceduralMeshGenerator(MeshTopology.Triangles);

            foreach (var tile in possibleTiles)
            {
                int x, y;
                Tile.GetCoordinates(tile, out x, out y);

                // Tiles that fall outside the map are not drawn.
                if (Tile.IsValid(x, y))
                    TerrainHelper.GenerateTileFaces(x, y, verticalOffset, build);
            }

            HashSetPool<int>.Return(possibleTiles);

            // The mesh is built once, so later changes to the hub or to placement validity are not
            // reflected.
            _mesh = build.CreateMesh();
        }

        private void Awake()
        {
            _material = Resources.Load<Material>(MATERIAL_PATH);
        }

        private void Update()
        {
            // Drawn every frame with a small upward offset, using the shared material.
            Graphics.DrawMesh(_mesh, new Vector3(0, 0.01f, 0), Quaternion.identity, _material, 8);
        }
    }
}
