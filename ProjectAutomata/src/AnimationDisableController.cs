/*
 * Plays enter animations when its object is shown and exit animations before it is hidden. The
 * object is deactivated only after every exit animation finishes. Disable clears IsEnabled and
 * restarts the exit set; Update then waits for them to stop and calls SetActive(false). Enable
 * reactivates the object and restarts the enter set, while OnEnable and OnDisable handle
 * activation from elsewhere.
 */
namespace ProjectAutomata
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class AnimationDisableController : AnimationControllerBase, IDisableController
	{
		public GameObject enableAnimations;

		public GameObject disableAnimations;

		public List<AnimationComponent> enableAnimationComponents;

		public List<AnimationComponent> disableAnimationComponents;

		private void Awake()
		{
			this.FindComponents(this.enableAnimations, this.enableAnimationComponents);
			this.FindComponents(this.disableAnimations, this.disableAnimationComponents);
			// Mirrors the object's own active flag at load, so an inactive object starts disabled
			// and Enable does not return early.
			this.IsEnabled = this.gameObject.activeSelf;
		}

		private void OnEnable()
		{
			this.IsEnabled = true;
			this.enableAnimationComponents.ForEach(delegate(AnimationComponent a)
			{
				a.Restart();
			});
		}

		private void OnDisable()
		{
			this.IsEnabled = false;
			this.enableAnimationComponents.ForEach(delegate(AnimationComponent a)
			{
				a.Stop(true);
			});
			this.disableAnimationComponents.ForEach(delegate(AnimationComponent a)
			{
				a.Stop(true);
			});
		}

		private void Update()
		{
			// The activeSelf check keeps SetActive(false) from repeating. All over an empty list
			// is true, so with no exit animations the object hides on the next frame.
			if (this.gameObject.activeSelf && !this.IsEnabled && this.disableAnimationComponents.All((AnimationComponent c) => !c.isPlaying))
			{
				this.gameObject.SetActive(false);
			}
		}
		
		public void SetEnabled(bool enabled)
		{
			if (enabled)
			{
				this.Enable();
			}
			else
			{
				this.Disable();
			}
		}

		public void Disable()
		{
			if (!this.IsEnabled)
			{
				return;
			}
			this.IsEnabled = false;
			this.enableAnimationComponents.ForEach(delegate(AnimationComponent c)
			{
				c.Stop(true);
			});
			this.disableAnimationComponents.ForEach(delegate(AnimationComponent c)
			{
				c.Restart();
			});
		}

		public void Enable()
		{
			if (this.IsEnabled)
			{
				return;
			}
			this.IsEnabled = true;
			this.gameObject.SetActive(true);
			this.disableAnimationComponents.ForEach(delegate(AnimationComponent c)
			{
				c.Stop(true);
			});
			this.enableAnimationComponents.ForEach(delegate(AnimationComponent c)
			{
				c.Restart();
			});
		}

		public bool IsEnabled { get; private set; }
	}
}
