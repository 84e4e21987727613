/*
 * Runs the final new-game screen. Play validates the chosen heightmap and turns the options UI's
 * selections into world parameters, difficulty parameters and a world-generation specification. It
 * then hands them to the main menu to prepare and start the game. The builders and Validate read
 * values from the inherited _optionsUi by the ids held in _options, and gameMode decides which
 * career-only features, AI players, loan and infinite money apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
	public class DifficultyScreenViewModel : NewGameScreenViewModel
	{
		/// <summary>
		/// Inside this class GameMode means this nested enum, not the GameMode asset class of the
		/// same namespace. It goes to analytics and picks the per-mode settings in both builders.
		/// </summary>
		public enum GameMode
		{
			CAREER			= 0,
			FREEPLAY		= 1,
			SCENARIO		= 2,
			SCENARIO_CREATE	= 3
		}
		
		public GeneralLocalizations localizations;
		public EasyDialog dialog;
		public GameMode gameMode;			
		
		public void Play()
		{
			string error;
			// Validation comes first, so a failed check starts nothing and only shows the
			// localized dialog with the error text.
			if( ! Validate(out error ) )
			{
				Debug.LogError("Could not start game because: " + error );
				dialog.Open(localizations.ui.couldNotStartGame, error, localizations.ui.ok );
				return;
			}
			// Called before the builders below, which read their option values back from
			// _optionsUi.
			_optionsUi.SyncUIToLogic();
			var world_parameters = BuildWorldParameters();
			var difficulty_parameters = BuildDifficultyParameters();
			
			Debug.Log("DifficultyScreen Play currentModule.id " + CachedManagerBehaviour<GameModuleRepository>.instance.currentModule.id);
			
			//override the campaign for assisted start
			if( world_parameters.assistant )
			{
				// A module without an assistant campaign is only logged; the game still starts
				// with the campaign left null.
				world_parameters.campaign = CachedManagerBehaviour<GameModuleRepository>.instance
					.currentModule.assistantCampaign;
				if( world_parameters.campaign == null )
				{
					Debug.LogError("Module doesn't have assistant campaign: " + CachedManagerBehaviour<GameModuleRepository>.instance.currentModule );
				}
				else
				{
					Debug.Log("Assistant activated: " + world_parameters.campaign);
				}
			}
			else
			{
				world_parameters.campaign = null;
			}
			
			// Unity's object truth test, so analytics is skipped when no AnalyticsManager instance
			// exists.
			if( CachedManagerBehaviour<AnalyticsManager>.instance )
			{
				CachedManagerBehaviour<AnalyticsManager>.instance
					.StartingNewGame( gameMode, _optionsUi.currentPreset, world_parameters.size, world_parameters.regionSize );
			}
			
			List<KeyValuePair<string, int>> user_decisions = new List<KeyValuePair<string, int>>();
			user_decisions.AddRange( _optionsUi.GetOptionSelections() );
			var wg_spec = BuildWGUserSpecification( world_parameters.composition );
			
			DumpSelectedOptionsToLog();
			// PrepareGame receives every built input before StartGame is called.
			CachedManagerBehaviour<MainMenu>.instance.PrepareGame(CachedManagerBehaviour<GameModuleRepository>.instance.currentModule,
				world_parameters, difficulty_parameters,
				wg_spec, user_decisions);
			CachedManagerBehaviour<MainMenu>.instance.StartGame();
		}

		WorldParameters BuildWorldParameters()
		{
			int size = _optionsUi.GetOptionValue<int>(_options.mapSize.id);

			// read options
			Debug.Log("Building world parameters for game mode: " + gameMode );
			
			bool bAssistant;
			// Only career turns on regions, end game, tech tree and achievements and gets AI
			// opponents, whose count the AI-number option derives from the map size; other modes
			// get 0 AIs. assistant is true only when the option exists and is set, and regionSize
			// is fixed at 1.
			return new WorldParameters()
			{
				composition			= CachedManagerBehaviour<GameModuleRepository>.instance
					.currentModule.standardComposition,
				enableStaticBatching= _optionsUi.GetOptionValue<bool>( _options.staticBatching.id ),
				lane				= _optionsUi.GetOptionValue<DriveLaneSide>( _options.roadOrientation.id ),
				regionSize			= 1.0f,
				seed				= GetSeed(),
				size				= size,
				aiCount				= gameMode == GameMode.CAREER ? 
					_optionsUi.GetOptionValue<AINumberGenerator>( _options.aiNumber.id ).GetAICount( size ) :
					0 ,
				assistant			= _optionsUi.TryGetOptionValue<bool>( _options.assistant.id, out bAssistant ) && bAssistant ,
				settlementNames		= _optionsUi.GetOptionValue<SettlementNameList>( _options.settlementNames.id ),
				aiNames				= _optionsUi.GetOptionValue<AiPlayerNameList>( _options.aiNames.id ),
				regions				= gameMode == GameMode.CAREER,
				endGame				= gameMode == GameMode.CAREER,
				techTree			= gameMode == GameMode.CAREER,
				enableAchievements	= gameMode == GameMode.CAREER,
				riverCount			= _optionsUi.GetOptionValue<int>(_options.rivers.id)
			};
		}

		DifficultyParameters BuildDifficultyParameters()
		{
			var event_difficulty_level = _optionsUi
				.GetOptionValue<WorldEventDifficultyValue>( _options.eventDifficulty.id );

			// The first pollution intensity option whose asset name is found in GameData supplies
			// the option id; its falloff is used as is and its intensity is scaled below.
			PollutionIntensity pollution_intensity = _optionsUi
				.GetOptionValue<PollutionIntensity>( _options.pollutionIntensities
					.FirstOrDefault( o => GameData.instance.TryGetAsset<NewGameOption>( o.name, out var option ) )?
					.id ?? "" );

			// pollutionIntensity multiplies the chosen intensity by the map-size pollution value
			// at the map size option's selected index; for example, intensity 2 with a value of
			// 0.5 gives 1. Only career gets a starting loan, free play and scenario creation get
			// infinite money, and help buttons and spawn help are always on.
			return new DifficultyParameters()
			{
				presetIndex = _optionsUi.currentPreset,
				
				dispatch = _optionsUi.GetOptionValue<float>( _options.dispatch.id ),
				
				// random events
				eventChanceModifier = event_difficulty_level.chanceModifier,
				eventDifficulty = event_difficulty_level.effect,
				
				infiniteResources	= _optionsUi.GetOptionValue<bool>( _options.infiniteResources.id ),

				loan				= gameMode == GameMode.CAREER ? 
					_optionsUi.GetOptionValue<float>( _options.startingLoan.id ) : 
					0,
				
				pollutionFalloff	= pollution_intensity.falloff,
				pollutionIntensity	= pollution_intensity.intensity * 
					_optionsUi.GetOptionValue<float>( _options.mapSizePollutionIntensity.id,
						_optionsUi.ReadOptionIndex( _options.mapSize.id ), 
						0 ),
				
				prices				= _optionsUi.GetOptionValue<float>( _options.prices.id ),
				resourceDifficultyIndex = _optionsUi.GetOptionValue<int>( _options.resourceFrequency.id ),
				scoreModifier		= _optionsUi.ComputeScoreModifier(),
				showHelpButtons		= true,
				spawnHelp			= true,
				terraforming		= _optionsUi.GetOptionValue<bool>( _options.terraforming.id ),
				traffic				= _optionsUi.GetOptionValue<bool>( _options.traffic.id ),
				upkeep				= _optionsUi.GetOptionValue<float>( _options.upkeep.id ),
				
				easyChains			= _optionsUi.GetOptionValue<bool>( _options.easyChains.id ),
				
				infiniteMoney	= gameMode == GameMode.FREEPLAY || 
					gameMode == GameMode.SCENARIO_CREATE
			};
		}

		bool Validate(out string error)
		{
			// check heightmap file is valid
			var heightmap_data = _optionsUi.GetOptionValue<HeightmapOptionData>(
				_options.heightmap.id );
			// An empty heightmap name skips the check, so a game without a heightmap passes
			// validation.
			if( !String.IsNullOrEmpty( heightmap_data.heightmap ) )
			{
				// Loading the file is the whole check: if the texture fails to load, the Unity
				// null test fails and the localized invalid-heightmap text becomes the error.
				Texture2D t = textureMapImporter.LoadTexture( heightmap_data.heightmap );
				
				if( !t )
				{
					error = localizations.ui.invalidHeightmap;
					return false;
				}
				
				// The test texture is destroyed at once because only its successful load matters
				// here.
				UnityEngine.Object.DestroyImmediate( t );
			}
			//clear error if all checks pass
			error = string.Empty;
			return true;
		}
	}
}
