/*
 * Colors a row of SVG speed buttons to show the current speed level. When the world is ready it
 * takes active and normal colors from the theme, and it redraws on each level change reported by
 * SpeedControls. SetLevel forwards button presses to SpeedControls.
 */
using UnityEngine;
using SVGImporter;

namespace ProjectAutomata
{
public class SpeedControlsViewModel : MonoBehaviour, IWorldReadyListener
{
    public string themeKey;
    public Color activeColor, normalColor;
    public LoopAnimationController pauseButton;

    SVGImage[] _speedButtons;

    void UpdateButtons(int level)
    {
        if(_speedButtons == null)
        {
            // Found lazily, inactive children included, in hierarchy order; the button's index is
            // compared with the level.
            _speedButtons = GetComponentsInChildren<SVGImage>(true);
        }
        for (int i = 0; i < _speedButtons.Length; i++)
        {
            // At level 1, buttons 0 and 1 are active and the rest normal; at level -1, none are
            // active.
            _speedButtons[i].color = i <= level ? activeColor : normalColor;
        }
        // The pause button's loop animation runs only at level -1.
        pauseButton.enabled = level == -1;
    }
    
    public void SetLevel(int level)
    {
        SpeedControls.instance.SetLevel(level, true);
    }
    
    public void OnWorldBecameReady(bool isLoadedFromSavegame)
    {
        var theme = ThemeManager.instance.theme;
        if (theme != null)
        {
            var colorProvider = theme.GetUIColorProvider(themeKey);
            if(colorProvider != null)
            {
                // The inspector colors stay unless both a theme and a provider for themeKey exist.
                activeColor = colorProvider.GetVariation().active;
                normalColor = colorProvider.GetVariation().normal;
            }
        }
        // Draws once with the current level, since no change event may have arrived yet.
        UpdateButtons(SpeedControls.instance.level);
    }

    void Start()
    {
        SpeedControls.instance.onLevelChangeEvent += OnLevelChange;
    }

    void OnDestroy()
    {
        // Unity's bool check skips unsubscribing when SpeedControls is already destroyed during
        // teardown.
        if (SpeedControls.instance)
        {
            SpeedControls.instance.onLevelChangeEvent -= OnLevelChange;
        }
    }

    void OnLevelChange(int level)
    {
        UpdateButtons(level);
    }
}
}
