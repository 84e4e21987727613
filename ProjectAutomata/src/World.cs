/*
 * Holds the world's size, seed and subsystem components, and drives world setup as coroutines that
 * report WorldLoadState progress. PrepareWorld fills the static size fields and the Tile direction
 * tables. Its callers then run Generate, which applies the seeded generation operations, then
 * GenerateMeshes and then FinishInitialization, which marks the world ready and notifies listeners
 * over several frames. Tile changes are queued with UpdateTile and their masks are merged per
 * tile. FlushUpdatedTiles sends the queue to every WorldComponent and to onWorldTileUpdated, once
 * per frame from Update or at once from UpdateAllTiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = System.Random;
using UnitySceneManager = UnityEngine.SceneManagement.SceneManager;

namespace ProjectAutomata
{
	public class World : ManagerBehaviour<World>
	{
		public const int REGION_SIZE = 32;
		public const int REGION_SIZE_PLUS_1 = 33;
		/// <summary>
		/// Holds 32 times 32, the tile count of one region.
		/// </summary>
		public const int REGION_SIZE_BY_2 = 1024;
		public const byte BaseLevel = 12;

		/// <summary>
		/// Size, SizeIndex and RegionCount are copied from the instance field size in PrepareWorld.
		/// For size 256, SizeIndex is 65536 and RegionCount is 8; the division truncates, so 100
		/// gives 3.
		/// </summary>
		public static int Size;
		public static int SizeIndex;
		public static int RegionCount;

		public GeneralLocalizations generalLocalizations;

		[NonSerialized] public string worldName;
		[NonSerialized] public int size;

		[NonSerialized] public string creationSavegameBuild;

		/// <summary>
		/// Stays null until Generate creates it from the seed.
		/// </summary>
		public Random deterministicRandom;

		/// <summary>
		/// Gets the world seed.
		/// </summary>
		/// <value>The world seed.</value>
		public static int seed { get; private set; }

		static Thread _mainThread;
		static World _instance;
		static int _lastInstanceCheckFrame = int.MinValue;

		/// <summary>
		/// Each reference is resolved through Get(this); InitComponentRefs touches all nine during
		/// PrepareWorld.
		/// </summary>
		LazyComponentRef<WorldBiomes> _biomes;
		LazyComponentRef<WorldBlock> _block;
		LazyComponentRef<WorldCollider> _collider;
		LazyComponentRef<WorldHeight> _height;
		LazyComponentRef<WorldNetworks> _networks;
		LazyComponentRef<WorldResourceNodes> _resourceNodes;
		LazyComponentRef<Terraforming> _terraforming;
		LazyComponentRef<WorldVisuals> _visuals;
		LazyComponentRef<WorldWater> _water;
		WorldComponent[] _components;

		public static WorldBiomes Biomes => instance.biomes;
		public static WorldBlock Block => instance.block;
		public static WorldCollider Collider => instance.collider;
		public static WorldHeight Height => instance.height;
		public static WorldNetworks Networks => instance.networks;
		public static WorldResourceNodes ResourceNodes => instance.resourceNodes;

		public static Terraforming Terraforming => instance.terraforming;

		public static WorldVisuals Visuals => instance.visuals;
		public static WorldWater Water => instance.water;

		public WorldBiomes biomes => _biomes.Get(this);
		public WorldBlock block => _block.Get(this);
		public WorldCollider collider => _collider.Get(this);
		public WorldHeight height => _height.Get(this);
		public WorldNetworks networks => _networks.Get(this);
		public WorldResourceNodes resourceNodes => _resourceNodes.Get(this);
		public Terraforming terraforming => _terraforming.Get(this);
		public WorldVisuals visuals => _visuals.Get(this);
		public WorldWater water => _water.Get(this);

		/// <summary>
		/// Cached on first access, so WorldComponents added later are not included.
		/// </summary>
		public WorldComponent[] components => _components ?? (_components = GetComponents<WorldComponent>());

		public bool isLoadedFromSavegame { get; set; }

		public bool isWorldReady { get; private set; }

		/// <summary>
		/// Copies the transform's pose, runs _Place and writes it back; on water tiles _Place
		/// leaves rotation alone, so the object keeps its own.
		/// </summary>
		public static void Place(Transform obj, int tile, bool rotateToSlope = true)
		{
			Vector3 position = obj.position;
			Quaternion rotation = obj.rotation;
			instance._Place(ref position, ref rotation, tile, rotateToSlope);
			obj.position = position;
			obj.rotation = rotation;
		}

		/// <summary>
		/// Starts from zero and identity, so a water tile returns identity rotation.
		/// </summary>
		public static Vector3 PlacePosition(int tile, out Quaternion rotation, bool rotateToSlope = true)
		{
			Vector3 position = Vector3.zero;
			rotation = Quaternion.identity;
			instance._Place(ref position, ref rotation, tile, rotateToSlope);
			return position;
		}

		public static Vector3 Pos(int index)
		{
			Tile.GetCoordinates(index, out int x, out int y);
			return Pos(x, y);
		}

		public static Vector3 Pos(int x, int y)
		{
			return instance._Pos(x, y);
		}

		public void PrepareWorld()
		{
			InitComponentRefs();

			Size = size;
			SizeIndex = Size * Size;
			RegionCount = Size / REGION_SIZE;

			_mainThread = Thread.CurrentThread;

			Tile.dir4 = Tile.GetDirections4(size);
			// Orthogonal offsets come first, then diagonals; for size 64 the entries are -64, 1,
			// 64, -1, -63, 63, -65, 65.
			Tile.dir8 = new[]
			{
				-1 * size, // >
				+1, // ^
				+size, // <
				-1, // v
				-1 * size + 1, // >^
				+size - 1, // <^
				-1 * size - 1, // <v
				+size + 1 // >v
			};
			// Same eight offsets ordered so each entry neighbours the previous one, walking the
			// ring one way; dir8CCW below walks it the other way from the same start.
			Tile.dir8CW = new[]
			{
				-1 * size, // >
				-1 * size - 1, // <v
				-1, // v
				+size - 1, // <^
				+size, // <
				+size + 1, // >v
				+1, // ^
				-1 * size + 1, // >^
			};
			Tile.dir8CCW = new[]
			{
				-1 * size, // >
				-1 * size + 1, // >^
				+1, // ^
				+size + 1, // >v
				+size, // <
				+size - 1, // <^
				-1, // v
				-1 * size - 1 // <v
			};

			// Components are prepared before scene listeners hear OnWorldPrepared.
			foreach (WorldComponent c in components)
				c.OnPrepareWorld();

			InvokeOnSceneObjects<IWorldPreparedListener>(x => x.OnWorldPrepared(isLoadedFromSavegame));
		}

		/// <summary>
		/// Seeds the static seed, deterministicRandom and Unity's global Random from the same
		/// value. It works on Instantiate clones of the enabled operations, so Override and
		/// Initialize change only the copies.
		/// </summary>
		public IEnumerator<WorldLoadState> Generate(WGUserSpecification spec, int seed)
		{
			World.seed = seed;
			deterministicRandom = new Random(seed);
			UnityEngine.Random.InitState(seed);

			Debug.Log($"Seeded WG with {seed}");

			var operationInstances = new List<WGOperation>();

			foreach (WGOperation operation in spec.composition.enabledOperations)
			{
				WGOperation operationInstance = Object.Instantiate(operation);

				spec.Override(operationInstance);

				operationInstance.Initialize(this);
				operationInstances.Add(operationInstance);
			}

			using (var blackboard = new WGBlackboard())
			{
				int operationIndex = 0;
				WGResult lastResult = WGResult.Success();

				foreach (WGOperation operationInstance in operationInstances)
				{
					if (operationInstance.CanBeExecuted())
					{
						// Progress uses the count of executed operations over the count of all
						// operations, scaled to 0.9; with 10 operations the third executed one
						// reports 0.18. Skipped operations keep progress below 0.9.
						yield return new WorldLoadState(string.Format(LocalizedTextTable.instance.managingTheMap, 100 * (operationIndex + 1)),
							operationIndex / (float)operationInstances.Count * 0.9f);
						var c = Stopwatch.StartNew();
						operationInstance.OnExecuting(blackboard);
						lastResult = operationInstance.Execute(blackboard);

						// A failure stops the loop, skipping OnExecuted and every later operation,
						// and lastResult keeps the failure info.
						if (!lastResult.successful)
							break;

						operationInstance.OnExecuted(blackboard);
						c.Stop();
						Debug.Log(
							$"Operation {operationInstance.GetType().Name} completed in {c.Elapsed.TotalSeconds:0.000} seconds.");
						operationIndex++;
					}
				}

				yield return new WorldLoadState(LocalizedTextTable.instance.makingSureTheMapIsOk, 0.9f);

				// On success, terrain listeners run first, then each executable operation's queued
				// main-thread actions. On failure, the game returns to the main menu and shows a
				// dialog with failInfo.
				if (lastResult.successful)
				{
					InvokeOnSceneObjects<IWorldTerrainGeneratedListener>(x => x.OnWorldTerrainGenerated(isLoadedFromSavegame));
					foreach (WGOperation operationInstance in operationInstances)
						if (operationInstance.CanBeExecuted())
							operationInstance.ExecuteNextMainThreadActions();
				}
				else
					CachedManagerBehaviour<MainMenu>.instance.ReturnToMainMenuImmediately(mainMenu => { mainMenu.dialog.Open(generalLocalizations.worldGen.worldGenFail, lastResult.failInfo, generalLocalizations.ui.ok); });
			}

			// Runs after the blackboard is disposed, on both the success and failure paths.
			foreach (WGOperation operationInstance in operationInstances)
				Object.DestroyImmediate(operationInstance);
		}

		public IEnumerator<WorldLoadState> GenerateMeshes()
		{
			yield return new WorldLoadState(LocalizedTextTable.instance.preparingWorld, 0);

			// Forwards each state from the visuals generator after the initial state at 0.
			IEnumerator<WorldLoadState> generateMeshes = visuals.GenerateMeshes(biomes.biomes);

			while (generateMeshes.MoveNext())
				yield return generateMeshes.Current;
		}

		/// <summary>
		/// Each yield return null gives a frame between stages: ready listeners, WorldReadyEvent,
		/// late listeners, static batching, then GC. isWorldReady is set before any listener runs,
		/// so they all see it as true.
		/// </summary>
		public IEnumerator<WorldLoadState> FinishInitialization(SavegameUpdaterSystem savegameUpdater = null)
		{
			yield return new WorldLoadState(LocalizedTextTable.instance.placingObjects, 0.9f);

			savegameUpdater?.OnWorldReady();

			isWorldReady = true;
			Debug.Log($"Invoking {nameof(IWorldReadyListener)}...");
			yield return null;
			InvokeOnSceneObjects<IWorldReadyListener>(obj => obj.OnWorldBecameReady(isLoadedFromSavegame));
			Debug.Log($"Done {nameof(IWorldReadyListener)}.");

			Debug.Log($"Dispatching {nameof(WorldReadyEvent)}...");
			EventDispatcher.instance.DispatchEvent(new WorldReadyEvent(isLoadedFromSavegame));
			Debug.Log($"Done Dispatching {nameof(WorldReadyEvent)}.");

			Debug.Log($"Invoking {nameof(ILateWorldReadyListener)}...");
			yield return null;
			InvokeOnSceneObjects<ILateWorldReadyListener>(obj => obj.OnLateWorldBecameReady(isLoadedFromSavegame));
			Debug.Log($"Done {nameof(ILateWorldReadyListener)}.");

			Debug.Log("Performing Static Batching...");
			yield return null;
			StaticBatching.instance.UpdateAllRegions();
			Debug.Log("Done Static Batching.");

			Debug.Log("Running GC...");
			yield return null;
			GC.Collect();
			Debug.Log("Done GC.");

			yield return null;
		}

		/// <summary>
		/// The map holds the merged mask per pending tile; the list keeps first-registration order
		/// without duplicates, and both are filled together.
		/// </summary>
		private readonly Dictionary<int, WorldUpdateMask> _modifiedTilesMap = new Dictionary<int, WorldUpdateMask>();
		private readonly List<int> _modifiedTiles = new List<int>();

		public event Action<int, WorldUpdateMask> onWorldTileUpdated;

		/// <summary>
		/// Each tile goes to every component and then to the event. Count is reread on every pass,
		/// so tiles queued by a handler during the flush are handled in the same call before both
		/// collections are cleared.
		/// </summary>
		public void FlushUpdatedTiles()
		{
			if (_modifiedTilesMap.Count == 0)
				return;

			for (var i = 0; i < _modifiedTiles.Count; i++)
			{
				int tile = _modifiedTiles[i];
				WorldUpdateMask mask = _modifiedTilesMap[tile];

				for (var j = 0; j < components.Length; j++)
					components[j].OnTileUpdate(tile, mask);

				onWorldTileUpdated?.Invoke(tile, mask);
			}

			_modifiedTilesMap.Clear();
			_modifiedTiles.Clear();
		}

		/// <summary>
		/// Registers the tile and each neighbour that passes Tile.IsValid with the same mask, so an
		/// interior tile queues nine entries.
		/// </summary>
		public void UpdateTile(int tile, WorldUpdateMask mask)
		{
			RegisterTileUpdate(tile, mask);

			// update tiles in adjacent regions, this handles border stitching
			Tile.GetCoordinates(tile, out int x, out int y);

			for (var i = 0; i < 8; i++)
			{
				int nx = x, ny = y;
				Tile.Move(ref nx, ref ny, i);

				if (!Tile.IsValid(nx, ny))
					continue;

				int neighbour = Tile.GetIndex(nx, ny);
				RegisterTileUpdate(neighbour, mask);
			}
		}

		/// <summary>
		/// With immediately set, every tile goes through UpdateTile and masks are merged. Otherwise
		/// only tiles not already pending are added, and pending tiles keep their old mask. Both
		/// paths flush before returning.
		/// </summary>
		public void UpdateAllTiles(WorldUpdateMask mask, bool immediately = true)
		{
			if (immediately)
			{
				for (var i = 0; i < SizeIndex; i++)
					UpdateTile(i, mask);
			}
			else
				for (var i = 0; i < SizeIndex; i++)
				{
					if (_modifiedTilesMap.ContainsKey(i))
						continue;

					_modifiedTilesMap.Add(i, mask);
					_modifiedTiles.Add(i);
				}

			FlushUpdatedTiles();
		}

		public Vector3 _Pos(int x, int y)
		{
			// Clamps to at least waterLevel + 0.05; with a minimum edge height of 3, levelHeight
			// 0.5 and waterLevel 2, 1.5 becomes 2.05.
			float yPos = Mathf.Clamp(height.GetEdgeMinHeight(x, y) * height.levelHeight, water.waterLevel + 0.05f, float.MaxValue);
			return new Vector3(x, yPos, y);
		}

		void InitComponentRefs()
		{
			_biomes.Get(this);
			_block.Get(this);
			_collider.Get(this);
			_height.Get(this);
			_networks.Get(this);
			_resourceNodes.Get(this);
			_terraforming.Get(this);
			_visuals.Get(this);
			_water.Get(this);
		}

		/// <summary>
		/// Searches only the active scene's root objects and their children, inactive ones included
		/// by default. Exceptions are logged per listener, so one failing listener does not stop
		/// the others.
		/// </summary>
		void InvokeOnSceneObjects<T>(Action<T> action, bool includeInactive = true) where T : class
		{
			Scene activeScene = UnitySceneManager.GetActiveScene();
			GameObject[] objects = activeScene.GetRootGameObjects();

			foreach (GameObject o in objects)
			{
				var comps = o.GetComponentsInChildren<T>(includeInactive);

				foreach (T comp in comps)
				{
					try
					{
						action(comp);
					}
					catch (Exception e)
					{
                        Debug.LogException(e);
                    }
				}
			}
		}

		void Update()
		{
			FlushUpdatedTiles();
		}

		void RegisterTileUpdate(int tile, WorldUpdateMask mask)
		{
			// Masks are combined with bitwise OR, so a tile registered with A and then with B is
			// listed once with A | B.
			if (_modifiedTilesMap.TryGetValue(tile, out WorldUpdateMask currentMask))
				_modifiedTilesMap[tile] = currentMask | mask;
			else
			{
				_modifiedTilesMap.Add(tile, mask);
				_modifiedTiles.Add(tile);
			}
		}

		void _Place(ref Vector3 position, ref Quaternion rotation, int index, bool rotateToSlope)
		{
			Tile.GetCoordinates(index, out int x, out int y);
			float height;

			// Water tiles sit at waterLevel + 0.05 and keep the rotation passed in; land tiles
			// take their height and rotation from the tile's edge.
			if (water.IsWater(index))
				height = water.waterLevel + 0.05f;
			else
			{
				var edgeIndex = TileEdge.GetIndex(x, y);
				GetEdgeHeightAndRotation(edgeIndex, rotateToSlope, out height, out rotation);
			}

			// A further 0.005 lifts the object above the surface height.
			position = new Vector3(x, height + 0.005f, y);
		}

		void GetEdgeHeightAndRotation(int edgeIndex, bool rotateToSlope, out float height, out Quaternion rotation)
		{
			height = 0;
			rotation = Quaternion.identity;

			int eE = edgeIndex + 1;
			int eSE = edgeIndex + World.Size + 1;
			// Equals (Size + 1) squared; for Size 64 it is 4096 + 128 + 1 = 4225. Indices at or
			// past it fall back to h.
			int indexBorder = World.SizeIndex + (World.Size << 1) + 1;

			byte h = this.height.GetEdgeHeight(edgeIndex);
			byte hE = eE < indexBorder ? this.height.GetEdgeHeight(eE) : h;
			byte hSE = eSE < indexBorder ? this.height.GetEdgeHeight(eSE) : h;

			// A half level is added or removed when only one of hE and hSE differs from h.
			// Rotation follows hE first, tilting about z, and otherwise hSE, tilting about x. For
			// h 5, hE 6 and hSE 5 the height is 5.5 levels and the rotation is rampAngle about z.
			if (rotateToSlope)
			{
				height = h * this.height.levelHeight;

				if ((hE > h && hSE == h) || (hE == h && hSE > h))
					height += this.height.levelHeight / 2;
				else if ((hE < h && hSE == h) || (hE == h && hSE < h))
					height -= this.height.levelHeight / 2;

				if (hE > h)
				{
					rotation = Quaternion.Euler(0, 0, this.height.rampAngle);
					return;
				}

				if (hE < h)
				{
					rotation = Quaternion.Euler(0, 0, -this.height.rampAngle);
					return;
				}

				if (hSE > h)
				{
					rotation = Quaternion.Euler(-this.height.rampAngle, 0, 0);
					return;
				}

				if (hSE < h)
					rotation = Quaternion.Euler(this.height.rampAngle, 0, 0);
			}
			else
				height = Mathf.Min(h, hE, hSE) * this.height.levelHeight;
		}
	}
}
