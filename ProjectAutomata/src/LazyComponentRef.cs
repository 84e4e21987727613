/*
 * Caches the result of one GetComponent<T> lookup, a null result included, until Clear is called;
 * as a struct, each copy keeps its own cache.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[IgnoreCopy]
	public struct LazyComponentRef<T>
	{
		private bool _checked;
		private T _component;
		
		public T Get(Component component)
		{
			if(!_checked)
			{
				_component = component.GetComponent<T>();
				_checked = true;
			}

			return _component;
		}

		public void Clear()
		{
			_component = default(T);
			_checked = false;
		}
	}
}
