using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Single per-frame dispatcher that calls registered objects grouped by concrete type; it
	/// survives scene loads and drops any duplicate instance.
	/// </summary>
	public class CustomUpdateManager : ManagerBehaviour<CustomUpdateManager>
	{
		private Dictionary<Type, List<ICustomLateUpdatable>> _lateUpdatables = new Dictionary<Type, List<ICustomLateUpdatable>>();

		private HashSet<ICustomLateUpdatable> _lateUpdatableLookup = new HashSet<ICustomLateUpdatable>();

		private Dictionary<Type, List<ICustomUpdateble>> _updatables = new Dictionary<Type, List<ICustomUpdateble>>();

		private HashSet<ICustomUpdateble> _updatableLookup = new HashSet<ICustomUpdateble>();

		private void Awake()
		{
			if ((bool)instance && instance != this)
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
			// The hash set rejects duplicates, so an object registered twice is still updated once
			// per frame.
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
			// Copies the keys first, so a callback that registers a new type does not change the
			// dictionary during enumeration.
			List<Type> list = ListPool<Type>.Get();
			foreach (Type key in _updatables.Keys)
			{
				list.Add(key);
			}
			foreach (Type item in list)
			{
				List<ICustomUpdateble> list2 = _updatables[item];
				for (int i = 0; i < list2.Count; i++)
				{
					ICustomUpdateble customUpdateble = list2[i];
					try
					{
						// Destroyed or inactive entries are removed, not skipped; an object must
						// register again after re-enabling. The swap-removal changes order, and
						// i-- rechecks the element moved into this slot.
						if ((UnityEngine.Object)(object)customUpdateble != null && customUpdateble.isActiveAndEnabled)
						{
							customUpdateble.CustomUpdate();
							continue;
						}
						_updatableLookup.Remove(customUpdateble);
						list2.RemoveAtUnsorted(i--);
					}
					catch (Exception exception)
					{
						Debug.LogException(exception);
					}
				}
			}
			ListPool<Type>.Return(list);
		}

		private void LateUpdate()
		{
			List<Type> list = ListPool<Type>.Get();
			foreach (Type key in _lateUpdatables.Keys)
			{
				list.Add(key);
			}
			foreach (Type item in list)
			{
				List<ICustomLateUpdatable> list2 = _lateUpdatables[item];
				for (int i = 0; i < list2.Count; i++)
				{
					ICustomLateUpdatable customLateUpdatable = list2[i];
					try
					{
						if ((UnityEngine.Object)(object)customLateUpdatable != null && customLateUpdatable.isActiveAndEnabled)
						{
							customLateUpdatable.CustomLateUpdate();
							continue;
						}
						_lateUpdatableLookup.Remove(customLateUpdatable);
						list2.RemoveAtUnsorted(i--);
					}
					catch (Exception exception)
					{
						Debug.LogException(exception);
					}
				}
			}
			ListPool<Type>.Return(list);
		}
	}
}
