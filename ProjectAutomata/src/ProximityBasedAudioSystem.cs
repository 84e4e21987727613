/*
 * Mixes many registered ambient sources through a small pool of AudioSources. At each interval, a
 * culling pass walks a batch of the registered sources and moves them in and out of a
 * priority-sorted on-screen list. A prioritization pass then hands pooled channels to waiting
 * on-screen entries. When channels run out, it fades out the lowest-priority players. Every frame,
 * the fading step ramps entries up or down and returns a channel to the pool when its fade-out
 * ends. Volume follows zoom while the camera is locked and distance otherwise; pan follows
 * horizontal screen position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class ProximityBasedAudioSystem : ManagerBehaviour<ProximityBasedAudioSystem>
	{
		[Serializable]
		public class Settings
		{
			[Tooltip("0 - Zoomed max, 1 - Zoomed min")]
			public AnimationCurve zoomVolumeMultiply;

			/// <summary>
			/// Caps how many AudioSources CreateNewAudioSource will ever make, which caps how many
			/// ambient sounds can play at once.
			/// </summary>
			public int maxActiveAudioSources = 8;
			public float fadeDuration = 0.5f;
			/// <summary>
			/// Seconds between culling and prioritization passes. Zero runs them every frame.
			/// </summary>
			public float updateInterval = 0.5f;
			
			/// <summary>
			/// Sources checked per culling pass. With 100 sources and 30 per pass, a full sweep
			/// takes four passes.
			/// </summary>
			public int updateCountPerFrame = 30;

			/// <summary>
			/// With a free camera, a source this far away or farther counts as hidden and its
			/// distance volume reaches zero.
			/// </summary>
			public float max3dDistance = 20;
		}

		[SerializeField] Settings settings = default;

		/// <summary>
		/// Where the next culling batch resumes. Null means start again from the first node.
		/// </summary>
		LinkedListNode<ProximityBasedAudioSource> _currentNode;

		LinkedList<ProximityBasedAudioSource> _sources = new LinkedList<ProximityBasedAudioSource>();
		Dictionary<ProximityBasedAudioSource, ProximitySourceEntry> _entryMap = new Dictionary<ProximityBasedAudioSource, ProximitySourceEntry>();

		/// <summary>
		/// Lets UnRegister find a source's node directly, remove it and move the cursor past it.
		/// </summary>
		Dictionary<ProximityBasedAudioSource, LinkedListNode<ProximityBasedAudioSource>> _nodeMap = new Dictionary<ProximityBasedAudioSource, LinkedListNode<ProximityBasedAudioSource>>();

		/// <summary>
		/// Sorted with a negated comparer, so index 0 holds the highest priority and the last index
		/// the lowest.
		/// </summary>
		SortedList<ProximitySourceEntry> proximitySourcesOnScreen;

		List<ProximitySourceEntry> fadingIn = new List<ProximitySourceEntry>();
		List<ProximitySourceEntry> fadingOut = new List<ProximitySourceEntry>();

		ObjectPool<AudioSource> disabledAudioSourcesPool;

		Transform audioSourceParent;

		int createdAudioSourcesCount;

		protected void Awake()
		{
			disabledAudioSourcesPool = new ObjectPool<AudioSource>(CreateNewAudioSource,
				(s) =>
				{
					s.Stop();
				}, null);
			proximitySourcesOnScreen = new SortedList<ProximitySourceEntry>(Comparer<ProximitySourceEntry>.Create(
				(x, y) => -x.CompareTo(y)));
		}

		float nextUpdateTime = 0;
		float globalZoomFading;

		bool isLockedCamera;

		Vector3 cameraPos;
		/// <summary>
		/// Reciprocal of max3dDistance. For example, 20 gives 0.05, so a source 10 units away plays
		/// at half volume.
		/// </summary>
		float distanceFadingRatio;

		void Update()
		{
			var update = true;
			if (!Mathf.Approximately(settings.updateInterval, 0))
			{
				// Counts down in unscaled time, so passes keep running when the time scale
				// changes.
				nextUpdateTime -= Time.unscaledDeltaTime;

				update = nextUpdateTime <= 0;

				if (update)
					nextUpdateTime = settings.updateInterval;
			}

			// Camera state is refreshed every frame, not only on passes, because UpdateFading uses
			// it each frame.
			var cameraManager = ManagerBehaviour<CameraManager>.instance;

			distanceFadingRatio = 1 / settings.max3dDistance;

			isLockedCamera = cameraManager.activeMode is LockedCameraMode;

			cameraPos = cameraManager.targetCamera.transform.position;

			globalZoomFading = GetZoomAudioFading(cameraManager);

			if (update)
			{
				ManageCulling(cameraManager);
				ManagePrioritization(cameraManager);
			}

			UpdateFading();
		}

		void ManagePrioritization(CameraManager cameraManager)
		{
			// Counts waiting entries that could play but got no channel from the pool.
			var emptyChannelCount = 0;

			#region PlayChannel assigning and updating

			foreach (var entry in proximitySourcesOnScreen)
			{
				var playing = entry.isPlaying;
				// A non-looping sound that ended on its own is unqueued and its channel freed. The
				// next culling check then sees it as hidden and removes it, until Queue is called
				// again.
				if (!entry.loop && entry.hasAudioSource && !playing &&
					!entry.isFadingOut && !entry.isFadingIn)
				{
					entry.isQueued = false;
					FreeAudioSource(entry);
					continue;
				}

				if (!playing)
				{
					if (CanPlay(entry))
					{
						var newAudioSource = disabledAudioSourcesPool.Get();

						if (newAudioSource != null)
						{
							InitializeAndPlay(entry, newAudioSource);

							FadeIn(entry);
						}
						else
						{
							emptyChannelCount++;
						}
					}
				}
				else
				{
					// Entries in mid-fade are skipped because UpdateFading sets their volume each
					// frame.
					if (!entry.isFadingIn && !entry.isFadingOut)
						UpdateSourceEntry(
							entry,
							GetScreenSpacePos(entry, cameraManager),
							GetZoomAudioFading(entry.proximitySource)
						);
				}
			}

			#endregion

			#region Preempt other sounds via fading

			// Channels already fading out will soon free up, so they reduce the shortage.
			emptyChannelCount -= fadingOut.Count;

			// Walks from the lowest priority upward, fading out one player per missing channel. A
			// waiting entry found first cancels its own shortage, so lower-priority waiters never
			// push out higher-priority players. For example, two waiters with one channel already
			// fading out cause one more fade-out.
			for (var i = proximitySourcesOnScreen.Count - 1; i >= 0 && emptyChannelCount > 0; i--)
			{
				var targetEntry = proximitySourcesOnScreen[i];

				if (targetEntry.isPlaying && !targetEntry.isFadingOut)
				{
					FadeOut(targetEntry);
					emptyChannelCount--;
				}
				else if (!targetEntry.isPlaying)
				{
					emptyChannelCount--;
				}
			}

			#endregion
		}

		void ManageCulling(CameraManager cameraManager)
		{
			// Resetting the cursor makes the next registrations get scanned from the first node.
			if (_sources.Count == 0)
			{
				_currentNode = null;
				return;
			}

			if (_currentNode == null)
				_currentNode = _sources.First;

			for (var i = 0; i < settings.updateCountPerFrame; i++)
			{
				var source = _currentNode.Value;

				bool isVisible;

				if (source.cullObject != null)
				{
					// An unqueued source always counts as hidden, whichever visibility test is
					// used.
					isVisible = (CullManager.instance.IsVisible(source.cullObject)) && source.isQueued;
				}
				else
				{
					var viewportPoint = cameraManager.targetCamera.WorldToViewportPoint(source.transform.position);

					isVisible = IsVisible(viewportPoint) && source.isQueued;
				}

				// Only changes in visibility touch the on-screen list, which keeps each entry in
				// it at most once.
				if (isVisible && !source.isVisible)
				{
					proximitySourcesOnScreen.Add(_entryMap[source]);
				}
				else if (!isVisible && source.isVisible)
				{
					ForcedRemovedFromVisible(source);
				}

				source.isVisible = isVisible;

				_currentNode = _currentNode.Next;

				// A batch stops at the list's end. The null cursor makes the next pass restart
				// from First.
				if (_currentNode == null)
					break;
			}
		}

		/// <summary>
		/// Returns false if the source wasn't marked visible or its entry isn't listed. Otherwise
		/// it starts a fade-out and drops the entry from the list, so the fading step returns the
		/// channel later.
		/// </summary>
		bool ForcedRemovedFromVisible(ProximityBasedAudioSource source)
		{
			if (!source.isVisible)
				return false;

			var visibleEntryIndex = proximitySourcesOnScreen.IndexOf(_entryMap[source]);

			if (visibleEntryIndex < 0)
			{
				return false;
			}

			var visibleEntry = proximitySourcesOnScreen[visibleEntryIndex];

			if (!visibleEntry.isFadingOut)
				FadeOut(visibleEntry);

			proximitySourcesOnScreen.RemoveAt(visibleEntryIndex);
			return true;
		}

		void UpdateFading()
		{
			var cameraManager = ManagerBehaviour<CameraManager>.instance;

			// Max with Epsilon keeps a zero duration from dividing by zero. For example, 0.5 gives
			// a speed of 2, so a fade takes half a second.
			var fadingTimeSpeed = 1 / Mathf.Max(settings.fadeDuration, float.Epsilon);

			foreach (var entry in fadingIn)
			{
				if (entry.isFadingIn)
				{
					entry.fadeTime = Mathf.Clamp01(entry.fadeTime + Time.unscaledDeltaTime * fadingTimeSpeed);

					entry.isFadingIn = entry.fadeTime < 1;

					UpdateSourceEntry(
						entry,
						GetScreenSpacePos(entry, cameraManager),
						entry.fadeTime * GetZoomAudioFading(entry.proximitySource));
				}
			}

			foreach (var entry in fadingOut)
			{
				if (entry.isFadingOut)
				{
					entry.fadeTime = Mathf.Clamp01(entry.fadeTime - Time.unscaledDeltaTime * fadingTimeSpeed);

					entry.isFadingOut = entry.fadeTime > 0;

					var screenSpacePosition = GetScreenSpacePos(entry, cameraManager);

					if (entry.hasAudioSource)
					{
						UpdateSourceEntry(
							entry,
							screenSpacePosition,
							entry.fadeTime * (entry.isValid || isLockedCamera ? GetZoomAudioFading(entry.proximitySource) : 0)
						);

						if (!entry.isFadingOut)
						{
							FreeAudioSource(entry);
						}
					}
					else
					{
						// An entry with no channel has nothing to fade, so clearing the flag lets
						// the prune below drop it.
						entry.isFadingOut = false;
					}
				}
			}

			// Both lists are pruned after the loops, so neither is changed while being iterated.
			fadingIn.RemoveAllUnsorted(e => !e.isFadingIn);
			fadingOut.RemoveAllUnsorted(e => !e.isFadingOut);
		}

		void UpdateSourceEntry(ProximitySourceEntry entry, Vector2 screenSpacePosition, float volumeMultiplier)
		{
			// Falls back to the cached volume and pitch once the source object is destroyed, so a
			// fade-out can still finish.
			var newVolume = entry.isValid ? entry.proximitySource.volume : entry.lastVolume;
			entry.lastVolume = newVolume;

			var newPitch = entry.isValid ? entry.proximitySource.pitch : entry.lastPitch;
			entry.lastPitch = newPitch;

			if (entry.audioSource != null)
			{
				entry.audioSource.volume = newVolume * volumeMultiplier *
					GameOptions.soundAmbianceVolume;
				// Maps viewport x from 0..1 to a pan of -1..1. For example, x 0.75 gives 0.5,
				// right of centre; off-screen x clamps to full left or full right.
				entry.audioSource.panStereo = Mathf.Clamp01(screenSpacePosition.x) * 2 - 1;
				entry.audioSource.pitch = newPitch;
			}
		}

		void InitializeAndPlay(ProximitySourceEntry entry, AudioSource audioSource)
		{
			entry.audioSource = audioSource;

			var proximitySource = entry.proximitySource;

			proximitySource.audioEvent.Play(audioSource, entry.seed, 1);

			entry.lastPitch = proximitySource.pitch;
			entry.lastVolume = proximitySource.volume;
			entry.audioSource.loop = entry.proximitySource.loop;

			entry.proximitySource.isPlaying = true;

			// Starts silent. FadeIn and UpdateFading then raise the volume.
			audioSource.volume = 0;
		}

		void FreeAudioSource(ProximitySourceEntry entry)
		{
			if (!entry.hasAudioSource)
				return;

			disabledAudioSourcesPool.Return(entry.audioSource);

			entry.audioSource = null;

			entry.proximitySource.isPlaying = false;

			// Clearing both fade flags makes the entry read as idle, so the fade lists prune it.
			entry.isFadingIn = false;
			entry.isFadingOut = false;
		}

		void FadeOut(ProximitySourceEntry entry)
		{
			if (!entry.hasAudioSource)
				return;

			// Cancelling one fade before starting the other keeps an entry in at most one fade
			// list. fadeTime is left unchanged, so a fade-out starting during a fade-in ramps down
			// from the current level.
			if (entry.isFadingIn)
			{
				fadingIn.Remove(entry);
				entry.isFadingIn = false;
			}

			entry.isFadingOut = true;
			fadingOut.Add(entry);
		}

		void FadeIn(ProximitySourceEntry entry)
		{
			if (!entry.hasAudioSource)
				return;

			if (entry.isFadingOut)
			{
				fadingOut.Remove(entry);
				entry.isFadingOut = false;
			}

			entry.isFadingIn = true;
			fadingIn.Add(entry);
		}

		AudioSource CreateNewAudioSource()
		{
			// All pooled sources live as components on one child object, which is created on first
			// use.
			if (createdAudioSourcesCount >= settings.maxActiveAudioSources)
				return null;

			createdAudioSourcesCount++;

			if (audioSourceParent == null)
			{
				audioSourceParent = new GameObject("Proximity Base Audio Sources").transform;
				audioSourceParent.SetParent(transform, false);
			}

			var source = audioSourceParent.gameObject.AddComponent<AudioSource>();

			source.playOnAwake = false;

			return source;
		}
		
		float GetZoomAudioFading(CameraManager cameraManager)
		{
			if (cameraManager.activeMode is LockedCameraMode lockedMode)
			{
				// Zoom is inverted so that curve input 0 means fully zoomed in, matching the
				// tooltip. Other camera modes get full volume.
				var zoomFactor = 1 - lockedMode.normalizedZoom;
				return Mathf.Clamp01(settings.zoomVolumeMultiply.Evaluate(zoomFactor));
			}

			return 1;
		}

		float GetZoomAudioFading(ProximityBasedAudioSource source)
		{
			if (isLockedCamera)
				return globalZoomFading;

			// Linear falloff. With max distance 20, a source 5 units away gives 1 - 5 * 0.05 =
			// 0.75, and one at 20 or more gives 0.
			return Mathf.Clamp01(1 - Vector3.Distance(source.transform.position, cameraPos) * distanceFadingRatio);
		}

		bool CanPlay(ProximitySourceEntry entry)
		{
			// An entry gets a channel only when its source has an audio event assigned.
			return entry.proximitySource?.audioEvent;
		}

		public bool IsVisibleWorld(Vector3 worldPos)
		{
			var screenPosSpace = GetScreenSpacePos(worldPos, ManagerBehaviour<CameraManager>.instance);

			// Viewport z is the depth from the camera. With a free camera, a point on screen but
			// at or beyond max3dDistance still counts as hidden.
			if(!isLockedCamera && Mathf.Abs(screenPosSpace.z) >= settings.max3dDistance)
				return false;

			return screenPosSpace.x >= 0 && screenPosSpace.x <= 1 && screenPosSpace.y >= 0 && screenPosSpace.y <= 1;
		}

		bool IsVisible(Vector3 screenSpacePos)
		{
			if (!isLockedCamera && Mathf.Abs(screenSpacePos.z) >= settings.max3dDistance)
				return false;

			return screenSpacePos.x >= 0 && screenSpacePos.x <= 1 && screenSpacePos.y >= 0 && screenSpacePos.y <= 1;
		}

		Vector2 GetScreenSpacePos(ProximitySourceEntry entry, CameraManager cameraManager)
		{
			// Caches the last position, so a destroyed source keeps its pan while it fades out.
			if (!entry.isValid)
				return entry.lastScreenSpacePosition;
			
			return entry.lastScreenSpacePosition =
				cameraManager.targetCamera.WorldToViewportPoint(entry.proximitySource.transform.position);
		}

		Vector3 GetScreenSpacePos(Vector3 worldPos, CameraManager cameraManager)
		{
			return cameraManager.targetCamera.WorldToViewportPoint(worldPos);
		}

		internal void Register(ProximityBasedAudioSource source)
		{
			// Duplicate registrations are ignored. New sources join the end of the culling order.
			if (!_entryMap.ContainsKey(source))
			{
				_entryMap.Add(source, new ProximitySourceEntry(source));

				_nodeMap[source] = _sources.AddLast(source);
			}
		}

		internal bool UnRegister(ProximityBasedAudioSource source)
		{
			// Starts a fade-out before removal. The entry stays in fadingOut and finishes using
			// its cached volume, pitch and position.
			ForcedRemovedFromVisible(source);
			source.isVisible = false;

			if (!_nodeMap.TryGetValue(source, out var node))
			{
				return false;
			}

			_nodeMap.Remove(source);

			// Moving the cursor on first keeps culling from resuming at a detached node.
			if (_currentNode == node)
				_currentNode = node.Next;

			_sources.Remove(node);

			_entryMap.Remove(source);

			return true;
		}

		internal void UpdateSound(ProximityBasedAudioSource source)
		{
			if (!source.isPlaying)
				return;

			foreach (var entry in proximitySourcesOnScreen)
			{
				if (entry.proximitySource == source)
				{
					// Replays the source's current audio event on the channel it already has, so a
					// changed event is heard at once.
					source.audioEvent.Play(entry.audioSource, entry.seed, 1);
				}
			}
		}

		/// <summary>
		/// Per-source state that can outlive the source object: cached volume, pitch and screen
		/// position, fade progress from 0 to 1, and the assigned channel. The queue and fade flags
		/// are stored on the source itself.
		/// </summary>
		class ProximitySourceEntry : IComparable<ProximitySourceEntry>
		{
			public readonly ProximityBasedAudioSource proximitySource;

			public float lastVolume;
			public float lastPitch;
			public float fadeTime;

			public Vector2 lastScreenSpacePosition;

			public AudioSource audioSource;
			/// <summary>
			/// True only while a channel is assigned and actually playing. A non-looping clip that
			/// has ended reads false.
			/// </summary>
			public bool isPlaying => hasAudioSource && audioSource.isPlaying;

			public bool isQueued
			{
				get => proximitySource.isQueued;
				set => proximitySource.isQueued = value;
			}

			public bool isFadingOut
			{
				get => proximitySource.isFadingOut;
				set => proximitySource.isFadingOut = value;
			}

			public bool isFadingIn
			{
				get => proximitySource.isFadingIn;
				set => proximitySource.isFadingIn = value;
			}

			public int seed => proximitySource.seed;

			public bool isValid => proximitySource != null;
			public bool hasAudioSource => audioSource != null;

			public bool loop => proximitySource.loop;

			public ProximitySourceEntry(ProximityBasedAudioSource proximitySource)
			{
				this.proximitySource = proximitySource;
			}

			public int CompareTo(ProximitySourceEntry other)
			{
				return proximitySource.CompareTo(other.proximitySource);
			}
		}
	}
}
