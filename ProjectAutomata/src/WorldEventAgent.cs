/*
 * Tracks the world events active for one actor, keeping static and dynamic events in separate
 * sets. ActivateEvent cancels a static event's opposites, applies its effects, and raises
 * eventActivated along with a dispatched event. EndEvent reverses a static event's long-term
 * modifiers and recycles it, while a dynamic event applies its effects only when it ends. One-time
 * effects such as fines, grants, pollution, loan interest and population act on the active player,
 * the State actor and the world's regions, and repaying a fine loan ends the event that created
 * it. For savegames, the sets are copied into serialized lists before saving and rebuilt from
 * those lists after loading.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Utils = ProjectAutomata.Utils;

namespace ProjectAutomata {
	/// <summary>
	/// An <see cref="IWorldEventAgent"/> manages <see cref="WorldEventBase"/>s. 
	/// </summary>
	[SavegameEntityComponent]
	public class WorldEventAgent : ActorComponent, IWorldEventAgent {
		public int maxDynamicEvents = 3;
		/// <summary>
		/// True while the number of active dynamic events is at most maxDynamicEvents;
		/// ActivateEvent itself does not consult this value.
		/// </summary>
		public bool canAcceptEvents => _activeDynamicEvents.Count <= this.maxDynamicEvents;
		/// <summary>
		/// Filled only by OnSavegameSerialize and read once by AfterSavegameLoad, which then sets
		/// it to null; between those calls the active sets hold the real state.
		/// </summary>
		[SavegameSerialized] private IList<SerializedWorldEvent> _serializedStaticEvents;
		[SavegameSerialized] private IList<SerializedWorldEvent> _serializedDynamicEvents;
		[Obsolete("Events are now saved into static and dynamic events.")]
		private IList<SerializedWorldEvent> _serializedEvents;
		/// <summary>
		/// Bill category attached to the money transfer made in ApplyGrant.
		/// </summary>
		[GameDataObjectProperty(typeof(MoneyBillCategory))]
		public MoneyBillCategory moneyTransfersBillCategory;
		/// <summary>
		/// Loan terms for fines: ApplyFine passes it as the loan info and takes the interest from
		/// its apr.
		/// </summary>
		[GameDataObjectProperty(typeof(LoanInfo))]
		public LoanInfo fineLoanInfo;

		/// <summary>
		/// Looked up on the actor at each use, not cached.
		/// </summary>
		private IActorModifiers modifiers => actor.Get<IActorModifiers>();
		/// <summary>
		/// Sets, so an event equal to an active one (the same instance, or one of the same name that
		/// allows no multiples) is refused and its effects are not applied again.
		/// </summary>
		private readonly HashSet<StaticWorldEvent> _activeStaticEvents	 = new HashSet<StaticWorldEvent>();
		/// <summary>
		/// Active dynamic events; their count also drives canAcceptEvents.
		/// </summary>
		private readonly HashSet<DynamicWorldEvent> _activeDynamicEvents = new HashSet<DynamicWorldEvent>();

		#region Unity Events
		/// <summary>
		/// Unsubscribes the handler that OnActorAwake adds, so the loans object keeps no reference
		/// to a destroyed component.
		/// </summary>
		private void OnDestroy() {
			actor.loans.loanRepaid -= this.OnLoanRepaid;
		}
		#endregion

		#region Actor Component implementation
		/// <summary>
		/// Runs the base awake first, then listens for repaid loans so an event tied to a fine can
		/// end early (see OnLoanRepaid).
		/// </summary>
		public override void OnActorAwake(IActor actor) {
			base.OnActorAwake(actor);
			this.actor.loans.loanRepaid += this.OnLoanRepaid;
		}
		#endregion

		#region Add / Remove Events
		/// <summary>
		/// Returns false only for a static event already in the active set; dynamic events and any
		/// other subtype return true. The actor is assigned first so effects and logging see it.
		/// </summary>
		public bool ActivateEvent(WorldEventBase e) {
			e.actor = actor;
			if (e is StaticWorldEvent staticEvent) {
				// Opposites are ended before the duplicate check, so even a refused repeat still
				// cancels the events listed as its opposites.
				CancelOpposite(staticEvent.GetData<StaticWorldEventData>());
				// A repeat of an active event is refused: only the active one's effects hold, and
				// they end with it.
				if (!_activeStaticEvents.Add(staticEvent)) return false;
				ApplyEventEffect(staticEvent);
			} else if (e is DynamicWorldEvent dynamicEvent) {
				// The dynamic event is started before it joins the set; its effects are applied
				// only later, in EndEvent.
				dynamicEvent.StartEvent();
				_activeDynamicEvents.Add(dynamicEvent);
			}
			Debug.Log($"Event '{e.data.eventName}' for actor {this.actor} activated.");
			this.eventActivated?.Invoke(e);
			// Direct eventActivated listeners run before the global EventDispatcher broadcast.
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new WorldEventActivatedEvent(e, this));
			return true;
		}

		/// <summary>
		/// Ends every active event whose data, taken as StaticWorldEventData, is listed in
		/// e.opposite; for a dynamic event that cast gives null.
		/// </summary>
		private void CancelOpposite(StaticWorldEventData e) {
			EndAllWithCondition(x => e.opposite.Contains(x.GetData<StaticWorldEventData>()));
		}

		/// <summary>
		/// Returns the live set, not a copy; ending an event while enumerating the result changes
		/// the set under the caller, which is why EndAllWithCondition gathers matches first.
		/// </summary>
		public IEnumerable<StaticWorldEvent> GetActiveStaticEvents() {
			return _activeStaticEvents;
		}

		public IEnumerable<DynamicWorldEvent> GetActiveDynamicEvents() {
			return _activeDynamicEvents;
		}

		/// <summary>
		/// Checks only the set matching the event's runtime type; any other subtype gives false.
		/// </summary>
		public bool HasEvent(WorldEventBase worldEvent) {
			if (worldEvent is StaticWorldEvent worldEventStatic) {
				return _activeStaticEvents.Contains(worldEventStatic);
			}
			
			return worldEvent is DynamicWorldEvent dynamicEvent && _activeDynamicEvents.Contains(dynamicEvent);
		}

		/// <summary>
		/// Membership is not checked first: a static event passed here has its effects reversed,
		/// eventEnded raised and is recycled even if it was not in the set.
		/// </summary>
		public void EndEvent(WorldEventBase e) {
			Debug.Log($"Event '{e.data.eventName}' for actor {this.actor} ended.");
			if (e is StaticWorldEvent staticEvent) {
				// Long-term modifiers are reversed before removal; the event and its effects then
				// go back to WorldEventCreator's pools, so e must not be used after this call.
				RemoveEventEffect(staticEvent);
				_activeStaticEvents.Remove(staticEvent);
				this.eventEnded?.Invoke(e);
				WorldEventCreator.RecycleEvent(staticEvent);
			} else if (e is DynamicWorldEvent dynamicEvent) {
				_activeDynamicEvents.Remove(dynamicEvent);
				this.eventEnded?.Invoke(e);
				// The dynamic event applies its effects at its end, after eventEnded listeners
				// have run, and is not returned to any pool.
				dynamicEvent.ApplyEventEffects();
				ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new DynamicEventEndedEvent(dynamicEvent));
			}
		}

		/// <summary>
		/// Undoes only LongTermModifier effects, by applying the negated percentage; one-time
		/// effects stay. An exception stops the remaining effects and is logged instead of
		/// propagating.
		/// </summary>
		private void RemoveEventEffect(StaticWorldEvent e) {
			try {
				foreach (var effect in e.effects) {
					var applyOption = effect.data.whenToApply;
					switch (applyOption) {
						case WorldEventEffectApplyOption.LongTermModifier:
							// The modifier is a percentage: 20 becomes -0.2 here, cancelling the
							// +0.2 added by ApplyEventEffect.
							modifiers.ApplyWorldEventEffect(effect, -0.01f * effect.modifier);
							break;
					}
				}
			} catch (Exception ex) {
				Debug.LogException(ex);
			}
		}

		public event System.Action<WorldEventBase> eventActivated;
		public event System.Action<WorldEventBase> eventEnded;

		/// <summary>
		/// Matches are gathered into a pooled list first because EndEvent removes from the sets,
		/// and changing a HashSet while enumerating it throws. Static matches are ended before
		/// dynamic ones.
		/// </summary>
		public void EndAllWithCondition(Predicate<WorldEventBase> condition) {
			var eventsToRemove = ListPool<WorldEventBase>.Get();
			foreach (var e in _activeStaticEvents) {
				if (condition(e)) {
					eventsToRemove.Add(e);
				}
			}
			foreach (var e in _activeDynamicEvents) {
				if (condition(e)) {
					eventsToRemove.Add(e);
				}
			}
			foreach (var e in eventsToRemove) {
				EndEvent(e);
			}
			ListPool<WorldEventBase>.Return(eventsToRemove);
		}
		#endregion

		#region Event Effect
		/// <summary>
		/// Long-term modifiers are added as a fraction (modifier 15 gives 0.15). One-time effects
		/// run only when isLoadingSavegame is false, so restoring a save does not charge fines or
		/// pay grants again; other apply options are ignored here.
		/// </summary>
		public void ApplyEventEffect(StaticWorldEvent e, bool isLoadingSavegame = false) {
			try {
				foreach (var effect in e.effects) {
					var applyOption = effect.data.whenToApply;
					switch (applyOption) {
						case WorldEventEffectApplyOption.LongTermModifier:
							modifiers.ApplyWorldEventEffect(effect, 0.01f * effect.modifier);
							break;
						case WorldEventEffectApplyOption.OneTime:
							if (!isLoadingSavegame) {
								this.ApplyOneTimeEffect(e, effect);
							}
							break;
					}
				}
			} catch (Exception ex) {
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Dispatches on the effect type; types without a case do nothing.
		/// </summary>
		private void ApplyOneTimeEffect(StaticWorldEvent e, WorldEventEffect effect) {
			switch(effect.data.type) {
				default:
					return;
				case WorldEventEffectType.Fine:
					ApplyFine(e, effect);
					break;
				case WorldEventEffectType.Grant:
					ApplyGrant(effect);
					break;
				case WorldEventEffectType.Pollution:
					this.ApplyPollution(e, effect);
					break;
				case WorldEventEffectType.LoanIntereset:
					ApplyLoanInterestModifier(effect);
					break;
				case WorldEventEffectType.Population:
					ApplyPopulationModifier(effect);
					break;
			}
		}

		/// <summary>
		/// Consider fine or grant amount + player difficulty prices multiplier (EasyMode &lt; 0 &lt; HardMode)
		/// </summary>
		public float GetFineOrGrantMoneyAmountAfterModifier(WorldEventEffectData effectData) {
			// Scales by one plus the difficulty price factor: 1000 with prices 0.25 gives 1250,
			// and with prices -0.2 gives 800.
			return effectData.moneyAmount * (1f + ManagerBehaviour<GameParametersManager>.instance.GetDifficultyParameters(actor).prices);
		}

		/// <summary>
		/// Charges the fine as a loan from the State actor to the active player, tagged with the
		/// event's data so that repaying it ends the event through OnLoanRepaid.
		/// </summary>
		private void ApplyFine(StaticWorldEvent e, WorldEventEffect effect) {
			var loans = Player.activeActor.loans;
			// Whole months by integer division of days: 95 days gives 3, and anything under 30
			// gives 0.
			var monthsDuration = e.duration / 30;
			loans.AddLoan(grantingActor: State.instance, info: this.fineLoanInfo, amount: GetFineOrGrantMoneyAmountAfterModifier(effect.data), interest: this.fineLoanInfo.apr, duration: monthsDuration, e: e.GetData<StaticWorldEventData>());
		}

		/// <summary>
		/// Sends the scaled amount from the State actor's money agent to the active player's money
		/// agent.
		/// </summary>
		private void ApplyGrant(WorldEventEffect effect) {
			ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(
				sender: State.instance.Get<IMoneyAgent>(), 
				receiver: Player.activeActor.Get<IMoneyAgent>(), 
				amount: GetFineOrGrantMoneyAmountAfterModifier(effect.data), 
				billCategory: this.moneyTransfersBillCategory);
		}

		/// <summary>
		/// Targets the effect's region alone, or every region when the effect has none.
		/// </summary>
		private void ApplyPopulationModifier(WorldEventEffect effect) {
			IEnumerable<Region> regionsToApply;
			if (effect.region != null) {
				var regions = new List<Region> { effect.region };
				regionsToApply = regions;
			} else {
				regionsToApply = ManagerBehaviour<RegionManager>.instance.regions;
			}

			foreach (var region in regionsToApply) {
				// A percentage of the current population, floored: modifier 10, multiplier 1 and
				// population 5000 give +500; modifier -3 with population 1001 gives floor(-30.03)
				// = -31.
				int delta = Mathf.FloorToInt(effect.modifier * effect.modifierMultiplier * 0.01f * region.settlement.population);
				region.settlement.growth.ChangePopulation(delta);
			}
		}
	
		/// <summary>
		/// Picks one of the active player's buildings that has a PolluterBuilding, using the
		/// world's deterministic random rather than UnityEngine.Random.
		/// </summary>
		private void ApplyPollution(StaticWorldEvent e, WorldEventEffect effect) {
			var pollutingBuildings = ListPool<Building>.Get();
			foreach (var building in Player.activeActor.buildings) {
				if (building.GetComponent<PolluterBuilding>()) {
					pollutingBuildings.Add(building);
				}
			}
			Building buildingToAffect = pollutingBuildings.Count > 0 ? pollutingBuildings[ManagerBehaviour<World>.instance.deterministicRandom.Next(pollutingBuildings.Count)] : null;
			if (buildingToAffect != null) {
				// The added modifier lasts the event's duration, converted from days to seconds.
				buildingToAffect.GetComponent<PolluterBuilding>().AddPollutionModifier(new PolluterBuilding.PollutionModifier {
					amount = effect.modifier,
					duration = e.duration * ManagerBehaviour<TimeManager>.instance.secondsPerDay
				});
				// Also writes pollution at the building's tile straight away and refreshes the
				// pollution state for today.
				ManagerBehaviour<PollutionManager>.instance.pollutionStrategy.WritePollution(Tile.GetCoordinatesVector(buildingToAffect.tile), 1f, effect.data.modifier);
				ManagerBehaviour<PollutionManager>.instance.UpdatePollution(ManagerBehaviour<TimeManager>.instance.today);
			} else {
				Debug.Log("Player has no pulluters for event!");
			}
		}

		/// <summary>
		/// Scales the APR of bankruptcy and settlement loans only; all other loan types are
		/// skipped.
		/// </summary>
		private void ApplyLoanInterestModifier(WorldEventEffect effect) {
			foreach (var loan in Player.activeActor.loans.loans) {
				if (!this.CanApplyInterestModifierToLoanType(loan.type)) continue;
				// Modifier -20 turns an APR of 0.05 into 0.04; the clamp below stops a modifier
				// under -100 from making the APR negative.
				loan.apr *= 1f + 0.01f * effect.modifier;
				loan.apr = Mathf.Max(loan.apr, 0);
			}
		}

		private bool CanApplyInterestModifierToLoanType(LoanType loanType) {
			return loanType == LoanType.BANKRUPTCY || loanType == LoanType.SETTLEMENT;
		}
		
		/// <summary>
		/// Every case, default included, goes through the one-time effect path, so a monthly
		/// application behaves like a one-time one for each type.
		/// </summary>
		public void ApplyMonthlyEffect(StaticWorldEvent e, WorldEventEffect effect) {
			switch(effect.data.type) {
				case WorldEventEffectType.LoanIntereset:
				case WorldEventEffectType.Population: 
				default: {
					this.ApplyOneTimeEffect(e, effect);
					break;
				}
			}
		}

		#endregion

		#region Loans
		/// <summary>
		/// Loans without event data are ignored; otherwise every active event whose data is the
		/// loan's event data ends, which pairs with the data ApplyFine attaches.
		/// </summary>
		private void OnLoanRepaid(Loan loan) {
			if (!loan.eventData) {
				return;
			}
			this.EndAllWithCondition(e => e.data == loan.eventData);
		}
		#endregion

		#region Debug
		/// <summary>
		/// Validator that enables the Log context menu entry only while in play mode.
		/// </summary>
		[ContextMenu("Log", true)]
		private bool ValidateLog() {
			return Application.isPlaying;
		}
		
		/// <summary>
		/// Writes the actor's active static events to the console; dynamic events are not listed.
		/// </summary>
		[ContextMenu("Log")]
		private void Log() {
			var builder = new StringBuilder();
			builder.AppendLine("<color=green>--- " + this.actor.actorName + " World Event Log ---</color>");

			foreach (var e in _activeStaticEvents) {
				e.Log(builder);
				builder.AppendLine();
			}
			Debug.Log(builder.ToString());
		}
		#endregion

		#region Savegame serialization
		/// <summary>
		/// Both lists are rebuilt from scratch on each save, so nothing from an earlier save
		/// carries over.
		/// </summary>
		public void OnSavegameSerialize() {
			_serializedStaticEvents = new List<SerializedWorldEvent>();
			foreach (var e in _activeStaticEvents) {
				_serializedStaticEvents.Add(SerializedWorldEvent.FromWorldEvent(e));
			}
			
			_serializedDynamicEvents = new List<SerializedWorldEvent>();
			foreach (var e in _activeDynamicEvents) {
				_serializedDynamicEvents.Add(SerializedWorldEvent.FromWorldEvent(e));
			}
		}
		
		/// <summary>
		/// Starts every active dynamic event, whether the world came from a save or not; static
		/// events are not re-applied here.
		/// </summary>
		public override void OnWorldBecameReady(bool isLoadedFromSavegame) {
			foreach (var dynamicWorldEvent in _activeDynamicEvents) {
				dynamicWorldEvent.StartEvent();
			}
		}

		/// <summary>
		/// Puts the restored events straight into the sets without calling ActivateEvent, so no
		/// opposites are cancelled, no effects applied and no activation events raised. Static
		/// events are rebuilt using the current event difficulty.
		/// </summary>
		public void AfterSavegameLoad() {
			foreach (var serializedEvent in _serializedStaticEvents) {
				_activeStaticEvents.Add(serializedEvent.ToStaticWorldEvent(ManagerBehaviour<GameParametersManager>.instance.difficulty.eventDifficulty));
			}
			foreach (var serializedEvent in _serializedDynamicEvents) {
				_activeDynamicEvents.Add(serializedEvent.ToDynamicWorldEvent());
			}
			
			// Cleared so the serialized copies are not held between saves.
			_serializedStaticEvents = null;
			_serializedDynamicEvents = null;
		}

		/// <summary>
		/// Savegame form of an event: its data is stored by asset name and its region by GUID, and
		/// both are resolved back through GameData and GuidMapper.
		/// </summary>
		[Serializable]
		internal class SerializedWorldEvent {
			/// <summary>
			/// The actor is stored by id and looked up through ActorManager on load; -1 is its
			/// value until FromWorldEvent sets it.
			/// </summary>
			private int actorId = -1;
			public string eventData;
			public int duration;
			public Guid region;
			public List<SerializedWorldEventEffect> effects = new List<SerializedWorldEventEffect>();

			/// <summary>
			/// Builds a new, unpooled dynamic event; any effects in the record are not used.
			/// </summary>
			public DynamicWorldEvent ToDynamicWorldEvent() {
				var dynamicWorldEvent = new DynamicWorldEvent();
				dynamicWorldEvent.Initialize(
					data: GameData.instance.GetAsset<DynamicWorldEventData>(eventData), 
					duration: duration, 
					region: GuidMapper.instance.GetObjectByGuid<Region>(region), 
					actor: ManagerBehaviour<ActorManager>.instance.GetActor(actorId));
				return dynamicWorldEvent;
			}

			/// <summary>
			/// Effects are not stored in full: each one takes its data from the difficulty entry at
			/// its saved index, so that data comes from the difficulty passed in.
			/// </summary>
			public StaticWorldEvent ToStaticWorldEvent(int difficulty) {
				var staticWorldEvent = new StaticWorldEvent();
				staticWorldEvent.Initialize(
					data: GameData.instance.GetAsset<StaticWorldEventData>(eventData), 
					duration: duration, 
					region: GuidMapper.instance.GetObjectByGuid<Region>(region), 
					actor: ManagerBehaviour<ActorManager>.instance.GetActor(actorId));
				foreach (var serializedEffect in effects) {
					staticWorldEvent.effects.Add(serializedEffect.ToWorldEventEffect(staticWorldEvent, difficulty));
				}
				return staticWorldEvent;
			}
			
			/// <summary>
			/// Effects are recorded only for static events, each with its position so
			/// ToWorldEventEffect can find its data again.
			/// </summary>
			public static SerializedWorldEvent FromWorldEvent(WorldEventBase e) {
				var serializedWorldEvent = new SerializedWorldEvent {
					eventData = e.data.name,
					duration = e.duration,
					// An event with no region (rolled while the actor had no building) is kept as
					// Guid.Empty, as an effect's missing region is; its load finds no region.
					region = e.region != null ? GuidMapper.instance.GetGUIDForObject(e.region) : Guid.Empty,
					actorId = e.actor.id,
				};

				if (e is StaticWorldEvent staticEvent) {
					for (int i = 0; i < staticEvent.effects.Count; i++) {
						var effect = staticEvent.effects[i];
						serializedWorldEvent.effects.Add(SerializedWorldEventEffect.FromWorldEventEffect(effect, i));
					}
				}

				return serializedWorldEvent;
			}
		}

		/// <summary>
		/// Savegame form of one effect: products, buildings, vehicles and recipes are kept as
		/// prefab identifiers, and the network as a string.
		/// </summary>
		[Serializable]
		internal class SerializedWorldEventEffect {
			public int effectIndex;
			public Guid region;
	
			public List<SavegamePrefabIdentifier> products = new List<SavegamePrefabIdentifier>();
			public List<SavegamePrefabIdentifier> buildings = new List<SavegamePrefabIdentifier>();
			public List<SavegamePrefabIdentifier> vehicles = new List<SavegamePrefabIdentifier>();
			public List<SavegamePrefabIdentifier> recipes = new List<SavegamePrefabIdentifier>();
			public string network;

			/// <summary>
			/// Guid.Empty stands for no region and skips the RegionManager lookup.
			/// </summary>
			public WorldEventEffect ToWorldEventEffect(StaticWorldEvent e, int difficulty) {
				Region region = null;
				if (this.region != Guid.Empty) {
					region = ManagerBehaviour<RegionManager>.instance.GetRegionById(this.region);
				}
				var worldEventEffect = new WorldEventEffect {
					data			= e.GetData<StaticWorldEventData>().GetDifficulty(difficulty).effects[effectIndex],
					region			= region
				};
				foreach (var id in products) 	worldEventEffect.products .Add((ProductDefinition) id.GetPrefab());
				foreach (var id in buildings) 	worldEventEffect.buildings.Add((Building)		   id.GetPrefab());
				foreach (var id in vehicles) 	worldEventEffect.vehicles .Add((Vehicle)		   id.GetPrefab());
				foreach (var id in recipes) 	worldEventEffect.recipes  .Add((Recipe)			   id.GetPrefab());
				worldEventEffect.network = network;
				return worldEventEffect;
			}

			/// <summary>
			/// Stores region.id here, while the owning event stores its region through GuidMapper;
			/// ToWorldEventEffect reads this value back through RegionManager.
			/// </summary>
			public static SerializedWorldEventEffect FromWorldEventEffect(WorldEventEffect effect, int effectIndex) {
				var serializedWorldEventEffect = new SerializedWorldEventEffect();
				var regionGuid = Guid.Empty;
				if (effect.region != null) {
					regionGuid = effect.region.id;
				}
				serializedWorldEventEffect.effectIndex = effectIndex;
				serializedWorldEventEffect.region = regionGuid;
				foreach(ProductDefinition product in effect.products) 	 serializedWorldEventEffect.products	.Add(SavegamePrefabIdentifier.Create<ProductDefinition>(product));
				foreach(Building building in effect.buildings) 			 serializedWorldEventEffect.buildings.Add(SavegamePrefabIdentifier.Create<Building>(building));
				foreach(Vehicle vehicle in effect.vehicles) 				 serializedWorldEventEffect.vehicles .Add(SavegamePrefabIdentifier.Create<Vehicle>(vehicle));
				
				foreach(Recipe recipe in effect.recipes) 				 serializedWorldEventEffect.recipes .Add(SavegamePrefabIdentifier.Create<Recipe>(recipe));
				serializedWorldEventEffect.network = effect.network;
				return serializedWorldEventEffect;
			}
		}
		#endregion
	
	}
}
