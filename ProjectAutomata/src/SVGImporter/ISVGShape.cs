/*
 * Exposes a shape as an array of SVG paths.
 */
namespace SVGImporter
{
    public interface ISVGShape
    {
        SVGPath[] shape { get; }
    }
}
