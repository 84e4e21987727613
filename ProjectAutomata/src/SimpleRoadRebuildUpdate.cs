/*
 * A rebuild strategy that ignores which tiles changed. A path needs rebuilding once the delay
 * since the latest change has passed and the path was computed before that change. Only the latest
 * change time is kept, so Update has nothing to expire.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public class SimpleRoadRebuildUpdate : IRoadRebuildUpdateStrategy
	{
		private float _tileUpdateDelay;

		private float _lastTileUpdate;

		public SimpleRoadRebuildUpdate(float tileUpdateDelay)
		{
			_tileUpdateDelay = tileUpdateDelay;
		}

		public bool NeedsRebuild(CachedPath path)
		{
			return _lastTileUpdate + _tileUpdateDelay < UnityEngine.Time.unscaledTime && path.pathUpdateTime < _lastTileUpdate;
		}

		public void RegisterChange(float time, List<int> tiles)
		{
			_lastTileUpdate = time;
		}

		public void Update()
		{
		}
	}
}
