/*
 * Base class for component models: the untyped LoadData casts its argument to T and passes it to
 * the subclass's _LoadData.
 */
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	public abstract class ContentCreationComponentModel<T> : IContentCreationComponentModel where T : Component
	{
		public void LoadData(UnityEngine.Object component)
		{
			// The as cast yields null for an object that is not a T, so _LoadData then receives
			// null.
			_LoadData(component as T);
		}

		protected abstract void _LoadData(T component);

		protected TQueried GetComponentByIndex<TQueried>(T component, int index) where TQueried : class
		{
			TQueried[] things = component.GetComponents<TQueried>();

			// Returns default, which is null for classes, when the index falls outside the found
			// components; with two components, index 2 or -1 gives null.
			return (index < 0 || index >= things.Length ? default(TQueried) : things[index]);
		}
	}
}
