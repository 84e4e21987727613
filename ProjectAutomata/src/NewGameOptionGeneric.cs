/*
 * Default-value plumbing for options: the base returns null, and the generic subclass seals the
 * object version to forward its typed GetDefaultValue.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
	public class NewGameOptionGeneric : NewGameOption, INewGameOptionGeneric
	{
		public virtual object GetDefaultValueObject()
		{
			return null;
		}
	}

	public class NewGameOptionGeneric<T> : NewGameOptionGeneric, INewGameOptionGeneric<T>
	{
		public sealed override object GetDefaultValueObject()
		{
			return GetDefaultValue();
		}

		public virtual T GetDefaultValue()
		{
			return default(T);
		}
	}
}
