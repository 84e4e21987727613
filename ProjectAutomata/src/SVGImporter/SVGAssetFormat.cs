/*
 * Output format of an SVG asset: opaque, transparent or uGUI.
 */
namespace SVGImporter
{
    public enum SVGAssetFormat 
    {
        Opaque,
        Transparent,
        uGUI
    }
}
