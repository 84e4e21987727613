/*
 * Provides two singleton bases on top of ManagerBehaviourBase. ManagerBehaviour looks up the scene
 * instance lazily whenever the cached one is null, but searches with FindObjectOfType at most once
 * per frame and only on the thread that made the first lookup. PersistentManagerBehaviour keeps
 * its object across scene loads and destroys a newly awakened object when another of its type
 * already exists.
 */
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Runtime.CompilerServices;

namespace ProjectAutomata
{
	//AUTO FIND SINGLETON OBJECT WhEN IT Called instance
	public class ManagerBehaviour<TInstance> : ManagerBehaviourBase<TInstance> where TInstance : ManagerBehaviour<TInstance>
	{
		/// <summary>
		/// Frame of the last scene search. The initial int.MinValue lets the first lookup search,
		/// and OnDestroy resets it so a replacement can be found in the same frame.
		/// </summary>
		private static int _findObjectOfTypeFrameNumber	= int.MinValue;
		private static int _mainThreadId					= int.MinValue;

		new 
		public static TInstance instance
		{
			get
			{
				if (_instance == null)
				{
					ResolveSingletonInstance();
				}
				return _instance;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void ResolveSingletonInstance() 
		{
			// The thread that makes the first lookup is recorded as the main thread.
			if (_mainThreadId == int.MinValue)
			{
				_mainThreadId = Thread.CurrentThread.ManagedThreadId;
			}
			int frameNumber	= GetFrameNumber();
			// A miss searches only once per frame, so repeated misses in one frame cost one
			// FindObjectOfType. Off the recorded thread the frame number is int.MinValue, which is
			// never greater than the stored value, so no search runs there.
			if (_findObjectOfTypeFrameNumber < frameNumber)
			{ 
				InitializeSingletonInstance (FindObjectOfType<TInstance>());
				_findObjectOfTypeFrameNumber	= frameNumber;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int GetFrameNumber() 
		{
			if (Thread.CurrentThread.ManagedThreadId != _mainThreadId) {
				//No time in async thread
				return int.MinValue;
			}	
			return Time.frameCount;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy ();
			_findObjectOfTypeFrameNumber	= int.MinValue;
		}
	};

	public class PersistentManagerBehaviour<TInstance> : CachedManagerBehaviour<TInstance> where TInstance : PersistentManagerBehaviour<TInstance>
	{
		protected override void Awake()
		{
			var objs = FindObjectsOfType<TInstance>();
			// FindObjectsOfType includes this object, so a length above one means another already
			// exists, and this object is destroyed before base.Awake can register it.
			if (objs.Length > 1)
			{
				Destroy (gameObject);
				return;
			}

			base.Awake ();
			DontDestroyOnLoad (gameObject);
		}
	};
}
