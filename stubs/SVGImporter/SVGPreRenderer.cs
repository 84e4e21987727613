// Stand-in for the SVG Importer asset's pre-renderer: hands out one blank texture per asset and size.
using System.Collections.Generic;
using UnityEngine;

namespace SVGImporter
{
  public class SVGPreRenderer
  {
    public static readonly SVGPreRenderer instance = new SVGPreRenderer();

    readonly Dictionary<(SVGAsset, int, int), Texture2D> textures = new Dictionary<(SVGAsset, int, int), Texture2D>();

    public Texture2D GetPrerendered(SVGAsset asset, int width, int height, bool mipmaps)
    {
      if (!textures.TryGetValue((asset, width, height), out var texture) || !texture)
        textures[(asset, width, height)] = texture = new Texture2D(width, height);
      return texture;
    }
  }
}
