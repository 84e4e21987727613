/*
 * Turns per-frame delta times into periodic true results. Tick fires once each time a countdown
 * drawn between intervalMin and intervalMax runs out, then draws a new countdown.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{

	[Serializable]
	public class RandomAwait
	{
		[FormerlySerializedAs("internvalMin")]public float	 intervalMin	= 1.0f;
		[FormerlySerializedAs("internvalMax")]public float	 intervalMax	= 1.5f;
		
		private         bool _randomize;
		private         float _timer	= float.NegativeInfinity;
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public bool Tick(float dt)
		{
			// The initial negative infinity makes the first Tick start a countdown. Whether to
			// randomize is decided there, from the interval bounds at that moment.
			if (_timer < 0) {
				_randomize = !Mathf.Approximately (intervalMin, intervalMax);
				RandomizeTimer ();
			}
			_timer -= dt;
			if (_timer <= 0) {
				RandomizeTimer ();
				return true;
			}
			return false;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public void	 RandomizeTimer() {
			_timer = intervalMin;
			if (_randomize && intervalMax > intervalMin) {
				// For example, min 1.0, max 1.5 and Random.value 0.4 give a 1.2 countdown.
				_timer += UnityEngine.Random.value * (intervalMax - intervalMin);
			}
		}
	}
}
