/*
 * Configures a TileHighlight. Resource node names are resolved to ResourceNode assets, the radius
 * and highlight color are copied, and yOffset is stored as heightOffset. The default color is
 * white with alpha 0.35.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(TileHighlight))]
	public class CCCTileHighlightModel : ContentCreationComponentModel<TileHighlight>
	{
		/* fields */
		[CCMValidationFieldAlias("highlightedResourceNodes")]
		public string[] highlightedResourceNodes;
		
		/// <summary>
		/// radius starts at -1 unless content sets it.
		/// </summary>
		[CCMValidationFieldAlias("radius")]
		public float radius = -1;
		
		public float yOffset;
		public Color highlightColor = new Color(1, 1, 1, 0.35f);
		
		
		/* load data */
		protected override void _LoadData(TileHighlight component) {
			component.highlightedResourceNodes = ContentCreationUtil.ResolveGameDataAssets<ResourceNode>(highlightedResourceNodes).ToArray();
			component.radius = radius;
			component.heightOffset = yOffset;
			component.highlightColor = highlightColor;
		}
	}
}
