/*
 * Kind of SVG shape: none, fill, stroke or antialiasing.
 */
namespace SVGImporter
{
	public enum SVGShapeType
	{
		NONE = 0,
		FILL = 1,
		STROKE = 2,
		ANTIALIASING = 3,
	}
}
