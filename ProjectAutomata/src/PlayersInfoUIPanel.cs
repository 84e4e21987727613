/*
 * Panel listing one entry per player actor, plus state actors when the scenario allows building as
 * a state. The list is built when the world becomes ready and then kept in step with actor
 * registration events. While enabled, the panel also opens the sell-buildings confirmation on
 * request events. Adding AI players is allowed only during scenario editing.
 */
namespace ProjectAutomata
{
	using System.Collections.Generic;
	using UnityEngine;

	[LocalizedType]
	public class PlayersInfoUIPanel : MonoBehaviour, IWorldReadyListener
	{
		public List<ActorInfoElement> actorViewModels { get; } = new List<ActorInfoElement>();

		public SellCompanyBuildingsConfirmation sellCompanyBuildingPopup;

		public bool canAddAiPlayers
		{
			get
			{
				return ManagerBehaviour<ScenarioManager>.instance.isEditing;
			}
		}

		public bool canAddMoreAiPlayers
		{
			get
			{
				// AI players are capped at one below the region count: 8 regions allow up to 7.
				return this.canAddAiPlayers && ManagerBehaviour<AiPlayerManager>.instance.aiPlayers.count < ManagerBehaviour<RegionManager>.instance.regionCount - 1;
			}
		}

		public void TogglePanel()
		{
			base.gameObject.SetActive(!base.gameObject.activeSelf);
		}

		public void CreateAiPlayer()
		{
			ManagerBehaviour<AiPlayerManager>.instance.SpawnPlayer();
		}

		private void OpenSellCompanyBuildingsPopup(OpenSellCompanyBuildingsRequestEvent evt)
		{
			if (this.sellCompanyBuildingPopup)
			{
				this.sellCompanyBuildingPopup.Activate(evt.buildingsToSell);
			}
		}

		private void OnActorRegistered(IActor actor)
		{
			this.AddActorViewModel(actor);
		}

		private void OnActorDeregistered(IActor actor)
		{
			// Removes by actor reference, including any duplicate entries.
			this.actorViewModels.RemoveAll((ActorInfoElement viewModel) => viewModel.actor == actor);
		}

		private void AddActorViewModel(IActor actor)
		{
			if (this.CanShowActor(actor))
			{
				ActorInfoElement item = new ActorInfoElement(actor);
				this.actorViewModels.Add(item);
			}
		}

		private bool CanShowActor(IActor actor)
		{
			// Players are always listed; states only when the scenario allows building as a state.
			return actor is IPlayer || (actor is State && ManagerBehaviour<ScenarioManager>.instance.CanBuildAsState());
		}

		private void OnEnable()
		{
			// The receiver is registered only while enabled, so requests that arrive while the
			// panel is hidden are not handled here.
			ManagerBehaviour<EventDispatcher>.instance.AddReceiver<OpenSellCompanyBuildingsRequestEvent>(this, OpenSellCompanyBuildingsPopup);
		}

		private void OnDisable()
		{
			if (ManagerBehaviour<EventDispatcher>.instance != null)
			{
				ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<OpenSellCompanyBuildingsRequestEvent>(this);
			}
			if (this.sellCompanyBuildingPopup)
			{
				// Hiding the panel also closes the popup, which hands its pooled list back.
				this.sellCompanyBuildingPopup.gameObject.SetActive(false);
			}
		}

		private void OnDestroy()
		{
			if (ManagerBehaviour<ActorManager>.instance != null)
			{
				ManagerBehaviour<ActorManager>.instance.actorRegistered -= OnActorRegistered;
				ManagerBehaviour<ActorManager>.instance.actorDeregistered -= OnActorDeregistered;
			}
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			// Cleared first so repeated world-ready calls don't duplicate entries; the fill
			// happens before subscribing.
			this.actorViewModels.Clear();
			foreach (IActor actor in ManagerBehaviour<ActorManager>.instance.actors)
			{
				this.AddActorViewModel(actor);
			}
			ManagerBehaviour<ActorManager>.instance.actorRegistered += OnActorRegistered;
			ManagerBehaviour<ActorManager>.instance.actorDeregistered += OnActorDeregistered;
		}
	}
}
