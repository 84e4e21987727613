using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	// Token: 0x02000198 RID: 408
	public class BuildingEffectsChecker : BuildingBehaviour, IVisualizationChangedListener, ICustomUpdateble
	{
		// Token: 0x17000436 RID: 1078
		// (get) Token: 0x06002997 RID: 10647 RVA: 0x0000FA8E File Offset: 0x0000DC8E
		GameObject ICustomUpdateble.gameObject
		{
			get
			{
				return gameObject;
			}
		}

		// Token: 0x17000437 RID: 1079
		// (get) Token: 0x06002998 RID: 10648 RVA: 0x0000FA96 File Offset: 0x0000DC96
		bool ICustomUpdateble.isActiveAndEnabled
		{
			get
			{
				return isActiveAndEnabled;
			}
		}

		// Token: 0x06002999 RID: 10649 RVA: 0x000FA8C6 File Offset: 0x000F8AC6
		private void Awake()
		{
			// Audio sources are collected once; any added later are not toggled.
			this._cullObject = GetComponent<ICullObject>();
			GetComponents<ProximityBasedAudioSource>(this._audioSources);
			this._timeToNextUpdate = this.averageUpdateInterval;
		}

		// Token: 0x0600299A RID: 10650 RVA: 0x000FA8EB File Offset: 0x000F8AEB
		private void OnEnable()
		{
			ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
		}

		// Token: 0x0600299B RID: 10651 RVA: 0x000FA8F8 File Offset: 0x000F8AF8
		public void CustomUpdate()
		{
			// While the game is paused, the countdown freezes, so effects keep their last state.
			if (ManagerBehaviour<SpeedControls>.instance.isPaused)
			{
				return;
			}
			// Unscaled time is used, so the checks run at the same real-time pace at any game
			// speed.
			this._timeToNextUpdate -= Time.unscaledDeltaTime;
			if (this._timeToNextUpdate < 0f)
			{
				this.UpdateEffects(false);
				// Random jitter spreads checks across frames. With an interval of 1, the next
				// check comes between 0.5 and 1.5 seconds later.
				this._timeToNextUpdate = this.averageUpdateInterval * (0.5f + UnityEngine.Random.value);
			}
		}

		// Token: 0x0600299C RID: 10652 RVA: 0x000FA954 File Offset: 0x000F8B54
		private bool EffectsEnabled()
		{
			// All three flags must be set, and the building must be visible through both its cull
			// group and its cull object.
			return base.building.IsStateFlagSet(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet | BuildingStateFlags.IsWorking) && ManagerBehaviour<CullManager>.instance.IsVisible(this.cullGroup) && ManagerBehaviour<CullManager>.instance.IsVisible(this._cullObject);
		}

		// Token: 0x0600299D RID: 10653 RVA: 0x000FA9B0 File Offset: 0x000F8BB0
		private void UpdateEffects(bool forceUpdate = false)
		{
			bool effectsEnabled = this.EffectsEnabled();
			// Behaviours are toggled only when the result changes, unless the caller forces it.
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
				// Destroyed sources are skipped; the list is never pruned.
				if (proximityBasedAudioSource)
				{
					proximityBasedAudioSource.enabled = effectsEnabled;
				}
			}
			this._effectsEnabledLastFrame = effectsEnabled;
		}

		// Token: 0x0600299E RID: 10654 RVA: 0x000FAA48 File Offset: 0x000F8C48
		public void OnVisualizationChanged(GameObject visualization)
		{
			// The list is rebuilt from the new visualization, so the old visualization's
			// animations are no longer toggled.
			this._animationBehaviours.Clear();
			List<Animation> animations = ListPool<Animation>.Get();
			visualization.GetComponentsInChildren<Animation>(animations);
			foreach (Animation anim in animations)
			{
				this._animationBehaviours.Add(anim);
				if (this.offsetAnimations && anim.clip)
				{
					AnimationState animationState = anim[anim.clip.name];
					if (animationState)
					{
						// Random start phase so that identical buildings do not animate in
						// lockstep.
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
					animator.Play(animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, UnityEngine.Random.value);
				}
			}
			ListPool<Animator>.Return(animators);
			// Forced, because the new behaviours have not been toggled yet whatever the last state
			// was.
			this.UpdateEffects(true);
		}

		// Token: 0x040008A0 RID: 2208
		[FormerlySerializedAs("forceAnimations")]
		public bool forceEffects = true;
		
		// Token: 0x040008A1 RID: 2209
		[FormerlySerializedAs("animate")]
		public bool forceEffectsValue = true;
		
		// Token: 0x040008A2 RID: 2210
		public bool offsetAnimations = true;
		
		// Token: 0x040008A3 RID: 2211
		[FormerlySerializedAs("updateInterval")]
		public float averageUpdateInterval = 1f;
		
		// Token: 0x040008A4 RID: 2212
		
		public CullGroupDefinition cullGroup;
		
		// Token: 0x040008A5 RID: 2213
		private List<Behaviour> _animationBehaviours = new List<Behaviour>();
		
		// Token: 0x040008A6 RID: 2214
		private List<ProximityBasedAudioSource> _audioSources = new List<ProximityBasedAudioSource>();
		
		// Token: 0x040008A7 RID: 2215
		private float _timeToNextUpdate;
		
		// Token: 0x040008A8 RID: 2216
		private bool _effectsEnabledLastFrame;
		
		// Token: 0x040008A9 RID: 2217
		private ICullObject _cullObject;
	}
}
