/*
 * Themes a RawImage by swapping its texture. The texture captured in Awake serves as the lookup
 * key and is restored whenever no replacement is given.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
  public class ThemeRawImageSetter : ThemeSetter<Texture, RawImage>
  {
    public Texture originalTexture;

    protected void Awake()
    {
      originalTexture = component.texture;
    }

    protected override Texture originalValue => originalTexture;

    protected override void OverrideValue(Texture value)
    {
      component.texture = value ? value : originalTexture;
    }
  }
}
