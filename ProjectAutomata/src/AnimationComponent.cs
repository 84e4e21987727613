/*
 * Time-driven animation base. A normalized time advances from 0 to 1 over duration, is eased by
 * easeType, and is passed to the subclass's Animate each frame. Play or Restart reset the time to
 * 0, run Initialize and the start handlers, and render the first frame. When the time reaches 1,
 * the configured stop action runs, then OnStop and the stop event. A time of 1 means idle, which
 * is also the initial state, so nothing runs until something starts it. startType picks the Unity
 * callback that starts it automatically.
 */
namespace ProjectAutomata
{
	using System;
	using UnityEngine;

	public abstract class AnimationComponent : MonoBehaviour
	{
		public bool isPlaying
		{
			get
			{
				return this.normalizedTime >= 0f && this.normalizedTime < 1f;
			}
		}

		private void OnValidate()
		{
			this.UpdateSpeed();
		}

		private void Awake()
		{
			this.UpdateSpeed();
			this.InitializeInternal();
			if (this.startType == AnimationComponent.StartType.Awake)
			{
				this.Play();
			}
		}

		private void Start()
		{
			if (this.startType == AnimationComponent.StartType.Start)
			{
				this.Play();
			}
		}

		private void OnEnable()
		{
			if (this.startType == AnimationComponent.StartType.OnEnable)
			{
				this.Play();
			}
		}

		private void UpdateSpeed()
		{
			// Speed is normalized time per second: a duration of 2 gives 0.5, so progress reaches
			// 1 after 2 seconds.
			this.speed = 1f / Mathf.Max(this.duration, float.MinValue);
		}

		private void Update()
		{
			if (this.normalizedTime >= 1f)
			{
				return;
			}
			// Clamped so the final frame renders exactly 1 and the stop path below runs once.
			float progress = Mathf.Clamp01(this.normalizedTime + (this.useScaledTime ? Time.deltaTime : Time.unscaledDeltaTime) * this.speed);
			this.Animate(EasingHelper.Ease(this.easeType, 0f, 1f, progress));
			// normalizedTime is set before the stop action, so a stop handler can Play or Restart.
			this.normalizedTime = progress;
			if (progress >= 1f)
			{
				this.OnStopInternal();
			}
		}

		private void OnStartInternal()
		{
			// Initialize runs again on every start, not only once as in InitializeInternal, so
			// subclasses refresh their state per play.
			this.Initialize();
			this.OnStart();
			System.Action action = this.onStartEvent;
			if (action == null)
			{
				return;
			}
			action();
		}

		private void OnStopInternal()
		{
			switch (this.stopAction)
			{
				case AnimationComponent.StopActionType.DisableSelf:
					base.enabled = false;
					break;
				case AnimationComponent.StopActionType.DisableGameObject:
					base.gameObject.SetActive(false);
					break;
				case AnimationComponent.StopActionType.DestroySelf:
					// Destroy is deferred to the end of the frame, so OnStop and the stop event
					// below still run.
					UnityEngine.Object.Destroy(this);
					break;
				case AnimationComponent.StopActionType.DestroyGameObject:
					UnityEngine.Object.Destroy(base.gameObject);
					break;
			}
			this.OnStop();
			System.Action action = this.onStopEvent;
			if (action == null)
			{
				return;
			}
			action();
		}

		public void Restart()
		{
			if (this.isPlaying)
			{
				// A running animation is first finished at its end state before restarting.
				this.Stop(true);
			}
			this.normalizedTime = 0f;
			this.OnStartInternal();
			this.Animate(0f);
		}

		public void Play()
		{
			// Ignored while already playing; use Restart to start over mid-animation.
			if (this.normalizedTime >= 1f)
			{
				this.normalizedTime = 0f;
				this.OnStartInternal();
				this.Animate(0f);
			}
		}

		public void Stop(bool applyAnimation = true)
		{
			if (this.normalizedTime >= 1f)
			{
				return;
			}
			if (applyAnimation)
			{
				this.Animate(1f);
			}
			this.normalizedTime = 1f;
			// Only OnStop runs here: no stop action and no onStopEvent.
			this.OnStop();
		}

		private void InitializeInternal()
		{
			if (this.initialized)
			{
				return;
			}
			this.initialized = true;
			this.Initialize();
		}

		protected abstract void Initialize();

		protected abstract void Animate(float normalizedTime);

		protected virtual void OnStart()
		{
		}

		protected virtual void OnStop()
		{
		}

		/// <summary>
		/// If an AnimationComponentTarget exists on this object or a parent, the component is taken
		/// from that object only and may be null; otherwise this object is searched, then its
		/// parents.
		/// </summary>
		protected T FindTarget<T>() where T : UnityEngine.Object
		{
			T component = default(T);
			AnimationComponentTarget componentInParent = base.GetComponentInParent<AnimationComponentTarget>();
			if (componentInParent != null)
			{
				component = componentInParent.GetComponent<T>();
			}
			else
			{
				component = base.GetComponent<T>();
				if (!component)
				{
					component = base.GetComponentInParent<T>();
				}
			}
			return component;
		}

		public AnimationComponent.StopActionType stopAction;

		public AnimationComponent.AnimationType animationType;

		public AnimationComponent.StartType startType;

		public bool useScaledTime;

		public float duration = 1f;

		private float speed;

		private float normalizedTime = 1f;

		private bool initialized;

		public EaseType easeType;

		public event System.Action onStopEvent;

		public event System.Action onStartEvent;

		[Serializable]
		public enum StartType
		{
			Manual,
			Awake,
			Start,
			OnEnable
		}

		[Serializable]
		public enum StopActionType
		{
			None,
			DisableSelf,
			DisableGameObject,
			DestroySelf,
			DestroyGameObject
		}

		[Serializable]
		public enum AnimationType
		{
			FromTo,
			From,
			To
		}
	}
}
