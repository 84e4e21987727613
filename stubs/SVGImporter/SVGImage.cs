// Stand-in for the SVG Importer asset's UI image: a Graphic that holds the SVGAsset it shows.
using UnityEngine;
using UnityEngine.UI;

namespace SVGImporter
{
  public class SVGImage : MaskableGraphic
  {
    [SerializeField]
    SVGAsset _vectorGraphics;

    public SVGAsset vectorGraphics
    {
      get => _vectorGraphics;
      set => _vectorGraphics = value;
    }

    public void UpdateRenderer()
    {
    }
  }
}
