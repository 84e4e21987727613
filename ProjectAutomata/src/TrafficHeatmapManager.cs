/*
 * Keeps a per-tile heat value that rises while vehicles stand on a tile and decays otherwise.
 * Every secondsToUpdate seconds, Update completes the previous jobs and applies pending
 * registrations, then swaps two float buffers. It then schedules a transform job that counts
 * vehicles per tile, followed by a parallel job that turns those counts into new heat. Readers see
 * the front buffer, the last completed result, while the job writes the back buffer. Nothing is
 * allocated until OnLateWorldBecameReady; before then Update and ResetIdleTime do nothing.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;

namespace ProjectAutomata
{
	public class TrafficHeatmapManager : ManagerBehaviour<TrafficHeatmapManager>, ILateWorldReadyListener
	{
		[BurstCompile]
		private struct UpdateHeatmapJob : IJobParallelFor
		{
			public NativeArray<byte> vehicles;

			[WriteOnly]
			[NativeDisableContainerSafetyRestriction]
			public NativeArray<float> outputData;

			[ReadOnly]
			[NativeDisableContainerSafetyRestriction]
			public NativeArray<float> inputData;

			public float coolDownSpeed;
			public float heatUpSpeed;

			/// <summary>
			/// Adds heat per vehicle, subtracts the cooldown and floors at 0; a value above 1
			/// survives only while vehicles stay on the tile. Input 0.5 with 2 vehicles,
			/// heatUpSpeed 0.2 and coolDownSpeed 0.1 gives 0.5 + 0.4 - 0.1 = 0.8.
			/// </summary>
			public void Execute(int index)
			{
				var value = inputData[index] + vehicles[index] * heatUpSpeed - coolDownSpeed;
				value = value < 0 ? 0 : value;
				
				if(vehicles[index] == 0 && value > 1)
					value = 1;
				
				// Clearing the count readies the shared byte array for the next ReadVehiclesJob
				// pass.
				vehicles[index] = 0;
				outputData[index] = value;
			}
		}

		public float secondsToUpdate;

		[Range(0, 100)]
		public int cooldownSpeed;

		[Range(0, 100)]
		public int heatupSpeed;

		public bool debug;
		public Color debugColor;

		private Material _debugMaterial;
		private GameObject _debugOverlay;
		private Texture2D _debugTexture;

		[BurstCompile]
		private struct ReadVehiclesJob : IJobParallelForTransform
		{
			[NativeDisableParallelForRestriction]
			public NativeArray<byte> vehicles;

			public int worldSize;
			public int worldSizeIndex;

			public void Execute(int index, TransformAccess transform)
			{
				var tile = Tile.GetIndex(transform.position, worldSize);

				if(tile > -1 && tile < worldSizeIndex)
					vehicles[tile]++;
			}
		}

		// lookup should reduce register to position HT mapping time to avg(1)
		// since we are using the transform method during update, theres no need to store transform references within the array
		// therefore we use a transform access array
		private HashSet<Transform> _transformLookup = new HashSet<Transform>();
		/// <summary>
		/// Pending changes are applied in Update only after the jobs are completed, since the
		/// TransformAccessArray must not change while a job uses it.
		/// </summary>
		private HashSet<Transform> _addedTransforms = new HashSet<Transform>();
		private HashSet<Transform> _removedTransforms = new HashSet<Transform>();
		/// <summary>
		/// Position of each transform in _transformAccessArray, kept in step with swap-back
		/// removals.
		/// </summary>
		private Dictionary<Transform, int> _indexMapping = new Dictionary<Transform, int>();

		public bool initialized => _initialized;

		// we chose floats because they are much smaller than doubles and vehicles shouldnt be able to lower the q-memory well below zero
		// since we update asynchronously, double buffering is required
		private int _mapIndex = 0;

		public NativeArray<float> heatmapData => front;

		private NativeArray<float> front => _mapIndex == 0 ? _first : _second;

		private NativeArray<float> back => _mapIndex == 0 ? _second : _first;

		[NativeDisableContainerSafetyRestriction]
		private NativeArray<float> _first;

		[NativeDisableContainerSafetyRestriction]
		private NativeArray<float> _second;

		private NativeArray<byte> _vehicleArray;

		private TransformAccessArray _transformAccessArray;

		private float _updateTimer;

		private float _inverseHeatupSpeed;

		private JobHandle _jobHandle;
		private UpdateHeatmapJob _coolDownJob;
		private ReadVehiclesJob _heatUpJob;

		private bool _initialized;

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			_second = new NativeArray<float>(World.SizeIndex, Allocator.Persistent);
			_first = new NativeArray<float>(World.SizeIndex, Allocator.Persistent);

			_vehicleArray = new NativeArray<byte>(World.SizeIndex, Allocator.Persistent);
			_transformAccessArray = new TransformAccessArray(VehicleManager.instance.activeVehicles);

			// Transforms already placed in the array are dropped from the pending-add set, so
			// vehicles that registered before initialization are not added twice.
			for(var i = 0; i < _transformAccessArray.length; i++)
			{
				var t = _transformAccessArray[i];
				_indexMapping[t] = i;
				_transformLookup.Add(t);
				_addedTransforms.Remove(t);
			}

			_coolDownJob = new UpdateHeatmapJob
			{
				vehicles = _vehicleArray,
				outputData = _second,
				coolDownSpeed = ConvertHeatValue(cooldownSpeed),
				heatUpSpeed = ConvertHeatValue(heatupSpeed)
			};

			_heatUpJob = new ReadVehiclesJob
			{
				vehicles = _vehicleArray,
				worldSize = World.Size,
				worldSizeIndex = World.SizeIndex
			};

			_initialized = true;

			InitDebug();
			UpdateDebug();
		}

		/// <summary>
		/// Gets heat in [0..1]
		/// </summary>
		public float GetHeatClamped(int index) => Mathf.Clamp01(front[index]);

		/// <summary>
		/// Gets heat in [0..inf]
		/// </summary>
		public float GetHeatUnclamped(int index) => front[Mathf.Clamp(index, 0, front.Length - 1)];
		/// <summary>
		/// With one vehicle and no cooldown, each update adds heatupSpeed * 0.01 * secondsToUpdate,
		/// so dividing by heatupSpeed * 0.01 yields seconds; heat 2.5 at heatupSpeed 50 gives 5.
		/// </summary>
		public float GetIdleTime(int index) => front[index] * 100f * _inverseHeatupSpeed;

		public void ResetIdleTime(int index)
		{
			if(!_initialized)
				return;

			if(index < 0)
				return;

			if(index >= front.Length)
				return;

			// Completes the jobs first because they read front and write back.
			_jobHandle.Complete();

			var data = front;
			// Clamping both buffers drops any excess above 1, so the idle time derived from this
			// tile falls to at most one heat unit.
			data[index] = Mathf.Clamp01(data[index]);

			var next = back;
			next[index] = Mathf.Clamp01(next[index]);
		}

		public void DeregisterFromHeatmap(Transform obj)
		{
			if(_transformLookup.Contains(obj))
				_removedTransforms.Add(obj);
			
			_addedTransforms.Remove(obj);
		}

		public void RegisterToHeatmap(Transform obj)
		{
			if(!_transformLookup.Contains(obj))
				_addedTransforms.Add(obj);
			
			_removedTransforms.Remove(obj);
		}

		private void Update()
		{
			if(!_initialized)
				return;
			
			_updateTimer -= Time.deltaTime;

			if(_updateTimer < 0)
			{
				_updateTimer = secondsToUpdate;
				
				// since we use the double buffer technique, we never use WaitParallelUpdate on this class
				// that means that we willl still read from the array while we are using it
				// therefore we wait until the job is completed before animating so we dont get values larger than 1
				_jobHandle.Complete();
				
				UpdateDebug();

				// remove old transforms (i.e. vehicles which are destroyed or despawned)
				foreach(var t in _removedTransforms)
				{
					// The last element is about to be swapped into the removed slot, so its
					// mapping takes over that index first; when the removed transform is itself
					// last, the following Remove discards the entry.
					_indexMapping[_transformAccessArray[_transformAccessArray.length - 1]] = _indexMapping[t];
					_transformAccessArray.RemoveAtSwapBack(_indexMapping[t]);
					_indexMapping.Remove(t);
					_transformLookup.Remove(t);
				}

				foreach(var t in _addedTransforms)
				{
					_indexMapping.Add(t, _transformAccessArray.length);
					_transformLookup.Add(t);
					_transformAccessArray.Add(t);
				}
				
				_removedTransforms.Clear();
				_addedTransforms.Clear();

				// After the swap, the buffer the previous job just finished becomes front and is
				// fed as input, and the older one is overwritten as back.
				_mapIndex = (_mapIndex + 1) % 2;

				_coolDownJob.coolDownSpeed = ConvertHeatValue(cooldownSpeed);
				_coolDownJob.heatUpSpeed = ConvertHeatValue(heatupSpeed);
				_inverseHeatupSpeed = 1f / heatupSpeed;

				_coolDownJob.outputData = back;
				_coolDownJob.inputData = front;

				// The heat job depends on the counting job, so all counts are in place before any
				// tile is processed in batches of 128.
				_jobHandle = _coolDownJob.Schedule(_second.Length, 128, _heatUpJob.Schedule(_transformAccessArray));

				JobHandle.ScheduleBatchedJobs();
			}
		}

		protected override void OnDestroy()
		{
			if(_debugMaterial)
				Destroy(_debugMaterial);

			// Completes pending jobs before disposing the native containers they reference.
			_jobHandle.Complete();

			if(_second.IsCreated)
				_second.Dispose();

			if(_first.IsCreated)
				_first.Dispose();

			if(_transformAccessArray.isCreated)
				_transformAccessArray.Dispose();

			if(_vehicleArray.IsCreated)
				_vehicleArray.Dispose();

			base.OnDestroy();
		}

		/// <summary>
		/// Scales a 0–100 inspector value to an amount per update: 50 with secondsToUpdate 0.5
		/// gives 0.25.
		/// </summary>
		private float ConvertHeatValue(int value) => value * 0.01f * secondsToUpdate;

		private void InitDebug()
		{
			if(debug)
			{
				// One float texel per tile, filled straight from the front buffer in UpdateDebug.
				_debugTexture = new Texture2D(World.Size, World.Size, TextureFormat.RFloat, false) {filterMode = FilterMode.Point};
				_debugMaterial = new Material(Shader.Find("Hidden/OneChannelOverlay")) {color = debugColor, mainTexture = _debugTexture};

				_debugOverlay = GameObject.CreatePrimitive(PrimitiveType.Quad);
				_debugOverlay.transform.position = new Vector3(World.Size / 2 - 0.5f, World.Height.levelHeight * 12f, World.Size / 2 - 0.5f);
				_debugOverlay.transform.rotation = Quaternion.Euler(90, 0, 0);
				_debugOverlay.transform.localScale = new Vector3(World.Size, World.Size, 1);
				_debugOverlay.GetComponent<Renderer>().sharedMaterial = _debugMaterial;
			}
		}

		private void UpdateDebug()
		{
			if(debug)
			{
				if(_debugOverlay == null)
					InitDebug();

				if(!_debugOverlay.activeSelf)
					_debugOverlay.SetActive(true);

				_debugTexture.LoadRawTextureData(front);
				_debugTexture.Apply();
			}
			else
			{
				if(_debugOverlay?.activeSelf ?? false)
					_debugOverlay.SetActive(false);
			}
		}
	}
}
