/*
 * Themes an Image by setting overrideSprite, leaving sprite untouched so it stays the key for
 * looking up replacements.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
  public class ThemeImageSetter : ThemeSetter<Sprite, Image>
  {
    protected override Sprite originalValue => component.sprite;

    protected override void OverrideValue(Sprite value)
    {
      component.overrideSprite = value;
    }
  }
}
