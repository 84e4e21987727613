/*
 * Each frame, casts a ray from the pointer into the scene and records the nearest terrain or water
 * point in static fields read by other code: world position, tile coordinates and flat tile index.
 * The component is disabled in Awake and enabled when the world reports ready, so no ray is cast
 * before world data exists. It also fills inspector debug fields about the tile under the pointer
 * and, when switched on, the UI objects under it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace ProjectAutomata {
	public class MousePos : MonoBehaviour, IWorldReadyListener {
		/// <summary>
		/// Keeps its previous value on a frame where nothing is hit, while the tile fields become
		/// -1.
		/// </summary>
		public static Vector3 terrainPos;
		public static int tileX;
		public static int tileY;
		public static int tileIndex;
		
		public GameObject raycastDebug;
		
		Vector3 oldMousePos;
		int mouseDownIndex;
		[SerializeField]
		private string _terrainCollisionMask = "WorldPerfect";
		/// <summary>
		/// Holds the bitmask returned by LayerMask.GetMask, not a layer index.
		/// </summary>
		private int _terrainCollisionMaskIndex;
		
		[Header("Debug")]
		public List<GameObject> unityEventSystemDebug = new List<GameObject>();
		public Int2 debugTilePos;
		public int debugTileIndex;
		public Biome debugBiome;
		public int debugHeight;
		public bool debugIsWater;
		public int debugRoadConnectivity;
		public int debugRailConnectivity;
		public bool debugRailAt;
		public JunctionState debugRailJunctionState;
		public float debugWorldHeightAbsolute;
		public float debugRaycastHitHeight;
		public float debugHitX;
		public float debugHitY;
		public bool raycastDebugEnabled;
		
	    void Awake() {
			tileX = tileY = tileIndex = 0;

			// Update stays off until OnWorldBecameReady enables the component.
			enabled = false;

			_terrainCollisionMaskIndex = LayerMask.GetMask(_terrainCollisionMask);
		}
		
		void Update () {
			if (raycastDebugEnabled) {
				// The pooled list is handed back at the end of this block, so the hits are copied
				// into unityEventSystemDebug first.
				var results = ListPool<UnityEngine.EventSystems.RaycastResult>.Get();
				UnityEngine.EventSystems.EventSystem.current.RaycastAll(
					new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) {
						position = InputManager.pointerPosition
					}, results);
				raycastDebug = (results.Count > 0) ? results[0].gameObject : null;

				unityEventSystemDebug.Clear();
				for (int i = 0; i < results.Count; i++) {
					unityEventSystemDebug.Add(results[i].gameObject);
				}
				
				ListPool<UnityEngine.EventSystems.RaycastResult>.Return(results);
			}
			
			
			float x = 0.0f;
			float z = 0.0f;

			oldMousePos = InputManager.pointerPosition;

			Ray screenRay = Camera.main.ScreenPointToRay(InputManager.pointerPosition);
			
			RaycastHit terrainHit;
			float waterDistance;

			bool terrainHitValid = Physics.Raycast(screenRay, out terrainHit, Mathf.Infinity, _terrainCollisionMaskIndex);
			bool waterHitValid = World.Water.waterPlane.Raycast(screenRay, out waterDistance);

			Vector3 closestHit = Vector3.zero;
			if (terrainHitValid) {
				// Terrain hidden under water: if the water plane is nearer along the ray, the
				// water surface point wins.
				if (waterHitValid && terrainHit.distance > waterDistance) {
					closestHit = screenRay.GetPoint(waterDistance);
				} else {
					closestHit = terrainHit.point;
				}
			} else if (waterHitValid) {
				closestHit = screenRay.GetPoint(waterDistance);
			} else {
				// Tile fields of -1 mark that the pointer hits neither terrain nor water.
				tileX =  tileY = tileIndex = -1;
				x = z = -1;
			}
			
			if (waterHitValid || terrainHitValid) {
				terrainPos = closestHit;
				// Rounding picks the nearest tile; a hit at x 12.4, z 7.6 with World.Size 256
				// gives tileX 12, tileY 8 and tileIndex 12 + 8 * 256 = 2060.
				tileX = Mathf.RoundToInt(closestHit.x);
				tileY = Mathf.RoundToInt(closestHit.z);

				x = closestHit.x;
				z = closestHit.z;
				debugRaycastHitHeight = closestHit.y;
				tileIndex = tileX + tileY * World.Size;

				debugHitX = x;
				debugHitY = z;
			}
			
			debugTilePos = new Int2(tileX, tileY);
			debugTileIndex = tileIndex;
			if (Tile.IsValid(tileIndex)) {
				debugBiome = World.Biomes.GetBiome(debugTileIndex);
				debugHeight = World.Height.GetHeightTile(debugTileIndex);
				debugIsWater = World.Water.IsWater(debugTileIndex);
				debugRoadConnectivity = ConnectivityNetworks.Road.realityLayer.GetConnectivity(debugTileIndex);
				debugRailConnectivity = ConnectivityNetworks.Rail.realityLayer.GetConnectivity(debugTileIndex);
				debugRailAt = ConnectivityNetworks.Rail.At(debugTileIndex);
				// Without rail on this tile the junction state keeps its value from an earlier
				// tile.
				if (debugRailAt) {
					debugRailJunctionState = ConnectivityUtils.GetJunctionState((byte)debugRailConnectivity);
				}
				debugWorldHeightAbsolute = -1337f;
			}
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame) {
			enabled = true;
		}
	}
}
