using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
	/// <summary>
	/// A struct holding a reference set: copies share the same tiles, and a default instance has a
	/// null set and handler.
	/// </summary>
	public struct TileUpdateBatcher
	{
		public delegate void OnUpdateTiles(IEnumerable<int> tiles);
		
		OnUpdateTiles updateHandler;
		HashSet<int> tiles;

		public TileUpdateBatcher(OnUpdateTiles updateHandler)
		{
			this.updateHandler = updateHandler;
			this.tiles = new HashSet<int>();
		}
		
		public void UpdateTile(int tile)
		{
			// The set already ignores duplicates; Add alone would behave the same.
			if (tiles.Contains(tile)) 
			{
				return;
			}
			
			tiles.Add(tile);
		}
		
		public void Flush()
		{
			// Tiles are cleared after a flush, so later flushes send only newly queued tiles.
			updateHandler(tiles.ToArray());
			tiles.Clear();
		}
	}
}
