/*
 * Shows the product graphic, or the empty placeholder when the asset is null or destroyed.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class VehicleIcon : OverlayIcon
	{
		public SVGImporter.SVGImage emptyImage;

		public void SetProductIcon(SVGImporter.SVGAsset icon)
		{
			emptyImage.gameObject.SetActive(!icon);
			_icon.gameObject.SetActive(icon);
			_icon.vectorGraphics = icon;
		}
	}
}
