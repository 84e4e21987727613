/*
 * Something that moves along a tile path. Move starts it on a list of tile indices, with optional
 * parking and leaving paths, and Stop halts it. It exposes its progress, speed, current tile, path
 * length, distance, and its moving, initializing, broken and tunnel states. Each tick is split
 * into a parallel fixed update and a synchronous update.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface IMover
	{
		float progress { get; }

		bool isInitializingOrMoving { get; }

		bool isMoving { get; }

		bool isInitializing { get; }

		bool isBroken { get; }

		bool isInTunnel { get; }

		int currentTileIndex { get; }

		int tilesInPath { get; }

		int distance { get; }

		float currentMovementSpeed { get; }

		void ParallelFixedUpdate();

		void SyncUpdate();

		void Move(List<int> path, ReadOnlyList<Vector3> parkingPath = default(ReadOnlyList<Vector3>), ReadOnlyList<Vector3> leavingPath = default(ReadOnlyList<Vector3>));

		void Stop();
	}
}
