using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
  public class ThemeSVGImageSetter : ThemeSetter<SVGAsset, SVGImage>
  {
    /// <summary>
    /// Only this getter and OverrideValue are needed, because the theme lookup uses the current
    /// vectorGraphics as its key.
    /// </summary>
    protected override SVGAsset originalValue => component.vectorGraphics;

    protected override void OverrideValue(SVGAsset value)
    {
      // Overwriting vectorGraphics changes the lookup key, so a later theme change looks up the
      // replaced asset instead of the original.
      component.vectorGraphics = value;
    }
  }
}
