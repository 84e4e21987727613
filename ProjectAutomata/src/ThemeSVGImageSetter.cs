using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
  public class ThemeSVGImageSetter : ThemeSetter<SVGAsset, SVGImage>
  {
    /// <summary>
    /// The asset is captured here because OverrideValue replaces component.vectorGraphics, which
    /// therefore cannot serve as the lookup key afterwards.
    /// </summary>
    private SVGAsset _originalAsset;

    protected void Awake()
    {
      _originalAsset = component.vectorGraphics;
    }

    protected override SVGAsset originalValue => _originalAsset;

    protected override void OverrideValue(SVGAsset value)
    {
      component.vectorGraphics = value;
    }
  }
}
