/*
 * SVG import error kinds, where None is 0 and the others follow in order.
 */
namespace SVGImporter
{
	public enum SVGError
	{
		None = 0,
		Syntax,
		CorruptedFile,
		ClipPath,
		Symbol,
		Image,
		Mask,
		Unknown
	}
}
