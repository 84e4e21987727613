/*
 * Takes the normal, hover and click colours of a VisualController from the first variation of the
 * theme's colour provider for type. The current theme is applied in Awake before the base setup
 * runs, and again on each theme change.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class ThemeVisualController : VisualController
  {
    public string type;

    protected void Awake()
    {
      var theme = ManagerBehaviour<ThemeManager>.instance.theme;
      if (theme) UpdateFromTheme(theme);
      ThemeManager.themeChanged += UpdateFromTheme;
      base.Awake();
    }

    private void UpdateFromTheme(Theme theme)
    {
      var uiProvider = theme.GetUIColorProvider(type);
      if (uiProvider != null)
      {
        var variation = uiProvider.GetVariation(0);
        NormalColor = variation.normal;
        HoverColor = variation.hover;
        ClickColor = variation.click;
      }
    }
  }
}
