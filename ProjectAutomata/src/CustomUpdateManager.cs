/*
 * Singleton that drives per-frame callbacks for registered objects. Objects register through
 * Register and are grouped into lists keyed by their runtime type. Unity's Update and LateUpdate
 * then walk every list, calling CustomUpdate or CustomLateUpdate. The hash sets keep each object
 * registered at most once per kind. During a pass, an entry that is destroyed or not active and
 * enabled is dropped from both its list and its set. An exception thrown by one callback is logged
 * and the pass carries on with the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class CustomUpdateManager : ManagerBehaviour<CustomUpdateManager>
	{
		private Dictionary<Type, List<ICustomLateUpdatable>> _lateUpdatables = new Dictionary<Type, List<ICustomLateUpdatable>>();

		private HashSet<ICustomLateUpdatable> _lateUpdatableLookup = new HashSet<ICustomLateUpdatable>();

		private Dictionary<Type, List<ICustomUpdateble>> _updatables = new Dictionary<Type, List<ICustomUpdateble>>();

		private HashSet<ICustomUpdateble> _updatableLookup = new HashSet<ICustomUpdateble>();

		private void Awake()
		{
			// When another instance already exists, this one destroys its own GameObject;
			// otherwise it persists across scene loads.
			if (instance && instance != this)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
			else
			{
				UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
			}
		}

		public void Register(ICustomUpdateble updatable)
		{
			// HashSet.Add returns false for an object already present, so a repeated registration
			// is ignored.
			if (_updatableLookup.Add(updatable))
			{
				_updatables.GetSafe(updatable.GetType()).Add(updatable);
			}
		}

		public void Register(ICustomLateUpdatable updatable)
		{
			if (_lateUpdatableLookup.Add(updatable))
			{
				_lateUpdatables.GetSafe(updatable.GetType()).Add(updatable);
			}
		}

		private void Update()
		{
			// The keys are copied into a pooled list first, so the loop does not enumerate the
			// dictionary while callbacks run, even if those callbacks register more objects.
			List<Type> types = ListPool<Type>.Get();
			foreach (Type key in _updatables.Keys)
			{
				types.Add(key);
			}
			foreach (Type type in types)
			{
				List<ICustomUpdateble> updatables = _updatables[type];
				for (int i = 0; i < updatables.Count; i++)
				{
					ICustomUpdateble customUpdateble = updatables[i];
					try
					{
						// Casting to UnityEngine.Object uses Unity's overloaded null check, which
						// also treats destroyed objects as null.
						if ((UnityEngine.Object)(object)customUpdateble != null && customUpdateble.isActiveAndEnabled)
						{
							customUpdateble.CustomUpdate();
							continue;
						}
						_updatableLookup.Remove(customUpdateble);
						// Decrementing i makes the next iteration read index i again, now that the
						// element there has been removed.
						updatables.RemoveAtUnsorted(i--);
					}
					catch (Exception exception)
					{
						Debug.LogException(exception);
					}
				}
			}
			ListPool<Type>.Return(types);
		}

		private void LateUpdate()
		{
			// Same pass as Update, applied to the late-update lists and lookup set.
			List<Type> types = ListPool<Type>.Get();
			foreach (Type key in _lateUpdatables.Keys)
			{
				types.Add(key);
			}
			foreach (Type type in types)
			{
				List<ICustomLateUpdatable> lateUpdatables = _lateUpdatables[type];
				for (int i = 0; i < lateUpdatables.Count; i++)
				{
					ICustomLateUpdatable customLateUpdatable = lateUpdatables[i];
					try
					{
						if ((UnityEngine.Object)(object)customLateUpdatable != null && customLateUpdatable.isActiveAndEnabled)
						{
							customLateUpdatable.CustomLateUpdate();
							continue;
						}
						_lateUpdatableLookup.Remove(customLateUpdatable);
						lateUpdatables.RemoveAtUnsorted(i--);
					}
					catch (Exception exception)
					{
						Debug.LogException(exception);
					}
				}
			}
			ListPool<Type>.Return(types);
		}
	}
}
