/*
 * Tweens a RectTransform between a closed and an opened size. A normalized value moves toward a
 * target of 0 or 1 each frame. Curve shapes it, and the result scales the difference between the
 * two sizes, which is added to ClosedSize. Open and Close set the target and re-enable the
 * component, while OnEnable snaps straight to one end with no tween.
 */
namespace ProjectAutomata
{
	using System;
	using UnityEngine;

	public class AnimateSize : MonoBehaviour
	{
		public RectTransform Target;

		public float TweenSpeed;

		public Vector2 ClosedSize;

		public Vector2 OpenedSize;

		public AnimationCurve Curve;

		public bool StartClosed;

		private float _currentValue;

		private float _targetValue;

		private Vector2 _diff;

		private Vector2 _change;

		private void OnEnable()
		{
			this._currentValue = 1f;
			this._targetValue = 1f;
			if (this.StartClosed)
			{
				this.Target.sizeDelta = this.ClosedSize;
				this._currentValue = 0f;
				this._targetValue = 0f;
				return;
			}
			this.Target.sizeDelta = this.OpenedSize;
		}

		[ContextMenu("Open")]
		public void Open(bool forceFromStart = false)
		{
			if (forceFromStart)
			{
				this._currentValue = 0f;
			}
			this._targetValue = 1f;
			base.enabled = true;
		}

		[ContextMenu("Close")]
		public void Close(bool forceFromStart = false)
		{
			if (forceFromStart)
			{
				this._currentValue = 1f;
			}
			this._targetValue = 0f;
			base.enabled = true;
		}

		private void Update()
		{
			// Stops once the current value reaches the target; the clamp below lands exactly on 0
			// or 1, so this test is met.
			if (Math.Abs(this._currentValue - this._targetValue) < float.Epsilon)
			{
				return;
			}
			this._diff = this.OpenedSize - this.ClosedSize;
			int direction = (this._targetValue < this._currentValue) ? -1 : 1;
			// Dividing by timeScale cancels scaling: with TweenSpeed 0.5 and deltaTime 0.02 at
			// timeScale 1, step is 0.04, so a full tween takes about 0.5 seconds.
			float step = Time.deltaTime / this.TweenSpeed / Time.timeScale;
			// A zero time scale gives no usable step, so a fixed sixtieth per frame is used
			// instead.
			if (Math.Abs(Time.timeScale) < float.Epsilon)
			{
				step = 1f / 60f;
			}
			step *= (float)direction;
			this._currentValue = Mathf.Clamp(this._currentValue + step, 0f, 1f);
			this._change.x = this.Curve.Evaluate(this._currentValue) * this._diff.x;
			this._change.y = this.Curve.Evaluate(this._currentValue) * this._diff.y;
			this.Target.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.ClosedSize.x + this._change.x);
			this.Target.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.ClosedSize.y + this._change.y);
		}
	}
}
