/*
 * Spreads prefab instantiation over several frames. While playing, EnqueueInstantiation appends
 * entries to a first-in, first-out queue. LateUpdate instantiates up to minInstantiationsPerFrame
 * of them each frame and passes each new object to its callback. OnBeforeSavegameSave drains the
 * whole queue at once, and outside play mode entries run immediately.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

public class InstantiationManager : MonoBehaviour
{
	public class InstantiationQueueEntry
	{
		public GameObject prefab;

		public Action<GameObject> callback;

		/// <summary>
		/// Set to the manager's own GameObject when the caller passes none.
		/// </summary>
		public GameObject context;
	}

	private static InstantiationManager _instance;

	[Header("Settings")]
	public int minInstantiationsPerFrame = 10;

	private LinkedList<InstantiationQueueEntry> instantiationQueue = new LinkedList<InstantiationQueueEntry>();

	public static InstantiationManager instance
	{
		get
		{
			// Falls back to a scene search when read before Awake has run or after the cached
			// object was destroyed.
			if (_instance == null)
			{
				_instance = FindObjectOfType<InstantiationManager>();
			}
			return _instance;
		}
	}

	public void Awake()
	{
		_instance = this;
	}

	public void EnqueueInstantiation(GameObject prefab, Action<GameObject> callback = null, GameObject context = null)
	{
		if (context == null)
		{
			context = base.gameObject;
		}
		// The prefab check comes after the context default, and it stops null prefabs from
		// reaching the queue.
		if (prefab == null)
		{
			throw new NullReferenceException("Instantiation enqueue prefab cannot be null!");
		}
		InstantiationQueueEntry instantiation = new InstantiationQueueEntry
		{
			callback = callback,
			prefab = prefab,
			context = context
		};
		if (Application.isPlaying)
		{
			instantiationQueue.AddLast(instantiation);
		}
		else
		{
			RunInstantiation(instantiation);
		}
	}

	public void LateUpdate()
	{
		if (instantiationQueue.Count == 0)
		{
			return;
		}
		// Caps work at this many entries per frame: 25 queued entries at 10 per frame take three
		// frames (10, 10, 5).
		for (int i = 0; i < minInstantiationsPerFrame; i++)
		{
			if (instantiationQueue.Count != 0)
			{
				// The entry is removed only after it runs, so an exception from Instantiate or the
				// callback leaves it at the head for the next frame.
				RunInstantiation(instantiationQueue.First.Value);
				instantiationQueue.RemoveFirst();
				continue;
			}
			break;
		}
	}

	private void RunInstantiation(InstantiationQueueEntry instantiation)
	{
		GameObject obj = UnityEngine.Object.Instantiate(instantiation.prefab);
		instantiation.callback?.Invoke(obj);
	}

	public void OnBeforeSavegameSave()
	{
		// Drains the queue with no per-frame cap, so every queued object exists before the save
		// goes ahead.
		while (instantiationQueue.Count > 0)
		{
			RunInstantiation(instantiationQueue.First.Value);
			instantiationQueue.RemoveFirst();
		}
	}
}
