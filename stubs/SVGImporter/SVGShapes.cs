// Stand-ins for the SVG Importer asset's shape types that the game's SVGImporter interfaces name
// (ISVGRenderer, ISVGShape): a layer, a path and a modifier of a renderer.
namespace SVGImporter
{
  public struct SVGPath
  {
  }

  public struct SVGLayer
  {
  }

  public interface ISVGModify
  {
  }
}
