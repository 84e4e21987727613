using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Class that handles the Scenario Panel
	/// </summary>
	[ LocalizedType ]
	public class ScenarioPanelViewModel : MonoBehaviour, ILateWorldReadyListener
	{
		private ScenarioManager scenarioManager => ManagerBehaviour<ScenarioManager>.instance;

		public bool winOneMode => ManagerBehaviour<ScenarioManager>.instance.scenario.scenarioParameters.winOneMode;

		[ GameDataObjectProperty( typeof( ScenarioCategory ) ) ]
		public ScenarioCategory optionalCategory;

		public List< ScenarioCategoryUIView > objectiveCategories;

		public List<ScenarioCategoryUIView> eventCategories;
		public ScenarioCategory eventsCategory;

		[ Serializable ]
		public class Colors
		{
			public Color ObjectiveNormalColor;
			public Color ObjectiveCompletedColor;
			public Color ObjectiveCriticalColor;
		}

		public Colors colors;

		[ Range( 0f, 1f ) ]
		public float objectiveCriticalProgress = 0.8f;

		public List<ScenarioPropertyUIView> properties => scenarioPropertiesViewFactory.properties;

		// UI variables
		public bool minimized { get; set; }
		public bool objectivesTab = true;
		public bool initialized { get; set; }

		// local loc fields 
		[ NonLocalizedField] [ SerializeField ] private ScenarioLocalizations scenarioLocalizations;
		[ NonLocalizedField] [ SerializeField ] private GeneralLocalizations generalLocalizations;

		private bool objectivesNeedUpdate = true;

		private ScenarioPropertiesViewFactory scenarioPropertiesViewFactory;

		private void OnEnable()
		{
			ManagerBehaviour< TimeManager >.instance.onDayEnd += OnDayEnd;
			ManagerBehaviour< EventDispatcher >.instance.AddReceiver< GameActionPerformedEvent >( this, OnGameActionPerformed );
		}


		private void OnDisable()
		{
			if ( ManagerBehaviour< TimeManager >.instance )
				ManagerBehaviour< TimeManager >.instance.onDayEnd -= OnDayEnd;
			if ( ManagerBehaviour< EventDispatcher >.instance )
			{
				ManagerBehaviour< EventDispatcher >.instance.RemoveReceiver< GameActionPerformedEvent >( this );
			}
		}


		// flag objective view for update
		private void OnDayEnd( GameDate today )
		{
			objectivesNeedUpdate = true;
		}

		// flag objective view for update when game action event is dispatched
		private void OnGameActionPerformed( GameActionPerformedEvent e )
		{
			objectivesNeedUpdate = true;
		}

		// Creates a view model for each objective and adds it to the list to be displayed in the panel
		private void RegisterObjectives()
		{
			objectiveCategories = new List<ScenarioCategoryUIView>();
			
			for ( int i = 0; i < scenarioManager.ObjectivesCount; i++ )
			{
				bool isOptional = scenarioManager.IsObjectiveOptional( i  );
				
				// find category of objective, or use the optional category if optional.
				ScenarioCategory category = isOptional ? optionalCategory : scenarioManager.GetObjectiveCategory( i );

				// Objectives whose category resolves to null are never shown; an optional
				// objective is dropped this way when optionalCategory is unset.
				if ( category == null )
					continue;

				// find the uiview for this category, and add it new if not existent yet.
				var view = objectiveCategories.Find( e => e.category == category );

				if ( view == null )
				{
					view = new ScenarioCategoryUIView { name = category.categoryName, category = category };
					objectiveCategories.Add(view);
				}
				
				// Completed, status and colour are filled in later by UpdateObjectiveView on the
				// first Update, since objectivesNeedUpdate starts true.
				view.elements.Add( new ScenarioComponentEntryUIView
				{
					progress = scenarioManager.GetProgress( i ),
					constraintProgress = scenarioManager.GetProgress( i ),
					icon = scenarioManager.GetIcon( i ),
					completed = false,
					index = i,
					description = scenarioManager.GetObjectiveDescription( i )
				} );
			}
		}

		// Creates a view model for each event and adds it to the list to be displayed in the panel
		private void RegisterEvents()
		{
			eventCategories = new List<ScenarioCategoryUIView>();
			// With no permanent events the list stays empty rather than holding an empty category
			// header.
			if ( scenarioManager.PermanentEventCount > 0 )
			{
				var scenarioCategoryUIView = new ScenarioCategoryUIView { name = eventsCategory.categoryName };
				eventCategories.Add( scenarioCategoryUIView );
				for ( int i = 0; i < scenarioManager.PermanentEventCount; i++ )
				{
					var scenarioEvent = scenarioManager.GetPermanentEvent( i );

					scenarioCategoryUIView.elements.Add( new ScenarioComponentEntryUIView
					{
						index = i,
						icon = scenarioEvent.data.icon,
						description = scenarioEvent.data.description
					} );
				}
			}
		}

		// if objectives progress has been updated, we will have to update the view models for the Objectives
		private void Update()
		{
			// Null means Initialize has not run yet because no scenario was active.
			if ( ( objectiveCategories == null ) || !objectivesNeedUpdate )
				return;

			foreach ( var objectiveCategory in objectiveCategories )
			{
				foreach ( var o in objectiveCategory.elements )
				{
					UpdateObjectiveView( o );
				}
			}

			// Events are refreshed under the same flag as objectives, so event names only change
			// after a day end or game action.
			foreach ( var eventCategory in eventCategories )
			{
				foreach ( var e in eventCategory.elements )
				{
					UpdateEventView( e );
				}
			}
		}

		private void UpdateObjectiveView( ScenarioComponentEntryUIView view )
		{
			// don't try to update objective outside current scenario context (a completed scenario's objectives are gone)
			if ( view.index >= scenarioManager.ObjectivesCount || !scenarioManager.isScenarioActive )
				return;

			// update view model
			view.completed = scenarioManager.IsCompleted( view.index );
			view.progress = scenarioManager.GetProgress( view.index );
			view.constraintProgress = scenarioManager.GetConstraintProgress( view.index );
			view.status = scenarioManager.GetObjectiveStatus( view.index );
			view.constraintStatus = scenarioManager.GetConstraintStatus( view.index );
			// Completed wins over critical; otherwise constraint progress at or above
			// objectiveCriticalProgress (0.8 by default, e.g. 0.85) shows the critical colour.
			view.color = view.completed ? colors.ObjectiveCompletedColor :
				view.constraintProgress >= objectiveCriticalProgress ? colors.ObjectiveCriticalColor : colors.ObjectiveNormalColor;
		}

		private void UpdateEventView( ScenarioComponentEntryUIView entry )
		{
			entry.progress = 1.0f;
			var worldEvent = scenarioManager.GetPermanentEvent( entry.index );
			entry.status = worldEvent.data.eventName;
			entry.constraintStatus = "";
		}

		private void Initialize()
		{
			if ( initialized )
				return;
			
			// The factory is created before the guard flag is set, so a second call returns before
			// replacing it.
			scenarioPropertiesViewFactory = new ScenarioPropertiesViewFactory( scenarioLocalizations, generalLocalizations );

			//make sure we don't try to initialize multiple times
			initialized = true;

			// build the viewmodels
			RegisterEvents();
			// Events are registered first so eventCategories is non-null by the time Update can
			// iterate it.
			RegisterObjectives();
			scenarioPropertiesViewFactory.RegisterProperties( scenarioManager.scenario );
		}

		public void OnLateWorldBecameReady( bool isLoadedFromSavegame )
		{
			// Both this and Awake may call Initialize; the initialized flag makes the second call
			// a no-op.
			if ( ManagerBehaviour< ScenarioManager >.instance.isScenarioActive )
			{
				Initialize();
			}
		}

		private void Awake()
		{
			if ( ManagerBehaviour<ScenarioManager>.instance.isScenarioActive)
			{
				Initialize();
			}
		}

		public void OpenObjectivesTab()
		{
			objectivesTab = true;
		}

		public void OpenPropertiesTab()
		{
			objectivesTab = false;
		}

		public void ToggleMinimized()
		{
			minimized = !minimized;
		}
	}
}
