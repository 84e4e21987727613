/*
 * Marks a scene object as an ambient sound source for ProximityBasedAudioSystem. It registers with
 * the system while enabled and unregisters when disabled. The system reads its volume, pitch, loop
 * and audio event, and writes its visible, playing and fading flags. Only a queued source can
 * become audible.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	public class ProximityBasedAudioSource : MonoBehaviour, IComparable<ProximityBasedAudioSource>
	{
		[Range(0, 1)]
		public float volume = 1;
		public float pitch = 1;
		
		public float priority;

		public bool queueOnAwake = true;
		public bool loop = true;

		[GameDataObjectProperty(typeof(AudioEvent))]
		public AudioEvent audioEvent;

		public int seed { get; set; }

		public bool isVisible { get; internal set; }
		public bool isFadingOut { get; set; }
		public bool isFadingIn { get; set; }
		public bool isPlaying { get; set; }

		public bool isQueued { get; set; }

		public float Priority
		{
			get => priority;
			set => priority = value;
		}

		LazyComponentRef<ICullObject> _cullObject;

		public ICullObject cullObject { get => _cullObject.Get(this); }

		protected virtual void Awake()
		{
			if(queueOnAwake)
				Queue();
		}

		[ContextMenu("Queue")]
		public void Queue()
		{
			isQueued = true;
		}

		public void Stop()
		{
			isQueued = false;
		}

		void OnEnable()
		{
			ProximityBasedAudioSystem.instance?.Register(this);
		}

		void OnDisable()
		{
			ProximityBasedAudioSystem.instance?.UnRegister(this);
		}

		/// <summary>
		/// Orders by ascending priority. The system sorts with this comparison reversed, so higher
		/// priority comes first.
		/// </summary>
		public int CompareTo(ProximityBasedAudioSource other)
		{
			return priority.CompareTo(other.Priority);
		}
	}
}
