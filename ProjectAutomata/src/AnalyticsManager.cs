/*
 * Turns gameplay notifications into Unity Analytics events whose event and parameter names are all
 * set in the Inspector, not in code. Callers invoke one public method per occurrence. Most methods
 * build a name-to-value dictionary and pass it to SendCustomEvent. Game start, tutorial and
 * research events call the matching AnalyticsEvent API directly, behind the same guard. Every send
 * path first asks AnalyticsEnabled and returns if it is false, then wraps the call in try/catch
 * and logs any exception or any result other than Ok. The game mode stored by StartingNewGame is
 * the one piece of state later events read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	public class AnalyticsManager : CachedManagerBehaviour<AnalyticsManager>
	{
		/// <summary>
		/// Event names passed as the first argument of AnalyticsEvent.Custom; each one belongs to a
		/// single public method below.
		/// </summary>
		[Header("Event Names")]
		[SerializeField]
		private string _bankruptcyEventName = null;
		[SerializeField]
		private string _bankruptcyLoanEventName = null;
		[SerializeField]
		private string _playerGiveUpEventName = null;
		[SerializeField]
		private string _playerWonEventName = null;
		[SerializeField]
		private string _researchUnlockedEventName = null;
		[SerializeField]
		private string _buildingConstructedEventName = null;
		[SerializeField]
		private string _contractEventName = null;
		[SerializeField]
		private string _loanTakenEventName = null;
		[SerializeField]
		private string _aggregatedDispatchEventName = null;
		[SerializeField]
		private string _mostProducedProductEventName = null;
		[SerializeField]
		private string _mostSoldProductEventName = null;
		[SerializeField]
		private string _carFactoryEventName = null;
		[SerializeField]
		private string _carRecipeEvent = null;
		[SerializeField]
		private string _transportPriorityEventName = null;

		/// <summary>
		/// Keys used in the parameter dictionaries. Keys within one event must be distinct and
		/// non-null: the dictionaries are built with collection initializers, which call Add, and
		/// most are built before any try block.
		/// </summary>
		[Header("Parameter Names")]
		[SerializeField]
		private string _gameModeParam = null;
		[SerializeField]
		private string _gameVersionParam = null;
		[SerializeField]
		private string _vicotryLenghtParam = null;
		[SerializeField]
		private string _vicotryScoreParam = null;

		[SerializeField]
		private string _unclockNameParam = null;
		[SerializeField]
		private string _techTreeNameParam = null;
		[SerializeField]
		private string _unlockYearParam = null;

		[SerializeField]
		private string _buildingCategoryParamName = null;
		[SerializeField]
		private string _contractSuccessParam = null;
		[SerializeField]
		private string _loanAmountParam = null;
		[SerializeField]
		[FormerlySerializedAs("_zepplinsParamName")]
		private string _zeppelinsParamName = null;
		[SerializeField]
		private string _boatsParamName = null;
		[SerializeField]
		private string _trainsParamName = null;
		[SerializeField]
		private string _trucksParam = null;
		[SerializeField]
		private string _productParam = null;

		[SerializeField]
		private string _difficultyParam = null;
		[SerializeField]
		private string _mapSizeParam = null;
		[SerializeField]
		private string _regionSizeParam = null;

		[SerializeField]
		private string _timeProgressParam = null;
		[SerializeField]
		private string _transportPriorityParam = null;

		/// <summary>
		/// _allowedBuildingCategories decides which constructions BuidingConstructed reports; the
		/// car category and recipe are also exposed for other code to read.
		/// </summary>
		[Header("Other")]
		[SerializeField]
		[GameDataObjectProperty(typeof(DataCategory), groupName = nameof(GameDataCategories.buildingCategories))]
		private DataCategory[] _allowedBuildingCategories = null;
		[SerializeField]
		[GameDataObjectProperty(typeof(DataCategory), groupName = nameof(GameDataCategories.buildingCategories))]
		private DataCategory _carFacilityCategory = null;
		public DataCategory carFacilityCategory => _carFacilityCategory;
		[SerializeField]
		[GameDataObjectProperty(typeof(Recipe))]
		private Recipe _carPrototypeRecipe = null;
		public Recipe carPrototypeRecipe => _carPrototypeRecipe;
		/// <summary>
		/// Compared by reference with Building.prefab in CarFactoryConstructed.
		/// </summary>
		[SerializeField]
		private Building _carFacilityPrefab = null;
		/// <summary>
		/// Filled once in Awake and sent with the game start event.
		/// </summary>
		private string _gameVersionString;

		/// <summary>
		/// Set only by StartingNewGame. Until then the mode is CAREER, so win and car events
		/// still pass their mode checks.
		/// </summary>
		private DifficultyScreenViewModel.GameMode _currentGameMode = DifficultyScreenViewModel.GameMode.CAREER;

		/// <summary>
		/// Keeps only the first manager: a later copy destroys its own GameObject and returns
		/// before caching the version, and the surviving one persists across scene loads.
		/// </summary>
		private void Awake()
		{
			if (instance && instance != this)
			{
				GameObject.Destroy(gameObject);
				return;
			}

			GameObject.DontDestroyOnLoad(gameObject);
			_gameVersionString = GameVersion.Get().ToString();
		}

		public void PlayerBankrupt()
		{
			SendCustomEvent(
				_bankruptcyEventName
			);
		}

		public void BankruptcyLoanTakenOut()
		{
			SendCustomEvent(
				_bankruptcyLoanEventName
			);
		}

		public void PlayerGivesUp()
		{
			SendCustomEvent(
				_playerGiveUpEventName
			);
		}

		/// <summary>
		/// Wins are reported only in CAREER mode, so other modes do not skew the length and score
		/// figures.
		/// </summary>
		public void PlayerWon(int years, int score)
		{
			if (_currentGameMode != DifficultyScreenViewModel.GameMode.CAREER)
			{
				return;
			}
			SendCustomEvent(
				_playerWonEventName,
				new Dictionary<string, object>()
				{
					{ _vicotryLenghtParam, years },
					{ _vicotryScoreParam, score }
				}
			);
		}

		public void ContractCompleted(bool success)
		{
			SendCustomEvent(
				_contractEventName,
				new Dictionary<string, object>()
				{
					{ _contractSuccessParam, success }
				}
			);
		}

		public void LoanTakenOut(float amount)
		{
			SendCustomEvent(
				_loanTakenEventName,
				new Dictionary<string, object>()
				{
					{ _loanAmountParam, amount }
				}
			);
		}

		/// <summary>
		/// Reports only when the recipe is the configured prototype (reference equality) and the
		/// mode is CAREER. The value sent is the current in-game year minus one; for example, a
		/// start during year 3 sends 2.
		/// </summary>
		public void CarRecipeStarted(Recipe recipe)
		{
			if (_carPrototypeRecipe != recipe || _currentGameMode != DifficultyScreenViewModel.GameMode.CAREER)
			{
					return;
			}

			SendCustomEvent(
				_carRecipeEvent,
				new Dictionary<string, object>()
				{
					{ _timeProgressParam, TimeManager.instance.today.Year - 1 }
				}
			);
		}

		/// <summary>
		/// Uses the same mode filter and year-minus-one value as CarRecipeStarted, but matches on
		/// the building's prefab; building must be non-null because its prefab is read first.
		/// </summary>
		public void CarFactoryConstructed(Building building)
		{
			if (_carFacilityPrefab != building.prefab || _currentGameMode != DifficultyScreenViewModel.GameMode.CAREER)
				return;
			SendCustomEvent(
				_carFactoryEventName,
				new Dictionary<string, object>()
				{
					{ _timeProgressParam, TimeManager.instance.today.Year - 1 }
				}
			);
		}

		/// <summary>
		/// Returns silently for a missing building, category or allowed list. Array.Find stops at
		/// the first allowed category the building belongs to, so one construction sends at most
		/// one event. The value sent is the building's own category name, not the matched allowed
		/// category.
		/// </summary>
		public void BuidingConstructed(Building building)
		{
			if (building == null || building.category == null)
				return;

			if (_allowedBuildingCategories == null)
				return;

			var category = Array.Find(_allowedBuildingCategories, (c) => building.category.IsInCategory(c));

			if (category == null)
			{
				return;
			}
			SendCustomEvent(
				_buildingConstructedEventName,
				new Dictionary<string, object>()
				{
					{ _buildingCategoryParamName, building.category.categoryName }
				}
			);
		}

		/// <summary>
		/// mostSoldProduct must be non-null, because its name is read while the dictionary is
		/// built, before the enabled check.
		/// </summary>
		public void SendMostSoldEvent(ProductDefinition mostSoldProduct)
		{
			SendCustomEvent(
				_mostSoldProductEventName,
				new Dictionary<string, object>()
				{
					{ _productParam, mostSoldProduct.productName }
				}
			);
		}

		public void SendMostProducedEvent(ProductDefinition mostProducedProduct)
		{
			SendCustomEvent(
				_mostProducedProductEventName,
				new Dictionary<string, object>()
				{
					{ _productParam, mostProducedProduct.productName }
				}
			);
		}

		/// <summary>
		/// One event carries all four counts, each under its own parameter key.
		/// </summary>
		public void SendDispatchAggregatedEvent(int trucksDispatched, int trainsDispatched, int boatsDispatched, int zeppelinsDispatched)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>()
			{
				{ _trucksParam, trucksDispatched },
				{ _trainsParamName, trainsDispatched },
				{ _boatsParamName, boatsDispatched },
				{ _zeppelinsParamName, zeppelinsDispatched }
			};

			SendCustomEvent(_aggregatedDispatchEventName, parameters);
		}

		/// <summary>
		/// The mode is stored before the enabled check, so the CAREER filters in PlayerWon,
		/// CarRecipeStarted and CarFactoryConstructed follow the new game even when nothing is
		/// sent. This uses Unity's built-in GameStart event instead of a custom name.
		/// </summary>
		public void StartingNewGame(DifficultyScreenViewModel.GameMode gameMode, int difficutyPreset, int mapSize, float regionSize)
		{
			_currentGameMode = gameMode;

			if (!AnalyticsEnabled())
				return;

			// Starts as Ok so that, when the call throws, the exception is logged once and is not
			// logged again as a failed result.
			AnalyticsResult analyticsResult = AnalyticsResult.Ok;
			try
			{
				analyticsResult = AnalyticsEvent.GameStart(new Dictionary<string, object>
				{
					{ _gameModeParam, gameMode.ToString() },
					{ _gameVersionParam, _gameVersionString },
					{ _difficultyParam, difficutyPreset },
					{ _mapSizeParam, mapSize },
					{ _regionSizeParam, regionSize }
				});
			}
			catch (Exception e)
			{
				LogAnalyticsException(e);
			}
			LogErrorIfResultNotOk(analyticsResult);
		}

		/// <summary>
		/// Sends the transport priority option as its enum name, once per call.
		/// </summary>
		public void StartingGame()
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>()
			{
				{ _transportPriorityParam, GameOptions.transportPriority.ToString() }
			};
			SendCustomEvent(_transportPriorityEventName, parameters);
		}

		public void TutorialStart(int tutorialId)
		{
			if (!AnalyticsEnabled())
				return;

			AnalyticsResult analyticsResult = AnalyticsResult.Ok;
			try
			{
				// The numeric id is sent as a string, with no extra parameters.
				analyticsResult = AnalyticsEvent.TutorialStart(tutorialId.ToString(), null);
			}
			catch (Exception e)
			{
				LogAnalyticsException(e);
			}
			LogErrorIfResultNotOk(analyticsResult);
		}

		public void TutorialStep(int tutorialId, int step)
		{
			if (!AnalyticsEnabled())
				return;

			AnalyticsResult analyticsResult = AnalyticsResult.Ok;
			try
			{
				// Unity's TutorialStep takes the step index first and the tutorial id second.
				analyticsResult = AnalyticsEvent.TutorialStep(step, tutorialId.ToString(), null);
			}
			catch (Exception e)
			{
				LogAnalyticsException(e);
			}
			LogErrorIfResultNotOk(analyticsResult);
		}

		public void ResearchUnlocked(TechTreeUnlock unlock)
		{
			if (!AnalyticsEnabled())
				return;

			AnalyticsResult analyticsResult = AnalyticsResult.Ok;
			try
			{
				// The lookup sits inside the try block, so a failure here is caught and logged
				// like a send failure. When no tree is found, an empty name is sent rather than
				// the event being skipped. Unlike the car events, the full current year is sent,
				// not the year minus one.
				TechTree techTree = TechTreeManager.instance.GetTechTreeForUnlock(unlock);
				analyticsResult = AnalyticsEvent.Custom(
					_researchUnlockedEventName,
					new Dictionary<string, object>
					{
						{_unclockNameParam, unlock.unlockName},
						{_techTreeNameParam, techTree == null ? string.Empty : techTree.techTreeName},
						{_unlockYearParam, TimeManager.instance.today.Year}
					}
				);
			}
			catch (Exception ex)
			{
				LogAnalyticsException(ex);
			}
			LogErrorIfResultNotOk(analyticsResult);
		}

		/// <summary>
		/// Shared path for custom events; data stays null for the three events without parameters.
		/// </summary>
		private void SendCustomEvent(string name, Dictionary<string, object> data = null)
		{
			if (!AnalyticsEnabled())
				return;

			AnalyticsResult analyticsResult = AnalyticsResult.Ok;
			try
			{
				analyticsResult = AnalyticsEvent.Custom(name, data);
			}
			catch (Exception ex)
			{
				LogAnalyticsException(ex);
			}
			LogErrorIfResultNotOk(analyticsResult);
		}

		/// <summary>
		/// The single switch that every send path consults before doing any work.
		/// </summary>
		private bool AnalyticsEnabled()
		{
			return false;
		}

		private void LogAnalyticsException(Exception e)
		{
			Debug.LogError("Exception thrown while sending Analytics data:");
			Debug.LogException(e);
		}

		/// <summary>
		/// Logs only results other than Ok, naming the enum value in the message.
		/// </summary>
		private void LogErrorIfResultNotOk(AnalyticsResult result)
		{
			if (result != AnalyticsResult.Ok)
				Debug.LogError(string.Format("Failed to send Analytics data: '{0}'.", result));
		}
	}
}
