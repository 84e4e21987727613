// Stand-in for the SVG Importer asset's SVGAsset: the canvas of an SVG document, read from the
// root element's viewBox, or else its width and height. No mesh is built.
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace SVGImporter
{
  public class SVGAsset : ScriptableObject
  {
    [SerializeField]
    Rect _canvasRectangle;

    public Rect canvasRectangle => _canvasRectangle;

    /// <summary>Reads an SVG document; throws on text that isn't one.</summary>
    public static SVGAsset Load(string svgText, SVGImporterSettings settings)
    {
      var root = XDocument.Parse(svgText).Root;
      if (root == null || root.Name.LocalName != "svg")
        throw new System.FormatException("The text is not an SVG document.");
      var asset = CreateInstance<SVGAsset>();
      var viewBox = ((string) root.Attribute("viewBox"))?.Split(new[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
      if (viewBox != null && viewBox.Length == 4)
      {
        var v = viewBox.Select(Number).ToArray();
        asset._canvasRectangle = new Rect(v[0], v[1], v[2], v[3]);
      }
      else
      {
        asset._canvasRectangle = new Rect(0, 0, Number((string) root.Attribute("width") ?? "100"), Number((string) root.Attribute("height") ?? "100"));
      }
      return asset;
    }

    static float Number(string text)
    {
      return float.Parse(text.Trim().Replace("px", ""), CultureInfo.InvariantCulture);
    }
  }

  /// <summary>Stand-in for the importer's settings; Get is the shared default.</summary>
  public class SVGImporterSettings : ScriptableObject
  {
    static SVGImporterSettings shared;

    public static SVGImporterSettings Get => shared ? shared : (shared = CreateInstance<SVGImporterSettings>());
  }
}
