/*
 * Renders a blueprint's buildings and road/rail preview tiles from a dedicated camera and saves
 * the image as a JPG named after the blueprint. MakeScreenshot stages the scene: it swaps the suns
 * for a screenshot light, shows a ground plane, moves the blueprint objects to a screenshot layer,
 * places preview tiles, aims the camera, and enables it with a temporary 1920x1080 target. The
 * capture happens in OnPostRender after that render, which writes the file and undoes every
 * staging step. Blueprint data and the request flag are single fields, so only one request can be
 * pending at a time.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace Blueprints {

    [RequireComponent(typeof(Camera))]
    public class BlueprintScreenshotMaker : MonoBehaviour {
        /// <summary>
        /// BlueprintsSaveLoad builds screenshot file names from this extension when it deletes or
        /// renames screenshots alongside their layouts.
        /// </summary>
        public const string screenshotFileExtension = ".jpg";

        [HideInInspector]
        public Camera camera;

        /// <summary>
        /// Screenshots are kept in a subfolder of the layouts folder, which OnPostRender creates on
        /// demand.
        /// </summary>
        public static string saveFilesPath => System.IO.Path.Combine(BlueprintsSaveLoad.saveFilesPath, "Screenshots");

        /// <summary>
        /// Records materials recolored for 2D screenshots, so that OnPostRender can put them back
        /// with RestoreAll.
        /// </summary>
        ReplaceMaterialHelper _replaceMaterialHelper = null;

        /// <summary>
        /// Set by MakeScreenshot and consumed by OnPostRender, so the capture runs once per
        /// request.
        /// </summary>
        bool _screenshotRequested = false;
        /// <summary>
        /// The blueprint being captured. It is held between MakeScreenshot and OnPostRender and
        /// cleared after the file is written.
        /// </summary>
        BlueprintCreationData _blueprintData = null;

        /// <summary>
        /// Layer indices are resolved once in Awake. Objects move to the screenshot layer while
        /// capturing and back to the default layer afterward.
        /// </summary>
        int _screenshotLayer;
        int _defaultLayer;

        public GameObject groundPlane;

        BlueprintPositionsCalculator _positionsCalculator;

        public Shader cameraReplacementShader;

        [Header("Lighting")]
        public GameObject sun1;
        public GameObject sun2;
        public GameObject screenshotLightSource;

        [Header("Colors")]
        [Tooltip("Color will change for 2d screenshot only")]
        public Color connectivityTilesMatColor;

        /// <summary>
        /// Selects the top-down orthographic setup with recolored tiles instead of the angled
        /// perspective setup.
        /// </summary>
        bool _is2dScreenshot;

        /// <summary>
        /// Starts with the camera, screenshot light and ground plane disabled, so nothing is
        /// rendered until MakeScreenshot turns them on.
        /// </summary>
        void Awake() {
            screenshotLightSource.SetActive(false);
            groundPlane.SetActive(false);

            _positionsCalculator = new BlueprintPositionsCalculator();

            _screenshotLayer = LayerMask.NameToLayer("BlueprintScreenshot");
            _defaultLayer = LayerMask.NameToLayer("Default");

            camera = GetComponent<Camera>();

            _replaceMaterialHelper = new ReplaceMaterialHelper();

            camera.enabled = false;

            // An empty replacement tag makes every object render with the replacement shader.
            if (cameraReplacementShader != null) {
                camera.SetReplacementShader(cameraReplacementShader, string.Empty);
            }
        }

        /// <summary>
        /// This only stages the scene; the file is written later in OnPostRender. A second call
        /// before that render overwrites the pending blueprint data.
        /// </summary>
        public void MakeScreenshot(BlueprintCreationData blueprintCreationData) {
            Debug.Log("Blueprint screenshot requested");

            if (blueprintCreationData == null) {
                Debug.LogError("BlueprintCreationData is null!");
                return;
            }

            _blueprintData = blueprintCreationData;

            sun1.SetActive(false);
            sun2.SetActive(false);
            screenshotLightSource.SetActive(true);

            // The calculator must be initialised first, because its central position drives the
            // blueprint size, the ground plane and the camera placement.
            _positionsCalculator.Init(blueprintCreationData);
            blueprintCreationData.CalculateSize(_positionsCalculator.centralPosition);

            // Preview tiles are drawn white while capturing; OnPostRender resets these overrides.
            ConnectivityNetworks.Road.previewLayer.viz.SetColorOverride(Color.white);
            ConnectivityNetworks.Rail.previewLayer.viz.SetColorOverride(Color.white);

            groundPlane.SetActive(true);
            SetGroundPlanePosition(blueprintCreationData);
            SetBlueprintObjectsToLayer(blueprintCreationData, _screenshotLayer);

            if (_is2dScreenshot) {
                SetCameraTo2DPosition();
                ReplaceColorsForConnectivityTiles();
            }
            else {
                SetCameraTo3DPosition();
            }

            // Temporary target that OnPostRender reads back.
            camera.targetTexture = RenderTexture.GetTemporary(1920, 1080);
            _screenshotRequested = true;
            camera.enabled = true;
        }

        /// <summary>
        /// Places a narrow-FOV perspective camera far back along an isometric direction, so the
        /// view is nearly orthographic. The distance is chosen so that the blueprint's larger side
        /// fills about 70% of the vertical view.
        /// </summary>
        void SetCameraTo3DPosition() {
            Transform camTransform = camera.transform;

            //---Rotation---

            Quaternion camRotation = camTransform.rotation;
            // Looks down at 35 degrees, turned -45 degrees about the vertical axis.
            camRotation.eulerAngles = new Vector3(35, -45, 0);
            camTransform.rotation = camRotation;

            //---Position---

            Vector3 position = _positionsCalculator.centralPosition;

            // Anchors the target at the terrain height of the tile under the blueprint centre.
            int posTile = Tile.GetIndex(position);
            float height = World.Height.GetHeightTile(posTile) * World.Height.levelHeight;
            position.y = height;
            Vector3 planePosition = position;

            // Provisional placement 1000 units back along the view direction; it is overwritten
            // below once the real distance is known.
            camTransform.position = position;
            position += camTransform.forward * -1000;
            camTransform.position = position;

            camera.nearClipPlane = 0.01f;
            camera.farClipPlane = 1000;

            //---FOV---

            camera.orthographic = false;
            // A 2-degree field of view keeps perspective distortion small; the distance below
            // makes up for the narrow view.
            camera.fieldOfView = 2;
            float cameraSizeBeforAdditionOfBuildingsHeights = 0;

            // Takes the larger of the blueprint's height and width so the whole footprint fits.
            if (_blueprintData.height > _blueprintData.width) {
                cameraSizeBeforAdditionOfBuildingsHeights = _blueprintData.height;
            }
            else {
                cameraSizeBeforAdditionOfBuildingsHeights = _blueprintData.width;
            }


            float percentOfFOVYTakenByObjects = 0.7f;
            // Visible height per unit of distance is 2·tan(1°) ≈ 0.0349. For example, a blueprint
            // 20 wide gives 0.7·20/0.0349 ≈ 401 units, plus 10 for building heights, so 411.
            float heightAtDistance = 2.0f * Mathf.Tan(0.5f * Mathf.Deg2Rad * camera.fieldOfView);
            float distance = percentOfFOVYTakenByObjects * cameraSizeBeforAdditionOfBuildingsHeights / heightAtDistance;

            // Pushes the camera back by half the blueprint size so that buildings rising above the
            // ground stay in frame.
            float screenOffsetToTakeAccountForBuildingsHeights = 0.5f * cameraSizeBeforAdditionOfBuildingsHeights;
            distance += screenOffsetToTakeAccountForBuildingsHeights;

            camTransform.position = planePosition - distance * camTransform.forward;
            // The far plane is twice the camera-to-target distance, so geometry behind the target
            // centre is still drawn.
            camera.farClipPlane = Vector3.Distance(planePosition, camTransform.position) * 2;
        }

        /// <summary>
        /// Aims the camera straight down from 1000 units above the terrain at the blueprint centre,
        /// then replaces its projection with an orthographic matrix sized to the blueprint.
        /// </summary>
        void SetCameraTo2DPosition() {
            camera.transform.rotation = Quaternion.LookRotation(Vector3.down);

            Vector3 position = _positionsCalculator.centralPosition;

            int posTile = Tile.GetIndex(position);
            float height = World.Height.GetHeightTile(posTile) * World.Height.levelHeight;
            position.y = height;

            position.y += 1000;
            camera.transform.position = position;

            camera.nearClipPlane = 0.01f;
            // The far plane is scaled from the camera's world height to reach slightly past it.
            camera.farClipPlane = position.y * 1.05f;

            // These settings are superseded by the explicit projection matrix assigned at the end.
            camera.orthographic = false;
            camera.fieldOfView = 2;

            float cameraSizeBeforAdditionOfBuildingsHeights = 0;

            Matrix4x4 projection;

            // When the blueprint is taller than it is wide, the camera is rolled 90 degrees so the
            // long side runs along the wider screen axis.
            if (_blueprintData.height > _blueprintData.width) {

                // Half-extent of the vertical view. For example, a longer side of 22 gives ±10
                // units vertically and ±10·aspect units horizontally.
                cameraSizeBeforAdditionOfBuildingsHeights = _blueprintData.height / 2.2f;

                Vector3 rotation = camera.transform.rotation.eulerAngles;
                rotation.z = 90;
                Quaternion cameraRotation = camera.transform.rotation;
                cameraRotation.eulerAngles = rotation;
                camera.transform.rotation = cameraRotation;

            }
            else {
                cameraSizeBeforAdditionOfBuildingsHeights = _blueprintData.width / 2.2f;
            }

            // The horizontal extent is scaled by the screen aspect ratio; 1920x1080 gives about
            // 1.78.
            float aspect = (float)Screen.width / (float)Screen.height;

            projection = Matrix4x4.Ortho(
                -cameraSizeBeforAdditionOfBuildingsHeights * aspect, cameraSizeBeforAdditionOfBuildingsHeights * aspect,
                -cameraSizeBeforAdditionOfBuildingsHeights, cameraSizeBeforAdditionOfBuildingsHeights,
                camera.nearClipPlane, camera.farClipPlane);

            camera.projectionMatrix = projection;
        }

        /// <summary>
        /// Places the ground plane at terrain height under the blueprint centre, the same point
        /// both camera setups aim at.
        /// </summary>
        void SetGroundPlanePosition(BlueprintCreationData blueprintCreationData) {
            Vector3 position = _positionsCalculator.centralPosition;

            int posTile = Tile.GetIndex(position);

            float height = World.Height.GetHeightTile(posTile) * World.Height.levelHeight;
            position.y = height;

            groundPlane.transform.position = position;
        }

        /// <summary>
        /// Runs after the camera renders. ReadPixels copies from the active render target into a
        /// new texture, which is then encoded and saved.
        /// </summary>
        void OnPostRender() {
            if (!_screenshotRequested) {
                return;
            }

            // Cleared first so the capture happens only once per request.
            _screenshotRequested = false;

            //ensure that the file path exists
            if (!System.IO.Directory.Exists(saveFilesPath)) {
                System.IO.Directory.CreateDirectory(saveFilesPath);
            }

            RenderTexture renderTexture = camera.targetTexture;

            Texture2D renderResult = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
            Rect rect = new Rect(0, 0, renderTexture.width, renderTexture.height);
            renderResult.ReadPixels(rect, 0, 0);

            // JPG encoding drops the alpha channel of the ARGB32 readback.
            byte[] byteArray = renderResult.EncodeToJPG();

            // Named after the blueprint so BlueprintsSaveLoad can find, delete or rename it by
            // blueprint name; an existing file of that name is overwritten.
            string path = System.IO.Path.Combine(saveFilesPath, _blueprintData.name + screenshotFileExtension);
            System.IO.File.WriteAllBytes(path, byteArray);

            // Undoes the staging. Moving back to the default layer also clears the preview tiles,
            // and the colors, lights and materials are restored afterward.
            SetBlueprintObjectsToLayer(_blueprintData, _defaultLayer);
            ConnectivityNetworks.Road.previewLayer.viz.ResetColorOverride();
            ConnectivityNetworks.Rail.previewLayer.viz.ResetColorOverride();

            _blueprintData = null;

            groundPlane.SetActive(false);
            camera.enabled = false;
            screenshotLightSource.SetActive(false);

            sun1.SetActive(true);
            sun2.SetActive(true);

            _replaceMaterialHelper.RestoreAll();

            Debug.Log("Blueprint screenshot created: " + path);
        }

        /// <summary>
        /// Always clears the road and rail preview layers first. It then moves them, every building
        /// and the modules of module-owning buildings to the given layer. Tiles and bridges are
        /// placed again only when switching to the screenshot layer, so restoring to the default
        /// layer leaves the previews empty.
        /// </summary>
        void SetBlueprintObjectsToLayer(BlueprintCreationData blueprintCreationData, int layer) {
            ConnectivityNetworks.Road.previewLayer.RemoveAllTiles();
            ConnectivityNetworks.Rail.previewLayer.RemoveAllTiles();
            Utils.SetLayer(ConnectivityNetworks.Road.previewLayer.gameObject, layer);
            Utils.SetLayer(ConnectivityNetworks.Rail.previewLayer.gameObject, layer);

            foreach (var building in blueprintCreationData.buildings) {
                Utils.SetLayer(building.gameObject, layer);
                if (building.isModuleOwner) {
                    foreach (var module in building.moduleOwner.modules) {
                        Utils.SetLayer(module.building.gameObject, layer);
                    }
                }
            }

            if (layer == _screenshotLayer) {
                foreach (var connectivityData in blueprintCreationData.connectivityTilesData) {
                    PlaceConnectivityTilePreview(connectivityData);
                }

                foreach (var bridgeData in blueprintCreationData.bridges) {
                    PlaceBridgePreview(bridgeData);
                }
            }
        }

        /// <summary>
        /// Skips networks not marked as suitable for blueprints; otherwise places the saved
        /// connectivity on the preview layer as the active player's tile.
        /// </summary>
        void PlaceConnectivityTilePreview(ConnectivityTileData connectivityData) {
            ConnectivityNetwork network = ConnectivityNetworkManager.instance.GetNetwork(connectivityData.networkName);

            if (!network.suitableForBlueprint) {
                return;
            }

            ConnectivityNetworkLayer networkLayer = network.previewLayer;

            int index = Tile.GetIndex(connectivityData.position);

            byte connectivity = connectivityData.connectivity;

            TierModule tierModule = networkLayer.GetModule<TierModule>();

            // With a tier module, the tile is placed without an immediate tile update and then
            // given its saved tier.
            if (tierModule != null) {
                networkLayer.Place(index, Player.activeActor, connectivity, ConnectivityNetworkLayer.PlaceOptions.DO_NOT_UPDATE_TILE);
                tierModule.SetTier(index, connectivityData.tier);
            }
            else {
                networkLayer.Place(index, Player.activeActor, connectivity, ConnectivityNetworkLayer.PlaceOptions.NONE);
            }

            // The one-way direction is applied only if the layer supports it; the connectivity
            // variable is reused to hold the direction value.
            if (connectivityData.isOneWayTile) {
                OneWayTraversabilityModule oneWayTraversabilityModule = networkLayer.GetModule<OneWayTraversabilityModule>();

                if (oneWayTraversabilityModule != null) {
                    connectivity = connectivityData.oneWayDirection;
                    oneWayTraversabilityModule.SetOneWayDirection(index, connectivity, 0);
                }
            }
        }

        /// <summary>
        /// Rebuilds a bridge as a four-tile path (road end, ramp, ramp, road end), placed with the
        /// saved tier and not as an annex.
        /// </summary>
        void PlaceBridgePreview(BridgeData bridgeData) {
            ConnectivityNetwork network = ConnectivityNetworkManager.instance.GetNetwork(bridgeData.networkName);

            if (!network.suitableForBlueprint) {
                return;
            }

            ConnectivityNetworkLayer networkLayer = network.previewLayer;

            bool placeAsAnnex = false;

            // Pooled list, returned once the path is placed.
            List<int> tiles = ListPool<int>.Get();

            tiles.Add(Tile.GetIndex(bridgeData.roadOnePos));
            tiles.Add(Tile.GetIndex(bridgeData.rampOnePos));
            tiles.Add(Tile.GetIndex(bridgeData.rampTwoPos));
            tiles.Add(Tile.GetIndex(bridgeData.roadTwoPos));

            OverpassManager.PlacePath(networkLayer, tiles, bridgeData.tier, placeAsAnnex);

            ListPool<int>.Return(tiles);
        }

        /// <summary>
        /// Recolors the main visualisation of every blueprint tile present on the road or rail
        /// preview layer. For each bridge, it also recolors both ramps and the additional
        /// visualisation of the tiles between them. Every replacement is recorded by the helper and
        /// undone by RestoreAll in OnPostRender.
        /// </summary>
        void ReplaceColorsForConnectivityTiles() {

            List<ConnectivityNetwork> networks = ListPool<ConnectivityNetwork>.Get();
            networks.Add(ConnectivityNetworks.Road);
            networks.Add(ConnectivityNetworks.Rail);

            foreach (var network in networks) {
                foreach (var tile in _blueprintData.connectivityTiles) {
                    if (network.previewLayer.At(tile, true)) {
                        SetMainVisualizationColorToScreenshot(tile, network.previewLayer);
                    }
                }
            }

            foreach (var bridgeData in _blueprintData.bridges) {
                ConnectivityNetwork network = ConnectivityNetworkManager.instance.GetNetwork(bridgeData.networkName);
                List<int> tiles = ListPool<int>.Get();

                int startingTile = Tile.GetIndex(bridgeData.rampOnePos);
                int endingTile = Tile.GetIndex(bridgeData.rampTwoPos);

                SetMainVisualizationColorToScreenshot(startingTile, network.previewLayer);
                SetMainVisualizationColorToScreenshot(endingTile, network.previewLayer);

                // Fills the pooled list with the tiles spanned between the two ramps.
                PathHelper.GetTilesInbetweenWormhole(startingTile, endingTile, true, tiles);
                foreach (var tile in tiles) {
                    ConnectivityVisualizationState visualizationState = network.previewLayer.GetVisualizationState(tile);
                    GameObject gameObject = network.previewLayer.viz.GetAdditionalVisualization(tile, visualizationState);
                    if (gameObject) {
                        _replaceMaterialHelper.ReplaceColor(gameObject, connectivityTilesMatColor);
                    }
                }
                ListPool<int>.Return(tiles);
            }
            ListPool<ConnectivityNetwork>.Return(networks);
        }

        /// <summary>
        /// Recolors the tile's main visualisation object for its current state, if one exists.
        /// </summary>
        void SetMainVisualizationColorToScreenshot(int tile, ConnectivityNetworkLayer networkLayer) {
            ConnectivityVisualizationState visualizationState = networkLayer.GetVisualizationState(tile);
            GameObject gameObject = networkLayer.viz.GetMainVisualization(tile, visualizationState);
            if (gameObject) {
                _replaceMaterialHelper.ReplaceColor(gameObject, connectivityTilesMatColor);
            }
        }
    }
}
