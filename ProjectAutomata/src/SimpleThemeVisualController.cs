/*
 * Colors a Graphic once at Start from the current theme's color provider for the given type. Reset
 * picks up the Graphic on the same object when none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class SimpleThemeVisualController : MonoBehaviour
    {

        public string type;
        public bool useActive;
        public bool swapActive;
        public bool useDisabled;
        public Graphic graphic;

        void Reset()
        {
            if (!graphic)
            {
                graphic = GetComponent<Graphic>();
            }
        }

        void Start()
        {
            var theme = ThemeManager.instance.theme;
            if (theme)
            {
                var provider = theme.GetUIColorProvider(type);
                if (provider != null)
                {
                    var ucv = provider.GetVariation();
                    // useDisabled takes precedence. Otherwise useActive picks the active color, or
                    // the inactive one when swapActive is set, and the normal color applies when
                    // neither is set. A missing theme or provider leaves the color unchanged.
                    graphic.color = useDisabled ? ucv.disabled : useActive
                        ? (swapActive ? ucv.inactive : ucv.active)
                        : ucv.normal;
                }
            }
        }
    }
}
