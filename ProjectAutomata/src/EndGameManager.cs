/*
 * Watches for the end of a game. At initialization it clones every EndGameCondition asset from the
 * game data and keeps the event-driven clones in a second list. When the world becomes ready, the
 * event clones subscribe and Update starts running. Each frame Update checks the event flags, and
 * every updateInterval seconds it polls the other conditions. The first condition that passes
 * opens the end panel, sets the stat and records whether the ending was a failure. On destroy the
 * manager unsubscribes the event clones and destroys every clone.
 */
using ProjectAutomata;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[SavegameManagerObject]
	public class EndGameManager: ManagerBehaviour<EndGameManager>, IWorldReadyListener
	{
		[GameDataObjectProperty(typeof(Formula))]
		public Formula scoreFormula;

		[FormerlySerializedAs("_updateInterval")]
		public float updateInterval = 1f;
		[FormerlySerializedAs("_endGamePanelName")]
		public string endGamePanelName = "End Game";

		[SavegameSerialized]
		public bool usedCheats;
		
		private float _nextCheckTime;
		private List<EndGameCondition> _conditions = new List<EndGameCondition>();
		private List<EndGameCondition> _conditionInstances = new List<EndGameCondition>();
		private List<EndGameEventCondition> _eventConditionInstances = new List<EndGameEventCondition>();
		private bool _worldReady;

		[SavegameSerialized]
		private bool _gameEnded;
		[SavegameSerialized]
		private bool _isFailure;
		
		public bool gameEnded => _gameEnded;

		public float GetFinalScoreTotalAssets()
		{
			// Total assets are the active actor's money balance plus the human player's
			// headquarters assets.
			return 0f 
			       + (float)ManagerBehaviour<MoneyManager>.instance.GetBalance(Player.activeActor.Get<IMoneyAgent>()) 
			       + Player.humanPlayer.hq.GetComponent<Headquarters>().totalAssets;
		}

		public int GetFinalScore()
		{
			var endGameParams = new EndGameScoreFormulaArguments(GetFinalScoreTotalAssets(), ManagerBehaviour<GameParametersManager>.instance.difficulty.scoreModifier, ManagerBehaviour<TimeManager>.instance.today.CountDays() / GameDate.DAYS_IN_A_MONTH);
			return Mathf.RoundToInt((float)scoreFormula.Evaluate(endGameParams));
		}

		void Update() 
		{
			if (!_worldReady) return;

			// Event based
			CheckEventConditions();

			// Time based
			if (Time.unscaledTime > _nextCheckTime)
			{
				CheckConditions();
				// The next poll is scheduled from unscaled time, so the interval does not depend
				// on Time.timeScale.
				_nextCheckTime = Time.unscaledTime + updateInterval;
			}
		}

		private void CheckConditions()
		{
			foreach (var condition in _conditionInstances)
			{
				// A condition is considered when the game has not ended and the world enables end
				// game, or when its type is not SUCCESS. So a success condition can fire at most
				// once, while other types keep being polled.
				if (!(!_gameEnded && ManagerBehaviour<GameParametersManager>.instance.world.endGame ||
				      condition.type != EndgameType.SUCCESS)) continue;
				if (!condition.Check()) continue;
				EndGame(condition);
				return;
			}
		}

		private void CheckEventConditions()
		{
			foreach (var condition in _eventConditionInstances)
			{
				// Once a failure ending has happened, no event condition is checked again.
				if (_isFailure) return;
				if (!(!_gameEnded && ManagerBehaviour<GameParametersManager>.instance.world.endGame ||
				      condition.type != EndgameType.SUCCESS)) continue;
				if (!condition.isMet) continue;
				EndGame(condition);
				return;
			}
		}

		private void EndGame(EndGameCondition condition)
		{
			OpenUi(condition);
			LogEndGame(condition);
			_gameEnded = true;
			// The _gameEnded flag blocks further success endings, and _isFailure stops the event
			// checks.
			_isFailure = condition.type != EndgameType.SUCCESS;
		}

		private void OpenUi(EndGameCondition condition)
		{
			ManagerBehaviour<FullscreenPanelManager>.instance.GetPanelGameObject(endGamePanelName).GetComponent<EndGameUI>().condition = condition;
			ManagerBehaviour<FullscreenPanelManager>.instance.OpenPanel(endGamePanelName);
		}

		private void LogEndGame(EndGameCondition condition)
		{
			if (condition.type == EndgameType.SUCCESS)
			{
				CachedManagerBehaviour<AnalyticsManager>.instance?.PlayerWon(ManagerBehaviour<TimeManager>.instance.today.Year - 1, 
					GetFinalScore());
			}

			// The condition's stat is set to 1 for every ending, success or failure.
			condition.stat?.SetValue(1f, showStatToast: true, doCloudUpdate: true);
		}

		protected override void InitializeSingletonInstance()
		{
			base.InitializeSingletonInstance();

			// Each condition is cloned, so runtime state such as isMet lives on the clones and not
			// on the shared assets.
			GameData.instance.GetAssets<EndGameCondition>(_conditions);
			foreach (var template in _conditions)
			{
				var instance = Instantiate(template);
				_conditionInstances.Add(instance);

				if (instance is EndGameEventCondition condition)
				{
					_eventConditionInstances.Add(condition);
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			foreach (var eventCondition in _eventConditionInstances)
			{
				eventCondition.Unsubscribe();
			}
			// DestroyImmediate removes the clones created in InitializeSingletonInstance.
			_conditionInstances.ForEach(Object.DestroyImmediate);
			_conditionInstances.Clear();
			_eventConditionInstances.Clear();
		}

		/// <summary>
		/// Event conditions subscribe only here, and Update returns early until this sets
		/// _worldReady.
		/// </summary>
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			foreach (var eventCondition in _eventConditionInstances)
			{
				eventCondition.Subscribe();
			}

			_worldReady = true;
		}
	}
}
