/*
 * Base for components that swap one asset on a UI component when the theme changes. Subclasses
 * supply the original asset, which is the key into the theme's overrides, and apply the chosen
 * value. While enabled, the component listens for theme changes and applies the current theme at
 * once.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public abstract class ThemeSetter<TValue, TComponent> : MonoBehaviour
    where TValue : Object
  {
    [UnityEngine.Serialization.FormerlySerializedAs("image"), SerializeField] private TComponent _component;

    protected abstract TValue originalValue { get; }
    protected TComponent component => _component;
    protected abstract void OverrideValue(TValue value);

    protected void OnEnable()
    {
      ThemeManager.themeChanged += OnThemeChange;
      if (ManagerBehaviour<ThemeManager>.instance?.theme)
        OnThemeChange(ManagerBehaviour<ThemeManager>.instance.theme);
    }

    protected void OnDisable()
    {
      ThemeManager.themeChanged -= OnThemeChange;
    }

    protected void Reset()
    {
      if (_component == null)
        _component = GetComponent<TComponent>();
    }

    private void OnThemeChange(Theme theme)
    {
      TValue replacement = default(TValue);
      var replaced = theme?.assetOverrides?.TryGetReplacement(originalValue, out replacement) ?? false;
      var valueToSet = replaced ? replacement : originalValue;
      OverrideValue(valueToSet);
    }
  }
}
