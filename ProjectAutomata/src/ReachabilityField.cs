/*
 * Labels grid cells with island ids, and two cells count as reachable when they share a non-zero
 * id. Init scans the grid row by row and uses the isConnected callback to link each cell to its
 * west and south neighbours. It merges ids through chains of Island parents, then rewrites every
 * cell with its chain root's id. UpdateTile later patches ids around one changed cell: it assigns
 * fresh ids from nextFreeId and relabels merged islands across the whole array.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	public class ReachabilityField 
	{
		private class Island
		{
			public Island	prev;
			public int		id;
			/// <summary>
			/// Follows prev links to the end of the chain; an island without prev is its own root.
			/// </summary>
			public Island	root	=> (prev == null) ? this : prev.root;
		};

		public int[]				data;
		private int					bx;
		private int					nextFreeId;

		private Func<int, int, bool>	isConnected;

		public ReachabilityField(int sizeX, int sizeY, Func<int, int, bool> isConnected)
		{
			this.isConnected	= isConnected;
			Init(sizeX, sizeY);
		}

		public void Init(int sizeX, int sizeY)
		{
			nextFreeId	= 0;
			bx			= sizeX;
			data		= new int[bx * sizeY];

			var islands = new List<Island>(256);
			// Index 0 is a placeholder island with id 0, the value for unconnected cells, so real
			// island indices and ids start at 1.
			islands.Add (new Island());

			//let threshold of padding due edge cases
			for (int y = 1; y < sizeY - 1; y++)
			{
				// The outer ring of cells is skipped so the i - 1, i - bx, i + 1 and i + bx
				// offsets stay inside the array; border cells keep id 0.
				for (int x = 1; x < bx - 1; x++)
				{	
					int i	= y * bx + x;
					int iw	= i - 1;
					int is_	= i - bx;
					
					bool isconnectedToTheWest			= isConnected(iw, i);
					bool isconnectedToTheSouth			= isConnected(is_, i);
					
					if (!isconnectedToTheWest && !isconnectedToTheSouth)
					{//island for my sake
						// A cell with no west or south link starts an island only if it links to
						// its i + 1 or i + bx neighbour; otherwise it stays 0.
						bool isConnectedToNeighbor		= isConnected(i, i + 1) || isConnected(i, i + bx);
						if (isConnectedToNeighbor)
						{//new island!	
							// An island's index equals its id when created, which lets data hold
							// indices until the final pass.
							data[i]			= islands.Count;
							islands.Add (new Island() { id = data[i]});
						}
					}
					else
					if (isconnectedToTheWest && !isconnectedToTheSouth)
					{//island west need!!!
						data[i] 	= data[iw];
					}
					else
					if (!isconnectedToTheWest && isconnectedToTheSouth)
					{//island south need!!!
						data[i] 	= data[is_];
					}
					else
					{//combine islands!!

						int iwid	= data[iw];
						int isid	= data[is_];

						// The cell takes the west id. When the two ids differ, the west root is
						// hung under the south root, so both later resolve to the south root's id.
						data[i]					= iwid;
						if (iwid != isid)
						{
							Island iIsland			= islands[iwid].root;
							Island issIsland		= islands[isid].root;
							if (iIsland != issIsland)
							{//deduce older island as child 
								//first come - first serve
								iIsland.prev			= issIsland;
							}
						}
					}

				}
			}

			//update ids based on new chain roots
			for (int i = 0; i < islands.Count; i++)
			{
				// Islands without prev are roots and keep their own id; the others copy their
				// root's id, so island 3 chained to 1 becomes id 1.
				if (islands[i].prev != null)
				{	
					islands[i].id = islands[i].root.id;
				}
			}
			//apply roots to main data
			for (int i = 0; i < data.Length; i++)
			{
				// data still holds creation indices here, mapped to final ids, and nextFreeId ends
				// one past the largest id in use.
				data[i]	= islands[data[i]].id;
				nextFreeId	= Math.Max(nextFreeId, data[i] + 1);
			}
		}

		public bool	IsConnected(int tileA, int tileB)
		{
			// A tile always reaches itself; otherwise both tiles must share an id, and id 0 never
			// counts as shared.
			return tileA == tileB || ( (data[tileA] != 0) && (data[tileA] == data[tileB]) );
		}

		public void UpdateTile(int tile)
		{
			var IslandsAround = new List<int>(4);
			for (int j = 0; j < 4; j++)
			{
				int n = tile + Tile.dir4[j];
				if (n < 0 || n >= data.Length)
				{
					continue;
				}
				//any change - change from partial buildings too!
				int  nIsland	= data[n];
				// A neighbour is collected only when the callback links it to this tile; a linked
				// neighbour with no id gets a fresh one first.
				var  hasSolver	= isConnected(tile, n);
				if (hasSolver)
				{
					if (nIsland == 0)
					{
						nIsland 	= nextFreeId++;
						IslandsAround.Add(nIsland);
						data[n] 	= nIsland;
					}
					else
					if (!IslandsAround.Contains(nIsland))
					{
						IslandsAround.Add(nIsland);
					}
				}
			}
			if (IslandsAround.Count == 0)
			{
				data[tile]		= 0;	
			}
			else
			if (IslandsAround.Count == 1) 
			{
				data[tile]		= IslandsAround[0];	
			}
			else
			{
				// When there are several neighbouring islands, the first one survives and every
				// cell carrying any of the others is rewritten to it in a full pass over data.
				int main		= IslandsAround[0];
				IslandsAround.RemoveAt(0);
				data[tile]		= main;
				for (int i = 0; i < data.Length; i++)
				{
					if (IslandsAround.Contains(data[i]))
					{
						data[i]	= main;
					}
				}
			}
		}
	};
}
