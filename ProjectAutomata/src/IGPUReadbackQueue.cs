/*
 * Queues textures for GPU readback, each with an optional callback, and exposes the latest Color32
 * data.
 */
using System;
using Unity.Collections;
using UnityEngine;

namespace ProjectAutomata
{
	public interface IGPUReadbackQueue
	{
		NativeArray<Color32> latestData { get; }

		void Enqueue(Texture texture, Action callback = null);
	}
}
