/*
 * Each custom update moves animationTarget from positionFrom toward positionTo by the subclass's
 * progress, shaped through positionCurve; with the default linear curve, progress 0.5 places it at
 * the midpoint.
 */
using UnityEngine;

namespace ProjectAutomata {
public abstract class ProgressSyncedAnimation : MonoBehaviour, ICustomUpdateble {
	public Transform animationTarget;

	public AnimationCurve positionCurve = AnimationCurve.Linear(0, 0, 1, 1);
	public Vector3 positionFrom;
	public Vector3 positionTo;
	
	protected abstract float GetProductionProgress();

	protected void OnEnable() {
		ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
	}

	public virtual void CustomUpdate() {
		var progress = GetProductionProgress();
		animationTarget.localPosition = Vector3.Lerp(positionFrom, positionTo, positionCurve.Evaluate(progress));
	}

	[ContextMenu("Initialize")]
	private void Initialize() {
		if (!animationTarget) {
			return;
		}
		// Copying the current position into both ends leaves the target still until the ends are
		// edited.
		positionFrom = positionTo = animationTarget.localPosition;
	}
}
}
