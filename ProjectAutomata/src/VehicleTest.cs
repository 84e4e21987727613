/*
 * Stress-tests vehicle traffic. After the world is ready, it lays a grid of straight roads across
 * the map and records two opposite jobs per road. On each dispatch tick it then sends fleet
 * vehicles along those jobs in round-robin order. Each job is a pooled TestJob holding a single
 * pathfinder move task to the destination tile.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace ProjectAutomata
{
	/// <summary>
	/// Based on MALL :(
	/// </summary>
    public class VehicleTest : MonoBehaviour, ILateWorldReadyListener
    {
		public RandomAwait dispatchInterval;
		[GameDataObjectProperty(typeof(Building))]
		public Building statePrefab;

		public int dispatchedTrucksPerUpdate = 10;

		[Header("INFO")]
		public int vehicleCount;
		
		private List<JobData> _jobs = new List<JobData>();
		private int _jobIndex;
		private JITVehicleFleet _fleet;

		private struct JobData
		{
			public int tileFrom;
			public int tileTo;
		}

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			if (!isActiveAndEnabled) return;
			
			// On a fresh world a State building is created from statePrefab; after a load the
			// existing State-owned building is reused. Its JITVehicleFleet supplies the vehicles.
			var building = isLoadedFromSavegame ? BuildingManager.instance.buildingsList.First(x => x.buildingOwner == State.instance) : State.CreateBuilding(statePrefab);

			_fleet = building.GetComponent<JITVehicleFleet>();

			PlacePaths(isLoadedFromSavegame);
		}

		private void PlacePaths(bool isLoadedFromSavegame)
		{
			List<int> path = new List<int>(World.Size);

			// Lines are spaced World.Size/32 tiles apart; with World.Size 256 that is a line every
			// 8 tiles, 32 rows and 32 columns, and 128 jobs.
			int offset = World.Size / 32;
			for (int z = 0; z < World.Size; z += offset)
			{
				for (int x = 0; x < World.Size; x++)
				{
					path.Add(Tile.GetIndex(x, z));
				}

				// After a savegame load the roads already exist, so only the job list is rebuilt.
				if (!isLoadedFromSavegame)
					ConnectivityNetworks.Road.realityLayer.PlacePath(path, State.instance);
				
				// Jobs run between the second and the second-to-last tile of the line, in both
				// directions.
				_jobs.Add(new JobData{ tileFrom = path[1],			tileTo = path[path.Count - 2] } );
				_jobs.Add(new JobData{ tileFrom = path[path.Count - 2],	tileTo = path[1] } );
				
				path.Clear();
			}
			for (int x = 0; x < World.Size; x += offset)
			{
				for (int z = 0; z < World.Size; z++)
				{
					path.Add(Tile.GetIndex(x, z));
				}

				if (!isLoadedFromSavegame)
					ConnectivityNetworks.Road.realityLayer.PlacePath(path, State.instance);
				
				_jobs.Add(new JobData{ tileFrom = path[1],			tileTo = path[path.Count - 2] } );
				_jobs.Add(new JobData{ tileFrom = path[path.Count - 2],	tileTo = path[1] } );
				
				path.Clear();
			}
		}

		void Update()
		{
			vehicleCount = VehicleManager.instance.vehicles.Count;
			if (!dispatchInterval.Tick(Time.deltaTime))
			{
				return;
			}

			if (_jobs.Count == 0)
			{
				return;
			}

			for (int i = 0; i < dispatchedTrucksPerUpdate; i++)
			{
				JobData jobData = _jobs[_jobIndex];

				// A locked start tile skips the dispatch without advancing _jobIndex, so the same
				// job is tried again on the next iteration.
				if (!TrafficManager.instance.lockingManager.HasLock(jobData.tileFrom, 0))
				{
					ExecuteJob(jobData);

					if (++_jobIndex == _jobs.Count)
					{
						_jobIndex = 0;
					}
				}
			}
		}

		private void ExecuteJob(JobData jobData)
		{
			TestJob job = JobPool<TestJob>.GetPooled();
			job.Setup(jobData);
			
			Vehicle vehicle = _fleet.PullVehicle();
			// The vehicle is placed on the start tile, facing the destination, before the job
			// runs.
			vehicle.transform.position = Tile.GetPosition(jobData.tileFrom);
			vehicle.transform.rotation = Tile.GetRotation(Tile.GetDirectionNonAdjacent(jobData.tileFrom, jobData.tileTo));
			vehicle.ExecuteJob(job);
		}

		private class TestJob : JobPoolJob<TestJob>
		{
			private int _tileTo;

			public void Setup(JobData data)
			{
				_tileTo = data.tileTo;
			}

			protected override void BuildTasks()
			{
				tasks.Add(new JITPathfinderMoveTask(_tileTo, default, null, false));
			}
		}
    }
}
