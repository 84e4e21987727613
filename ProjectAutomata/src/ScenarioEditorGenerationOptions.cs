/*
 * Backs the scenario editor's new-game screen: it checks the chosen options, builds a new
 * ScenarioDefinition from them and starts world generation with the scenario editor enabled.
 * StartGeneration drives the flow. It syncs the options UI and runs ValidateStartGeneration, and
 * on failure shows a warning dialog with the localized reason. On success,
 * BuildNewScenarioDefinition combines the scenario, objective, world and difficulty builders, and
 * the result is staged as the world source before the main menu starts the game. Every value is
 * read through _optionsUi by option id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[LocalizedType]
	public class ScenarioEditorGenerationOptions : NewGameScreenViewModel
	{
		/// <summary>
		/// Dialog texts, one for each failure ValidateStartGeneration can report.
		/// </summary>
		[Serializable]
		[LocalizedType]
		public class Localizations
		{
			[TextArea]
			public string noObjectiveSelectedWarning;
			[TextArea]
			public string emptyName;
			[TextArea]
			public string emptyId;
			[TextArea]
			public string duplicateId;
			[TextArea]
			public string duplicateIdFile;
			[TextArea]
			public string noMandatoryObjectives;
			[TextArea]
			public string invalidHeightmap;
		}

		public NewGameOptionTag							terrainTag;
		public ScenarioExporter							scenarioExporter;

		[GameDataObjectProperty( typeof( ScenarioProductObjective ) )]
		public ScenarioProductObjective					productObjectivePrefab;
		[GameDataObjectProperty( typeof( ScenarioTimeConstraint ) )]
		public ScenarioTimeConstraint					timeConstraintPrefab;
		[GameDataObjectProperty( typeof( ScenarioProfitObjective ) )]
		public ScenarioProfitObjective					moneyObjectivePrefab;
		
		public EasyDialog								easyDialog;
		public Localizations							localizations;
		public GeneralLocalizations      generalLocalizations;
		

		/////////////////////////////////////////////////////////////////////////////

		
		public bool									canOpenHeightmapsFolder
		{
			// True only while the options UI shows the tab tagged terrainTag.
			get { return _optionsUi.currentTag == terrainTag; }
		}

		public void									OpenHeightmapsFolder()
		{
			// Passes the heightmaps folder path to Application.OpenURL so the platform opens that
			// location.
			Application.OpenURL(TextureMapImporter.heightmapsPath);
		}

		/////////////////////////////////////////////////////////////////////////////

		public void StartGeneration()
		{
			// Pushes the UI state into the option logic first, so validation and the builders read
			// current values.
			this._optionsUi.SyncUIToLogic();

			string						invalidValidationMessage;

			if( !ValidateStartGeneration( out invalidValidationMessage ) )
			{
				// Only the first failing check's message is shown, and nothing is staged or
				// started.
				this.easyDialog.Open( this.generalLocalizations.ui.warning, invalidValidationMessage, this.generalLocalizations.ui.ok, this.generalLocalizations.ui.cancel );
			}
			else
			{
				var					definition = BuildNewScenarioDefinition();

				// The definition's module, world and difficulty parameters drive generation; the
				// definition itself is passed too, and scenarioEditorEnabled is set to true.
				var					nextSource = new WorldStartupParameters.WorldSourceGenerate(
																									definition.gameModule,
																									definition.worldParameters,
																									definition.difficultyParameters,
																									BuildWGUserSpecification( definition.gameModule.standardComposition ),
																									BuildOptionSelections(),
																									definition,
																									scenarioEditorEnabled: true );
				
				DumpSelectedOptionsToLog();
				
				WorldStartupParameters.Stage( nextSource );
				CachedManagerBehaviour<MainMenu>.instance.StartGame();
			}
		}

		/// <summary>
		/// Runs the checks in a fixed order and returns at the first failure, setting message to
		/// its localized text; on success, message is null. For example, a duplicate id with no
		/// objectives selected reports duplicateId, not the objectives warning.
		/// </summary>
		private bool ValidateStartGeneration(out string message)
		{
			string id = this._optionsUi.GetOptionValue<string>(this._options.scenarioId.id);
			string name = this._optionsUi.GetOptionValue<string>(this._options.scenarioName.id);

			// Rejects an id already used by any loaded ScenarioDefinition asset.
			if (GameData.instance.GetAssets<ScenarioDefinition>().Any(s => s.id == id))
			{
				message = this.localizations.duplicateId;
				return false;
			}

			// Also rejects an id that the exporter finds among existing scenario files.
			if (this.scenarioExporter.CheckDuplicateScenarioFiles(id))
			{
				message = this.localizations.duplicateIdFile;
				return false;
			}
			
			// Flattens the selected entries of every objective category into one list.
			List<ScenarioObjectivesListViewUI.ObjectiveEntry> selectedEntries = this._optionsUi.GetOptionValue<ScenarioOptionObjectivesData>(this._options.objectives.id).categories.SelectMany(c => c.objectiveEntries.Where(e => e.selected)).ToList();

			if (selectedEntries.Count <= 0)
			{
				message = this.localizations.noObjectiveSelectedWarning;
				return false;
			}

			// At least one selected objective must be mandatory. All would be true on an empty
			// list, but that case is already caught above.
			if (selectedEntries.All(o => o.optional))
			{
				message = this.localizations.noMandatoryObjectives;
				return false;
			}

			// Whitespace-only names and ids count as empty. Trim is called without a null check,
			// so these option values are expected to be strings.
			if (string.IsNullOrEmpty(name.Trim()))
			{
				message = this.localizations.emptyName;
				return false;
			}

			if (string.IsNullOrEmpty(id.Trim()))
			{
				message = this.localizations.emptyId;
				return false;
			}

			var heightmapData = this._optionsUi.GetOptionValue<HeightmapOptionData>(this._options.heightmap.id);
			// An empty heightmap path skips this check. A named file must load as a texture, which
			// is used only for this test and then destroyed at once.
			if (!string.IsNullOrEmpty(heightmapData.heightmap))
			{
				Texture2D tex = this.textureMapImporter.LoadTexture(heightmapData.heightmap);
				
				if (!tex)
				{
					message = this.localizations.invalidHeightmap;
					return false;
				}
				
				UnityEngine.Object.DestroyImmediate(tex);
			}
			
			message = null;
			return true;
		}

		ScenarioDefinition BuildNewScenarioDefinition()
		{
			// Selected entries from all categories, in category order. The same array feeds the
			// objectives, objective data and time constraints, so entries at the same index belong
			// together.
			ScenarioObjectivesListViewUI.ObjectiveEntry[] selectedProductObjectives = this._optionsUi.GetOptionValue<ScenarioOptionObjectivesData>(this._options.objectives.id).categories.SelectMany(p => p.objectiveEntries).Where(e => e.selected).ToArray();
			
			this._optionsUi.SyncUIToLogic();
			
			
			
			ScenarioParameters scenarioParameters = BuildScenarioParameters( selectedProductObjectives );
			ScenarioData scenarioData = BuildScenarioData( selectedProductObjectives );
			WorldParameters worldParameters = BuildWorldParameters();
			DifficultyParameters difficultyParameters = BuildDifficultyParameters();

			// Created in memory with CreateInstance rather than loaded from assets.
			ScenarioDefinition       scenario = ScriptableObject.CreateInstance<ScenarioDefinition>();
			scenario.gameModule            = CachedManagerBehaviour<GameModuleRepository>.instance.currentModule;
			scenario.worldParameters       = worldParameters;
			scenario.difficultyParameters  = difficultyParameters;
			scenario.scenarioParameters    = scenarioParameters;
			// The id is trimmed, so " farm " is stored as "farm", and the same value becomes the
			// definition's name.
			scenario.id                    = this._optionsUi.GetOptionValue<string>(this._options.scenarioId.id).Trim();
			scenario.name                  = scenario.id;
			scenario.scenarioData          = scenarioData;
			scenario.optionSelections      = BuildOptionSelections();
			return scenario;
		}



		/// <summary>
		/// Builds one objective datum and one time constraint for each selected entry, at matching
		/// indices.
		/// </summary>
		ScenarioData			BuildScenarioData( ScenarioObjectivesListViewUI.ObjectiveEntry[] selectedProductObjectives )
		{
			return( new ScenarioData()
			{
				objectivesData = selectedProductObjectives.Select<ScenarioObjectivesListViewUI.ObjectiveEntry, IScenarioObjectiveData>
				(
					e =>
					{
						// Optional objectives get Optional logic and mandatory ones Normal.
						var			boolLogicType = e.optional
														? ScenarioObjectiveBoolLogicType.Optional
														: ScenarioObjectiveBoolLogicType.Normal;

						// Entries whose userData is a ProductDefinition become product objectives
						// for that amount. Every other entry becomes a profit objective, with the
						// amount converted to double.
						if( e.userData is ProductDefinition )
						{
							return( new ScenarioProductObjective.Data( (ProductDefinition) e.userData, e.amount ){ boolLogicType = boolLogicType } );
						}
						else
						{
							return( new ScenarioProfitObjective.Data( (double) e.amount ){ boolLogicType = boolLogicType } );
						}
					}
				).ToArray(),

				constraintsData = selectedProductObjectives.Select
				(
					e =>
					{
						// The deadline is e.time years after the default GamePeriod; for example,
						// a time of 3 gives the default period plus three years.
						GamePeriod startTime = default(GamePeriod);

						return( new ScenarioTimeConstraint.Data( startTime.AddYears( e.time ) ) );
					}
				).Cast<IScenarioConstraintData>().ToArray()
			} );
		}



		/// <summary>
		/// Bankruptcy, demolishing and loans are read by literal option ids rather than through
		/// _options.
		/// </summary>
		ScenarioParameters		BuildScenarioParameters( ScenarioObjectivesListViewUI.ObjectiveEntry[] selectedProductObjectives )
		{
			this._optionsUi.SyncLogicToUI();

			// Each objective pairs the product or profit prefab, chosen by userData as in
			// BuildScenarioData, with the time constraint prefab. restrictedBuildings collects the
			// selected elements from every building category.
			return( new ScenarioParameters()
			{
				bankruptcy = this._optionsUi.GetOptionValue<bool>( "bankruptcy" ),
				demolishing = this._optionsUi.GetOptionValue<bool>( "demolishing" ),
				loans = this._optionsUi.GetOptionValue<bool>( "loans" ),

				scenarioName = this._optionsUi.GetOptionValue<string>( this._options.scenarioName.id ).Trim(),
				scenarioDescription = this._optionsUi.GetOptionValue<string>( this._options.scenarioDescription.id ).Trim(),

				objectives = selectedProductObjectives.Select
				(
					o => new ScenarioParameters.ObjectiveConstraintPair( o.userData is ProductDefinition ? (ScenarioObjective) this.productObjectivePrefab : this.moneyObjectivePrefab, this.timeConstraintPrefab )
				).ToArray(),

				permanentEvents = this._optionsUi.GetOptionValue<ScenarioOptionEventData>( this._options.events.id ).events.Where( e => e.selected ).Select
				(
					e =>
					{
						var		result = new ScenarioWorldEvent()
										 {
											 data = e.worldEventData,
										 };

						// Event difficulty is read once for each selected event, and its effect
						// picks which entry of that event's settings applies.
						var		eventDifficulty = this._optionsUi.GetOptionValue<WorldEventDifficultyValue>( this._options.eventDifficulty.id );

						if( e.settings[eventDifficulty.effect] != null )
						{
							// A null slot skips the assignment, and an empty array is stored as
							// null, so only non-empty settings are ever assigned to the result.
							result.settings = e.settings[eventDifficulty.effect].Length == 0 ? null : e.settings[eventDifficulty.effect];
						}

						return( result );
					}
				).ToArray(),

				constraints = new ScenarioConstraint[] {},

				restrictedBuildings = this._optionsUi.GetOptionValue<ValueMaskOptionData>( this._options.buildings.id ).categories.SelectMany( c => c.elements ).Where( e => e.selected ).Select( e => (Building) e.userData ).ToArray(),

				restrictedTags = new BuildingTag[] {},

				winOneMode = this._optionsUi.GetOptionValue<ScenarioOptionObjectivesData>( this._options.objectives.id ).winOneMode
			} );
		}

		/// <summary>
		/// scoreModifier, showHelpButtons and spawnHelp are fixed values here rather than user
		/// choices.
		/// </summary>
		DifficultyParameters	BuildDifficultyParameters()
		{
			WorldEventDifficultyValue	eventDifficulty = this._optionsUi.GetOptionValue<WorldEventDifficultyValue>( this._options.eventDifficulty.id );
			// Uses the first pollution option whose name is found as a NewGameOption asset in
			// GameData; if none is found, an empty id is passed.
			PollutionIntensity			pollution = this._optionsUi.GetOptionValue<PollutionIntensity>( this._options.pollutionIntensities.FirstOrDefault( o => GameData.instance.TryGetAsset<NewGameOption>( o.name, out var _ ) )?.id ?? "" );

			// The pollution intensity is scaled by a factor from mapSizePollutionIntensity, read
			// at the option index of the current map size.
			return( new DifficultyParameters()
			{
				presetIndex = this._optionsUi.currentPreset,
				dispatch = this._optionsUi.GetOptionValue<float>( this._options.dispatch.id ),
				eventChanceModifier = eventDifficulty.chanceModifier,
				eventDifficulty = eventDifficulty.effect,
				infiniteResources = this._optionsUi.GetOptionValue<bool>( this._options.infiniteResources.id ),
				loan = this._optionsUi.GetOptionValue<float>( this._options.startingLoan.id ),
				pollutionFalloff = pollution.falloff,
				pollutionIntensity = pollution.intensity * this._optionsUi.GetOptionValue<float>( this._options.mapSizePollutionIntensity.id, this._optionsUi.ReadOptionIndex( this._options.mapSize.id ), 0 ),
				prices = this._optionsUi.GetOptionValue<float>( this._options.prices.id ),
				resourceDifficultyIndex = this._optionsUi.GetOptionValue<int>( this._options.resourceFrequency.id ),
				scoreModifier = 1f,
				showHelpButtons = true,
				spawnHelp = false,
				terraforming = this._optionsUi.GetOptionValue<bool>( this._options.terraforming.id ),
				traffic = this._optionsUi.GetOptionValue<bool>( this._options.traffic.id ),
				upkeep = this._optionsUi.GetOptionValue<float>( this._options.upkeep.id ),
				easyChains = this._optionsUi.GetOptionValue<bool>(this._options.easyChains.id)
			} );
		}

		/// <summary>
		/// The map size sets both size and the AI count, so the number of AI players follows the
		/// chosen map size; regions is always on and regionSize is fixed at 1.
		/// </summary>
		WorldParameters			BuildWorldParameters()
		{
			int					mapSizeOption = this._optionsUi.GetOptionValue<int>( this._options.mapSize.id );

			return( new WorldParameters()
			{
				composition = CachedManagerBehaviour<GameModuleRepository>.instance.currentModule.standardComposition,
				enableStaticBatching = this._optionsUi.GetOptionValue<bool>( this._options.staticBatching.id ),
				lane = this._optionsUi.GetOptionValue<DriveLaneSide>( this._options.roadOrientation.id ),
				seed = GetSeed(),
				aiCount = this._optionsUi.GetOptionValue<AINumberGenerator>( this._options.aiNumber.id ).GetAICount( mapSizeOption ),
				size = mapSizeOption,
				regionSize = 1f,
				settlementNames = this._optionsUi.GetOptionValue<SettlementNameList>( this._options.settlementNames.id ),
				aiNames = this._optionsUi.GetOptionValue<AiPlayerNameList>( this._options.aiNames.id ),
				techTree = this._optionsUi.GetOptionValue<bool>( this._options.techTree.id ),
				regions = true,
				riverCount = this._optionsUi.GetOptionValue<int>( this._options.rivers.id )
			} );
		}

		/// <summary>
		/// Copies the UI's selections into a new list. StartGeneration gets two such lists, one for
		/// the world source and one through the definition.
		/// </summary>
		List<KeyValuePair<string, int>> BuildOptionSelections()
		{
			var optionSelections = new List<KeyValuePair<string, int>>();
			optionSelections.AddRange(this._optionsUi.GetOptionSelections());
			return optionSelections;
		}


	}
}
