/*
 * Switches a building's animations and proximity audio on or off. They run only when the building
 * is enabled, meets its requirements, is working and is visible to the cull manager.
 * CustomUpdateManager drives polling at jittered intervals. OnVisualizationChanged rebuilds the
 * animation list for a new visualization and forces the state to be reapplied.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	public class BuildingEffectsChecker : BuildingBehaviour, IVisualizationChangedListener, ICustomUpdateble
	{
		GameObject ICustomUpdateble.gameObject
		{
			get
			{
				return gameObject;
			}
		}

		bool ICustomUpdateble.isActiveAndEnabled
		{
			get
			{
				return isActiveAndEnabled;
			}
		}

		/// <summary>
		/// Audio sources and the cull object are gathered once here; animations arrive later
		/// through OnVisualizationChanged.
		/// </summary>
		private void Awake()
		{
			this._cullObject = GetComponent<ICullObject>();
			GetComponents<ProximityBasedAudioSource>(this._audioSources);
			this._timeToNextUpdate = this.averageUpdateInterval;
		}

		private void OnEnable()
		{
			ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
		}

		/// <summary>
		/// The timer is frozen while paused and counts unscaled time, so game speed does not change
		/// how often effects are checked.
		/// </summary>
		public void CustomUpdate()
		{
			if (ManagerBehaviour<SpeedControls>.instance.isPaused)
			{
				return;
			}
			this._timeToNextUpdate -= Time.unscaledDeltaTime;
			if (this._timeToNextUpdate < 0f)
			{
				this.UpdateEffects(false);
				// The next wait is 0.5 to 1.5 times the average, so with the default of 1 it is
				// between 0.5 and 1.5 seconds. This spreads the checks of many buildings across
				// frames.
				this._timeToNextUpdate = this.averageUpdateInterval * (0.5f + UnityEngine.Random.value);
			}
		}

		/// <summary>
		/// All three flags must be set, and both the cull group and this object must be visible.
		/// </summary>
		private bool EffectsEnabled()
		{
			return base.building.IsStateFlagSet(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet | BuildingStateFlags.IsWorking) && ManagerBehaviour<CullManager>.instance.IsVisible(this.cullGroup) && ManagerBehaviour<CullManager>.instance.IsVisible(this._cullObject);
		}

		private void UpdateEffects(bool forceUpdate = false)
		{
			bool effectsEnabled = this.EffectsEnabled();
			// Without forcing, nothing is touched unless the enabled state changed since the last
			// apply.
			if (!forceUpdate && effectsEnabled == this._effectsEnabledLastFrame)
			{
				return;
			}
			foreach (Behaviour behaviour in this._animationBehaviours)
			{
				behaviour.enabled = effectsEnabled;
			}
			foreach (ProximityBasedAudioSource proximityBasedAudioSource in this._audioSources)
			{
				// Destroyed audio sources are skipped.
				if (proximityBasedAudioSource)
				{
					proximityBasedAudioSource.enabled = effectsEnabled;
				}
			}
			this._effectsEnabledLastFrame = effectsEnabled;
		}

		public void OnVisualizationChanged(GameObject visualization)
		{
			this._animationBehaviours.Clear();
			List<Animation> animations = ListPool<Animation>.Get();
			visualization.GetComponentsInChildren<Animation>(animations);
			foreach (Animation anim in animations)
			{
				this._animationBehaviours.Add(anim);
				// Starting each animation at a random point keeps identical buildings out of step.
				if (this.offsetAnimations && anim.clip)
				{
					AnimationState animationState = anim[anim.clip.name];
					if (animationState)
					{
						animationState.normalizedTime = UnityEngine.Random.value;
					}
				}
			}
			ListPool<Animation>.Return(animations);
			List<Animator> animators = ListPool<Animator>.Get();
			visualization.GetComponentsInChildren<Animator>(animators);
			foreach (Animator animator in animators)
			{
				this._animationBehaviours.Add(animator);
				if (this.offsetAnimations)
				{
					// Restarts the current state of layer 0 at a random normalized time.
					animator.Play(animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, UnityEngine.Random.value);
				}
			}
			ListPool<Animator>.Return(animators);
			// Forced, because the newly collected behaviours keep their own enabled state
			// regardless of the cached one.
			this.UpdateEffects(true);
		}

		[FormerlySerializedAs("forceAnimations")]
		public bool forceEffects = true;
		
		[FormerlySerializedAs("animate")]
		public bool forceEffectsValue = true;
		
		public bool offsetAnimations = true;
		
		[FormerlySerializedAs("updateInterval")]
		public float averageUpdateInterval = 1f;
		
		
		public CullGroupDefinition cullGroup;
		
		private List<Behaviour> _animationBehaviours = new List<Behaviour>();
		
		private List<ProximityBasedAudioSource> _audioSources = new List<ProximityBasedAudioSource>();
		
		private float _timeToNextUpdate;
		
		private bool _effectsEnabledLastFrame;
		
		private ICullObject _cullObject;
	}
}
