/*
 * Level-of-detail visibility for a component: minimum zoom, custom-zoom flag, visible state and a
 * setter.
 */
namespace ProjectAutomata
{
	public interface IComponentLod
	{
		float minZoom { get; }

		bool customZoom { get; }

		bool visible { get; }

		void SetVisibility(bool visible);
	}
}
