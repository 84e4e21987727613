/*
 * Shared base for the new-game screens. It holds the options UI and the list of option assets, and
 * turns their values into a world-generation specification, a seed and a debug log dump.
 * BuildWGUserSpecification registers overrides only for world-generation operations whose options
 * are present. Each override is a closure that reads its option value when the override runs, not
 * when it is registered.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
	public class NewGameScreenViewModel : MonoBehaviour
	{
		[SerializeField]
		private bool _dumpOptionValuesToLog = true;
		
		[SerializeField]
		[NonLocalizedField]
		protected ConfigurableOptionsUI _optionsUi;

		[SerializeField]
		protected NewGameOptionList _options;

		/// <summary>
		/// Created once per screen; the subclass uses it to test-load heightmap files.
		/// </summary>
		protected readonly TextureMapImporter textureMapImporter = new TextureMapImporter();

		protected void DumpSelectedOptionsToLog()
		{
			if( !_dumpOptionValuesToLog )
			{
				return;
			}
			
			var sb = new System.Text.StringBuilder();
			// All values go into one log message framed by begin and end lines that name the
			// options UI's game mode, with one "id : value" line per option.
			sb.AppendLine( "----------- Begin " + _optionsUi.gameMode.name + " New Game Options ----------" );
			
			foreach( var option in _optionsUi.GetOptions() )
			{
				var value = _optionsUi.GetOptionDebugValue( option.id );
				sb.AppendLine( option.id + " : " + value );
			}
			
			sb.AppendLine( "----------- End " + _optionsUi.gameMode.name + " New Game Options ----------" );
			
			Debug.Log( sb.ToString() );
		}

		protected WGUserSpecification BuildWGUserSpecification( WGComposition composition )
		{
			WGUserSpecification specification = new WGUserSpecification( composition );

			if( _optionsUi.HasOption( _options.lakes.id ) )
			{
				specification.RegisterOverride<BaseLandWGOperation>( operation =>
				{
					float lakes = _optionsUi.GetOptionValue<float>( _options.lakes.id );
					
					// Negative values count as 0, and exactly 0 sets the lakes threshold to 1
					// instead of scaling; a value of 2, for example, doubles the operation's lake
					// frequency.
					lakes = Mathf.Max( lakes, 0 );

					if( Mathf.Approximately( lakes, 0 ) )
					{
						operation.lakesFeature.threshold = 1;
					}
					else
					{
						operation.lakesFeature.frequency *= lakes;
					}
				} );
			}
			
			if( _optionsUi.HasOption( _options.smoothing.id ) )
			{
				specification.RegisterOverride<SmoothWGOperation>( operation =>
				{
					operation.passes = _optionsUi.GetOptionValue<int>( _options.smoothing.id );
				} );
			}

			// These presence flags are taken now and captured by the closure, so each coast
			// setting is only touched when its own option exists.
			var hasCoastalAmount = _optionsUi.HasOption( _options.coastAmount.id );
			var hasCoastalRoughness = _optionsUi.HasOption( _options.coastalRoughness.id );

			if( hasCoastalAmount || hasCoastalRoughness )
			{
				specification.RegisterOverride<CoastlinesWGOperation>( operation =>
				{
					if( hasCoastalAmount )
					{
						var coastAmt = _optionsUi.GetOptionValue<int>( _options.coastAmount.id );
						// With the assistant on, coast amounts above 3 are capped at 3 before the
						// cast to CoastAmount; for example, 5 becomes 3.
						if( coastAmt > 3 && _optionsUi.HasOption( _options.assistant.id ) 
							&& _optionsUi.GetOptionValue<bool>( _options.assistant.id ) )
						{
							coastAmt = 3;
						}
						operation.coastAmount = (CoastlinesWGOperation.CoastAmount)coastAmt;
					}

					if( hasCoastalRoughness )
					{
						operation.coastRoughness = _optionsUi.GetOptionValue<float>( _options.coastalRoughness.id );
					}
				} );
			}

			if( _optionsUi.HasOption( _options.terrainFlatness.id ) )
			{
				specification.RegisterOverride<BaseLandWGOperation>(operation =>
				{
					var amt = _optionsUi.GetOptionValue<float>( _options.terrainFlatness.id );
					// Hill and mountain amplitudes are both multiplied by the same factor, so 0.5
					// halves each.
					operation.hillsFeature.amplitude *= amt;
					operation.mountainsFeature.amplitude *= amt;
				} );
			}

			if( _optionsUi.HasOption( _options.riverFrequency.id ) )
			{
				specification.RegisterOverride<RiverWGOperation>( operation =>
				{
					// Straightness is the inverse of the option; for example, 0.25 gives 0.75.
					operation.straightness = 1f - _optionsUi.GetOptionValue<float>( _options.riverFrequency.id );
				} );
			}
		
			// heightmap operation
			if( _optionsUi.HasOption( _options.heightmap.id ) )
			{
				specification.RegisterOverride<ImportHeightmapWGOperation>(operation =>
				{
					var heightmap_data = _optionsUi.GetOptionValue<HeightmapOptionData>(
						_options.heightmap.id );
					operation.textureName = heightmap_data.heightmap;
					operation.waterLevel = heightmap_data.waterLevel;
				} );
			}
			
			// resources operation
			if( _optionsUi.HasOption( _options.heightmap.id ) )
			{
				specification.RegisterOverride<ImportResourcesWGOperation>(operation =>
				{
					var heightmap_data = _optionsUi.GetOptionValue<HeightmapOptionData>(
						_options.heightmap.id );
					
					// The resources texture is named after the heightmap plus the _Resources
					// suffix, and the regions override below uses the same name.
					operation.TextureName = heightmap_data.heightmap + "_Resources";
				} );
			}
			
			// regions operation
			if( _optionsUi.HasOption( _options.heightmap.id ) )
			{
				specification.RegisterOverride<RegionsWGOperation>(operation =>
				{
					var heightmap_data = _optionsUi.GetOptionValue<HeightmapOptionData>(
						_options.heightmap.id );
					
					operation.TextureName = heightmap_data.heightmap + "_Resources";
				} );
			}

			// resource amounts can optionally influence other attributes
			if( _optionsUi.HasOption( _options.resourceAmounts.id ) )
			{
				specification.RegisterOverride<ResourcesWGOperation>(operation =>
				{
					operation.amountIndex = _optionsUi.GetOptionValue<int>( _options.resourceAmounts.id );
				} );
			}
			
			// Registered in every case. Each ruin setting changes only when its own option exists,
			// reusing the resource amount and frequency indices.
			specification.RegisterOverride<RuinsWGOperation>( operation =>
			{
				if( _optionsUi.HasOption( _options.resourceAmounts.id ) )
				{
					operation.ruinRegionRatioIndex = _optionsUi.GetOptionValue<int>( _options.resourceAmounts.id );
				}

				if( _optionsUi.HasOption( _options.resourceFrequency.id ) )
				{
					operation.blockNumberIndex = _optionsUi.GetOptionValue<int>( _options.resourceFrequency.id );
				}
			} );

			return specification;
		}

		protected int GetSeed()
		{
			// A numeric text seed is used as given, and any other text becomes the absolute value
			// of its string hash. Without a seed option, the tick count is used.
			if( _optionsUi.TryGetOptionValue<string>( _options.seed.id, out var seed_specification ) )
			{
				// extrapolate numeric seed from a text seed
				if( !int.TryParse( seed_specification, out var seed ) )
				{
					return Mathf.Abs( seed_specification.GetHashCode() );
				}

				return seed;
			}
			else    // if no text seed, use a random number
			{
				return Mathf.Abs( Environment.TickCount );
			}
		}
	}
}
