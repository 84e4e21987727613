/*
 * Paints wet biomes onto land by growing random patches where a noise-based wetness value suits
 * each biome. For each definition in list order, Execute picks random seed tiles and spreads a
 * patch from each. GetDesirability, which peaks at idealWetness, both gates the seeds and thins a
 * patch beyond its minimum size. This continues until the biome's share of the map is painted or a
 * panic limit is hit. Later definitions can overwrite tiles painted by earlier ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu( menuName = "Rise of Industry/WG/Operations/Wet Biomes" )]
	public class WetBiomesWGOperation : WGOperation
	{
		const float MAX_WETNESS = 15f;

		[Serializable]
		public struct BiomeDefinition
		{
			public Biome biome;
			[Range(0f, 1f)]
			public float frequency;
			[Range(0, 15)]
			public int minWetness;
			[Range(0, 15)]
			public int maxWetness;
			[Range(0, 15)]
			public int idealWetness;
			public int minTilesPerPatch;
			public int maxTilesPerPatch;
		}

		public List< BiomeDefinition > biomes;

		public int wetnessNoiseOctaves = 1;
		public float wetnessNoiseFrequency = 1;
		public float wetnessNoisePersistence = 0.5f;
		public float wetnessNoiseLacunarity = 2;

		public int biomesGenerationPanic = 1000;

		SimplexHeightMap _simplex;
		int _simplexOffset;


		public override void Initialize( World world )
		{
			base.Initialize( world );
			_simplex = new SimplexHeightMap();
			// Shifting the sample position by this random offset gives each seed its own wetness
			// field.
			_simplexOffset = this.world.deterministicRandom.Next( 0x200000 );
		}



		public override WGResult Execute( WGBlackboard blackboard )
		{
			var random = world.deterministicRandom;
			foreach ( var biome in biomes )
			{
				// Example: frequency 0.05 targets 5% of all tiles. Only tiles actually changed to
				// this biome count toward it.
				int tilesToAssign = ( int )( World.SizeIndex * biome.frequency );
				int assignedTiles = 0;
				int panic = 0;
				int misses = 0;
				while ( assignedTiles < tilesToAssign )
				{
					int tile = random.Next( World.SizeIndex );
					if ( !Mathf.Approximately( GetDesirability( tile, biome ), 0f ) )
					{
						int biomeTiles = 0;

						// Spread
						var open = new List< int >{ tile };
						var closed = new HashSet< int >();
						int panic2 = 0;
						// A patch stops at maxTilesPerPatch painted tiles or after five times that
						// many pops, because popped tiles may be invalid, already seen or
						// unsuitable.
						while ( open.Count > 0 && biomeTiles < biome.maxTilesPerPatch && panic2++ < biome.maxTilesPerPatch * 5 )
						{
							int current = open.RandomItemAndRemove( true );
							// Neighbours of the first and last rows lie off the map.
							if ( !Tile.IsValid( current ) || !closed.Add( current ) )
							{
								continue;
							}

							float desirability = GetDesirability( current, biome );
							// Once a patch has more than minTilesPerPatch tiles, each further tile
							// is accepted with probability equal to its desirability, so patch
							// edges thin out.
							if (Mathf.Approximately(desirability, 0f) || ((biomeTiles > biome.minTilesPerPatch) && random.NextDouble() > desirability))
							{
								continue;
							}
							// A desirable tile that is water, shore or already this biome is not
							// painted, but its neighbours still join the open list, so a patch can
							// spread across it.
							if ( CanPlaceBiome( current, biome ) && world.biomes.biomes[ current ] != biome.biome )
							{
								world.biomes.biomes[ current ] = biome.biome;
								biomeTiles++;
							}
							for ( int i = 0; i < 4; i++ )
							{
								open.Add( current + Tile.dir4[ i ] );
							}
						}

						assignedTiles += biomeTiles;
						if ( ++panic >= biomesGenerationPanic )
						{
							break;
						}
					}
					// Before any suitable tile is found, unsuitable ones count too, so a biome
					// whose wetness range matches no tile ends as well.
					else if ( panic == 0 && ++misses >= biomesGenerationPanic )
					{
						break;
					}
				}
			}
			return WGResult.Success();
		}



		bool CanPlaceBiome( int tile, BiomeDefinition specs )
		{
			return !world.block.IsBlocked( tile, BlockReason.Water ) && world.biomes.biomes[ tile ] != Biome.SHORE;
		}



		/// <summary>
		/// Example: min 2, ideal 6 and max 10 give 1 at wetness 6, 0.6 at 4, 0.2 at 2 and 10, and 0
		/// outside 2 to 10. The +1 keeps the range ends above zero.
		/// </summary>
		protected float GetDesirability( int tile, BiomeDefinition biome )
		{
			byte wetness = GetWetness( tile );
			if (wetness < biome.minWetness || wetness > biome.maxWetness)
			{
				return 0;
			}
			if (wetness < biome.idealWetness)
			{
				return 1f - ( float )(biome.idealWetness - wetness) / (biome.idealWetness - biome.minWetness + 1);
			}
			return 1f - ( float )(wetness - biome.idealWetness) / (biome.maxWetness - biome.idealWetness + 1);
		}


		protected byte GetWetness( int tile )
		{
			// Samples noise at the shifted tile index and scales it by MAX_WETNESS to match the 0
			// to 15 scale of the wetness fields.
			return ( byte )Mathf.RoundToInt( _simplex.Get( tile + _simplexOffset, wetnessNoiseFrequency, wetnessNoiseOctaves, wetnessNoiseLacunarity, wetnessNoisePersistence ) * MAX_WETNESS );
		}
	}
}
