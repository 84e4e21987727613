/*
 * Generates ruined settlements during world generation. It scores tiles, picks ruin centres, grows
 * clusters of road-ringed blocks around each centre, then commits the roads and the ruin resource
 * nodes to the world. Execute drives the sequence: FindRuinCenters fills _ruinCenters and
 * publishes it on the blackboard, CreateRuins runs in parallel once per centre and only records
 * work in _pathsToPlace, _nodesToPlace and _occupiedTiles, and PlaceRoads and PlaceRuins then
 * apply that work on one thread. OnExecuting must run first, because it binds the road layer and
 * the random source the later steps use. In the parallel stage, writes to the shared lists and
 * draws from _random happen under locks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu (menuName = "Rise of Industry/WG/Operations/Ruins")]
	public class RuinsWGOperation : WGOperation
	{
		/// <summary>
		/// Key under which the list of chosen centre tile indices is stored for later operations.
		/// </summary>
		public const string RUIN_CENTERS_BLACKBOARD_ID = "RUIN_CENTERS_BLACKBOARD_ID";

		/// <summary>
		/// Used twice: a tile closer than this to a map border is rejected as a centre, and the
		/// value is also the radius of the square neighbourhood whose buildable tiles make up a
		/// tile's score.
		/// </summary>
		public int distanceFromBlockedTile = 5;
		/// <summary>
		/// Half the side of the square around each region centre where no ruin centre may go; 15
		/// excludes a 31 by 31 square.
		/// </summary>
		public int distanceFromRegionCenters = 15;
		/// <summary>
		/// Minimum distance between chosen centres, compared in squared form, so 50 becomes 2500.
		/// </summary>
		public int distanceFromOtherRuins = 50;
		/// <summary>
		/// When true, candidates on region-border tiles are tried first, and their chosen position
		/// is jittered by up to maxDistanceFromRegionBorder tiles on each axis.
		/// </summary>
		public bool preferPlacingRuinsNearRegionBorders = true;
		public int maxDistanceFromRegionBorder = 20;

		/// <summary>
		/// Ruin centres per region, selected by ruinRegionRatioIndex; the resulting count is
		/// rounded and raised to at least one.
		/// </summary>
		public List< float > ruinRegionRatioMap;
		public int ruinRegionRatioIndex = 2;

		/// <summary>
		/// Ranges of blocks per ruin, selected by blockNumberIndex; one count is drawn per centre.
		/// </summary>
		public List< RangedInt > blockNumberMap;
		public int blockNumberIndex = 1;

		/// <summary>
		/// Inclusive range for a block's interior width and height. A pair whose product is below
		/// minBlockArea is redrawn, so max times max must reach minBlockArea or the draw never
		/// ends.
		/// </summary>
		public RangedInt blockExtents = new RangedInt( 2, 3 );
		public int minBlockArea = 6;

		[GameDataObjectProperty( typeof( ResourceNode ) )]
		public ResourceNode node;

		[GameDataObjectProperty( typeof( ConnectivityNetwork ) )]
		public ConnectivityNetwork ruinNetwork;
		/// <summary>
		/// Reality layer of ruinNetwork, bound in OnExecuting. It validates ring paths during the
		/// parallel stage and later places and trims them.
		/// </summary>
		ConnectivityNetworkLayer _ruinRealityLayer;

		/// <summary>
		/// Share of the collected road tiles to keep; PlaceRoads tries to remove the rest.
		/// </summary>
		[Range( 0f, 1f )]
		public float roadDensity = 0.7f;
		/// <summary>
		/// Chance that an interior tile touching a block's road ring gets a ruin node.
		/// </summary>
		[ Range( 0f, 1f ) ]
		public float ruinDensity = 0.9f;

		/// <summary>
		/// Cap on expansion steps per ruin, counting both placed and failed blocks.
		/// </summary>
		public int placementAlgorithmPanic = 1000;

		/// <summary>
		/// The same object as world.deterministicRandom once OnExecuting has run; it is locked
		/// wherever parallel work draws from it.
		/// </summary>
		System.Random _random;


		/// <summary>
		/// Chosen centres in pick order; read by TooCloseToOtherRuins and published to the
		/// blackboard.
		/// </summary>
		List< int > _ruinCenters = new List< int >();
		/// <summary>
		/// Ring paths of accepted blocks, copied out of the pooled list and placed later by
		/// PlaceRoads.
		/// </summary>
		List< List< int > > _pathsToPlace = new List< List< int > >();
		/// <summary>
		/// Interior tiles picked for ruin nodes, consumed by PlaceRuins.
		/// </summary>
		List< int > _nodesToPlace = new List< int >();
		/// <summary>
		/// Interior tiles of accepted blocks across all ruins. It doubles as the lock that keeps
		/// the validate-then-claim of a block atomic between parallel CreateRuins calls. Ring tiles
		/// are not added, so neighbouring blocks may share a road.
		/// </summary>
		HashSet< int > _occupiedTiles = new HashSet< int >();



		public override void OnExecuting( WGBlackboard blackboard )
		{
			base.OnExecuting( blackboard );
			var ruinNetworkAsset = ManagerBehaviour< ConnectivityNetworkManager >.instance.GetNetwork( ruinNetwork.networkName );
			_ruinRealityLayer = ruinNetworkAsset.realityLayer;
			_random = world.deterministicRandom;
		}



		public override WGResult Execute( WGBlackboard blackboard )
		{
			// The cast requires an earlier operation to have stored a HashSet<int> under this key;
			// its tiles are treated as region-border tiles.
			var blockedTiles = ( HashSet< int > )blackboard[ "BORDER_TILES_BLACKBOARD_ID" ];
			FindRuinCenters( blockedTiles );
			blackboard[ RUIN_CENTERS_BLACKBOARD_ID ] = _ruinCenters;

			// Parallel.ForEach returns only after every centre is processed, so the two calls
			// after it see all recorded roads and nodes.
			Parallel.ForEach( _ruinCenters, CreateRuins );
			PlaceRoads();
			PlaceRuins();
			return WGResult.Success();
		}




		void FindRuinCenters( HashSet< int > regionBorderTiles )
		{
			// Score layout: int.MinValue marks a tile that can't be a centre, and a non-negative
			// value counts buildable tiles nearby. The region-centre exclusion runs first so that
			// EvaluateTileRange skips those tiles.
			var score = new int[ World.SizeIndex ];
			Parallel.ForEach( ManagerBehaviour< RegionManager >.instance.regions, FillForbiddenRegions );
			System.Threading.Tasks.Parallel.ForEach( Partitioner.Create( 0, World.SizeIndex, WORLD_PARALLEL_BATCH_SIZE ), EvaluateTileRange );

			var preferredTiles = new List< int >();
			var otherTiles = new List< int >();
			System.Threading.Tasks.Parallel.ForEach( Partitioner.Create( 0, World.SizeIndex, WORLD_PARALLEL_BATCH_SIZE ), ProcessScoredTiles );

			// Example: 20 regions at a ratio of 0.25 give 5 centres; 2 regions at 0.1 round to 0
			// and are raised to 1.
			int ruinCenterCount = Mathf.RoundToInt( ManagerBehaviour< RegionManager >.instance.regionCount * ruinRegionRatioMap[ ruinRegionRatioIndex ] );
			ruinCenterCount = Mathf.Max( ruinCenterCount, 1 );

			// Sorted ascending because PickBestRuinCenters pops from the end, so the
			// highest-scoring tile is tried first.
			preferredTiles.Sort( ( x, y ) => score[ x ].CompareTo( score[ y ] ) );
			// Returns how many centres it could not find; only that shortfall is taken from
			// otherTiles, with no jitter.
			ruinCenterCount = PickBestRuinCenters( preferredTiles, ruinCenterCount, maxDistanceFromRegionBorder );

			if ( ruinCenterCount > 0 )
			{
				otherTiles.Sort( ( x, y ) => score[ x ].CompareTo( score[ y ] ) );
				PickBestRuinCenters( otherTiles, ruinCenterCount );
			}




			// Squares around different region centres may overlap; concurrent tasks then write the
			// same int.MinValue, so the result does not depend on task order.
			void FillForbiddenRegions( Region region )
			{
				Tile.GetCoordinates( region.center, out var x0, out var y0 );
				int distFromReg = distanceFromRegionCenters;
				for ( int j = -distFromReg; j <= distFromReg; j++ )
				{
					int y = y0 + j;
					for ( int i = -distFromReg; i <= distFromReg; i++ )
					{
						int x = x0 + i;
						if ( !Tile.IsValid( x, y ) )
						{
							continue;
						}
						int tile = Tile.GetIndex( x, y );
						score[ tile ] = int.MinValue;
					}
				}
			}


			void EvaluateTileRange( System.Tuple< int, int > tileRange )
			{
				for ( int i = tileRange.Item1; i < tileRange.Item2; i++ )
				{
					// Tiles already set to int.MinValue keep it; all others start at 0 and receive
					// their real score.
					if ( score[ i ] >= 0 )
					{
						score[ i ] = EvaluateTile( i );
					}
				}
			}


			void ProcessScoredTiles( System.Tuple< int, int > tileRange )
			{
				for ( int i = tileRange.Item1; i < tileRange.Item2; i++ )
				{
					// Tiles scoring int.MinValue are dropped and the rest are split by border
					// membership. Several tasks fill both lists, hence the locks.
					if ( score[ i ] >= 0 )
					{
						if ( preferPlacingRuinsNearRegionBorders && regionBorderTiles.Contains( i ) )
						{
							lock ( preferredTiles )
							{
								preferredTiles.Add( i );
							}
						}
						else
						{
							lock ( otherTiles )
							{
								otherTiles.Add( i );
							}
						}
					}
				}
			}
		}



		/// <summary>
		/// Returns int.MinValue for a tile within distanceFromBlockedTile of any map border, or one
		/// that is itself unbuildable. Otherwise it returns the count of buildable tiles in the
		/// square of side 2d+1 centred on it, the tile included. With d = 5 the window is 11 by 11,
		/// so scores reach at most 121.
		/// </summary>
		int EvaluateTile( int tile )
		{
			Tile.GetCoordinates( tile, out int x0, out int y0 );
			for ( byte dir = 0; dir < 4; dir++ )
			{
				if ( Tile.DistanceToBorder( x0, y0, ( Direction )dir ) < distanceFromBlockedTile )
				{
					return int.MinValue;
				}
			}

			var block = world.block;
			if ( block.IsBlocked( tile, BlockReason.CantBuild ) )
			{
				return int.MinValue;
			}

			int sum = 0;
			int dist = distanceFromBlockedTile;
			for ( int v = -dist; v <= dist; ++v )
			{
				int y = y0 + v;
				for ( int u = -dist; u <= dist; ++u )
				{
					int x = x0 + u;
					int index = Tile.GetIndex( x, y );
					if ( !block.IsBlocked( index, BlockReason.CantBuild ) )
					{
						sum++;
					}
				}
			}
			return sum;
		}




		/// <summary>
		/// Pops candidates from the end of the list until one passes the spacing check, records it
		/// in _ruinCenters after optional jitter, and repeats for each requested centre. Rejected
		/// and used candidates leave the list for good. It stops early when the list runs dry and
		/// returns the number of centres still missing, which is 0 when all were found.
		/// </summary>
		int PickBestRuinCenters( List< int > possibleRuinCenters, int ruinCenterCount, int wiggle = 0 )
		{
			for ( ; ruinCenterCount > 0; ruinCenterCount-- )
			{
				int ruinCenter = -1;
				do
				{
					if ( possibleRuinCenters.Count <= 0 )
					{
						break;
					}
				}
				while ( !PopRuinCenterAndValidate( possibleRuinCenters, out ruinCenter ) );
				// -1 means the list emptied before a valid candidate appeared.
				if ( ruinCenter < 0 )
				{
					break;
				}
				var worldBlock = ManagerBehaviour< World >.instance.block;
				// Each blocked or off-map jittered position shrinks the jitter by one; at wiggle -1 the
				// popped tile is kept as it is.
				while ( wiggle >= 0 )
				{
					Tile.GetCoordinates( ruinCenter, out int x, out int y );
					// The upper bound of Random.Next is exclusive, so the offset spans -wiggle to
					// +wiggle; wiggle 20 allows 41 values per axis. wiggle is not reset per
					// centre, so each shrink also narrows the jitter for later centres in this
					// call. At wiggle 0 the offset is 0 and the popped tile is retested as it
					// stands.
					x += world.deterministicRandom.Next( -1 * wiggle, wiggle + 1 );
					y += world.deterministicRandom.Next( -1 * wiggle, wiggle + 1 );
					int newCenter = Tile.GetIndex( x, y );
					if ( !Tile.IsValid( x, y ) || worldBlock.IsBlocked( newCenter, BlockReason.CantBuild ) )
					{
						wiggle--;
						continue;
					}
					ruinCenter = newCenter;
					break;
				}
				_ruinCenters.Add( ruinCenter );
			}
			return ruinCenterCount;
		}



		/// <summary>
		/// Removes the last, highest-scoring candidate whether or not it passes. On failure it sets
		/// ruinCenter to -1. The caller ensures the list is not empty before calling.
		/// </summary>
		bool PopRuinCenterAndValidate( List< int > possibleRuinCenters, out int ruinCenter )
		{
			int index = possibleRuinCenters.Count - 1;
			ruinCenter = possibleRuinCenters[ index ];
			possibleRuinCenters.RemoveAt( index );
			if ( TooCloseToOtherRuins( ruinCenter ) )
			{
				ruinCenter = -1;
				return false;
			}
			return true;
		}



		bool TooCloseToOtherRuins( int tile )
		{
			// Compares squared distances so no square root is needed; only centres already
			// recorded count.
			int distCheck = distanceFromOtherRuins * distanceFromOtherRuins;
			foreach ( int other in _ruinCenters )
			{
				if ( Tile.DistanceSq( other, tile ) < distCheck )
				{
					return true;
				}
			}
			return false;
		}


		
		/// <summary>
		/// Grows one ruin outward from its centre. Each step sorts the frontier by squared distance
		/// from the centre and tries a block at the nearest tile, so blocks pack around the centre.
		/// It ends when the drawn block count is placed, the frontier empties, or
		/// placementAlgorithmPanic steps are used up. open and closed are local to this call.
		/// </summary>
		void CreateRuins( int center )
		{
			int blockCount = blockNumberMap[ blockNumberIndex ].RandomInRange( true );
			Tile.GetCoordinates( center, out int centerX, out int centerY );
			var open = new List< int > { center };
			var closed = new HashSet< int >();
			int panic = placementAlgorithmPanic;
			while ( open.Count > 0 && panic-- > 0 )
			{
				open.Sort
				(
					( int lhs, int rhs ) =>
					{
						Tile.GetCoordinates( lhs, out int lx, out int ly );
						int lx_dist = lx - centerX;
						int ly_dist = ly - centerY;
						int lhs_dist = lx_dist * lx_dist + ly_dist * ly_dist;
						Tile.GetCoordinates( rhs, out int rx, out int ry );
						int rx_dist = rx - centerX;
						int ry_dist = ry - centerY;
						int rhs_dist = rx_dist * rx_dist + ry_dist * ry_dist;
						return lhs_dist.CompareTo( rhs_dist );
					}
				);
				if ( TryPlaceBlock( open, closed ) )
				{
					blockCount--;
					if ( blockCount <= 0 )
					{
						break;
					}
				}
			}
		}



		/// <summary>
		/// Takes the nearest frontier tile and tries every position of a randomly sized block that
		/// still covers it, claiming the first that validates. On success, the tiles just outside
		/// the block's ring join the frontier. On failure, only the four neighbours of the tried
		/// tile do, so the search still spreads.
		/// </summary>
		bool TryPlaceBlock( List< int > open, HashSet< int > closed )
		{
			int center = open[ 0 ];
			open.RemoveAt( 0 );
			Tile.GetCoordinates( center, out int x0, out int y0 );

			int width = 0, height = 0, area = 0;
			// Example with extents 2 to 3 and minBlockArea 6: 2 by 2 (area 4) is redrawn, while 2
			// by 3, 3 by 2 and 3 by 3 are kept.
			while ( area < minBlockArea )
			{
				lock ( _random )
				{
					width = _random.Next( blockExtents.min, blockExtents.max + 1 );
					height = _random.Next( blockExtents.min, blockExtents.max + 1 );
				}
				area = width * height;
			}

			var path = ListPool< int >.Get();
			for ( int j = 0; j < width; j++ )
			{
				for ( int i = 0; i < height; i++ )
				{
					// minX..maxX spans width + 2 columns: the interior plus one road column on
					// each side. As j runs from 0 to width-1, the interior slides so the seed
					// column x0 takes each interior position; i does the same for rows. Example:
					// x0 = 10, width 3, j = 0 gives minX 9, maxX 13 and an interior of 10 to 12.
					int minX = x0 - 1 - j;
					int maxX = minX + width + 1;
					int minY = y0 - 1 - i;
					int maxY = minY + height + 1;

					path.Clear();
					// The path is the closed ring along the rectangle's edge, corners included,
					// and becomes the block's road.
					PathHelper.MakePath( minX, minY, maxX, maxY, path, PathHelper.MakePathOptions.INCLUDE_CORNERS );

					// Validation and the claim below run under one lock, so no other ruin can take
					// these tiles in between.
					lock ( _occupiedTiles )
					{
						if ( !_ruinRealityLayer.ValidatePathPlacement( path, out string _ ) )
						{
							continue;
						}
						// Checks the ring and the interior alike; because only interiors are
						// marked occupied, a ring may run over an earlier block's ring.
						if ( !ValidateBlock( minX, maxX, minY, maxY, _occupiedTiles ) )
						{
							continue;
						}

						lock ( _pathsToPlace )
						{
							// Copied because path is returned to the pool.
							_pathsToPlace.Add( new List< int >( path ) );
						}

						// Edges
						for ( int y = minY + 1; y < maxY; y++ )
						{
							// Tiles just outside the ring on all four sides become frontier
							// candidates. closed drops the repeats, including the top and bottom
							// tiles that are pushed again for every row.
							PushPossibleBlockTile( Tile.GetIndex( minX - 1, y ), open, closed );
							PushPossibleBlockTile( Tile.GetIndex( maxX + 1, y ), open, closed );

							for ( int x = minX + 1; x < maxX; x++ )
							{
								PushPossibleBlockTile( Tile.GetIndex( x, minY - 1 ), open, closed );
								PushPossibleBlockTile( Tile.GetIndex( x, maxY + 1 ), open, closed );

								int index = Tile.GetIndex( x, y );
								// Interior tiles leave the frontier so no later block is seeded
								// inside this one.
								open.Remove( index );
								_occupiedTiles.Add( index );

								// Only interior tiles touching the ring can hold nodes: in a 3 by
								// 3 block that is the outer 8 and never the middle, and in a 2 by
								// 3 block it is all 6.
								bool hasNode = x == minX + 1 || x == maxX - 1 || y == minY + 1 || y == maxY - 1;
								if ( hasNode )
								{
									lock ( _random )
									{
										hasNode = _random.NextDouble() < ruinDensity;
									}
								}

								if ( hasNode )
								{
									lock ( _nodesToPlace )
									{
										_nodesToPlace.Add( index );
									}
								}
							}
						}

						ListPool< int >.Return( path );

						return true;
					}
				}
			}
			ListPool< int >.Return( path );

			// couldn't place block
			for ( int i = 0; i < 4; i++ )
			{
				PushPossibleBlockTile( center + Tile.dir4[ i ], open, closed );
			}
			return false;
		}



		/// <summary>
		/// Bounds are inclusive, so ring tiles are checked along with the interior. Every tile must
		/// be buildable and not yet claimed by a block.
		/// </summary>
		bool ValidateBlock( int minX, int maxX, int minY, int maxY, HashSet< int > occupiedTiles )
		{
			for ( int y = minY; y <= maxY; y++ )
			{
				for ( int x = minX; x <= maxX; x++ )
				{
					int tile = Tile.GetIndex( x, y );
					if ( world.block.IsBlocked( tile, BlockReason.CantBuild ) || occupiedTiles.Contains( tile ) )
					{
						return false;
					}
				}
			}
			return true;
		}


		void PushPossibleBlockTile( int tile, List< int > open, HashSet< int > closed )
		{
			// closed keeps a tile from entering open more than once per ruin, even after it has
			// been removed from open.
			if ( closed.Add( tile ) )
			{
				open.Add( tile );
			}
		}



		/// <summary>
		/// Places every recorded ring, then removes a random share of the distinct road tiles to
		/// thin the network. Example: 200 distinct tiles at roadDensity 0.7 give round(60) = 60
		/// removals. A tile refused by CanRemoveRoad leaves the pool without counting, so fewer
		/// removals happen if the pool runs out first.
		/// </summary>
		void PlaceRoads()
		{
			var occupiedTiles = new HashSet< int >();
			foreach ( var path in _pathsToPlace )
			{
				_ruinRealityLayer.PlacePath( path, State.instance, null, ConnectivityNetworkLayer.PlaceOptions.NONE );
				foreach ( int tile in path )
				{
					occupiedTiles.Add( tile );
				}
			}

			var availableToRemove = occupiedTiles.ToList();
			int toRemoveCount = Mathf.RoundToInt( occupiedTiles.Count * ( 1f - roadDensity ) );
			for ( int i = 0; i < toRemoveCount; )
			{
				int tileToRemove = availableToRemove.RandomItemAndRemove( true );
				if ( CanRemoveRoad( tileToRemove ) )
				{
					_ruinRealityLayer.Remove( tileToRemove, true );
					i++;
				}
				if ( availableToRemove.Count == 0 )
				{
					break;
				}
			}
		}

		

		/// <summary>
		/// Refuses removal when any 4-neighbour connected to this tile reports a connected-tile
		/// count of exactly 1.
		/// </summary>
		bool CanRemoveRoad( int tile )
		{
			Tile.GetCoordinates( tile, out int x0, out int y0 );
			for ( int i = 0; i < 4; i++ )
			{
				int tileN = tile + Tile.dir4[ i ];
				Tile.GetCoordinates( tileN, out int xN, out int yN );
				if (_ruinRealityLayer.IsConnected( x0, y0, xN, yN ) && _ruinRealityLayer.CountConnectedTiles( xN, yN ) == 1)
				{
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// Runs on one thread after the parallel stage, so _random is used without a lock here.
		/// Each node is rotated by 0, 90, 180 or 270 degrees about the vertical axis.
		/// </summary>
		void PlaceRuins()
		{
			foreach ( int index in _nodesToPlace )
			{
				var resourceNode = ResourceNode.Create( node, index );
				resourceNode.visuals.SetRotationEuler( Vector3.up * 90 * _random.Next( 4 ) );
			}
		}

	}
}
