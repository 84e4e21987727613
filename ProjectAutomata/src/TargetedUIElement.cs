/*
 * Base for UI elements bound to a target. By default, visibility is the GameObject's active state,
 * and the event fires before SetActive is called.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
	public abstract class TargetedUIElement : MonoBehaviour
	{
		[Serializable]
		public class VisibilityChangedEvent : UnityEvent<bool>
		{
		}

		public VisibilityChangedEvent OnVisibilityChanged;

		public abstract GameObject target { get; }

		public virtual bool isVisible
		{
			get
			{
				return base.gameObject.activeSelf;
			}
			set
			{
				if (value != base.gameObject.activeSelf)
				{
					OnVisibilityChanged.Invoke(value);
					base.gameObject.SetActive(value);
				}
			}
		}

		public abstract void Initialize(GameObject target);

		protected virtual void OnDestroy()
		{
			// Drops all subscribers so none are called after destruction; overrides should call
			// base.
			OnVisibilityChanged.RemoveAllListeners();
		}
	}
}
