/*
 * Makes a building by cloning the template a subclass supplies, rooting the clone under the
 * prefabs folder and registering its Building in the context's loaded objects.
 */
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	public abstract class CCTemplatedBuildingModelBase : CCBuildingModelBase
	{
		protected abstract ProjectAutomata.Building GetTemplate();

		public override void Construct(ContentCreationContext context)
		{
			go = Object.Instantiate(GetTemplate().gameObject);
			obj = go.GetComponent<Building>();

			// Root all clones in prefabsFolder
			go.transform.parent = CachedManagerBehaviour<ModLoader>.instance.prefabsFolder.transform;
			// Setting transform.parent keeps world position, so the local transform is reset to
			// place the clone at the folder's origin with no rotation or scaling.
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;

			context.loadedObjects.Add(obj);
			go.name = name;
		}
	}
}
