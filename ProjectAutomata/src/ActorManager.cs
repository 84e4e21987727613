/*
 * Keeps the registry of every actor as a saved list plus an id lookup that is rebuilt after
 * loading, hands out rising ids from a saved counter, and raises an event on each register and
 * deregister. Registering also parents a MonoBehaviour actor under this manager's transform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameManagerObject(queue = 1)]
	public class ActorManager : ManagerBehaviour<ActorManager>
	{
		[SavegameEntityList]
		private List<IActor> _actors = new List<IActor>();

		/// <summary>
		/// Not saved. AfterSavegameLoad refills it from the saved list, so GetActor finds loaded
		/// actors only after that call.
		/// </summary>
		private Dictionary<int, IActor> _actorsById = new Dictionary<int, IActor>();

		[SavegameSerialized]
		private int _uniqueActorId = 1;

		public ReadOnlyList<IActor> actors => new ReadOnlyList<IActor>(_actors);

		public event Action<IActor> actorRegistered;
		public event Action<IActor> actorDeregistered;

		public int GetUniqueActorId()
		{
			return _uniqueActorId++;
		}

		public void DeregisterActor(IActor actor)
		{
			_actors.Remove(actor);
			_actorsById.Remove(actor.id);
			actorDeregistered?.Invoke(actor);
		}

		public void RegisterActor(IActor actor)
		{
			_actors.Add(actor);
			_actorsById[actor.id] = actor;
			if (actor is MonoBehaviour m && m != null)
				m.transform.SetParent(transform, false);
			actorRegistered?.Invoke(actor);
		}

		public IActor GetActor(int actorId)
		{
			if (!_actorsById.TryGetValue(actorId, out var actor))
				return null;
			return actor;
		}

		public void AfterSavegameLoad()
		{
			foreach (var actor in _actors)
				_actorsById[actor.id] = actor;
		}

		protected override void OnDestroy()
		{
			Player.ClearActiveActor();
			base.OnDestroy();
		}
	}
}
