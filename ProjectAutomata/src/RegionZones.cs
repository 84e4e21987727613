/*
 * Picks an industrial and a rural zone center for one region on a pool thread, then sums
 * production across the two zones. Setup seeds a private generator and queues SetupWorker, which
 * spreads tile sampling over several more pool threads, sorts the accepted tiles and draws center
 * pairs from them. It prefers tiles with no resource node nearby, and if no pair is far enough
 * apart it accepts a pair regardless of spacing. A manual reset event marks the work in progress:
 * isWorking and ready read it, and savegame serialization blocks on it. The zone queries and
 * CleanUp dereference both zones, so they need ready to be true first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{

[SavegameSpecialSerialized]
public class RegionZones : IProductionTracker
{
	[Flags]
	private enum FindCentersOptions
	{
		NONE = 0,
		IGNORE_DISTANCE = 1
	}

	private enum TileValidationResult
	{
		INVALID = 0,
		VALID = 1,
		VALID_AND_PREFERRED = 2
	}

	[SavegameSerialized]
	private Region _region;
	[SavegameSerialized]
	private RegionZone _industrialZone;
	[SavegameSerialized]
	private RegionZone _ruralZone;

	/// <summary>
	/// Set means idle. Setup resets it before queuing the worker, and the worker's finally block
	/// sets it again, so it is released even when setup throws or finds no centers.
	/// </summary>
	private ManualResetEventSlim _waitHandle = new ManualResetEventSlim(initialState: true);

	/// <summary>
	/// Tiles accepted by sampling that have a resource node in their neighborhood. Threads fill
	/// this list concurrently under a lock on the list itself, and it is not saved with the game.
	/// </summary>
	private List<int> _validTiles = new List<int>();

	/// <summary>
	/// Accepted tiles whose whole neighborhood is free of resource nodes. It is filled and saved
	/// the same way as _validTiles.
	/// </summary>
	private List<int> _preferredTiles = new List<int>();

	private System.Random _random;

	public Region region => _region;

	public RegionZone industrialZone => _industrialZone;

	public int industrialCenter => _industrialZone?.center ?? (-1);

	public RegionZone ruralZone => _ruralZone;

	public int ruralCenter => _ruralZone?.center ?? (-1);

	/// <summary>
	/// Wait(0) polls without blocking and returns false only while the event is reset, that is,
	/// while the worker runs.
	/// </summary>
	public bool isWorking => !_waitHandle.Wait(0);

	public bool ready => !isWorking && _industrialZone != null && _ruralZone != null;

	public RegionZones()
	{
	}

	public RegionZones(Region region)
	{
		_region = region;
	}

	/// <summary>
	/// Requires both zones to exist. The industrial zone is checked first, so it wins if both zones
	/// contain the building.
	/// </summary>
	public bool FindBuildingZone(Building building, out RegionZone zone)
	{
		zone = null;
		if (industrialZone.Contains(building))
		{
			zone = industrialZone;
			return true;
		}
		if (ruralZone.Contains(building))
		{
			zone = ruralZone;
			return true;
		}
		return false;
	}

	public void CleanUp()
	{
		_industrialZone.CleanUp();
		_ruralZone.CleanUp();
	}

	public void Setup(RegionZonesEvaluationParameters paramaters)
	{
		// Only one setup runs at a time: a call while working is silently ignored, and a call
		// after completion only warns.
		if (ready)
		{
			Debug.LogWarning("Setup of region '" + region.settlement.settlementName + "' was completed already!");
		}
		else if (!isWorking)
		{
			// Reset before queuing so that isWorking is already true when Setup returns.
			_waitHandle.Reset();
			// The worker draws its centers from a generator seeded here, on the main thread, from
			// the world's: the world's own sequence is not shared with a thread that races it.
			_random = new System.Random(ManagerBehaviour<World>.instance.deterministicRandom.Next());
			ThreadPool.QueueUserWorkItem(SetupWorker, paramaters);
		}
	}

	private void SetupWorker(object state)
	{
		Stopwatch stopwatch = Stopwatch.StartNew();
		try
		{
			RegionZonesEvaluationParameters parameters = (RegionZonesEvaluationParameters)state;
			ValidateTiles(parameters, _validTiles, _preferredTiles);
			// The sampling threads add their tiles in no fixed order.
			_validTiles.Sort();
			_preferredTiles.Sort();
			// The first pass enforces minDistanceBetweenCenters. If no pair is far enough apart
			// within the attempt budget, the second pass takes the first drawn pair regardless of
			// spacing.
			if (!TryFindCenters(parameters, FindCentersOptions.NONE, out var industrialCenter, out var ruralCenter))
			{
				TryFindCenters(parameters, FindCentersOptions.IGNORE_DISTANCE, out industrialCenter, out ruralCenter);
			}
			// Given a positive findCentersPanic, both values are -1 only when both tile lists are
			// empty, because the IGNORE_DISTANCE pass succeeds on its first draw from any
			// non-empty list.
			if (industrialCenter >= 0 && ruralCenter >= 0)
			{
				_industrialZone = new RegionZone(_region, industrialCenter);
				_ruralZone = new RegionZone(_region, ruralCenter);
			}
			else
			{
				IActor permitOwner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region);
				Debug.LogError("AI actor '" + permitOwner.actorName + "' could not find valid zone centers! It will _NOT_ be able to build!");
				// Returning here still runs the finally block, so the handle is set, but the
				// timing log is skipped.
				return;
			}
		}
		catch (Exception ex)
		{
			// An exception thrown before the zones are created leaves them null, so ready stays
			// false after the handle is set.
			Debug.LogException(ex);
		}
		finally
		{
			_waitHandle.Set();
		}
		stopwatch.Stop();
		string settlementName = region.settlement.settlementName;
		double totalSeconds = stopwatch.Elapsed.TotalSeconds;
		Debug.Log($"Setup of '{settlementName}' took {totalSeconds:0.000} seconds.");
	}

	private void ValidateTiles(RegionZonesEvaluationParameters parameters, List<int> validTiles, List<int> preferredTiles)
	{
		ManualResetEventSlim doneHandle = new ManualResetEventSlim();
		ReadOnlyList<int> tiles = region.tiles;
		// Example: 1000 tiles at a rate of 0.2 give 200 samples, so 4 threads take 50 each. The
		// inverse rate of 5 then spaces samples every fifth tile.
		int sampleCount = (int)((float)tiles.count * parameters.samplingRate);
		int samplesPerThread = Mathf.CeilToInt((float)sampleCount / (float)parameters.threadCount);
		float inverseSamplingRate = 1f / parameters.samplingRate;
		int remainingThreadCount = parameters.threadCount;
		for (int i = 0; i < parameters.threadCount; i++)
		{
			ThreadPool.QueueUserWorkItem(delegate(object state)
			{
				// Each thread takes a contiguous block of sample numbers. Sample s maps to tile
				// index s / samplingRate, so thread 1 with 50 samples covers tiles 250 to 495.
				int sampleIndex = (int)state * samplesPerThread;
				for (int j = 0; j < samplesPerThread; sampleIndex++, j++)
				{
					int tileIndex = (int)((float)sampleIndex * inverseSamplingRate);
					// CeilToInt can hand the last thread more samples than remain, so an index
					// past the end stops that thread.
					if (tileIndex >= tiles.count)
					{
						break;
					}
					int tile = tiles[tileIndex];
					List<int> targetTiles;
					switch (ValidateTile(tile, parameters.radius))
					{
					// INVALID tiles are dropped.
					default:
						continue;
					case TileValidationResult.VALID:
						targetTiles = validTiles;
						break;
					case TileValidationResult.VALID_AND_PREFERRED:
						targetTiles = preferredTiles;
						break;
					}
					// Several threads append to the same list and List<T> does not support
					// concurrent writes, so each add locks the target list.
					lock (targetTiles)
					{
						targetTiles.Add(tile);
					}
				}
				// The last thread to finish releases doneHandle. The wait below therefore returns
				// only after the lists are complete and ready for SetupWorker to sort.
				if (Interlocked.Decrement(ref remainingThreadCount) == 0)
				{
					doneHandle.Set();
				}
			}, i);
		}
		doneHandle.Wait();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private TileValidationResult ValidateTile(int tile, int radius)
	{
		Tile.GetCoordinates(tile, out var x, out var y);
		WorldBlock block = World.Block;
		SettlementBase settlement = region.settlement;
		RegionManager regionManager = ManagerBehaviour<RegionManager>.instance;
		ResourceNode[] resourceNodes = World.ResourceNodes.resourceNodes;
		TileValidationResult result = TileValidationResult.VALID_AND_PREFERRED;
		// Scans a diamond of Manhattan distance up to radius around the tile; radius 10 covers
		// 2·10²+2·10+1 = 221 tiles.
		for (int dx = -1 * radius; dx <= radius; dx++)
		{
			int neighborX = x + dx;
			if (neighborX < 0 || neighborX >= World.Size)
			{
				// Any part of the diamond outside the world rejects the tile, so no center lies
				// closer than radius to the map edge.
				return TileValidationResult.INVALID;
			}
			int absDx = Mathf.Abs(dx);
			for (int dy = -1 * radius; dy <= radius; dy++)
			{
				if (absDx + Mathf.Abs(dy) <= radius)
				{
					int neighborY = y + dy;
					if (neighborY < 0 || neighborY >= World.Size)
					{
						return TileValidationResult.INVALID;
					}
					int index = Tile.GetIndex(neighborX, neighborY);
					// A single unbuildable, urban or other-region tile anywhere in the diamond
					// rejects the center.
					if (block.IsBlocked(index, BlockReason.CantBuild) || settlement.IsWithinUrbanArea(index) || (object)region != (object)regionManager.GetRegionByTile(index))
					{
						return TileValidationResult.INVALID;
					}
					// A resource node only demotes the tile from preferred to valid. Scanning
					// continues because a later tile can still reject it.
					if ((object)resourceNodes[index] != null)
					{
						result = TileValidationResult.VALID;
					}
				}
			}
		}
		return result;
	}

	private bool TryFindCenters(RegionZonesEvaluationParameters parameters, FindCentersOptions options, out int industrialCenter, out int ruralCenter)
	{
		// Candidate pools are tried from most to least desirable: both centers preferred, then a
		// preferred industrial center with a valid rural one, then both valid. The count checks
		// guard the inner overload, which indexes with Next(Count).
		if (_preferredTiles.Count > 0 && TryFindCenters(parameters, _preferredTiles, _preferredTiles, options, out industrialCenter, out ruralCenter))
		{
			return true;
		}
		if (_preferredTiles.Count > 0 && _validTiles.Count > 0 && TryFindCenters(parameters, _preferredTiles, _validTiles, options, out industrialCenter, out ruralCenter))
		{
			return true;
		}
		if (_validTiles.Count > 0 && TryFindCenters(parameters, _validTiles, _validTiles, options, out industrialCenter, out ruralCenter))
		{
			return true;
		}
		// A failed pass may leave drawn tiles in the out values, so -1 is written explicitly to
		// mark failure.
		industrialCenter = (ruralCenter = -1);
		return false;
	}

	/// <summary>
	/// Draws at most findCentersPanic random pairs from the generator seeded by Setup; both
	/// lists must be non-empty. The two centers may be the same tile when IGNORE_DISTANCE is set.
	/// </summary>
	private bool TryFindCenters(RegionZonesEvaluationParameters parameters, List<int> industrialCenterCandidates, List<int> ruralCenterCandidates, FindCentersOptions options, out int industrialCenter, out int ruralCenter)
	{
		industrialCenter = (ruralCenter = 0);
		int findCentersPanic = parameters.findCentersPanic;
		System.Random deterministicRandom = _random;
		// The limit is squared to match DistanceSq; the default of 40 becomes 1600.
		int minDistanceSq = parameters.minDistanceBetweenCenters * parameters.minDistanceBetweenCenters;
		while (findCentersPanic-- > 0)
		{
			// The draws come from the seeded generator over sorted lists, so the same accepted
			// tiles and seed give the same centers.
			industrialCenter = industrialCenterCandidates[deterministicRandom.Next(industrialCenterCandidates.Count)];
			ruralCenter = ruralCenterCandidates[deterministicRandom.Next(ruralCenterCandidates.Count)];
			if ((options & FindCentersOptions.IGNORE_DISTANCE) != 0)
			{
				return true;
			}
			if (Tile.DistanceSq(industrialCenter, ruralCenter) >= minDistanceSq)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// All three queries add the two zones' figures and throw if called before both zones exist.
	/// </summary>
	public float GetDailyProduction(ProductDefinition product)
	{
		return industrialZone.GetDailyProduction(product) + ruralZone.GetDailyProduction(product);
	}

	public float GetDailyConsumption(ProductDefinition product)
	{
		return industrialZone.GetDailyConsumption(product) + ruralZone.GetDailyConsumption(product);
	}

	public float GetDailyNetProduction(ProductDefinition product)
	{
		return industrialZone.GetDailyNetProduction(product) + ruralZone.GetDailyNetProduction(product);
	}

	public void DrawValidCenterGizmos()
	{
		Color color = Gizmos.color;
		// Preferred tiles draw in cyan and other valid tiles in magenta; the caller's Gizmos color
		// is restored afterward.
		DrawCubeGizmos(_preferredTiles, Color.cyan);
		DrawCubeGizmos(_validTiles, Color.magenta);
		Gizmos.color = color;
	}

	private void DrawCubeGizmos(List<int> tiles, Color color)
	{
		Gizmos.color = color;
		foreach (int tile in tiles)
		{
			// Half-unit cubes are centered a quarter unit up, so their bottom rests at the tile
			// position.
			Gizmos.DrawCube(World.Pos(tile) + 0.25f * Vector3.up, 0.5f * Vector3.one);
		}
	}

	public void OnSavegameSerialize()
	{
		// Blocks until any running setup finishes, so the zones are saved in their final state.
		_waitHandle.Wait();
	}

	public void AfterSavegameLoad()
	{
		// The zones are null if the game was saved before setup produced them.
		_industrialZone?.AfterSavegameLoad();
		_ruralZone?.AfterSavegameLoad();
	}
}

}
