/*
 * Inspector-serialized values with an override flag. Override copies the value into a caller's
 * variable only while the flag is set. SetOverride and Clear set and reset the value and flag
 * together. The empty subclasses give concrete non-generic types for common value kinds.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[Serializable]
	public abstract class Overridable
	{
		[SerializeField]
		protected bool _override;

		public bool hasOverride => _override;
	}

	[Serializable]
	public class Overridable<T> : Overridable
	{
		public T value;

		/// <summary>
		/// Returns whether the override was applied; when the flag is off, toOverride is left
		/// untouched.
		/// </summary>
		public bool Override(ref T toOverride)
		{
			if (_override)
			{
				toOverride = value;
			}

			return _override;
		}

		public void SetOverride(T val)
		{
			value = val;
			_override = true;
		}

		public void Clear()
		{
			_override = false;
			value = default;
		}

		/// <summary>
		/// Converts to the stored value whatever the flag says, so a cleared instance yields
		/// default(T).
		/// </summary>
		public static implicit operator T(Overridable<T> from)
		{
			return from.value;
		}
	}

	[Serializable]
	public class OverridableBool : Overridable<bool>
	{
	}

	[Serializable]
	public class OverridableFloat : Overridable<float>
	{
	}

	[Serializable]
	public class OverridableInt : Overridable<int>
	{
	}

	[Serializable]
	public class OverridableColor : Overridable<Color>
	{
	}

	[Serializable, LocalizedType]
	public class LocalizedOverridableString : Overridable<string>
	{
	}
		
	[Serializable]
	public class OverridableAnimationCurve : Overridable<AnimationCurve>
	{
	}
}
